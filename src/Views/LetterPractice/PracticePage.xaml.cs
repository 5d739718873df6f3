/*
 * Runs a letter-sound practice session in a WPF page. The caller sets Fibel, Practice, Letters and
 * the other properties before the page loads. On Loaded the page splits Letters into vocals and
 * consonants, sizes up to four labels and fills the active ones with random letters. Each Space or
 * Return key, or a click on a label, draws a new letter for one field under the start, end,
 * upper-case and pair rules read from the practice settings, and counts it as a word. A minute
 * timer, a word limit or the cancel button ends the session through OpenPracticeResultPage, which
 * saves the counts and navigates to the result page.
 */
using log4net;
using Ixrero.Lesen.Data;
using Ixrero.Lesen.Data.SQLiteDataSetTableAdapters;
using Ixrero.Lesen.Domain;
using Ixrero.Lesen.Properties;
using Ixrero.Lesen.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Ixrero.Lesen.Views.LetterPractice
{
    /// <summary>
    /// Interaction logic for PracticePage.xaml
    /// </summary>
    public partial class PracticePage : Page
    {
        private readonly Random rnd = new Random();
        /// <summary>
        /// Rule lists copied from the practice settings in the constructor; SetFieldValue checks a
        /// drawn letter against them for its position.
        /// </summary>
        private readonly List<string> notStartingLetterList;
        private readonly List<string> notUpperCaseLetterList;
        private readonly List<string> notEndingLetterList;
        private readonly List<string> onlyStartingLetterList;
        private readonly List<NotAllowedCombo> notAllowedComboList;
        /// <summary>
        /// Letters found in this list become Vocals and all others Consonants.
        /// </summary>
        private readonly List<string> vocalList;
        private readonly DataProviderSQLite dataProvider;
        /// <summary>
        /// Points at the single or static giraffe image, chosen in Loaded from Practice.Config.
        /// </summary>
        private Image imgGiraffe;
        /// <summary>
        /// Created only when ShowAnimation is set, and the timer's Elapsed handler is subscribed
        /// only then, so every use sits behind that flag.
        /// </summary>
        private List<Image> animations;
        private Timer animationTimer;

        private List<string> Vocals;
        private List<string> Consonants;
        /// <summary>
        /// Labels in use, in the order Loaded adds them; a key press picks one of these at random.
        /// </summary>
        private List<Label> Fields;
        /// <summary>
        /// Counts only values drawn by key or click; the first values set in Loaded go through
        /// SetFieldValue directly and are not counted.
        /// </summary>
        private int WordsCount;
        private Timer practiceTimer;
        private DateTime startTime;

        #region Properties
        public Data.SQLiteDataSet.FibelRow Fibel { get; set; }
        public Practice Practice { get; set; }
        public Data.SQLiteDataSet.PracticeRow PracticeRow { get; set; }
        public Data.SQLiteDataSet.ChildRow Child { get; set; }
        public int PracticeTime { get; set; }
        public bool IsBeginner { get; set; }
        public int NrOfLetters { get; set; }
        public bool ShowAnimation { get; set; }
        /// <summary>
        /// True always capitalises the first field, false never does, and null decides at random on
        /// each draw.
        /// </summary>
        public bool? FirstLetterUpper { get; set; }
        public List<string> Letters { get; set; }
        #endregion Properties

        private static readonly log4net.ILog Log = LogManager.GetLogger(typeof(PracticePage));

        /// <summary>
        /// Initializes a new instance of the <see cref="PracticePage"/> class.
        /// </summary>
        public PracticePage()
        {
            this.InitializeComponent();
            // Shared data provider; OpenPracticeResultPage calls its Update to save the practice
            // row.
            this.dataProvider = DataProviderSQLite.GetInstance();
            this.WordsCount = 0;

            var settings = Utils.AppSettings.GetInstance().Settings.PracticeSettings;
            this.vocalList = settings.VocalList;
            this.notStartingLetterList = settings.NotStartingLetterList;
            this.notUpperCaseLetterList = settings.NotUpperCaseLetterList;
            this.notEndingLetterList = settings.NotEndingLetterList;
            this.onlyStartingLetterList = settings.OnlyStartingLetterList;
            this.notAllowedComboList = settings.NotAllowedComboList;
            // Setup waits for Loaded because it reads properties that the caller assigns after
            // construction.
            this.Loaded += this.PracticePage_Loaded;
        }

        private void PracticePage_Loaded(object sender, RoutedEventArgs e)
        {
            Log.Debug("PracticePage loaded.");
            // Config "1-A" also selects the single-image animation and giraffe variants further
            // down.
            lblTitle.Content = Practice.Config.Equals("1-A") ? "Buchstabe-Laut-Zuordnung" : "Lautübung";
            lblSubTitle.Content = Fibel.Name;
            lblChild.Content = Child != null ? Child.GetFullName() : string.Empty;

            string fontName = Settings.Default.FontFamily;
            // The value "Standardschrift" keeps the font from the markup.
            if (!string.IsNullOrEmpty(fontName) && !fontName.Equals("Standardschrift"))
            {
                FontFamily font = new FontFamily(fontName);
                this.lblField1.FontFamily = font;
                this.lblField2.FontFamily = font;
                this.lblField3.FontFamily = font;
                this.lblField4.FontFamily = font;
            }

            int fontSize = Settings.Default.FontSize;
            this.lblField1.FontSize = fontSize;
            this.lblField2.FontSize = fontSize;
            this.lblField3.FontSize = fontSize;
            this.lblField4.FontSize = fontSize;

            // set data
            this.Consonants = this.Letters.Where(l => !this.vocalList.Contains(l)).ToList();
            // Letters are split here because GetTextWidth and SetFieldValue look these lists up by
            // field name.
            this.Vocals = this.Letters.Where(l => this.vocalList.Contains(l)).ToList();

            this.Fields = new List<Label>();

            // Widths are measured after the font family and size are applied and after the lists
            // are split, so each label fits its widest possible letter in the chosen font.
            double width1 = this.lblField1.Width = GetTextWidth(this.lblField1);
            double width2 = this.lblField2.Width = GetTextWidth(this.lblField2);
            double width3 = this.lblField3.Width = GetTextWidth(this.lblField3);
            double width4 = this.lblField4.Width = GetTextWidth(this.lblField4);
            // lblField2 is filled for every field count; lblField3, lblField1 and lblField4 join
            // at two, three and four fields.
            this.SetFieldValue(this.lblField2, Practice.Field2);
            this.Fields.Add(this.lblField2);

            if (Practice.NumberOfFields > 1)
            {
                this.SetFieldValue(this.lblField3, Practice.Field3);
                this.Fields.Add(this.lblField3);

                // For two and four fields lblField2 and lblField3 are pushed apart by their own
                // widths and the outer labels further; the four-field block repeats these margins
                // after the three-field block replaces them.
                this.lblField1.Margin = new Thickness(0, 160, width2 * 2 + width1, 160);
                this.lblField2.Margin = new Thickness(0, 160, width2, 160);
                this.lblField3.Margin = new Thickness(width3, 160, 0, 160);
                this.lblField4.Margin = new Thickness((width3 * 2) + width4, 160, 0, 160);

                if (Practice.NumberOfFields > 2)
                {
                    this.SetFieldValue(this.lblField1, Practice.Field1);
                    this.Fields.Add(this.lblField1);
                    // With three fields lblField2 keeps no margin and its neighbours are pushed
                    // out by the two adjacent widths.
                    this.lblField1.Margin = new Thickness(0, 160, width1 + width2, 160);
                    this.lblField2.Margin = new Thickness(0, 160, 0, 160);
                    this.lblField3.Margin = new Thickness(width2 + width3, 160, 0, 160);

                    if (Practice.NumberOfFields > 3)
                    {
                        this.SetFieldValue(this.lblField4, Practice.Field4);
                        this.Fields.Add(this.lblField4);
                        this.lblField1.Margin = new Thickness(0, 160, width2 * 2 + width1, 160);
                        this.lblField2.Margin = new Thickness(0, 160, width2, 160);
                        this.lblField3.Margin = new Thickness(width3, 160, 0, 160);
                        this.lblField4.Margin = new Thickness((width3 * 2) + width4, 160, 0, 160);
                    }
                }
            }
            else
            {
                this.lblField1.Margin = new Thickness(0, 160, width1 + width2, 160);
                this.lblField2.Margin = new Thickness(0, 160, 0, 160);
                this.lblField3.Margin = new Thickness(width2 + width3, 160, 0, 160);
            }
            // Labels not in use are collapsed so they take no space.
            this.lblField3.Visibility = Practice.NumberOfFields > 1 ? Visibility.Visible : Visibility.Collapsed;
            this.lblField1.Visibility = Practice.NumberOfFields > 2 ? Visibility.Visible : Visibility.Collapsed;
            this.lblField4.Visibility = Practice.NumberOfFields > 3 ? Visibility.Visible : Visibility.Collapsed;

            if (this.ShowAnimation)
            {
                this.animations = Practice.Config.Equals("1-A") ? new List<Image> { this.imgAnimationSingle1, this.imgAnimationSingle2, this.imgAnimationSingle4, this.imgAnimationSingle5 } : new List<Image> { this.imgAnimation1, this.imgAnimation2, this.imgAnimation4, this.imgAnimation5 };
                // Each animation image stays up for 500 ms before the timer handler restores the
                // giraffe.
                animationTimer = new Timer(500);
                animationTimer.Elapsed += animationTimer_Elapsed;
            }

            if (Practice.Config.Equals("1-A"))
            {
                imgGiraffe = imgGiraffeSingle;
                imgGiraffeStatic.Visibility = Visibility.Hidden;
            }
            else
            {
                imgGiraffe = imgGiraffeStatic;
                imgGiraffeSingle.Visibility = Visibility.Hidden;
            }

            if (this.PracticeTime > 0)
            {
                // Minutes become milliseconds: a PracticeTime of 5 gives 300000.
                practiceTimer = new Timer(this.PracticeTime * 60 * 1000);
                practiceTimer.Elapsed += this.practiceTimer_Elapsed;
                practiceTimer.Start();
            }

            this.startTime = DateTime.Now;
            // Keyboard focus on the page lets Page_PreviewKeyDown receive Space and Return.
            this.Focus();
        }

        private void OpenPracticeResultPage(int practiceTime)
        {
            // Without a practice row nothing is saved, but the result page still opens.
            if (this.PracticeRow != null)
            {
                this.PracticeRow.WordCount = this.WordsCount;
                this.PracticeRow.PracticeTime = practiceTime;
                this.PracticeRow.Fibel = this.Fibel.Name;
                // The stored configuration is the text that Practice.Configurations maps the
                // Config key to.
                this.PracticeRow.Configuration = Practice.Configurations[this.Practice.Config];
                if (Child != null && !Child.IsLetterPracticeLettersNull())
                {
                    // The child's letter string is cut to its first 100 characters.
                    this.PracticeRow.LetterCount = Child.LetterPracticeLetters.Length <= 100 ? Child.LetterPracticeLetters : Child.LetterPracticeLetters.Substring(0, 100);
                }
                else
                {
                    // Counts the fibel's comma-separated letters: with "a,m,l,i" and NrOfLetters 4
                    // the text is "Alle Laute", with 2 it is "Die ersten 2 Laute".
                    var list = this.Fibel.Letters.Split(',').ToList();
                    this.PracticeRow.LetterCount = list.Count == this.NrOfLetters ? "Alle Laute" : string.Format("Die ersten {0} Laute", this.NrOfLetters);
                }
                this.dataProvider.Update();
            }

            // The result page gets all session settings plus the elapsed seconds and word count.
            var pageResult = new PracticeResultPage { Child = this.Child, Fibel = this.Fibel, IsBeginner = this.IsBeginner, NumberOfLetters = this.NrOfLetters, ShowAnimation = this.ShowAnimation, FirstLetterUpper = this.FirstLetterUpper, Letters = this.Letters, Practice = this.Practice, FullPracticeTime = this.PracticeTime, PracticeRow = this.PracticeRow, Type = PageType.LetterPractice, ElapsedPracticeTime = practiceTime, WordCount = this.WordsCount };
            if (NavigationService != null)
                NavigationService.Navigate(pageResult);
        }

        private void SetNextValue(Label field)
        {
            if (this.ShowAnimation)
            {
                // Stopping first restarts the 500 ms window on every new value, so fast presses
                // keep an animation showing.
                animationTimer.Stop();
                imgGiraffe.Visibility = Visibility.Visible;
                this.animations.ForEach(a => { a.Visibility = Visibility.Hidden; });
                // One animation image, picked at random, is shown for this value.
                this.animations[rnd.Next(this.animations.Count)].Visibility = Visibility.Visible;
                imgGiraffe.Visibility = Visibility.Hidden;
                animationTimer.Start();
            }
            this.WordsCount++;
            var fieldName = this.GetFieldName(field);
            // The field's configured letter group decides which list the new letter is drawn from.
            this.SetFieldValue(field, fieldName);

            // A negative PracticeTime is a word limit: -20 ends the session after 20 new values. A
            // positive one is minutes on the timer. Zero ends only by cancel. Only reaching the
            // limit ends it, so a key pressed before the result page shows does not open a second
            // one.
            if (this.PracticeTime < 0 && this.WordsCount == Math.Abs(this.PracticeTime))
            {
                this.OpenPracticeResultPage(Convert.ToInt32((DateTime.Now - this.startTime).TotalSeconds));
            }
        }

        private void SetFieldValue(Label field, string fieldName)
        {
            // "All" uses every letter, "Consonants" the consonants, and any other name the vocals.
            var letters = (fieldName.Equals("All")) ? this.Letters : ((fieldName.Equals("Consonants")) ? this.Consonants : this.Vocals);
            var index = rnd.Next(letters.Count);
            // reroll
            for (int i = 0; i < letters.Count && ((field.Content is string && ((string)field.Content).ToLower().Equals(letters[index]))
                || (IsFirstField(field) && this.Practice.NumberOfFields > 1 && this.notStartingLetterList.Contains(letters[index]))
                || (IsLastField(field) && this.Practice.NumberOfFields > 1 && this.notEndingLetterList.Contains(letters[index]))
                || (!IsFirstField(field) && this.Practice.NumberOfFields > 1 && this.onlyStartingLetterList.Contains(letters[index]))
                || !AreAllCombinationsAllowed(field, letters[index])); i++)
            {
                // Each reroll steps to the next letter and wraps after the last, so every letter
                // is tried once.
                if (index == letters.Count - 1)
                {
                    index = 0;
                }
                else
                {
                    index++;
                }
                
            }
            // When no letter passes, the loop runs letters.Count steps and stops back on the first
            // random pick, so that letter is used anyway.
            var letter = letters[index];
            // Capitals go only to the first field and never to letters in the no-upper-case list.
            var isUpper = ((this.FirstLetterUpper.HasValue && this.FirstLetterUpper.Value) || (!this.FirstLetterUpper.HasValue && GetRandomBoolean())) && IsFirstField(field) && !notUpperCaseLetterList.Contains(letter);
            // Only the first character is raised, so a letter such as "sch" becomes "Sch".
            field.Content = isUpper ? letter.Substring(0, 1).ToUpper() + letter.Substring(1) : letter;
        }

        private string GetFieldName(Label field)
        {
            // Any label other than lblField2, lblField3 or lblField4 gets Field1.
            string fieldName = this.Practice.Field1;
            if (field == this.lblField2)
            {
                fieldName = this.Practice.Field2;
            }
            else if (field == this.lblField3)
            {
                fieldName = this.Practice.Field3;
            }
            else if (field == this.lblField4)
            {
                fieldName = this.Practice.Field4;
            }
            return fieldName;
        }

        private List<string> GetLetters(string fieldName)
        {
            var letters = (fieldName.Equals("All")) ? this.Letters : ((fieldName.Equals("Consonants")) ? this.Consonants : this.Vocals);
            return letters;
        }

        private double GetTextWidth(Label field)
        {
            var fieldName = this.GetFieldName(field);
            // A field with no letter group gets a fixed width of 100.
            if (string.IsNullOrEmpty(fieldName))
                return 100;

            var letters = this.GetLetters(fieldName);

            // When FirstLetterUpper is true or null the first field may show capitals, so their
            // widths are measured.
            if ((this.FirstLetterUpper.HasValue && this.FirstLetterUpper.Value || !this.FirstLetterUpper.HasValue) && IsFirstField(field))
            {
                var upperLetters = new List<string>();
                letters.ForEach(l => { upperLetters.Add(l.Substring(0, 1).ToUpper() + l.Substring(1)); });
                letters = upperLetters;
            }

            // Width of the widest letter in the label's current typeface and size, plus 6.
            return letters.Max(t => new FormattedText(t, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(field.FontFamily, field.FontStyle, field.FontWeight, field.FontStretch), field.FontSize, Brushes.Black).Width) + 6;
        }

        private bool IsFirstField(Label field)
        {
            // lblField2 is first with one or two fields; with three or four, lblField1 is first.
            return field == this.lblField2 ? (this.Practice.NumberOfFields < 3) : field == this.lblField1;
        }

        private bool IsLastField(Label field)
        {
            // lblField2 is last with one field, lblField3 with two or three, and lblField4 with
            // four.
            return field == this.lblField2 ? (this.Practice.NumberOfFields == 1) : field == this.lblField3 ? (this.Practice.NumberOfFields < 4) : field == this.lblField4;
        }

        private bool AreAllCombinationsAllowed(Label field, string letter)
        {
            // Labels run lblField1, lblField2, lblField3, lblField4 from left to right, so each is
            // checked against the letters beside it.
            if (field == this.lblField1)
            {
                return IsCombinationAllowed(letter, this.lblField2.Content as string);
            }
            if (field == this.lblField2)
            {
                return IsCombinationAllowed(this.lblField1.Content as string, letter) && IsCombinationAllowed(letter, this.lblField3.Content as string);
            }
            if (field == this.lblField3)
            {
                    return IsCombinationAllowed(this.lblField2.Content as string, letter) && IsCombinationAllowed(letter, lblField4.Content as string);
            }
            // lblField4 has only lblField3 to its left.
            return IsCombinationAllowed(this.lblField3.Content as string, letter);
        }

        private bool IsCombinationAllowed(string firstLetter, string secondLetter)
        {
            // A pair is forbidden when an entry's Item1 equals the lower-cased first letter and
            // its Item2 the lower-cased second.
            return !this.notAllowedComboList.Where(t => t.Item1.Equals(firstLetter.ToLower())).Select(t => t.Item2).Contains(secondLetter.ToLower());
        }

        private bool GetRandomBoolean()
        {
            // Next(0, 2) returns 0 or 1, so each outcome has half the chance.
            return rnd.Next(0, 2) == 0;
        }

        private void animationTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer repeats by default, so the handler stops it; the images are
            // changed through the Dispatcher because this runs off the UI thread.
            animationTimer.Stop();
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.imgGiraffe.Visibility = Visibility.Visible;
                this.animations.ForEach(a => { a.Visibility = Visibility.Hidden; });
            }));
        }

        private void practiceTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping keeps the repeating timer from opening the result page a second time.
            this.practiceTimer.Stop();
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // A session ended by the timer reports its full length in seconds.
                this.OpenPracticeResultPage(this.PracticeTime * 60);
            }));
        }

        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            // The practice timer is stopped so it cannot navigate again after cancel.
            if (this.practiceTimer != null)
                this.practiceTimer.Stop();
            this.OpenPracticeResultPage(Convert.ToInt32((DateTime.Now - this.startTime).TotalSeconds));
        }

        private void Page_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space and Return redraw a random field among those in use.
            if (e.Key.Equals(Key.Space) || e.Key.Equals(Key.Return))
            {
                var field = this.Fields[rnd.Next(this.Fields.Count)];
                this.SetNextValue(field);
            }
        }

        private void lblField_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A click redraws the clicked label.
            var field = sender as Label;
            this.SetNextValue(field);
        }
    }
}
