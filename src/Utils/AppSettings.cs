namespace Ixrero.Lesen.Utils
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;

    using Ixrero.Lesen.Domain;

    /// <summary>
    /// Gives the shipped settings (Data/PracticeSettings.xml beside the program, read once) and
    /// the per-user settings files in the data folder.
    /// </summary>
    public class AppSettings
    {
        private static AppSettings instance;

        private AppSettings(AppSettingsFile settings)
        {
            this.Settings = settings;
        }

        /// <summary>
        /// Gets the content of the shipped settings file.
        /// </summary>
        public AppSettingsFile Settings { get; private set; }

        /// <summary>
        /// Gets the single instance, loading the settings file on the first call.
        /// </summary>
        /// <returns>The instance.</returns>
        public static AppSettings GetInstance()
        {
            if (instance == null)
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "PracticeSettings.xml");
                using (var stream = File.OpenRead(path))
                {
                    instance = new AppSettings((AppSettingsFile)new XmlSerializer(typeof(AppSettingsFile)).Deserialize(stream));
                }
            }

            return instance;
        }

        /// <summary>
        /// Creates a writer that replaces the given file in the user's data folder; the caller
        /// closes it.
        /// </summary>
        /// <param name="fileName">The file name, for example "FibelMenuLayout.xml".</param>
        /// <returns>The writer.</returns>
        public XmlWriter GetUserSettingsWriter(string fileName)
        {
            return XmlWriter.Create(GetUserSettingsPath(fileName), new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Auto, Indent = true });
        }

        /// <summary>
        /// Creates a reader on the given file in the user's data folder; the caller closes it.
        /// </summary>
        /// <param name="fileName">The file name, for example "FibelMenuLayout.xml".</param>
        /// <returns>The reader, or null when the file does not exist.</returns>
        public XmlReader GetUserSettingsReader(string fileName)
        {
            var path = GetUserSettingsPath(fileName);
            return File.Exists(path)
                ? XmlReader.Create(path, new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Auto })
                : null;
        }

        private static string GetUserSettingsPath(string fileName)
        {
            // App sets DataDirectory (%APPDATA%\melveno\Ixrero) at start-up.
            return Path.Combine((string)AppDomain.CurrentDomain.GetData("DataDirectory"), fileName);
        }
    }

    /// <summary>
    /// Root of the shipped settings file (element "Settings"). Not named Settings, because the
    /// pages use Settings.Default for Properties.Settings.
    /// </summary>
    [XmlRoot("Settings")]
    public class AppSettingsFile
    {
        /// <summary>
        /// Gets or sets the practice settings.
        /// </summary>
        public PracticeSettings PracticeSettings { get; set; }
    }

    /// <summary>
    /// Letter rules, practices and default word material.
    /// </summary>
    public class PracticeSettings
    {
        /// <summary>
        /// Gets or sets the vowels, diphthongs included.
        /// </summary>
        [XmlArrayItem("Letter")]
        public List<string> VocalList { get; set; }

        /// <summary>
        /// Gets or sets the letters that never start a word.
        /// </summary>
        [XmlArrayItem("Letter")]
        public List<string> NotStartingLetterList { get; set; }

        /// <summary>
        /// Gets or sets the letters that are never written in upper case.
        /// </summary>
        [XmlArrayItem("Letter")]
        public List<string> NotUpperCaseLetterList { get; set; }

        /// <summary>
        /// Gets or sets the letters that never end a word.
        /// </summary>
        [XmlArrayItem("Letter")]
        public List<string> NotEndingLetterList { get; set; }

        /// <summary>
        /// Gets or sets the letters that only start a word.
        /// </summary>
        [XmlArrayItem("Letter")]
        public List<string> OnlyStartingLetterList { get; set; }

        /// <summary>
        /// Gets or sets the forbidden neighbouring letter pairs.
        /// </summary>
        [XmlArrayItem("Combo")]
        public List<NotAllowedCombo> NotAllowedComboList { get; set; }

        /// <summary>
        /// Gets or sets the practice layouts.
        /// </summary>
        public List<Practice> PracticeList { get; set; }

        /// <summary>
        /// Gets or sets the standard words, a comma list; after a comma it may wrap onto a new
        /// line indented by at least one character.
        /// </summary>
        public string StandardWords { get; set; }

        /// <summary>
        /// Gets or sets the default combination letters: clusters;vowels;consonants;syllables,
        /// each a comma list.
        /// </summary>
        public string CombinedLetterString { get; set; }
    }
}
