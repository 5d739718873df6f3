/*
 * Lets the user choose which letters from four groups (clusters, vocals, consonants, syllables)
 * the current child practises in the combination practice. SetLetters builds one clickable label
 * per entry of a ';'-and-','-separated setting, and every label starts in the selected red. The
 * Loaded handler then toggles off each label that is missing from the child's stored
 * CombinationPracticeLetters. A label's selection is held only in its background colour: a red
 * channel of 220 means selected. Saving reads those colours back into the same string format on
 * the child row and persists it, while leaving through the menu or back button discards unsaved
 * edits to Child rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpf.Editors.Helpers;
using Ixrero.Lesen.Data;
using Ixrero.Lesen.Properties;
using Ixrero.Lesen.Utils;
using log4net;
using System.Windows;
using Brushes = System.Windows.Media.Brushes;
using System.Windows.Controls;
using System.Windows.Input;
using NavigationService = System.Windows.Navigation.NavigationService;

namespace Ixrero.Lesen.Views.CombinationPractice
{
    public partial class CombinationConfigurationPage
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CombinationConfigurationPage));

        /// <summary>
        /// Child whose letter selection is shown and edited; it must be set before the page loads,
        /// because the Loaded handler dereferences it.
        /// </summary>
        public Data.SQLiteDataSet.ChildRow Child { get; set; }
        
        private readonly DataProviderSQLite dataProvider;

        /// <summary>
        /// Font for the letter labels, resolved in the Loaded handler before SetLetters runs so
        /// that AddLetter can apply it.
        /// </summary>
        private System.Windows.Media.FontFamily fontFamily;
        private int fontSize;

        public CombinationConfigurationPage()
        {
            InitializeComponent();

            dataProvider = DataProviderSQLite.GetInstance();
            Loaded += CombinationConfigurationPage_Loaded;
        }

        private void CombinationConfigurationPage_Loaded(object sender, RoutedEventArgs e)
        {
            Log.Debug("CombinationConfigurationPage loaded.");

            string settingsFontFamily = Settings.Default.FontFamily;
            // An empty setting or the value "Standardschrift" selects the font embedded in the
            // application's resources instead of a system font name.
            fontFamily = string.IsNullOrEmpty(settingsFontFamily) || settingsFontFamily.Equals("Standardschrift")
                ? new System.Windows.Media.FontFamily(new Uri("pack://application:,,,/"), "/Ixrero.Lesen;component/Data/#AaBbCc")
                : new System.Windows.Media.FontFamily(settingsFontFamily);
            // Integer division scales the stored size down; for example, a setting of 100 gives 20
            // and a setting of 24 gives 4.
            fontSize = Settings.Default.FontSize / 5;
            lblSubTitle.Content = Utils.DataSetHelper.GetFullName(this.Child);
            // The labels must exist before the stored selection below can toggle them.
            SetLetters();

            // Without stored letters, every label stays in its initial selected state. The stored
            // string holds four ';'-separated groups in the same order as the setting, and each
            // group is a ','-list.
            if (!Child.IsCombinationPracticeLettersNull())
            {
                var combinationPracticeLetters = Child.CombinationPracticeLetters.Split(';').ToList();

                var clusters = combinationPracticeLetters[0].Split(',').ToList();
                // Labels start selected, so toggling exactly the ones absent from the stored list
                // leaves only the stored letters selected; for example, stored "a,e" over labels
                // a, e and i turns only i white.
                flcClusters.Children.OfType<Label>().Where(label => !clusters.Contains(label.Content as string)).ForEach(MarkLetter);

                var vocals = combinationPracticeLetters[1].Split(',').ToList();
                flcVocals.Children.OfType<Label>().Where(label => !vocals.Contains(label.Content as string)).ForEach(MarkLetter);

                var consonants = combinationPracticeLetters[2].Split(',').ToList();
                flcConsonants.Children.OfType<Label>().Where(label => !consonants.Contains(label.Content as string)).ForEach(MarkLetter);

                var syllables = combinationPracticeLetters[3].Split(',').ToList();
                flcSyllables.Children.OfType<Label>().Where(label => !syllables.Contains(label.Content as string)).ForEach(MarkLetter);
            }
        }

        private void Button_Click_MainMenu(object sender, RoutedEventArgs e)
        {
            // DataTable.RejectChanges discards uncommitted edits on every Child row, not only this
            // child's, before the page is left without saving.
            dataProvider.IxreroDataSet.Child.RejectChanges();
            if (this.NavigationService != null)
                this.NavigationService.Navigate(new MainMenuPage());
        }

        private void Button_Click_Back(object sender, RoutedEventArgs e)
        {
            dataProvider.IxreroDataSet.Child.RejectChanges();
            if (NavigationService != null)
                NavigationService.GoBack();
        }

        private void Button_Click_Save(object sender, RoutedEventArgs e)
        {
            Log.Debug("Save Letters: Start saving");
            // A label counts as selected when its background's red channel is 220, the red set by
            // AddLetter and MarkLetter; white has 255. Empty entries, such as those produced by
            // doubled commas in the setting, are dropped.
            var selectedClusters = flcClusters.Children.OfType<Label>().Where(label => label.Background.ToSolidColorBrush().Color.R == 220).Select(l => l.Content as string).Where(letter => !string.IsNullOrEmpty(letter)).ToList();
            var selectedVocals = flcVocals.Children.OfType<Label>().Where(label => label.Background.ToSolidColorBrush().Color.R == 220).Select(l => l.Content as string).Where(letter => !string.IsNullOrEmpty(letter)).ToList();
            var selectedConsonants = flcConsonants.Children.OfType<Label>().Where(label => label.Background.ToSolidColorBrush().Color.R == 220).Select(l => l.Content as string).Where(letter => !string.IsNullOrEmpty(letter)).ToList();
            var selectedSyllables = flcSyllables.Children.OfType<Label>().Where(label => label.Background.ToSolidColorBrush().Color.R == 220).Select(l => l.Content as string).Where(letter => !string.IsNullOrEmpty(letter)).ToList();
            
            // Each of the four groups needs at least one selection; otherwise an error is shown
            // and nothing is written.
            if (selectedClusters.Count == 0 || selectedVocals.Count == 0 || selectedConsonants.Count == 0 || selectedSyllables.Count == 0)
            {
                MessageBox.Show(Properties.Resources.CombinationConfigurationPage_NoField, Properties.Resources.FibelConfigurationPage_Error_Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Rebuilds the format read on load; for example, clusters {sch} and vocals {a,e} give
            // "sch;a,e;...", so the next load restores this selection.
            Child.CombinationPracticeLetters =
                string.Join(";", new List<string>
                {
                    string.Join(",", selectedClusters),
                    string.Join(",", selectedVocals),
                    string.Join(",", selectedConsonants),
                    string.Join(",", selectedSyllables)
                });
            // Persists the changed child row through the shared provider before returning to the
            // previous page.
            this.dataProvider.Update();

            Log.Debug("Save Letters: Finished");

            if (NavigationService != null) 
                NavigationService.GoBack();
        }

        private void Letter_Click(object sender, MouseButtonEventArgs e)
        {
            var letter = sender as Label;
            if (letter != null)
                MarkLetter(letter);
        }

        /// <summary>
        /// Toggles between selected (red 220,23,70) and unselected (white). The check looks only at
        /// the red channel, so any brush with red 220 is treated as selected.
        /// </summary>
        private void MarkLetter(Label letter)
        {
            letter.Background = letter.Background.ToSolidColorBrush().Color.R != 220 ? new System.Windows.Media.SolidColorBrush { Color = System.Windows.Media.Color.FromArgb(255, 220, 23, 70) } : new System.Windows.Media.SolidColorBrush { Color = System.Windows.Media.Color.FromArgb(255, 255, 255, 255) };
        }

        private void AddLetter(string content, System.Windows.Controls.Panel control)
        {
            // New labels start selected, and the Loaded handler deselects those not stored for the
            // child.
            var l = new Label
            {
                Height = 30,
                Width = 50,
                Content = content,
                Background = new System.Windows.Media.SolidColorBrush { Color = System.Windows.Media.Color.FromArgb(255, 220, 23, 70) },
                BorderBrush = new System.Windows.Media.SolidColorBrush { Color = System.Windows.Media.Color.FromArgb(255, 0, 0, 0) },
                BorderThickness = new Thickness(1),
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                FontSize = fontSize,
                FontFamily = fontFamily,
                Cursor = Cursors.Hand
            };
            l.MouseLeftButtonDown += Letter_Click;
            control.Children.Add(l);
        }

        private void SetLetters()
        {
            // Clearing first stops labels from doubling up if Loaded fires again.
            this.flcClusters.Children.Clear();
            this.flcVocals.Children.Clear();
            this.flcConsonants.Children.Clear();
            this.flcSyllables.Children.Clear();

            // Looks up the "CombinedLetterString" app setting, passing the practice settings'
            // value as well, and uses the first result. Its four ';'-groups are read in the order
            // clusters, vocals, consonants, syllables.
            var combinedLetterString = Utils.DataSetHelper.GetAppSettingIfExists("CombinedLetterString", AppSettings.GetInstance().Settings.PracticeSettings.CombinedLetterString, dataProvider).First();
            var combinedLetters = combinedLetterString.Split(';').ToList();

            var clusters = combinedLetters[0].Split(',').ToList();
            var vocals = combinedLetters[1].Split(',').ToList();
            var consonants = combinedLetters[2].Split(',').ToList();
            var syllables = combinedLetters[3].Split(',').ToList();

            foreach (var l in clusters)
            {
                AddLetter(l, flcClusters);
            }

            foreach (var l in vocals)
            {
                AddLetter(l, flcVocals);
            }

            foreach (var l in consonants)
            {
                AddLetter(l, flcConsonants);
            }

            foreach (var l in syllables)
            {
                AddLetter(l, flcSyllables);
            }
        }
    }
}
