/*
 * Prepares the WPF application at startup and exposes licence state as properties for the rest of
 * the program to read. It hooks logging and a crash handler, then makes sure a per-user SQLite
 * database and a readable user.config exist. Next it reads expiry date, hardware id and feature
 * set from stored app settings. When the expiry date has passed, it tries to renew it from the
 * server, and it also fetches the server's version. Any unhandled UI exception is logged,
 * optionally reported by mail, and ends the application; on exit the data provider saves pending
 * changes.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevExpress.Xpf.Grid;
using Ixrero.Lesen.Data;
using Ixrero.Lesen.Features;
using Ixrero.Lesen.Utils;
using log4net.Repository.Hierarchy;

namespace Ixrero.Lesen
{
    public partial class App
    {
        /// <summary>
        /// Shared data provider that startup reads settings from and writes the renewed expiry date
        /// through.
        /// </summary>
        private DataProviderSQLite dataProvider;

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof (App));
        public Version Version { get; private set; }

        public Version ServerVersion { get; private set; }

        public string HardwareId { get; private set; }

        public DateTime ValidUntil { get; set; }

        public FeatureSet FeatureSet { get; set; }

        public bool LicenceExceeded { get; set; }

        public bool HardwareIdDiffers { get; set; }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Registered first so that exceptions thrown later in startup on the UI thread also
            // reach the report-and-shutdown handler.
            System.Windows.Application.Current.DispatcherUnhandledException += App_DispatcherUnhandledException;

            // load configuration
            log4net.Config.XmlConfigurator.Configure();

            // set data directory
            var dataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            dataPath += @"\melveno\Ixrero";
            // Sets the DataDirectory value that a |DataDirectory| token in connection strings
            // resolves to, pointing it at the per-user folder.
            AppDomain.CurrentDomain.SetData("DataDirectory", dataPath);
            Log.Debug("DataDirectory: " + dataPath);

            // put a database in the user directory if none is there yet
            var sqlitePath = dataPath + @"\Data\Ixrero.sqlite";

            // The folder must exist before File.Copy, which does not create missing directories.
            if (!Directory.Exists(dataPath + @"\Data"))
            {
                Directory.CreateDirectory(dataPath + @"\Data");
            }
            // The bundled database is copied only when no user copy exists, so an existing user
            // database is never overwritten.
            if (!File.Exists(sqlitePath))
            {
                File.Copy(AppDomain.CurrentDomain.BaseDirectory + @"\Data\Ixrero.sqlite", sqlitePath);
            }

            // don't remove: if user.config is broken, all further calls to settings are broken!
            try
            {
                // Opening the per-user configuration throws ConfigurationErrorsException when
                // user.config is malformed; the exception's Filename names that file, so deleting
                // it lets settings fall back to defaults.
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            }
            catch (ConfigurationErrorsException ex)
            {
                Log.Error("User settings are corrupt! Deleting user.config file.");
                System.IO.File.Delete(ex.Filename);
            }

            Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            dataProvider = DataProviderSQLite.GetInstance();

            // Valid until configuration

            ValidUntil = DateTime.Parse(
                DataSetHelper.GetAppSettingIfExists("ValidUntil", DateTime.Now.Date.AddMonths(1).ToString(
                    System.Globalization.CultureInfo.InvariantCulture), dataProvider).First(),
                System.Globalization.CultureInfo.InvariantCulture);


            // Hardware Id configuration

            var hardwareId = IdentificationHelper.GenerateMachineIdentification();
            // Looks up the stored hardware id, passing the freshly generated id as the default;
            // the result is a collection, hence Contains and First.
            var savedId = DataSetHelper.GetAppSettingIfExists("HardwareId", hardwareId, dataProvider);
            // A mismatch only warns and sets HardwareIdDiffers; startup continues, and HardwareId
            // is set to the generated id in both cases.
            if (!savedId.Contains(hardwareId))
            {
                MessageBox.Show(
                    Ixrero.Lesen.Properties.Resources.App_LicenceHardwareText,
                    Ixrero.Lesen.Properties.Resources.App_UnhandledException_Caption,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                Log.InfoFormat("Generated Hardware ID {0} not stored.", hardwareId);
                HardwareIdDiffers = true;
            }
            else
            {
                HardwareIdDiffers = false;
            }
            HardwareId = hardwareId;

            var licenceVersion = DataSetHelper.GetAppSettingIfExists("LicenceVersion",
                FeatureSetStore.Test.Name,
                dataProvider).First();

            // Single throws if the stored licence name matches no feature set or more than one.
            FeatureSet = FeatureSetStore.FeatureSets.Single(s => s.Name.Equals(licenceVersion));

            Log.Debug(string.Format("Application started: Ixrero {0}", FeatureSet.Name));
            Log.Debug("Valid until " + ValidUntil);

            // Licence check

            RestClient client = new RestClient();

            // Both sides are midnight dates when the stored value holds a date only, so a licence
            // ending today still counts as valid; it expires the day after.
            if (DateTime.Now.Date <= ValidUntil)
            {
                LicenceExceeded = false;
            }
            else
            {

                // Without a stored UserId no online renewal is possible, so startup flags the
                // licence as exceeded and returns early, skipping the server settings fetch too.
                if (!dataProvider.IxreroDataSet.AppSettings.Any(s => s.Key.Equals("UserId")))
                {
                    MessageBox.Show(
                        Ixrero.Lesen.Properties.Resources.App_LicenceText,
                        Ixrero.Lesen.Properties.Resources.App_UnhandledException_Caption,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    Log.Error("Licence exceeded.");
                    LicenceExceeded = true;
                    return;
                }
                try
                {
                    var userId = dataProvider.IxreroDataSet.AppSettings.Single(s => s.Key.Equals("UserId")).Value;


                    // The async call runs on the thread pool, so its awaits do not need the UI
                    // dispatcher, which this thread blocks while waiting on Result.
                    var t = Task.Run(async () => { return await client.GetLicence(userId); });
                    var licence = t.Result;
                    // A renewal is accepted only if the server returns a licence whose date is
                    // today or later.
                    if (licence != null && (licence.ValidUntil >= DateTime.Now.Date))
                    {
                        // The new date is written in invariant culture so the DateTime.Parse at
                        // startup reads it back the same way on any locale, and Update persists it
                        // to the database.
                        dataProvider.IxreroDataSet.AppSettings.Single(a => a.Key.Equals("ValidUntil")).Value =
                            licence.ValidUntil.ToString(
                                System.Globalization.CultureInfo.InvariantCulture);
                        dataProvider.Update();
                        LicenceExceeded = false;
                        ValidUntil = licence.ValidUntil;
                    }
                    else
                    {
                        MessageBox.Show(
                            Ixrero.Lesen.Properties.Resources.App_LicenceText,
                            Ixrero.Lesen.Properties.Resources.App_UnhandledException_Caption,
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        Log.Error("Licence exceeded.");
                        LicenceExceeded = true;
                    }


                }
                catch (Exception ex)
                {
                    Log.Error("Failed to get online licence.", ex);
                    MessageBox.Show(
                        Ixrero.Lesen.Properties.Resources.App_LicenceText,
                        Ixrero.Lesen.Properties.Resources.App_UnhandledException_Caption,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    LicenceExceeded = true;
                }

            }

            // Looked up again because the early return above only covers the expired case; a valid
            // licence may still have a UserId.
            var user = dataProvider.IxreroDataSet.AppSettings.SingleOrDefault(s => s.Key.Equals("UserId"));

            // Fetch Firebase settings

            if (user != null)
            {
                try
                {
                    var t = Task.Run(async () => { return await client.GetSettings(user.Value); });
                    var settings = t.Result;
                    // ServerVersion stays null if the fetch or the version string parse fails,
                    // since the catch only logs.
                    ServerVersion = new Version(settings.Version);

                }
                catch (Exception ex)
                {
                    Log.Error("Failed to get online settings.", ex);
                }
            }
        }

        /// <summary>
        /// Every unhandled dispatcher exception ends the application: the finally block marks it
        /// handled and shuts down even if reporting throws.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // Checked before the dialog, so the choice between mailing and showing the details
                // is fixed before the user answers.
                var isOutlookInstelled = MailHelper.IsOutlookInstalled();
                Log.Error("Unhandled Exception", e.Exception);
                if (MessageBox.Show(
                    Ixrero.Lesen.Properties.Resources.App_UnhandledException_Text,
                    Ixrero.Lesen.Properties.Resources.App_UnhandledException_Caption,
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Error) == MessageBoxResult.OK)
                {
                    if (isOutlookInstelled)

                    {
                        // Attaches the files of all file appenders on the root logger, so the
                        // mailed report includes the current log files.
                        MailHelper.SendEmail(((Hierarchy) log4net.LogManager.GetRepository()).Root.Appenders.OfType
                            <log4net.Appender.FileAppender>()
                            .Select(a => a.File),
                            Ixrero.Lesen.Properties.Resources.App_MaiItem_Subject,
                            Ixrero.Lesen.Properties.Resources.App_MailItem_Text);
                        Log.Debug("Created error report.");

                    }
                    else
                    {
                        // Without Outlook, shows the exception message and stack trace for the
                        // user to pass on by hand.
                        MessageBox.Show(
                            string.Format(
                                Ixrero.Lesen.Properties.Resources.App_UnhandledException_MailText,
                                e.Exception.Message,
                                e.Exception.StackTrace),
                            Ixrero.Lesen.Properties.Resources.App_UnhandledException_Caption,
                            MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            finally
            {
                e.Handled = true;
                // Guards against Current already being null during shutdown.
                if (System.Windows.Application.Current != null) System.Windows.Application.Current.Shutdown();
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                // Gets the data provider singleton again rather than using the field, then saves
                // pending changes; errors here are only logged, so exiting is never blocked.
                var dataProvider = DataProviderSQLite.GetInstance();
                dataProvider.Update();
                Log.Debug("Application closed.");

            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);

            }

        }

    }
}
