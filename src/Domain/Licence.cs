namespace Ixrero.Lesen.Domain
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// An online licence as read from JSON.
    /// </summary>
    public class Licence
    {
        /// <summary>
        /// Gets or sets the last day the licence is valid.
        /// </summary>
        public DateTime ValidUntil { get; set; }

        /// <summary>
        /// Gets or sets the registered workstations, database key to hardware id; null when none.
        /// </summary>
        public Dictionary<string, string> HardwareIds { get; set; }

        /// <summary>
        /// Gets or sets the number of workstations allowed.
        /// </summary>
        public int NumberOfWorkstations { get; set; }

        /// <summary>
        /// Gets or sets the edition, a <see cref="Features.FeatureSet"/> name.
        /// </summary>
        public string LicenceVersion { get; set; }
    }
}
