using System.IO;
using Ixrero.Lesen.Data.SQLiteDataSetTableAdapters;
using log4net;

namespace Ixrero.Lesen.Data
{
    /// <summary>
    /// Holds the program's data: all tables of the database, loaded once when the instance is
    /// made, and saved with <see cref="Update"/>. Pages keep row objects, so rows are never
    /// reloaded or replaced.
    /// </summary>
    public sealed class DataProviderSQLite
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DataProviderSQLite));
        private static DataProviderSQLite instance;

        private readonly TableAdapterManager tableAdapterManager;

        /// <summary>
        /// Loads the database named by the settings: CustomDbLocation when set, else
        /// IxreroConnectionString1 (data source=|DataDirectory|\Data\Ixrero.sqlite).
        /// </summary>
        private DataProviderSQLite()
        {
            var connectionString = string.IsNullOrEmpty(Properties.Settings.Default.CustomDbLocation)
                ? Properties.Settings.Default.IxreroConnectionString1
                : Properties.Settings.Default.CustomDbLocation;
            // The stored paths use '\'; where that is no separator (Mono on Linux) it becomes '/'.
            if (Path.DirectorySeparatorChar != '\\')
            {
                connectionString = connectionString.Replace('\\', Path.DirectorySeparatorChar);
            }

            Log.InfoFormat("Loading database: {0}", connectionString);

            this.tableAdapterManager = new TableAdapterManager(connectionString);
            this.IxreroDataSet = new SQLiteDataSet();
            this.tableAdapterManager.Fill(this.IxreroDataSet);
        }

        /// <summary>
        /// Gets the data of all tables.
        /// </summary>
        public SQLiteDataSet IxreroDataSet { get; }

        /// <summary>
        /// Gets or sets the child chosen in the child menu (null for none); kept in memory only.
        /// </summary>
        public SQLiteDataSet.ChildRow CurrentChild { get; set; }

        /// <summary>
        /// Returns the one instance, loading the database on the first call.
        /// </summary>
        public static DataProviderSQLite GetInstance()
        {
            return instance ?? (instance = new DataProviderSQLite());
        }

        /// <summary>
        /// Saves the added, modified and deleted rows of all tables in one transaction. Inserted
        /// rows get their database id at once, and the rows referring to them follow. Does
        /// nothing when there are no changes.
        /// </summary>
        public void Update()
        {
            this.tableAdapterManager.UpdateAll(this.IxreroDataSet);
        }
    }
}
