namespace Ixrero.Lesen.Domain
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// One practice layout of the practice settings file. The fields fill from the centre: one
    /// field uses <see cref="Field2"/>, two use Field2 and Field3, three use Field1 to Field3,
    /// four use all. A field names a letter group: letter practice knows "All", "Consonants" and
    /// otherwise vowels; combination practice knows "Clusters", "Vocals", "Consonants" and
    /// otherwise syllables.
    /// </summary>
    public class Practice
    {
        /// <summary>
        /// Display text of every configuration, keyed by <see cref="Config"/>.
        /// </summary>
        public static readonly Dictionary<string, string> Configurations = new Dictionary<string, string>
        {
            { "1-A", "Buchstabe-Laut-Zuordnung" },
            { "1-B", "Einzellaute" },
            { "2-A", "Konsonant-Vokal (ma)" },
            { "2-B", "Vokal-Konsonant (am)" },
            { "3-A", "Konsonant-Vokal-Konsonant (mam)" },
            { "3-B", "Vokal-Konsonant-Vokal (ama)" },
            { "4-A", "Konsonant-Vokal-Konsonant-Vokal (mama)" },
            { "K-1", "Cluster-Vokal (bla)" },
            { "K-2", "Cluster-Vokal-Konsonant (blum)" },
            { "K-3", "Cluster-Vokal-Silbe (blume)" }
        };

        /// <summary>
        /// Gets or sets the configuration key, for example "2-A"; the tiles carry it as Tag.
        /// </summary>
        [XmlAttribute]
        public string Config { get; set; }

        /// <summary>
        /// Gets or sets the number of fields, 1 to 4.
        /// </summary>
        [XmlAttribute]
        public int NumberOfFields { get; set; }

        /// <summary>
        /// Gets or sets the letter group of the first field.
        /// </summary>
        [XmlAttribute]
        public string Field1 { get; set; }

        /// <summary>
        /// Gets or sets the letter group of the second field.
        /// </summary>
        [XmlAttribute]
        public string Field2 { get; set; }

        /// <summary>
        /// Gets or sets the letter group of the third field.
        /// </summary>
        [XmlAttribute]
        public string Field3 { get; set; }

        /// <summary>
        /// Gets or sets the letter group of the fourth field.
        /// </summary>
        [XmlAttribute]
        public string Field4 { get; set; }
    }
}
