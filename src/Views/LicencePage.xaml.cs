/*
 * Runs the licence page. It shows the current licence and lets the user activate in one of two
 * ways: online through a REST client, or offline with an encrypted activation key. The result is
 * stored in the AppSettings table of the shared SQLite data provider. Both activation paths end in
 * SaveLicenceData, which updates the App's feature set, expiry date and flags, writes the settings
 * rows and saves the database. The selected index of lbeOnline picks one of three modes, and the
 * mode decides which controls are shown and which key check applies. Side tools export the
 * hardware id to an XML file, import activation keys from such files, zip the log folder and point
 * the app at another database file.
 */
namespace Ixrero.Lesen.Views {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Management;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Navigation;
    using System.Xml;

    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.Editors.Helpers;

    using log4net;

    using Ixrero.Lesen.Data;
    using Ixrero.Lesen.Domain;
    using Ixrero.Lesen.Features;
    using Ixrero.Lesen.Utils;
    using Path = System.IO.Path;
    using System.Globalization;

    /// <summary>
    /// Interaction logic for LicencePage.xaml
    /// </summary>
    public partial class LicencePage {
        private static readonly ILog Log = LogManager.GetLogger(typeof (MainMenuPage));
        /// <summary>
        /// Shared singleton provider. Its IxreroDataSet.AppSettings key/value rows hold UserId,
        /// HardwareId, LicenceVersion and ValidUntil, and Update writes pending changes to the
        /// database.
        /// </summary>
        private readonly DataProviderSQLite dataProvider;

        public LicencePage() {
            this.InitializeComponent();

            this.dataProvider = DataProviderSQLite.GetInstance();

            this.Loaded += this.LicencePage_Loaded;
        }

        /// <summary>
        /// Set by the navigating code before the page loads; it is read only in LicencePage_Loaded,
        /// to show or collapse the home button.
        /// </summary>
        public bool ShowNavigation { get; set; }

        /// <summary>
        /// Fills the version label and the DB location each time the page loads. The stored UserId
        /// is shown only when no hardware mismatch is flagged, so after a workstation change the
        /// user must enter it again.
        /// </summary>
        private void LicencePage_Loaded(object sender, RoutedEventArgs e) {
            Log.Debug("LicencePage loaded.");

            this.btnHome.Visibility = this.ShowNavigation ? Visibility.Visible : Visibility.Collapsed;

            var app = Application.Current as App;
            if (app == null) {
                return;
            }

            this.lblVersion.Content = "Ixrero " + app.FeatureSet.Name + " " + app.Version + " - Lizenz gültig bis " + app.ValidUntil.ToString("dd.MM.yyyy");
            this.teHardwareId.Text = "";
            // Any guards only against a missing UserId row; Single still throws if more than one
            // UserId row exists.
            if (this.dataProvider.IxreroDataSet.AppSettings.Any(s => s.Key.Equals("UserId")) && !app.HardwareIdDiffers) {
                var userId = this.dataProvider.IxreroDataSet.AppSettings.Single(s => s.Key.Equals("UserId")).Value;
                this.teUserId.Text = userId;
            }

            // Both connection strings are shown without their first 12 characters. That is the
            // length of the "data source=" prefix that Button_Click_ChangeDbLocation prepends,
            // which leaves just the file path.
            this.lblDbLocation.Content = String.IsNullOrEmpty(Properties.Settings.Default.CustomDbLocation) ? Properties.Settings.Default.IxreroConnectionString1.Remove(0, 12) : Properties.Settings.Default.CustomDbLocation.Remove(0, 12);
        }

        private void Button_Click_MainMenu(object sender, RoutedEventArgs e) {
            if (this.NavigationService != null) {
                this.NavigationService.Navigate(new MainMenuPage());
            }
        }

        /// <summary>
        /// Writes any pending AppSettings changes, then returns to the previous page; without a
        /// NavigationService the page stays open.
        /// </summary>
        private void Button_Click_Save(object sender, RoutedEventArgs e) {
            this.dataProvider.Update();

            if (this.NavigationService != null) {
                this.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Online activation. It fetches the licence for the entered user password and frees the
        /// old workstation slot when the hardware changed. It then checks the workstation limit,
        /// registers this hardware id if it is new, and saves via SaveLicenceData. Each failing
        /// step writes a red message and returns before anything is saved. Any exception, including
        /// a missing stored HardwareId row, ends in the connection error message.
        /// </summary>
        private async void Button_Click_RegisterOnline(object sender, RoutedEventArgs e) {
            this.lblActivationResultOnline.Content = string.Empty;

            // The validation error stays on the editor until the next attempt with a non-empty
            // value clears it.
            if (string.IsNullOrEmpty(this.teUserId.Text)) {
                BaseEditHelper.SetValidationError(this.teUserId, new DevExpress.Xpf.Editors.Validation.BaseValidationError("Bitte geben Sie Ihr Benutzer Passwort ein."));
                return;
            } else {
                BaseEditHelper.SetValidationError(this.teUserId, null);
            }

            var app = Application.Current as App;
            if (app == null) {
                return;
            }

            try {
                Log.DebugFormat("Registering online with hardwareId {0}", this.teHardwareId.Text);

                var client = new RestClient();
                var licence = await client.GetLicence(this.teUserId.Text);
                if (licence == null) {
                    Log.Error("Not able to find online licence.");
                    this.lblActivationResultOnline.Content = "Fehler beim Registrieren: Keine gültige Lizenz zu diesem Benutzer Passwort gefunden!";
                    this.lblActivationResultOnline.Foreground = Brushes.Red;
                    return;
                }

                // After a hardware change, for the Eltern and Paedagogen feature sets only, the
                // server entry of the previously stored hardware id is deleted. This machine can
                // then take that slot instead of using an extra one.
                if (app.HardwareIdDiffers) {
                    if (app.FeatureSet.Type == FeatureSetStore.Eltern.Type || app.FeatureSet.Type == FeatureSetStore.Paedagogen.Type) {
                        // Single throws when no stored HardwareId row exists, and the catch below
                        // reports that as a connection failure.
                        var storedHardwareId = this.dataProvider.IxreroDataSet.AppSettings.Single(a => a.Key.Equals("HardwareId")).Value;
                        if (app.HardwareIdDiffers && licence.HardwareIds != null && licence.HardwareIds.Any(h => h.Value.Equals(storedHardwareId))) {
                            // HardwareIds maps a server-side key to a hardware id value. The key,
                            // not the value, is what DeleteHardwareId and the local Remove need.
                            var existingHardwareId = licence.HardwareIds.First(h => h.Value.Equals(storedHardwareId)).Key;
                            var res = await client.DeleteHardwareId(this.teUserId.Text, existingHardwareId);
                            if (res == null) {
                                Log.Error("Failed to delete old hardwareId.");
                                this.lblActivationResultOnline.Content = "Fehler beim Registrieren!";
                                this.lblActivationResultOnline.Foreground = Brushes.Red;
                                return;
                            }

                            // Removing the entry locally keeps the count used by the workstation
                            // limit below in step with the server.
                            licence.HardwareIds.Remove(existingHardwareId);
                        }
                    }
                }

                var hardwareIdExists = licence.HardwareIds != null && licence.HardwareIds.Any(h => h.Value.Equals(app.HardwareId));
                // The limit is enforced only for Eltern and Paedagogen. Example:
                // NumberOfWorkstations 2 with two registered ids, neither equal to this machine,
                // gives 2 >= 2 and blocks. If one of them is this machine, hardwareIdExists skips
                // the block. Other feature sets fall through and register anyway.
                if (licence.HardwareIds != null && licence.HardwareIds.Count >= licence.NumberOfWorkstations && !hardwareIdExists) {
                    if (app.FeatureSet.Type == FeatureSetStore.Eltern.Type || app.FeatureSet.Type == FeatureSetStore.Paedagogen.Type) {
                        Log.ErrorFormat("Maximum numberOfWorkstations {0} already exceeded.", licence.NumberOfWorkstations);
                        this.lblActivationResultOnline.Content = "Fehler beim Registrieren: Maximale Anzahl von Arbeitsplätzen erreicht!";
                        this.lblActivationResultOnline.Foreground = Brushes.Red;
                        return;
                    }
                }

                // Only unknown ids are posted, so re-registering a known machine makes no server
                // change.
                if (!hardwareIdExists) {
                    var hw = await client.PostHardwareId(this.teUserId.Text, app.HardwareId);
                    if (hw == null) {
                        Log.Error("Failed to post hardwareId.");
                        this.lblActivationResultOnline.Content = "Fehler beim Registrieren!";
                        this.lblActivationResultOnline.Foreground = Brushes.Red;
                        return;
                    }
                }

                // The server's expiry date and licence version become the local licence;
                // SaveLicenceData also clears HardwareIdDiffers.
                this.SaveLicenceData(this.teUserId.Text, licence.ValidUntil, licence.LicenceVersion);
            } catch (Exception ex) {
                Log.Error("Failed to register online.", ex);
                this.lblActivationResultOnline.Content = "Fehler beim Registrieren! Bitte prüfen Sie Ihre Internetverbindung.";
                this.lblActivationResultOnline.Foreground = Brushes.Red;
                return;
            }

            // Rebuilt from App, which SaveLicenceData has just updated.
            this.lblVersion.Content = "Ixrero " + app.FeatureSet.Name + " " + app.Version + " - Lizenz gültig bis " + app.ValidUntil.ToString("dd.MM.yyyy");
            Log.Debug("Updated licence: " + this.lblVersion.Content);

            this.lblActivationResultOnline.Content = "Lizenz erfolgreich aktualisiert!";
            this.lblActivationResultOnline.Foreground = Brushes.White;

            // Save and home stay hidden while the new licence is already expired or a mismatch is
            // still flagged, which keeps the user on this page.
            this.btnSave.Visibility = app.LicenceExceeded || app.HardwareIdDiffers ? Visibility.Hidden : Visibility.Visible;
            this.btnHome.Visibility = app.LicenceExceeded || app.HardwareIdDiffers ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// Offline activation. Both fields are validated before returning, so both errors can show
        /// at once. The key is then decrypted and split into version, validUntil and binding parts.
        /// Mode 1 binds the key to this machine's hardware id, mode 2 to the entered user password.
        /// Any exception in decryption, date parsing or SaveLicenceData is reported as an invalid
        /// key.
        /// </summary>
        private void Button_Click_RegisterOffline(object sender, RoutedEventArgs e) {
            var showError = false;

            this.lblActivationResultOffline.Content = string.Empty;

            if (string.IsNullOrEmpty(this.teUserId.Text)) {
                BaseEditHelper.SetValidationError(this.teUserId, new DevExpress.Xpf.Editors.Validation.BaseValidationError("Bitte geben Sie Ihr Benutzer Passwort ein."));
                showError = true;
            } else {
                BaseEditHelper.SetValidationError(this.teUserId, null);
            }

            if (string.IsNullOrEmpty(this.teActivationKey.Text)) {
                BaseEditHelper.SetValidationError(this.teActivationKey, new DevExpress.Xpf.Editors.Validation.BaseValidationError("Bitte geben Sie Ihren Freischalt-Code ein."));
                showError = true;
            } else {
                BaseEditHelper.SetValidationError(this.teActivationKey, null);
            }

            if (showError) {
                return;
            }

            var app = Application.Current as App;
            if (app == null) {
                return;
            }

            try {
                Log.DebugFormat("Registering offline with hardwareId {0}", this.teHardwareId.Text);

                // The decrypted text must have exactly three ';'-separated parts: [0] licence
                // version name, [1] expiry date in invariant culture, [2] hardware id or user
                // password.
                var activationKeyTest = IdentificationHelper.Decrypt(this.teActivationKey.Text, "<activation-key-passphrase>");
                var activationKeyParts = activationKeyTest.Split(';');
                if (activationKeyParts.Length != 3) {
                    Log.ErrorFormat("ActivationKey invalid: {0}", this.teActivationKey.Text);
                    this.lblActivationResultOffline.Content = "Freischalt-Code ungültig!";
                    this.lblActivationResultOffline.Foreground = Brushes.Red;
                    return;
                }

                // Mode 1, per-workstation offline: part 2 must equal this machine's hardware id.
                if (this.lbeOnline.SelectedIndex == 1 && !app.HardwareId.Equals(activationKeyParts[2])) {
                    Log.ErrorFormat("ActivationKey invalid: {0}", this.teActivationKey.Text);
                    Log.ErrorFormat("Invalid HardwareId: {0}", activationKeyParts[2]);
                    this.lblActivationResultOffline.Content = "Freischalt-Code nicht für diesen Arbeitsplatz registriert!";
                    this.lblActivationResultOffline.Foreground = Brushes.Red;
                    return;
                }

                // Mode 2, school licence: part 2 must equal the entered user password instead, so
                // the key is not tied to any hardware id.
                if (this.lbeOnline.SelectedIndex == 2 && !this.teUserId.Text.Equals(activationKeyParts[2])) {
                    Log.ErrorFormat("ActivationKey invalid: {0}", this.teActivationKey.Text);
                    Log.Error("Invalid User Password.");
                    this.lblActivationResultOffline.Content = "Freischalt-Code nicht für diesen Arbeitsplatz gültig!";
                    this.lblActivationResultOffline.Foreground = Brushes.Red;
                    return;
                }

                // The date is parsed with the invariant culture, matching how SaveLicenceData
                // stores ValidUntil. A licence version unknown to FeatureSetStore makes Single
                // throw inside SaveLicenceData.
                this.SaveLicenceData(this.teUserId.Text, DateTime.Parse(activationKeyParts[1], CultureInfo.InvariantCulture), activationKeyParts[0]);
            } catch (Exception ex) {
                Log.Error(string.Format("Failed to decrypt ActivationKey: {0}", this.teActivationKey.Text), ex);
                this.lblActivationResultOffline.Content = "Freischalt-Code ungültig!";
                this.lblActivationResultOffline.Foreground = Brushes.Red;
                return;
            }

            this.lblVersion.Content = "Ixrero " + app.FeatureSet.Name + " " + app.Version + " - Lizenz gültig bis " + app.ValidUntil.ToString("dd.MM.yyyy");
            Log.Debug("Updated licence: " + this.lblVersion.Content);

            this.lblActivationResultOffline.Content = "Lizenz erfolgreich aktualisiert!";
            this.lblActivationResultOffline.Foreground = Brushes.White;

            this.btnSave.Visibility = app.LicenceExceeded || app.HardwareIdDiffers ? Visibility.Hidden : Visibility.Visible;
            this.btnHome.Visibility = app.LicenceExceeded || app.HardwareIdDiffers ? Visibility.Hidden : Visibility.Visible;

        }

        /// <summary>
        /// Applies a licence to App and to the AppSettings rows, saves them, then recomputes
        /// LicenceExceeded and clears HardwareIdDiffers. The LicenceVersion and ValidUntil rows
        /// must already exist, because Single throws otherwise; UserId is updated or inserted.
        /// </summary>
        private void SaveLicenceData(string userId, DateTime validUntil, string licenceVersion) {
            var app = Application.Current as App;
            if (app == null) {
                return;
            }

            // Throws unless exactly one FeatureSet has this Name. Because this is the first
            // change, a failure here leaves App and the settings untouched.
            app.FeatureSet = FeatureSetStore.FeatureSets.Single(s => s.Name.Equals(licenceVersion));
            app.ValidUntil = validUntil;

            // set new values of dataset
            this.dataProvider.IxreroDataSet.AppSettings.Single(a => a.Key.Equals("LicenceVersion")).Value = licenceVersion;
            // Written with the invariant culture, so the stored text does not depend on the user's
            // regional settings.
            this.dataProvider.IxreroDataSet.AppSettings.Single(a => a.Key.Equals("ValidUntil")).Value = validUntil.ToString(CultureInfo.InvariantCulture);
            if (this.dataProvider.IxreroDataSet.AppSettings.Any(s => s.Key.Equals("UserId"))) {
                this.dataProvider.IxreroDataSet.AppSettings.Single(s => s.Key.Equals("UserId")).Value = userId;
            } else {
                this.dataProvider.IxreroDataSet.AppSettings.AddAppSettingsRow("UserId", userId);
            }

            // The current hardware id is recorded as a new HardwareId row only when a mismatch was
            // flagged.
            if (app.HardwareIdDiffers) {
                this.dataProvider.IxreroDataSet.AppSettings.AddAppSettingsRow("HardwareId", app.HardwareId);
            }

            // update db
            this.dataProvider.Update();

            // check if licence exceeded
            if (DateTime.Now.Date > app.ValidUntil) {
                // Reached only when today's date is past ValidUntil. If ValidUntil has no time
                // part, a licence valid until day D stays valid all of D and counts as exceeded
                // from D+1.
                MessageBox.Show(Properties.Resources.App_LicenceText, Properties.Resources.App_UnhandledException_Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                Log.Error("Licence exceeded.");
                app.LicenceExceeded = true;
            } else {
                app.LicenceExceeded = false;
            }

            // Cleared only after the database save, so the visibility checks in both activation
            // handlers then depend on LicenceExceeded alone.
            app.HardwareIdDiffers = false;
        }

        /// <summary>
        /// Switches among three modes: 0 is online activation, 1 is offline activation tied to this
        /// hardware id with XML export and import, and 2 is a school licence imported from a file.
        /// Each branch sets the visibility of every control it manages, so the result depends only
        /// on the current index, not on earlier selections.
        /// </summary>
        private void lbeOnline_SelectedIndexChanged(object sender, RoutedEventArgs e) {
            if (this.lbeOnline.SelectedIndex == 0) {
                this.btnRegisterOnline.Visibility = Visibility.Visible;
                this.lblActivationResultOnline.Visibility = Visibility.Visible;

                this.lblHardwareId.Visibility = Visibility.Collapsed;
                this.teHardwareId.Visibility = Visibility.Collapsed;
                this.teHardwareId.Text = "";

                this.lblActivationKey.Visibility = Visibility.Collapsed;
                this.teActivationKey.Visibility = Visibility.Collapsed;

                this.btnRegisterOffline.Visibility = Visibility.Collapsed;
                this.lblActivationResultOffline.Visibility = Visibility.Collapsed;

                this.btnExport.Visibility = Visibility.Collapsed;
                this.btnImport.Visibility = Visibility.Collapsed;
                this.lblSchoolLicence.Visibility = Visibility.Collapsed;
                this.btnSchoolLicence.Visibility = Visibility.Collapsed;

                return;
            }

            if (this.lbeOnline.SelectedIndex == 1) {
                this.btnRegisterOnline.Visibility = Visibility.Collapsed;
                this.lblActivationResultOnline.Visibility = Visibility.Collapsed;

                this.lblHardwareId.Visibility = Visibility.Visible;
                this.teHardwareId.Visibility = Visibility.Visible;
                // Mode 1 shows this machine's hardware id, which Export writes and Import matches
                // against.
                this.teHardwareId.Text = (Application.Current as App)?.HardwareId;

                this.lblActivationKey.Visibility = Visibility.Visible;
                this.teActivationKey.Visibility = Visibility.Visible;

                this.btnRegisterOffline.Visibility = Visibility.Visible;
                this.lblActivationResultOffline.Visibility = Visibility.Visible;

                this.btnExport.Visibility = Visibility.Visible;
                this.btnImport.Visibility = Visibility.Visible;
                this.lblSchoolLicence.Visibility = Visibility.Collapsed;
                this.btnSchoolLicence.Visibility = Visibility.Collapsed;

                return;
            }

            if (this.lbeOnline.SelectedIndex == 2) {
                this.btnRegisterOnline.Visibility = Visibility.Collapsed;
                this.lblActivationResultOnline.Visibility = Visibility.Collapsed;

                this.lblHardwareId.Visibility = Visibility.Collapsed;
                // Mode 2 keeps the text box visible but unlabelled and empty;
                // Button_Click_SchoolLicence fills it with the chosen file name.
                this.teHardwareId.Visibility = Visibility.Visible;
                this.teHardwareId.Text = "";

                this.lblActivationKey.Visibility = Visibility.Visible;
                this.teActivationKey.Visibility = Visibility.Visible;

                this.btnRegisterOffline.Visibility = Visibility.Visible;
                this.lblActivationResultOffline.Visibility = Visibility.Visible;

                this.btnExport.Visibility = Visibility.Collapsed;
                this.btnImport.Visibility = Visibility.Collapsed;
                this.lblSchoolLicence.Visibility = Visibility.Visible;
                this.btnSchoolLicence.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Reads an XML file of Activation entries under the first Activations element. It takes
        /// the ActivationKey of the entry whose HardwareId equals the shown hardware id, and if
        /// several match, the last non-empty key wins. No match leaves the key field unchanged and
        /// shows a warning; load or parse errors show the import error.
        /// </summary>
        private void Button_Click_Import(object sender, RoutedEventArgs e) {
            var dialog = new Microsoft.Win32.OpenFileDialog {
                DefaultExt = ".xml",
                Filter = "XML|*.xml",
                Title = Properties.Resources.LicencePage_ImportActivationKey_Caption,
                FileName = "Ixrero_Offline_Lizenz"
            };

            var result = dialog.ShowDialog();
            if (result.HasValue && result.Value) {
                try {
                    Log.Debug("Importing ActivationKey from " + dialog.FileName);

                    if (!File.Exists(dialog.FileName)) {
                        Log.Warn("File not found.");
                        MessageBox.Show(Properties.Resources.LicencePage_Exception_Import, "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

                    var doc = new XmlDocument();
                    doc.Load(dialog.FileName);
                    var elementList = doc.GetElementsByTagName("Activations");
                    var rootElement = elementList.Count > 0 ? elementList[0] as XmlElement : null;

                    var activationKey = string.Empty;
                    if (rootElement != null) {
                        var activations = rootElement.GetElementsByTagName("Activation");
                        for (var i = 0; i < activations.Count; i++) {
                            var activation = activations[i] as XmlElement;
                            if (activation != null && activation.HasAttribute("HardwareId") && activation.HasAttribute("ActivationKey")) {
                                var attr1 = activation.Attributes["HardwareId"];
                                if (!string.IsNullOrEmpty(attr1.Value) && attr1.Value.Equals(this.teHardwareId.Text)) {
                                    var attr2 = activation.Attributes["ActivationKey"];
                                    if (!string.IsNullOrEmpty(attr2.Value)) {
                                        activationKey = attr2.Value;
                                    }
                                }
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(activationKey)) {
                        Log.Warn("No ActivationKey found at Import.");
                        MessageBox.Show(Properties.Resources.LicencePage_Warning_Import, "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    } else {
                        this.teActivationKey.Text = activationKey;
                        Log.Debug("ActivationKey imported.");
                    }
                } catch (Exception ex) {
                    Log.Error("Error at ActivationKey Import.", ex);
                    MessageBox.Show(Properties.Resources.LicencePage_Exception_Import, "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        /// <summary>
        /// Records this machine's hardware id in an XML exchange file. An existing file is loaded
        /// and extended rather than replaced, which is why the overwrite prompt is off. A new
        /// Activation entry with only a HardwareId attribute is added unless one for this id
        /// exists, so repeated exports don't duplicate it. Exceptions here are not caught.
        /// </summary>
        private void Button_Click_Export(object sender, RoutedEventArgs e) {
            var dialog = new Microsoft.Win32.SaveFileDialog {
                Filter = "XML|*.xml",
                Title = Properties.Resources.LicencePage_ExportHardwareId_Caption,
                FileName = "Ixrero_Offline_Lizenz",
                OverwritePrompt = false
            };

            var result = dialog.ShowDialog();
            if (result.HasValue && result.Value && !string.IsNullOrEmpty(dialog.FileName)) {
                Log.Debug("Exporting HardwareId to " + dialog.FileName);

                var fileExists = File.Exists(dialog.FileName);
                var doc = new XmlDocument();
                XmlElement rootElement = null;
                if (fileExists) {
                    doc.Load(dialog.FileName);
                    var elementList = doc.GetElementsByTagName("Activations");
                    rootElement = elementList.Count > 0 ? elementList[0] as XmlElement : null;
                }

                if (rootElement == null) {
                    rootElement = doc.CreateElement("Activations");
                    doc.AppendChild(rootElement);
                }

                // add activation for hardwareId
                XmlElement activationElement = null;
                var activations = rootElement.GetElementsByTagName("Activation");
                for (var i = 0; i < activations.Count; i++) {
                    var activation = activations[i] as XmlElement;
                    if (activation != null && activation.HasAttribute("HardwareId")) {
                        var attr = activation.Attributes["HardwareId"];
                        if (!string.IsNullOrEmpty(attr.Value) && attr.Value.Equals(this.teHardwareId.Text)) {
                            activationElement = activation;
                        }
                    }
                }

                if (activationElement == null) {
                    activationElement = doc.CreateElement("Activation");

                    var hardwareIdAttr = doc.CreateAttribute("HardwareId");
                    hardwareIdAttr.Value = this.teHardwareId.Text;
                    activationElement.Attributes.Append(hardwareIdAttr);

                    rootElement.AppendChild(activationElement);
                }

                // save
                doc.Save(dialog.FileName);
                Log.Debug("HardwareId exported.");
            }
        }

        /// <summary>
        /// After confirmation, copies the whole folder tree under the ApplicationData folder's
        /// melveno\Ixrero into a timestamped sibling folder and zips that copy to the chosen file.
        /// The copy lies beside the log folder, not inside it, so the recursive enumeration never
        /// picks up its own output.
        /// </summary>
        private void Button_Click_SendLogs(object sender, RoutedEventArgs e) {
            if (MessageBox.Show(Properties.Resources.LicencePage_SendLogs_Text, Properties.Resources.LicencePage_SendLogs_Caption, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) != MessageBoxResult.OK) {
                return;
            }

            var dialog = new Microsoft.Win32.SaveFileDialog {
                Filter = "ZIP|*.zip",
                Title = Properties.Resources.LicencePage_SendLogs_Caption,
                FileName = "Ixrero_ProgrammInfo"
            };

            var result = dialog.ShowDialog();
            if (result.HasValue && result.Value && !string.IsNullOrEmpty(dialog.FileName)) {
                // ZipFile.CreateFromDirectory throws if the target file exists, so an old file is
                // removed first.
                if (File.Exists(dialog.FileName)) {
                    File.Delete(dialog.FileName);
                }

                var sourcePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\melveno";
                var logPath = sourcePath + @"\Ixrero";
                // The stamp has one-second resolution, so runs in different seconds get separate
                // folders. The copy stays on disk after zipping.
                var logFolder = @"\Ixrero_" + DateTime.Now.ToString("yyyy-M-d-HH-mm-ss");
                var path = sourcePath + logFolder;
                if (!Directory.Exists(path)) {
                    Directory.CreateDirectory(path);
                }
                foreach (var dirPath in Directory.GetDirectories(logPath, "*", SearchOption.AllDirectories)) {
                    // Replacing the source root with the copy root maps each path to the same
                    // relative place, e.g. ...\Ixrero\sub becomes ...\Ixrero_<stamp>\sub.
                    Directory.CreateDirectory(dirPath.Replace(logPath, path));
                }

                foreach (var newPath in Directory.GetFiles(logPath, "*.*", SearchOption.AllDirectories)) {
                    File.Copy(newPath, newPath.Replace(logPath, path), true);
                }

                // With includeBaseDirectory set to false, the copied contents sit at the zip root.
                ZipFile.CreateFromDirectory(path, dialog.FileName, CompressionLevel.Fastest, false);
            }
        }

        /// <summary>
        /// School-licence import. It takes the ActivationKey of the first Activation element
        /// without matching any hardware id, and puts the file name into the hardware id box.
        /// Button_Click_RegisterOffline then checks the key against the user password.
        /// </summary>
        private void Button_Click_SchoolLicence(object sender, RoutedEventArgs e) {
            var dialog = new Microsoft.Win32.OpenFileDialog {
                DefaultExt = ".xml",
                Filter = "XML|*.xml",
                Title = Properties.Resources.LicencePage_ImportActivationKey_Caption,
                FileName = "Ixrero_Offline_Lizenz"
            };

            var result = dialog.ShowDialog();
            if (result.HasValue && result.Value) {
                try {
                    Log.Debug("Importing ActivationKey from " + dialog.FileName);

                    if (!File.Exists(dialog.FileName)) {
                        Log.Warn("File not found.");
                        MessageBox.Show(Properties.Resources.LicencePage_Exception_Import, "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

                    var doc = new XmlDocument();
                    doc.Load(dialog.FileName);
                    this.teHardwareId.Text = dialog.FileName;
                    var elementList = doc.GetElementsByTagName("Activations");
                    var rootElement = elementList.Count > 0 ? elementList[0] as XmlElement : null;

                    var activationKey = string.Empty;
                    if (rootElement != null) {
                        // The XmlNodeList indexer yields null when no Activation element exists,
                        // and that case ends in the no-key warning.
                        var activation = rootElement.GetElementsByTagName("Activation")[0] as XmlElement;
                        if (activation != null && activation.HasAttribute("ActivationKey")) {
                            var attr = activation.Attributes["ActivationKey"];
                            if (!string.IsNullOrEmpty(attr.Value)) {
                                activationKey = attr.Value;
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(activationKey)) {
                        Log.Warn("No ActivationKey found at Import.");
                        MessageBox.Show(Properties.Resources.LicencePage_Warning_Import, "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    } else {
                        this.teActivationKey.Text = activationKey;
                        Log.Debug("ActivationKey imported.");
                    }
                } catch (Exception ex) {
                    Log.Error("Error at ActivationKey Import.", ex);
                    MessageBox.Show(Properties.Resources.LicencePage_Exception_Import, "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        /// <summary>
        /// Lets the user pick another .sqlite file. The choice is saved as a custom connection
        /// string in the user settings and shown in the label, and a message then asks for a
        /// restart.
        /// </summary>
        private void Button_Click_ChangeDbLocation(object sender, RoutedEventArgs e) {
            var defaultLocation = this.lblDbLocation.Content.ToString();
            // The dialog starts in the current database's folder: |DataDirectory| is expanded and
            // everything from the last backslash on is cut. Example:
            // "|DataDirectory|\Ixrero.sqlite" with data directory C:\Data becomes C:\Data. With no
            // backslash, LastIndexOf returns -1 and Remove throws.
            defaultLocation = defaultLocation.Replace("|DataDirectory|", AppDomain.CurrentDomain.GetData("DataDirectory").ToString());
            defaultLocation = defaultLocation.Remove(defaultLocation.LastIndexOf('\\'));
            var dialog = new Microsoft.Win32.OpenFileDialog {
                DefaultExt = ".sqlite",
                Filter = "DB Files|*.sqlite",
                Title = Properties.Resources.LicencePage_ImportActivationKey_Caption,
                FileName = "Ixrero",
                InitialDirectory = defaultLocation
            };

            var result = dialog.ShowDialog();
            if (result.HasValue && result.Value) {
                Log.Debug("Set DB Location to " + dialog.FileName);

                if (!File.Exists(dialog.FileName)) {
                    Log.Warn("File not found.");
                    MessageBox.Show(Properties.Resources.LicencePage_Exception_CustomDbLocation, "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // Stored with the "data source=" prefix, which LicencePage_Loaded strips again by
                // removing 12 characters.
                Properties.Settings.Default.CustomDbLocation = "data source=" + dialog.FileName;
                Properties.Settings.Default.Save();

                this.lblDbLocation.Content = dialog.FileName;

                MessageBox.Show(Properties.Resources.LicencePage_Warning_CustomDbLocation, "Neustart erforderlich", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

    }
}
