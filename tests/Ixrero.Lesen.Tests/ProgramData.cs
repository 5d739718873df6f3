using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Ixrero.Lesen.Data;
using Ixrero.Lesen.Data.SQLiteDataSetTableAdapters;
using Xunit;

namespace Ixrero.Lesen.Tests
{
    /// <summary>
    /// Sets the program up as App does at start-up: the data folder in the AppDomain's
    /// DataDirectory, holding a copy of the shipped empty database, which
    /// DataProviderSQLite.GetInstance() then loads through the default connection string.
    /// </summary>
    public class ProgramData
    {
        public ProgramData()
        {
            // Mono has no WPF. Properties.Settings declares a WindowState setting, so reading any
            // setting loads that enum's assembly: it gets a run-time copy of the enum here.
            var windowStateAssembly = new Lazy<Assembly>(WindowStateAssembly);
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => new AssemblyName(e.Name).Name == "PresentationFramework" ? windowStateAssembly.Value : null;

            DataDirectory = Path.Combine(Path.GetTempPath(), "Ixrero.Tests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(DataDirectory, "Data"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Ixrero.sqlite"), DatabasePath);
            AppDomain.CurrentDomain.SetData("DataDirectory", DataDirectory);
        }

        public string DataDirectory { get; }

        public string DatabasePath => Path.Combine(DataDirectory, "Data", "Ixrero.sqlite");

        public DataProviderSQLite Provider => DataProviderSQLite.GetInstance();

        /// <summary>
        /// Loads the database file anew, apart from the provider's data set.
        /// </summary>
        public SQLiteDataSet Reload()
        {
            var dataSet = new SQLiteDataSet();
            new TableAdapterManager("data source=" + DatabasePath).Fill(dataSet);
            return dataSet;
        }

        private static Assembly WindowStateAssembly()
        {
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("PresentationFramework"), AssemblyBuilderAccess.Run);
            var windowState = assembly.DefineDynamicModule("PresentationFramework").DefineEnum("System.Windows.WindowState", TypeAttributes.Public, typeof(int));
            windowState.DefineLiteral("Normal", 0);
            windowState.DefineLiteral("Minimized", 1);
            windowState.DefineLiteral("Maximized", 2);
            windowState.CreateType();
            return assembly;
        }
    }

    /// <summary>
    /// The tests share the provider, as the pages do, and run one after another.
    /// </summary>
    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramData>
    {
    }
}
