/*
 * Runs a reading drill on a WPF page, which shows up to four labels, each filled with a random
 * entry from one letter group: clusters, vowels, consonants or syllables. On Loaded it reads the
 * groups from the app setting, narrows them to a child's stored selection if one exists, and
 * sizes, places and fills the labels. After that, each Space or Return key, or each click on a
 * label, replaces one label's text through SetNextValue. The drill ends when the minute timer
 * elapses, when the word limit is reached or when the user cancels. At that point
 * OpenPracticeResultPage stores the results in PracticeRow, saves them and navigates to the result
 * page. The public properties are read in Loaded, so they must be set before the page loads.
 */
using Ixrero.Lesen.Data;
using Ixrero.Lesen.Domain;
using Ixrero.Lesen.Utils;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Ixrero.Lesen.Views.CombinationPractice
{
    /// <summary>
    /// Interaction logic for CombinationPracticePage.xaml
    /// </summary>
    public partial class CombinationPracticePage : Page
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// One generator is shared by field choice, entry choice, animation choice and the random
        /// capitalisation.
        /// </summary>
        readonly Random rnd = new Random();

        readonly DataProviderSQLite dataProvider;

        /// <summary>
        /// Created only when ShowAnimation is true, so these stay null otherwise.
        /// </summary>
        List<Image> animations;
        Timer animationTimer;

        /// <summary>
        /// Filled in Loaded; GetLetters hands out these list instances themselves, keyed by a field
        /// name.
        /// </summary>
        List<string> clusters;
        List<string> vocals;
        List<string> consonants;
        List<string> syllables;

        /// <summary>
        /// Holds the visible labels in the order they were added; a key press picks one of them at
        /// random.
        /// </summary>
        List<Label> fields;
        /// <summary>
        /// Counts replacements only; the values shown when the page loads are not included.
        /// </summary>
        int wordsCount;

        /// <summary>
        /// Created only when PracticeTime is positive.
        /// </summary>
        Timer practiceTimer;

        DateTime startTime;

        public Practice Practice { get; set; }

        public Data.SQLiteDataSet.PracticeRow PracticeRow { get; set; }

        public Data.SQLiteDataSet.ChildRow Child { get; set; }

        /// <summary>
        /// A positive value is minutes until the timer ends the drill, a negative value is a
        /// replacement limit, and zero leaves only the cancel button to end it.
        /// </summary>
        public int PracticeTime { get; set; }

        public bool ShowAnimation { get; set; }

        /// <summary>
        /// True always capitalises the first field, false never does, and null flips a coin for
        /// each new value.
        /// </summary>
        public bool? FirstLetterUpper { get; set; }

        public CombinationPracticePage()
        {
            InitializeComponent();
            dataProvider = DataProviderSQLite.GetInstance();
            wordsCount = 0;
            // All setup waits for Loaded, because the properties are assigned after construction.
            Loaded += CombinationPracticePage_Loaded;
        }

        private void CombinationPracticePage_Loaded(object sender, RoutedEventArgs e)
        {
            Log.Debug("PracticePage loaded.");

            // Kind anzeigen
            this.lblChild.Content = Child != null ? DataSetHelper.GetFullName(Child) : string.Empty;

            // Schriftart
            var fontFamily = Properties.Settings.Default.FontFamily;
            // The name "Standardschrift" keeps the font set in XAML.
            if (!string.IsNullOrEmpty(fontFamily) && !fontFamily.Equals("Standardschrift"))
            {
                // Eigene Schriftart erstellen
                var newFontFamily = new FontFamily(fontFamily);
                this.lblField1.FontFamily = newFontFamily;
                this.lblField2.FontFamily = newFontFamily;
                this.lblField3.FontFamily = newFontFamily;
                this.lblField4.FontFamily = newFontFamily;
            }

            // Schriftgröße
            var fontSize = Properties.Settings.Default.FontSize;
            this.lblField1.FontSize = fontSize;
            this.lblField2.FontSize = fontSize;
            this.lblField3.FontSize = fontSize;
            this.lblField4.FontSize = fontSize;

            // zeichenfolgen einlesen
            var combinedLetters = DataSetHelper.GetAppSettingIfExists("CombinedLetterString", AppSettings.GetInstance().Settings.PracticeSettings.CombinedLetterString, dataProvider).First().Split(';').ToList();
            // The setting has four ';'-separated parts in the order clusters, vowels, consonants,
            // syllables, each a ','-separated list. Fewer than four parts throws here. Empty
            // entries, such as from a trailing comma, are dropped.
            var settingClusters = combinedLetters[0].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // Index 1 holds the vowel list that GetLetters serves under the name "Vocals".
            var settingVocals = combinedLetters[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var settingConsonants = combinedLetters[2].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var settingSyllables = combinedLetters[3].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            // A child's stored string must also have four ';'-separated parts. Each child entry is
            // kept only if the matching setting list contains it, so a child can narrow a group
            // but cannot add to it. An empty child part leaves an empty list.
            if (Child != null && !Child.IsCombinationPracticeLettersNull() && !string.IsNullOrEmpty(Child.CombinationPracticeLetters))
            {
                // Zeichenfolgen dieses Kindes aus der DB lesen:
                var childLetters = Child.CombinationPracticeLetters.Split(';').ToList();

                clusters = childLetters[0].Split(',').ToList();
                clusters.RemoveAll(l => !settingClusters.Contains(l));

                vocals = childLetters[1].Split(',').ToList();
                vocals.RemoveAll(l => !settingVocals.Contains(l));

                consonants = childLetters[2].Split(',').ToList();
                consonants.RemoveAll(l => !settingConsonants.Contains(l));

                syllables = childLetters[3].Split(',').ToList();
                syllables.RemoveAll(l => !settingSyllables.Contains(l));
            }
            else
            {
                // Without a child selection, the setting lists are used as they are.
                clusters = settingClusters;
                vocals = settingVocals;
                consonants = settingConsonants;
                syllables = settingSyllables;
            }

            fields = new List<Label>();

            // Widths are measured only after the lists are set, because GetTextWidth reads them.
            // The chained assignment also fixes each label's Width to its widest possible entry.
            var field1Width = this.lblField1.Width = this.GetTextWidth(this.lblField1);
            var field2Width = this.lblField2.Width = this.GetTextWidth(this.lblField2);
            var field3Width = this.lblField3.Width = this.GetTextWidth(this.lblField3);
            var field4Width = this.lblField4.Width = this.GetTextWidth(this.lblField4);

            // lblField2 is always shown, whatever NumberOfFields is.
            this.SetFieldValue(this.lblField2, Practice.Field2);
            this.fields.Add(lblField2);
            if (Practice.NumberOfFields > 1)
            {
                this.SetFieldValue(this.lblField3, Practice.Field3);
                this.fields.Add(lblField3);

                // With two fields, lblField2 gets a right margin equal to its width and lblField3
                // a left margin equal to its width. The outer labels get offsets too, but they
                // stay collapsed.
                this.lblField1.Margin = new Thickness(0, 160, field2Width * 2 + field1Width, 160);
                this.lblField2.Margin = new Thickness(0, 160, field2Width, 160);
                this.lblField3.Margin = new Thickness(field3Width, 160, 0, 160);
                this.lblField4.Margin = new Thickness(field3Width * 2 + field4Width, 160, 0, 160);

                if (Practice.NumberOfFields > 2)
                {
                    this.SetFieldValue(this.lblField1, Practice.Field1);
                    this.fields.Add(lblField1);
                    // With three fields, lblField2 has no margin and lblField1 and lblField3 are
                    // offset by the sum of their own width and lblField2's width.
                    this.lblField1.Margin = new Thickness(0, 160, field1Width + field2Width, 160);
                    this.lblField2.Margin = new Thickness(0, 160, 0, 160);
                    this.lblField3.Margin = new Thickness(field2Width + field3Width, 160, 0, 160);

                    if (Practice.NumberOfFields > 3)
                    {
                        this.SetFieldValue(this.lblField4, Practice.Field4);
                        this.fields.Add(lblField4);
                        // With four fields, the two-field margins are applied again, now with all
                        // four labels visible.
                        this.lblField1.Margin = new Thickness(0, 160, field2Width * 2 + field1Width, 160);
                        this.lblField2.Margin = new Thickness(0, 160, field2Width, 160);
                        this.lblField3.Margin = new Thickness(field3Width, 160, 0, 160);
                        this.lblField4.Margin = new Thickness(field3Width * 2 + field4Width, 160, 0, 160);
                    }
                }
            }
            else
            {
                // Es wird nur ein Feld angezeigt!
                lblField1.Margin = new Thickness(0, 160, field1Width + field2Width, 160);
                lblField2.Margin = new Thickness(0, 160, 0, 160);
                lblField3.Margin = new Thickness(field2Width + field3Width, 160, 0, 160);
            }
            // Unused labels are collapsed so that their XAML content does not show.
            this.lblField3.Visibility = Practice.NumberOfFields > 1 ? Visibility.Visible : Visibility.Collapsed;
            this.lblField1.Visibility = Practice.NumberOfFields > 2 ? Visibility.Visible : Visibility.Collapsed;
            this.lblField4.Visibility = Practice.NumberOfFields > 3 ? Visibility.Visible : Visibility.Collapsed;

            if (this.ShowAnimation)
            {
                this.animations = new List<Image> { imgAnimation1, imgAnimation2, imgAnimation3, imgAnimation4, imgAnimation5 };
                // The 500 ms timer is not started here; SetNextValue starts it after each
                // replacement.
                this.animationTimer = new Timer(500);
                this.animationTimer.Elapsed += animationTimer_Elapsed;
            }

            if (this.PracticeTime > 0)
            {
                // Minutes are turned into milliseconds, so 5 gives 300000.
                this.practiceTimer = new Timer(this.PracticeTime * 60 * 1000);
                this.practiceTimer.Elapsed += practiceTimer_Elapsed;
                this.practiceTimer.Start();
            }

            // Timing starts only after setup, so measured durations exclude the time spent
            // loading.
            this.startTime = DateTime.Now;

            // Focus lets the page's PreviewKeyDown receive Space and Return.
            this.Focus();
        }

        /// <summary>
        /// practiceTime is in seconds. The row is updated and saved only when PracticeRow is set,
        /// but the result page opens either way.
        /// </summary>
        private void OpenPracticeResultPage(int practiceTime)
        {
            if (this.PracticeRow != null)
            {
                this.PracticeRow.WordCount = wordsCount;
                this.PracticeRow.PracticeTime = practiceTime;
                // The text is taken from Configurations, indexed by Config.
                this.PracticeRow.Configuration = Practice.Configurations[Practice.Config];
                var joindLetters = string.Join(",", clusters);
                // With a child selection, the joined clusters are stored, cut to 100 characters: a
                // 150-character join keeps its first 100. Without one, the fixed text "Alle
                // Cluster" is stored.
                this.PracticeRow.LetterCount = Child != null && !Child.IsCombinationPracticeLettersNull() ? joindLetters.Length <= 100 ? joindLetters : joindLetters.Substring(0, 100) : "Alle Cluster";

                this.dataProvider.Update();
            }
            var nextPage = new PracticeResultPage
            {
                Child = Child,
                ShowAnimation = this.ShowAnimation,
                FirstLetterUpper = FirstLetterUpper,
                Practice = Practice,
                FullPracticeTime = this.PracticeTime,
                PracticeRow = PracticeRow,
                Type = Domain.PageType.CombinationPractice,
                ElapsedPracticeTime = practiceTime,
                WordCount = wordsCount
            };
            // Navigation happens only when the page is hosted by a navigation service.
            if (NavigationService != null)
            {
                NavigationService.Navigate(nextPage);
            }
        }

        /// <summary>
        /// Replaces one label's text and counts it. With animation on, the giraffe ends hidden and
        /// one random image is shown; the restarted timer reverses this 500 ms later.
        /// </summary>
        private void SetNextValue(Label field)
        {
            if (ShowAnimation)
            {
                this.animationTimer.Stop();

                imgGiraffe.Visibility = Visibility.Visible;
                animations.ForEach(a => a.Visibility = Visibility.Collapsed);
                animations[rnd.Next(animations.Count)].Visibility = Visibility.Visible;
                imgGiraffe.Visibility = Visibility.Collapsed;

                this.animationTimer.Start();
            }
            this.wordsCount++;
            var fieldName = GetFieldName(field);
            this.SetFieldValue(field, fieldName);
            // Example: PracticeTime -20 ends the practice on the 20th replacement. The values
            // shown at the start are not counted. Only reaching the limit ends it, so a key
            // pressed before the result page shows does not open a second one.
            if (PracticeTime < 0 && this.wordsCount == Math.Abs(PracticeTime))
            {
                this.OpenPracticeResultPage(Convert.ToInt32((DateTime.Now - startTime).TotalSeconds));
            }
        }

        /// <summary>
        /// Picks a random entry of the label's group and tries not to repeat the text the label
        /// already shows. An empty group blanks the label.
        /// </summary>
        private void SetFieldValue(Label field, string fieldName)
        {
            var letters = GetLetters(fieldName);
            if (letters.Count == 0)
            {
                field.Content = string.Empty;
                return;
            }

            // hole zufällig ein anderes Wort als das letzte
            var i = rnd.Next(letters.Count);
            // On a match with the current text, the index moves to a neighbour: index 0 moves up
            // and any other index moves down. The text is lowercased before comparing, so a
            // capitalised first field still matches. Example: entries [a,b,c], i=2 and shown "c"
            // give i=1, so "b" is shown. The loop runs at most Count times, which bounds it when
            // entries are duplicated.
            for (var j = 0; j < letters.Count && field.Content is string && ((string)field.Content).ToLower().Equals(letters[i]); j++)
            {
                if (i == 0)
                {
                    i++;
                }
                else
                {
                    i--;
                }
            }

            // A single-entry list ends the loop at index 1, so it is pulled back to 0 and the same
            // entry is shown again.
            if (i >= letters.Count)
            {
                i = letters.Count - 1;
            }

            var value = letters[i];
            // Only the leftmost visible field is ever capitalised.
            if ((FirstLetterUpper == true || (!FirstLetterUpper.HasValue && GetRandomBoolean())) && IsFirstField(field))
            {
                field.Content = value.Substring(0, 1).ToUpper() + value.Substring(1);
            }
            else
            {
                field.Content = value;
            }
        }

        /// <summary>
        /// Any label other than 2, 3 or 4, lblField1 included, maps to Field1.
        /// </summary>
        private string GetFieldName(Label field)
        {
            var fieldName = Practice.Field1;
            if (field == lblField2)
            {
                fieldName = Practice.Field2;
            }
            else if (field == lblField3)
            {
                fieldName = Practice.Field3;
            }
            else if (field == lblField4)
            {
                fieldName = Practice.Field4;
            }

            return fieldName;
        }

        /// <summary>
        /// The names are compared case-sensitively, and any other name, unknown ones included, gets
        /// the syllables.
        /// </summary>
        private List<string> GetLetters(string fieldName)
        {
            List<string> result;
            if (fieldName.Equals("Clusters"))
            {
                result = this.clusters;
            }
            else if (fieldName.Equals("Vocals"))
            {
                result = this.vocals;
            }
            else if (fieldName.Equals("Consonants"))
            {
                result = this.consonants;
            }
            else
            {
                result = this.syllables;
            }

            return result;
        }

        /// <summary>
        /// Returns the rendered width of the widest entry in the label's current font plus 6, and
        /// 106 for an empty group. It returns 100 when the field has no name.
        /// </summary>
        private double GetTextWidth(Label field)
        {
            var fieldName = GetFieldName(field);

            if (string.IsNullOrEmpty(fieldName))
            {
                return 100;
            }

            var letters = GetLetters(fieldName);

            // The capitalised forms are measured whenever capitalisation can happen, so a null
            // setting still fits its widest case.
            if ((FirstLetterUpper == true || !FirstLetterUpper.HasValue) && IsFirstField(field))
            {
                var upperLetters = new List<string>();
                letters.ForEach(l => upperLetters.Add(l.Substring(0, 1).ToUpper() + l.Substring(1)));
                letters = upperLetters;
            }

            return (letters.Count > 0 ? letters.Max(t => new FormattedText(t, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(field.FontFamily, field.FontStyle, field.FontWeight, field.FontStretch), field.FontSize, Brushes.Black).Width) : 100) + 6;
        }

        /// <summary>
        /// Tells whether the label is the leftmost visible one: lblField2 when one or two fields
        /// show, otherwise lblField1.
        /// </summary>
        private bool IsFirstField(Label field)
        {
            if (field == lblField2)
            {
                return Practice.NumberOfFields < 3;
            }

            return field == lblField1;
        }

        private bool GetRandomBoolean()
        {
            // Next(0, 2) yields 0 or 1, giving even odds.
            return rnd.Next(0, 2) == 0;
        }

        #region Eventhandler

        /// <summary>
        /// Elapsed fires on a thread-pool thread, so the change to the images is sent to the UI
        /// through the Dispatcher. Stopping the timer first makes each Start a single 500 ms pulse.
        /// </summary>
        void animationTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.animationTimer.Stop();
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                imgGiraffe.Visibility = Visibility.Visible;
                animations.ForEach(a => a.Visibility = Visibility.Collapsed);
            }));
        }

        /// <summary>
        /// Stopping the timer makes it fire only once. The full configured time is reported rather
        /// than a measured one.
        /// </summary>
        void practiceTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.practiceTimer.Stop();
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                this.OpenPracticeResultPage(this.PracticeTime * 60);
            }));
        }

        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            // Stopping the timer keeps it from opening the result page a second time after the
            // cancel.
            if (this.practiceTimer != null)
            {
                this.practiceTimer.Stop();
            }
            this.OpenPracticeResultPage(Convert.ToInt32((DateTime.Now - startTime).TotalSeconds));
        }

        private void Page_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Each press replaces a random visible field rather than a fixed one.
            if (e.Key == Key.Space || e.Key == Key.Return)
            {
                var field = this.fields[rnd.Next(this.fields.Count)];
                this.SetNextValue(field);
            }
        }

        private void lblField_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked label itself is replaced; it is cast from the sender.
            var field = sender as Label;
            this.SetNextValue(field);
        }

        #endregion
    }
}
