namespace Ixrero.Lesen.Domain
{
    using System.Xml.Serialization;

    /// <summary>
    /// A forbidden ordered pair of neighbouring letters, both in lower case: <see cref="Item1"/>
    /// must not be followed by <see cref="Item2"/>.
    /// </summary>
    public class NotAllowedCombo
    {
        /// <summary>
        /// Gets or sets the left letter.
        /// </summary>
        [XmlAttribute]
        public string Item1 { get; set; }

        /// <summary>
        /// Gets or sets the right letter.
        /// </summary>
        [XmlAttribute]
        public string Item2 { get; set; }
    }
}
