namespace Ixrero.Lesen.Features
{
    /// <summary>
    /// What one edition of the program offers. The editions are the fixed instances of
    /// <see cref="FeatureSetStore"/>.
    /// </summary>
    public class FeatureSet
    {
        /// <summary>
        /// Gets the unique name, stored as the setting "LicenceVersion" and shown in the menus.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Gets the edition type.
        /// </summary>
        public FeatureSetType Type { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the letter practice is offered.
        /// </summary>
        public bool EnableLetterPractice { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the word practice is offered.
        /// </summary>
        public bool EnableWordPractice { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the combination practice is offered.
        /// </summary>
        public bool EnableCombinationPractice { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the exam is offered.
        /// </summary>
        public bool EnableExam { get; internal set; }

        /// <summary>
        /// Gets the maximum number of children; negative means no limit.
        /// </summary>
        public int NumberOfChildren { get; internal set; }

        /// <summary>
        /// Gets the maximum number of Fibel configurations; negative means no limit.
        /// </summary>
        public int NumberOfFibelConfigurations { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether own word lists can be added.
        /// </summary>
        public bool CanAddWordLists { get; internal set; }
    }
}
