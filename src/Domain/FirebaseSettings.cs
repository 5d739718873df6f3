namespace Ixrero.Lesen.Domain
{
    /// <summary>
    /// Online settings as read from JSON.
    /// </summary>
    public class FirebaseSettings
    {
        /// <summary>
        /// Gets or sets the latest program version, in <see cref="System.Version"/> format.
        /// </summary>
        public string Version { get; set; }
    }
}
