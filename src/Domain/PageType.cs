/*
 * Lists page kinds with explicit values, so reordering members keeps each number.
 */
namespace Ixrero.Lesen.Domain
{
    public enum PageType
    {
        Exam = 0,
        LetterPractice = 1,
        WordPractice = 2,
        Configuration = 3,
        CombinationPractice = 4,
    }
}
