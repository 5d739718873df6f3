/*
 * Runs a word-reading practice that shows one random word at a time from the combined word lists
 * and advances on a click on the word, Space or Return. Each advance counts a word and, when
 * animation is on, briefly shows one random image before a timer restores the giraffe. The session
 * ends through a minute timer when PracticeTime is positive, through a word count when it is
 * negative, or through the cancel button. OpenPracticeResultPage then stores the figures on
 * PracticeRow and navigates to the result page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixrero.Lesen.Data;
using static Ixrero.Lesen.Data.SQLiteDataSet;
using Ixrero.Lesen.Domain;
using Ixrero.Lesen.Utils;
using log4net;
using Settings = Ixrero.Lesen.Properties.Settings;

namespace Ixrero.Lesen.Views.WordPractice
{
  /// <summary>
  /// Interaction logic for WordPracticePage.xaml
  /// </summary>
  public partial class WordPracticePage
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof (WordPracticePage));

    private readonly System.Random rnd = new System.Random();
    private List<Image> animations;
    private Timer animationTimer;
    private readonly DataProviderSQLite dataProvider;
    /// <summary>
    /// Words advanced so far, reported as the word count.
    /// </summary>
    private int wordsCount;
    private List<string> words;
    private Timer practiceTimer;
    /// <summary>
    /// Set near the end of Loaded; the elapsed seconds for word-limit and cancel endings are
    /// measured from it.
    /// </summary>
    private System.DateTime startTime;

    public WordPracticePage()
    {
      InitializeComponent();
      dataProvider = DataProviderSQLite.GetInstance();

      Loaded += WordPracticePage_Loaded;
    }

    public IEnumerable<WordListRow> WordList { get; set; }
    public PracticeRow PracticeRow { get; set; }
    public ChildRow Child { get; set; }
    public FibelRow Fibel { get; set; }
    public int PracticeTime { get; set; }
    public bool IsBeginner { get; set; }
    public bool ShowAnimation { get; set; }

    private void WordPracticePage_Loaded(object sender, RoutedEventArgs e)
    {
      Log.Debug("WordPracticePage loaded.");
      lblSubTitle.Content = Fibel.Name;
      lblChild.Content = Child != null ? DataSetHelper.GetFullName(Child) : string.Empty;
      //// Schriftart laden
      var fontFamily = Settings.Default.FontFamily;
      if (!string.IsNullOrEmpty(fontFamily) && !fontFamily.Equals("Standardschrift"))
      {
        var newFontFamily = new System.Windows.Media.FontFamily(fontFamily);
        lblField1.FontFamily = newFontFamily;
      }
      var fontSize = Settings.Default.FontSize;
      lblField1.FontSize = fontSize;

      wordsCount = 0;
      // Flattens all lists into one pool and keeps duplicates, so a word in two lists is drawn
      // twice as often.
      words =
        WordList.SelectMany(l => l.Words.Split(new[] {','}).ToList()).ToList();

      // Shows the first word, which is not counted until the user advances; the pool must hold at
      // least one word, since it is indexed.
      SetFieldValue();

      if (ShowAnimation)
      {
        animations =
          new List<Image>
            {
              imgAnimation1,
              imgAnimation2,
              imgAnimation3,
              imgAnimation4,
              imgAnimation5
            };

        // System.Timers.Timer fires on a worker thread; its handler stops it, so each Start gives
        // one 500 ms display.
        animationTimer = new Timer(500);
        animationTimer.Elapsed += animationTimer_Elapsed;
      }

      if (PracticeTime > 0)
      {
        // Minutes to milliseconds: 5 gives 300000.
        practiceTimer = new Timer(PracticeTime*60*1000);
        practiceTimer.Elapsed += practiceTimer_Elapsed;
        practiceTimer.Start();
      }

      startTime = System.DateTime.Now;

      // Takes focus so Page_PreviewKeyDown receives Space and Return.
      Focus();
    }

    /// <summary>
    /// practiceTime is in seconds. When PracticeRow is null nothing is stored, but the result page
    /// still opens.
    /// </summary>
    private void OpenPracticeResultPage(int practiceTime)
    {
      if (PracticeRow != null)
      {
        PracticeRow.WordCount = wordsCount;
        PracticeRow.PracticeTime = practiceTime;
        PracticeRow.Fibel = Fibel.Name;
        PracticeRow.Configuration = "Wortübung";
        var wordLists = string.Join(", ", WordList.Select(w => w.Name));
        // Caps the stored list names at 100 characters: names over 97 keep 97 plus "...".
        if (wordLists.Length > 97)
        {
          wordLists = wordLists.Substring(0, 97) + "...";
        }
        // For this practice type the LetterCount column holds the word-list names.
        PracticeRow.LetterCount = wordLists;
        dataProvider.Update();
      }

      var page = new PracticeResultPage
        {
          Child = Child,
          Fibel = Fibel,
          IsBeginner = IsBeginner,
          FullPracticeTime = PracticeTime,
          PracticeRow = PracticeRow,
          Type = PageType.WordPractice,
          WordList = WordList,
          ElapsedPracticeTime = practiceTime,
          WordCount = wordsCount,
          ShowAnimation = ShowAnimation
        };

      if (NavigationService != null)
        NavigationService.Navigate(page);
    }

    private void SetNextValue()
    {
      if (ShowAnimation)
      {
        animationTimer.Stop();
        imgGiraffe.Visibility = Visibility.Visible;
        animations.ForEach(a => a.Visibility = Visibility.Hidden);
        // Shows exactly one of the five images, chosen at random; animationTimer_Elapsed hides it
        // again.
        animations[rnd.Next(animations.Count)].Visibility = Visibility.Visible;
        imgGiraffe.Visibility = Visibility.Hidden;
        // Restarting resets the 500 ms period, so quick advances keep an image showing.
        animationTimer.Start();
      }
      wordsCount++;
      SetFieldValue();
      // A negative PracticeTime is a word limit rather than minutes, e.g. -20 ends after 20
      // advances; zero sets no limit, so only Beenden ends it. Only reaching the limit ends it, so
      // a key pressed before the result page shows does not open a second one.
      if (PracticeTime < 0 && wordsCount == System.Math.Abs(PracticeTime))
      {
        OpenPracticeResultPage(System.Convert.ToInt32((System.DateTime.Now - startTime).TotalSeconds));
      }
    }

    private void SetFieldValue()
    {
      // If the pick equals the word shown, a neighbouring index is used: with three words and
      // index 1 shown, a pick of 1 becomes 0. With a single word, or a neighbour holding the same
      // text, the word repeats.
      var ind = rnd.Next(words.Count);
      var value = lblField1.Content as string;
      if (value != null && value.Equals(words[ind]) && words.Count > 1)
      {
        if (ind == 0)
        {
          ind = ind + 1;
        }
        else
        {
          ind = ind - 1;
        }
      }

      lblField1.Content = words[ind];
    }

    private void animationTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
      animationTimer.Stop();
      // UI elements can only be changed on the dispatcher thread, so the change is queued there.
      Dispatcher.BeginInvoke(new System.Action(() =>
        {
          imgGiraffe.Visibility = Visibility.Visible;
          animations.ForEach(a => a.Visibility = Visibility.Hidden);
        }));
    }

    private void practiceTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
      // Stopped first, because the timer auto-resets and would otherwise end the practice again.
      practiceTimer.Stop();
      Dispatcher.BeginInvoke(new System.Action(() =>
        {
          // Reports the full configured time: 5 minutes gives 300 seconds.
          OpenPracticeResultPage(PracticeTime*60);
        }));
    }

    #region EVENTS

    private void Button_Click_Cancel(object sender, RoutedEventArgs e)
    {
      if (practiceTimer != null)
      {
        // Stops the minute timer so it cannot open a second result page after this one.
        practiceTimer.Stop();
      }

      // Elapsed seconds, rounded to the nearest whole number.
      OpenPracticeResultPage(System.Convert.ToInt32((System.DateTime.Now - startTime).TotalSeconds));
    }

    private void lblField_MouseDown(object sender, MouseButtonEventArgs e)
    {
      SetNextValue();
    }

    private void Page_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Space || e.Key == Key.Return)
      {
        SetNextValue();
      }
    }

    #endregion
  }
}
