namespace Ixrero.Lesen.Features
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The four editions. Names are unique, because callers look them up with
    /// <c>FeatureSets.Single(s =&gt; s.Name.Equals(name))</c>.
    /// </summary>
    public static class FeatureSetStore
    {
        /// <summary>
        /// The test edition, also the default when no licence version is stored.
        /// </summary>
        public static readonly FeatureSet Test = Create("Testversion", FeatureSetType.Test, false, 1, 2, false);

        /// <summary>
        /// The parents' edition.
        /// </summary>
        public static readonly FeatureSet Eltern = Create("Elternversion", FeatureSetType.Eltern, false, 5, -1, true);

        /// <summary>
        /// The teachers' edition.
        /// </summary>
        public static readonly FeatureSet Paedagogen = Create("Pädagogenversion", FeatureSetType.Paedagogen, true, -1, -1, true);

        /// <summary>
        /// The school edition.
        /// </summary>
        public static readonly FeatureSet Schule = Create("Schulversion", FeatureSetType.Schule, true, -1, -1, true);

        /// <summary>
        /// All four editions.
        /// </summary>
        public static readonly IEnumerable<FeatureSet> FeatureSets =
            Array.AsReadOnly(new[] { Test, Eltern, Paedagogen, Schule });

        private static FeatureSet Create(string name, FeatureSetType type, bool exam, int children, int fibels, bool wordLists)
        {
            return new FeatureSet
            {
                Name = name,
                Type = type,
                EnableLetterPractice = true,
                EnableWordPractice = true,
                EnableCombinationPractice = true,
                EnableExam = exam,
                NumberOfChildren = children,
                NumberOfFibelConfigurations = fibels,
                CanAddWordLists = wordLists
            };
        }
    }
}
