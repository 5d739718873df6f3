/*
 * Edits four groups of letters (clusters, vocals, consonants and syllables), shown as clickable
 * labels in four flow layouts and stored together as one app-setting string. On load, the page
 * reads that setting, creating it from the practice default if absent, and fills the layouts.
 * Clicking or adding a label marks it and loads its text into the editor, and every editor change
 * is written back into the marked label. Save joins the four groups back into the setting, writes
 * it through the data provider and navigates back, while Back and Main Menu reject pending changes
 * in the Child table.
 */
using Ixrero.Lesen.Data;
using Ixrero.Lesen.Utils;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Ixrero.Lesen.Views.CombinationPractice
{
    /// <summary>
    /// Interaktionslogik für CombinationSettingPage.xaml
    /// </summary>
    public partial class CombinationSettingPage : Page
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CombinationSettingPage));

        private readonly DataProviderSQLite dataProvider;
        /// <summary>
        /// The label currently edited through teLetter; null when no label is marked, in which case
        /// editor changes go nowhere.
        /// </summary>
        private Label markedLetter;

        /// <summary>
        /// Set on load and applied to each label AddLetter creates afterwards, so labels made
        /// before Loaded would lack them.
        /// </summary>
        private FontFamily fontFamily;
        private int fontSize;

        public CombinationSettingPage()
        {
            this.InitializeComponent();
            dataProvider = DataProviderSQLite.GetInstance();

            Loaded += CombinationSettingPage_Loaded;
        }

        void CombinationSettingPage_Loaded(object sender, RoutedEventArgs e)
        {
            Log.Debug("CombinationSettingPage loaded.");
            var activeFontFamily = Ixrero.Lesen.Properties.Settings.Default.FontFamily;
            // Uses the configured font unless it is empty or the literal "Standardschrift", in
            // which case the font embedded in the application's resources is loaded.
            this.fontFamily = !string.IsNullOrEmpty(activeFontFamily) && !activeFontFamily.Equals("Standardschrift") ? new FontFamily(activeFontFamily) : new FontFamily(new Uri("pack://application:,,,/"), "/Ixrero.Lesen;component/Data/#AaBbCc");
            // Labels use a fifth of the configured size by integer division, so 100 gives 20 and
            // 52 gives 10.
            fontSize = Ixrero.Lesen.Properties.Settings.Default.FontSize / 5;

            SetLetters();
        }

        private void Button_Click_MainMenu(object sender, RoutedEventArgs e)
        {
            // Discards uncommitted edits in the Child table before leaving; the letter setting
            // itself changes only on Save.
            dataProvider.IxreroDataSet.Child.RejectChanges();
            if (NavigationService != null)
            {
                NavigationService.Navigate(new MainMenuPage());
            }
        }
        private void Button_Click_Back(object sender, RoutedEventArgs e)
        {
            dataProvider.IxreroDataSet.Child.RejectChanges();
            if (NavigationService != null)
            {
                NavigationService.GoBack();
            }
        }

        private void Button_Click_Save(object sender, RoutedEventArgs e)
        {
            Log.Debug("Save Letters: Start saving");

            // Labels left empty, such as ones added but never typed into, are dropped so they do
            // not become empty entries.
            var clusters = flcClusters.Children.OfType<Label>().Select(l => l.Content as string).Where(letter => !string.IsNullOrEmpty(letter)).ToList();
            var vocals = flcVocals.Children.OfType<Label>().Select(l => l.Content as string).Where(letter => !string.IsNullOrEmpty(letter)).ToList();
            var consonants = flcConsonants.Children.OfType<Label>().Select(l => l.Content as string).Where(letter => !string.IsNullOrEmpty(letter)).ToList();
            var syllables = flcSyllables.Children.OfType<Label>().Select(l => l.Content as string).Where(letter => !string.IsNullOrEmpty(letter)).ToList();
            // Groups are separated by ';' and letters within a group by ','. For example, clusters
            // "sch,st" and vocals "a,e" with the other groups empty give "sch,st;a,e;;".
            // SetLetters reads the groups back by position, so this order must match its order.
            var settingString = string.Join(";", string.Join(",", clusters), string.Join(",", vocals), string.Join(",", consonants), string.Join(",", syllables));

            // Updates the existing row or adds a new one; Single throws if the key occurs more
            // than once.
            if (dataProvider.IxreroDataSet.AppSettings.Any(s => s.Key.Equals("CombinedLetterString")))
            {
                dataProvider.IxreroDataSet.AppSettings.Single(s => s.Key.Equals("CombinedLetterString")).Value = settingString;
            }
            else
            {
                dataProvider.IxreroDataSet.AppSettings.AddAppSettingsRow("CombinedLetterString", settingString);
            }

            dataProvider.Update();
            Log.Debug("Save Letters: Finished");

            if (NavigationService != null)
            {
                NavigationService.GoBack();
            }
        }

        private void Letter_Click(object sender, MouseButtonEventArgs e)
        {
            var letter = sender as Label;
            if (letter != null)
            {
                MarkLetter(letter);
            }
        }

        private void Button_Click_AddCluster(object sender, RoutedEventArgs e)
        {
            AddLetterButton(flcClusters);
        }

        private void Button_Click_AddConsonant(object sender, RoutedEventArgs e)
        {
            AddLetterButton(flcConsonants);
        }

        private void Button_Click_AddVocal(object sender, RoutedEventArgs e)
        {
            AddLetterButton(flcVocals);
        }

        private void Button_Click_AddSyllable(object sender, RoutedEventArgs e)
        {
            AddLetterButton(flcSyllables);
        }

        /// <summary>
        /// A new label starts empty and is marked at once, so the user can type its text straight
        /// into the editor.
        /// </summary>
        private void AddLetterButton(DevExpress.Xpf.LayoutControl.FlowLayoutControl control)
        {
            var letter = AddLetter(string.Empty, control);
            MarkLetter(letter);
            teLetter.IsReadOnly = false;
            teLetter.Focus();
        }

        private void teLetter_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return adds another empty label to the same group as the marked one, letting several
            // letters be entered in a row without the add buttons.
            if (e.Key == Key.Return && markedLetter != null)
            {
                var active = markedLetter.Parent as DevExpress.Xpf.LayoutControl.FlowLayoutControl;
                if (active != null)
                {
                    var newLetter = AddLetter(string.Empty, active);
                    MarkLetter(newLetter);
                    teLetter.IsReadOnly = false;
                    teLetter.Focus();
                }
            }
        }

        private void Button_Click_DeleteLetter(object sender, RoutedEventArgs e)
        {
            if (markedLetter != null)
            {
                var active = markedLetter.Parent as DevExpress.Xpf.LayoutControl.FlowLayoutControl;
                if (active != null)
                {
                    active.Children.Remove(markedLetter);
                }
            }

            // Clears the editor and makes it read-only whether or not a label was removed, so
            // later edits cannot reach the deleted label.
            NoLetterMarked();
        }

        private void teLetter_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (markedLetter != null)
            {
                // Keeping the label content in step with the editor is what makes Save see the
                // typed text, since Save reads label contents, not the editor.
                markedLetter.Content = teLetter.Text;
            }
        }

        /// <summary>
        /// Highlights the given label and resets the previously marked one to white, so at most one
        /// label is highlighted at a time.
        /// </summary>
        private void MarkLetter(Label letter)
        {
            letter.Background = new SolidColorBrush
            {
                Color = Color.FromArgb(255, 220, 23, 70)
            };

            if (this.markedLetter != null && this.markedLetter != letter)
            {
                this.markedLetter.Background = new SolidColorBrush
                {
                    Color = Color.FromArgb(255, 255, 255, 255)
                };
            }

            this.markedLetter = letter;
            teLetter.Text = letter.Content as string;
            teLetter.IsReadOnly = false;
            teLetter.Focus();
        }

        private void NoLetterMarked()
        {
            teLetter.Text = string.Empty;
            teLetter.IsReadOnly = true;
            markedLetter = null;
        }

        /// <summary>
        /// Builds a fixed-size bordered label with the page's font, wires its click to marking, and
        /// appends it to the given group.
        /// </summary>
        private Label AddLetter(string content, DevExpress.Xpf.LayoutControl.FlowLayoutControl control)
        {
            var letter = new Label
            {
                Height = 30,
                Width = 50,
                Content = content,
                Background = new SolidColorBrush
                {
                    Color = Color.FromArgb(255, 255, 255, 255)
                },
                BorderBrush = new SolidColorBrush
                {
                    Color = Color.FromArgb(255, 0, 0, 0)
                },
                BorderThickness = new Thickness(1),
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                FontSize = fontSize,
                FontFamily = fontFamily,
                Cursor = Cursors.Hand
            };
            letter.MouseLeftButtonDown += Letter_Click;

            control.Children.Add(letter);
            return letter;
        }

        private void SetLetters()
        {
            // Clearing first keeps the labels from doubling if Loaded runs again.
            flcClusters.Children.Clear();
            flcVocals.Children.Clear();
            flcConsonants.Children.Clear();
            flcSyllables.Children.Clear();

            // First is valid because GetAppSettingIfExists returns at least one value: the stored
            // one, or the default it has just saved.
            var combinedLetters = DataSetHelper.GetAppSettingIfExists("CombinedLetterString", AppSettings.GetInstance().Settings.PracticeSettings.CombinedLetterString, dataProvider).First();
            // Expects at least four ';'-separated groups, otherwise the indexing below throws. An
            // empty group splits into one empty string and so shows as one empty label.
            var letters = combinedLetters.Split(';').ToList();
            var clusters = letters[0].Split(',').ToList();
            var vocals = letters[1].Split(',').ToList();
            var consonants = letters[2].Split(',').ToList();
            var syllables = letters[3].Split(',').ToList();

            foreach (var letter in clusters)
            {
                AddLetter(letter, flcClusters);
            }

            foreach (var letter in vocals)
            {
                AddLetter(letter, flcVocals);
            }

            foreach (var letter in consonants)
            {
                AddLetter(letter, flcConsonants);
            }

            foreach (var letter in syllables)
            {
                AddLetter(letter, flcSyllables);
            }
        }

    }
}
