/*
 * Shows the result of a finished letter, word or combination practice: it turns the words read and
 * the elapsed time into a score from 0 to 100, fills the labels, and animates a balloon rising up
 * a staff to a height that matches the score. The caller sets the public properties before the
 * page loads, because the Loaded handler reads them once to build the display and start the
 * animation. A timer moves the balloon on the UI thread until it reaches its target, then reveals
 * the result image and the points panel. The child's comment is saved to the practice row when the
 * page unloads or the application shuts down, and the buttons lead back to the menus or to a new
 * run of the same practice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ixrero.Lesen.Data;
using Ixrero.Lesen.Domain;
using Ixrero.Lesen.Properties;
using Ixrero.Lesen.Utils;
using Ixrero.Lesen.Views.CombinationPractice;
using Ixrero.Lesen.Views.LetterPractice;
using Ixrero.Lesen.Views.WordPractice;
using log4net;

namespace Ixrero.Lesen.Views
{
  /// <summary>
  /// Interaction logic for PracticeResultPage.xaml
  /// </summary>
  public partial class PracticeResultPage : Page
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(PracticeResultPage));
    /// <summary>
    /// Score from 0 to 100 computed in the Loaded handler; it sets both the result image band and
    /// the balloon's target height.
    /// </summary>
    private int result;
    private Timer animationTimer;
    private Image resultImage;
    /// <summary>
    /// Top margin the balloon must reach; a smaller value is higher on the staff, so a higher score
    /// gives a smaller margin.
    /// </summary>
    private double animationTopMargin;
    /// <summary>
    /// Frame sequence of the balloon animation; some images appear twice so the loop plays forward
    /// and back.
    /// </summary>
    private List<Image> animations;
    private int animationIndex;
    /// <summary>
    /// Counts animation steps; its parity decides whether a step changes the frame or only moves
    /// the current one.
    /// </summary>
    private int animationCount;
    
    /// <summary>
    /// Selected child.
    /// </summary>
    public SQLiteDataSet.ChildRow Child { get; set; }

    /// <summary>
    /// Latest practice row.
    /// </summary>
    public SQLiteDataSet.PracticeRow PracticeRow { get; set; }

    /// <summary>
    /// Selected practice time.
    /// </summary>
    public int FullPracticeTime { get; set; }

    /// <summary>
    /// Elapsed practice time.
    /// </summary>
    public long ElapsedPracticeTime { get; set; }

    /// <summary>
    /// Indicate the page type (Letter practice, word practice, combnation practice).
    /// </summary>
    public PageType Type { get; set; }

    /// <summary>
    /// Word count of the practice.
    /// </summary>
    public long WordCount { get; set; }

    /// <summary>
    /// Selected fibel.
    /// </summary>
    public SQLiteDataSet.FibelRow Fibel{ get; set; }

    /// <summary>
    /// Refrenced practice.
    /// </summary>
    public Practice Practice { get; set; }

    /// <summary>
    /// Indicated if beginner alphabet is practise.
    /// </summary>
    public bool IsBeginner { get; set; }

    /// <summary>
    /// Number of letters slice for practise.
    /// </summary>
    public int NumberOfLetters { get; set; }

    /// <summary>
    /// Indicate if the animation should be shown in practice.
    /// </summary>
    public bool ShowAnimation { get; set; }

    /// <summary>
    /// Indicate if the first letter should be upper case. True = until first consonant, false = only at beginning, null = not touched.
    /// </summary>
    public bool? FirstLetterUpper { get; set; }

    /// <summary>
    /// Letter to practice.
    /// </summary>
    public List<string> Letters { get; set; }
    /// <summary>
    /// Word list to practice.
    /// </summary>
    public IEnumerable<SQLiteDataSet.WordListRow> WordList { get; set; }

    #region WPF管理

    /// <summary>
    /// Constructor
    /// </summary>
    public PracticeResultPage()
    {
      InitializeComponent();
      Unloaded += PracticeResultPage_Unloaded;
      Loaded += PracticeResultPage_Loaded;
    }

    /// <summary>
    /// Called when dispatcher shut down.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
    {
      SaveComment();
    }

    /// <summary>
    /// Called when leave.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void PracticeResultPage_Unloaded(object sender, RoutedEventArgs e)
    {
      // Detach the shutdown handler so a page that has been left no longer saves on shutdown; the
      // comment is saved here instead.
      this.Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted;
      SaveComment();
    }

    /// <summary>
    /// Called when page loaded.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void PracticeResultPage_Loaded(object sender, RoutedEventArgs e)
    {
      Log.Debug("PracticeResultPage loaded.");
      this.Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
      lblPracticeTime.Content = "Dauer: " + DataSetHelper.GetTimeString(ElapsedPracticeTime);
      // The count is called "Laute" when the practice has exactly one field, otherwise "Wörter"; a
      // null Practice gives "Wörter".
      lblWordsCount.Content = string.Format("Anzahl der gelesenen {0}: {1}", (Practice != null && Practice.NumberOfFields == 1) ? "Laute" : "Wörter", WordCount);
      lblFibel.Content = Fibel != null ? "Fibel: " + Fibel.Name : string.Empty;
      if (Type == PageType.LetterPractice)
      {
        lblPracticeMode.Content = "Übung: Lautübung";
      }
      else if (Type == PageType.WordPractice)
      {
        lblPracticeMode.Content = "Übung: Wortübung";
      }
      else if (Type == PageType.CombinationPractice)
      {
        lblPracticeMode.Content = "Übung: Konsonantencluster";
      }
      // Score is words per elapsed time scaled by 200, rounded and capped at 100, with zero time
      // treated as 1. Example: 30 words in 100 gives 0.3 * 200 = 60; 80 words in 100 gives 160,
      // capped to 100.
      result = Math.Min(Decimal.ToInt32(Math.Round(WordCount / (decimal)(ElapsedPracticeTime > 0 ? ElapsedPracticeTime : 1) * 200)), 100);
      // Maps the score onto the staff: 10 at score 100, 10 + (height - 210) at score 0. Example:
      // staff height 610 and score 60 give 10 + 4 * 40 = 170.
      animationTopMargin = 10 + (imgLevelingStaff.ActualHeight - 210) / 100 * (100 - result);
      var childName = Child != null && !String.IsNullOrEmpty(Child.FirstName) ? Child.FirstName : "Das Kind";
      lblChildPoints.Text = String.Format(Properties.Resources.PracticeResultPage_ScoreReached, childName, result, 100);
      // Without a child the comment label and box are hidden.
      if (Child == null)
      {
        lblComment.Visibility = Visibility.Hidden;
        teComment.Visibility = Visibility.Hidden;
      }
      // Beginners always get the sixth image and no numeric score; otherwise the score picks one
      // of five images in bands of 20, e.g. 60 falls to imgResult2 and 85 to imgResult1.
      if (IsBeginner)
      {
        resultImage = imgResult6;
        lblResult.Visibility = Visibility.Hidden;
      }
      else
      {
        lblResult.Content = result;
        if (result < 20)
        {
          resultImage = imgResult5;
        }
        else if (result < 40)
        {
          resultImage = imgResult4;
        }
        else if (result < 60)
        {
          resultImage = imgResult3;
        }
        else if (result < 80)
        {
          resultImage = imgResult2;
        }
        else
        {
          resultImage = imgResult1;
        }
      }
      // The result image and the points panel stay hidden until the animation has finished; the
      // info panel starts hidden and is toggled by clicking the points.
      resultImage.Visibility = Visibility.Hidden;
      canPoints.Visibility = Visibility.Hidden;
      canInfo.Visibility = Visibility.Hidden;
      if (Child != null && !String.IsNullOrEmpty(Child.FirstName))
      {
        lblWoodenSign.Content = Child.FirstName;
        FormattedText fText;
        // Shrinks the font one step at a time, at least once, until the rendered name fits the
        // width of the wooden sign.
        do
        {
          lblWoodenSign.FontSize--;
          fText = new FormattedText(Child.FirstName, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(lblWoodenSign.FontFamily, lblWoodenSign.FontStyle, lblWoodenSign.FontWeight, lblWoodenSign.FontStretch), lblWoodenSign.FontSize, Brushes.Black);
        }
        while (fText.Width > lblWoodenSign.Width);
      }
      else
      {
        lblWoodenSign.Content = string.Empty;
      }
      // Places the result image at half the page width plus 50; Page_OnSizeChanged keeps this on
      // resize.
      resultImage.Margin = new Thickness(ActualWidth / 2 + 50, resultImage.Margin.Top, resultImage.Margin.Right, resultImage.Margin.Bottom);
      animationCount = 0;
      animationIndex = 0;
      animations = new List<Image>() { imgBalloon1, imgBalloon2, imgBalloon3, imgBalloon2, imgBalloon1, imgBalloon4, imgBalloon5, imgBalloon4 };
      // Only the first frame is positioned: it starts 200 above the bottom of the staff, and each
      // later frame takes its position from the frame before it.
      animations[animationIndex].Margin = new Thickness(imgBalloon1.Margin.Left, imgLevelingStaff.ActualHeight - 200, imgBalloon1.Margin.Right, imgBalloon1.Margin.Bottom);
      // Ticks every 50 ms; with a 5 step every tick the balloon rises 100 units per second.
      animationTimer = new Timer(50);
      animationTimer.Elapsed += AnimationTimerOnElapsed;
      animationTimer.Start();
    }

    private void AnimationTimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
    {
      // The timer fires off the UI thread, so all work on the images is queued to the dispatcher.
      Dispatcher.BeginInvoke(new Action(() =>
      {
        var currentImage = animations[animationIndex];
        if (currentImage.Margin.Top > animationTopMargin)
        {
          
          // On even steps the next frame replaces the current one, 5 higher, and the index wraps
          // to 0 after the last frame; on odd steps the current frame only moves up 5. The balloon
          // therefore rises every tick and changes image every second tick.
          if (animationCount%2 == 0)
          {
            animationIndex = animationIndex >= animations.Count-1 ? 0 : animationIndex+1;
            var nextImage = animations[animationIndex];
            nextImage.Margin = new Thickness(nextImage.Margin.Left, currentImage.Margin.Top - 5, nextImage.Margin.Right, nextImage.Margin.Bottom);
            currentImage.Visibility = Visibility.Hidden;
            nextImage.Visibility = Visibility.Visible;

          }
          else
          {
            currentImage.Margin = new Thickness(currentImage.Margin.Left, currentImage.Margin.Top - 5, currentImage.Margin.Right, currentImage.Margin.Bottom);
          }
          animationCount++;
        }
        else
        {
          // Once the target height is reached, the timer stops, the result image appears, and the
          // points panel is placed 180 below the balloon's top.
          animationTimer.Stop();
          resultImage.Visibility = Visibility.Visible;
          canPoints.Margin = new Thickness(canPoints.Margin.Left, currentImage.Margin.Top + 180, canPoints.Margin.Right, canPoints.Margin.Bottom);
          canPoints.Visibility = Visibility.Visible;
        }
      }));
    }

    /// <summary>
    /// Copies the comment box text into the practice row and writes the data set through the shared
    /// provider; nothing happens without a practice row.
    /// </summary>
    private void SaveComment()
    {
      if (PracticeRow != null)
      {
        PracticeRow.Comment = teComment.Text;
        DataProviderSQLite.GetInstance().Update();
      }
    }

    private void Button_Click_MainMenu(object sender, RoutedEventArgs e)
    {
      if (NavigationService != null)
      {
        NavigationService.Navigate(new MainMenuPage { Child = Child });
      }
    }

    private void Button_Click_PracticeMenu(object sender, RoutedEventArgs e)
    {
      if (Type == PageType.LetterPractice)
      {
        // Returns to the menu of the same practice type with its back button hidden; the letter
        // menu also gets a single-letter flag taken from a comparison of the practice's Config
        // with a fixed value.
        var target = new LetterPracticeMenuPage { Child = Child, Fibel = Fibel, BackButtonVisible = false, SingleLetterPractice = Practice.Config.Equals("1-A") };
        if (NavigationService != null)
        {
          NavigationService.Navigate(target);
        }
      }
      else if (Type == PageType.WordPractice)
      {
        var target = new WordPracticeMenuPage { Child = Child, Fibel = Fibel, BackButtonVisible = false };
        if (NavigationService != null)
        {
          NavigationService.Navigate(target);
        }
      }
      else if (Type == PageType.CombinationPractice)
      {
        var target = new CombinationPracticeMenuPage { Child = Child, BackButtonVisible = false};
        if (NavigationService != null)
        {
          NavigationService.Navigate(target);
        }
      }
    }

    private void Button_Click_Practice(object sender, RoutedEventArgs e)
    {
      // With a child selected, a fresh practice row is created, linked to the child and stored
      // before navigating, so the repeat run is recorded as a new session; without a child the
      // next page gets null.
      SQLiteDataSet.PracticeRow practiceRow = null;
      if (Child != null)
      {
        var provider = DataProviderSQLite.GetInstance();
        practiceRow = provider.IxreroDataSet.Practice.NewPracticeRow();
        practiceRow.CreatedAt = DateTime.Now;
        practiceRow.This2Child = Child.ObjId;
        provider.IxreroDataSet.Practice.AddPracticeRow(practiceRow);
        provider.Update();
      }

      if (Type == PageType.LetterPractice)
      {
        // Letters come from the Letters property if set, else from the child's comma-separated
        // practice letters if present, else from the fibel's letters; e.g. "a,b,c" becomes three
        // entries.
        var letters = Letters ?? ((Child != null && !Child.IsLetterPracticeLettersNull()) ? Child.LetterPracticeLetters.Split(',').ToList() : Fibel.Letters.Split(',').ToList());
        var target = new PracticePage { Child = Child, Fibel = Fibel, Letters = letters, IsBeginner = IsBeginner, NrOfLetters = NumberOfLetters, Practice = Practice, PracticeTime = FullPracticeTime, PracticeRow = practiceRow, ShowAnimation = ShowAnimation, FirstLetterUpper = FirstLetterUpper };
        if (NavigationService != null)
        {
          NavigationService.Navigate(target);
        }
      }
      else if (Type == PageType.WordPractice)
      {
        var target = new WordPracticePage { Child = Child, Fibel = Fibel, IsBeginner = IsBeginner, PracticeTime = FullPracticeTime, PracticeRow = practiceRow, WordList = WordList, ShowAnimation = ShowAnimation };
        if (NavigationService != null)
        {
          NavigationService.Navigate(target);
        }
      }
      else if (Type == PageType.CombinationPractice)
      {
        var target = new CombinationPracticePage { Child = Child, PracticeTime = FullPracticeTime, PracticeRow = practiceRow, Practice = Practice, ShowAnimation = ShowAnimation, FirstLetterUpper = FirstLetterUpper };
        if (NavigationService != null)
        {
          NavigationService.Navigate(target);
        }
      }
    }

    private void ImgPoints_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Clicking the points toggles the info panel between hidden and visible.
      this.canInfo.Visibility = canInfo.Visibility == Visibility.Hidden ? Visibility.Visible : Visibility.Hidden;
    }

    #endregion

    private void ImgLevelingStaff_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
      // Size changes can arrive before Loaded has built the animation; until then there is nothing
      // to adjust.
      if (animations == null)
      {
        return;
      }
      // The staff height feeds the target, so it is recomputed for the new size; a running
      // animation then simply stops at the new target.
      animationTopMargin = 10 + (imgLevelingStaff.ActualHeight - 210) / 100 * (100 - result);
      // After the animation has finished, the balloon and the points panel are moved at once to
      // match the new staff height.
      if (canPoints.Visibility == Visibility.Visible)
      {
        var currentImage = animations[animationIndex];
        currentImage.Margin = new Thickness(currentImage.Margin.Left, animationTopMargin, currentImage.Margin.Right, currentImage.Margin.Bottom);
        canPoints.Margin = new Thickness(canPoints.Margin.Left, currentImage.Margin.Top + 180, canPoints.Margin.Right, canPoints.Margin.Bottom);
      }
    }

    private void Page_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
      // The result image is chosen in Loaded; before that there is nothing to position.
      if (resultImage == null)
      {
        return;
      }
      resultImage.Margin = new Thickness(ActualWidth / 2 + 50, resultImage.Margin.Top, resultImage.Margin.Right, resultImage.Margin.Bottom);
    }
  }
}
