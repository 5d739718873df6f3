/*
 * Lists feature set kinds, numbered implicitly from zero in declaration order.
 */
namespace Ixrero.Lesen.Features
{
    public enum FeatureSetType
    {
        Test,
        Eltern,
        Paedagogen,
        Schule
    }
}
