/*
 * Lets the user pick which letters of a Fibel a child practises and stores that choice on the
 * child's row. On load, SetFibel builds one clickable label for each comma-separated letter,
 * coloured as vocal or consonant by the configured vocal list, and the child's saved letters are
 * then marked. Whether a label is selected is held only in its background colour: a red channel of
 * 220 means selected. MarkLetter toggles that colour and shows the save button only for a valid
 * set. Saving writes the marked letters back as a comma-separated string and returns to the
 * previous page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Editors.Helpers;
using Ixrero.Lesen.Data;
using static Ixrero.Lesen.Data.SQLiteDataSet;
using Ixrero.Lesen.Utils;
using log4net;
using Settings = Ixrero.Lesen.Properties.Settings;

namespace Ixrero.Lesen.Views.LetterPractice
{
  /// <summary>
  /// Interaction logic for LetterConfigurationPage.xaml
  /// </summary>
  public partial class LetterConfigurationPage
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(FibelConfigurationPage));

    private readonly List<string> vocalList;
    private readonly DataProviderSQLite dataProvider;
    /// <summary>
    /// Set in Loaded and applied to every label AddLetter creates, so Loaded must set it before
    /// SetFibel runs.
    /// </summary>
    private System.Windows.Media.FontFamily fontFamily;
    private int fontSize;

    private enum LetterType
    {
      Vocal = 0,
      Consonant = 1
    }

    public LetterConfigurationPage()
    {
      InitializeComponent();
      dataProvider = DataProviderSQLite.GetInstance();
      vocalList = AppSettings.GetInstance().Settings.PracticeSettings.VocalList;

      Loaded += LetterConfigurationPage_Loaded;
    }

    public FibelRow Fibel { get; set; }
    public ChildRow Child { get; set; }

    private void LetterConfigurationPage_Loaded(object sender, RoutedEventArgs e)
    {
      Log.Debug("FibelConfigurationPage loaded.");
      //// Schriftart
      var settingsFontFamily = Settings.Default.FontFamily;
      // An empty setting or "Standardschrift" selects the font bundled in the application's
      // resources instead of a named system font.
      fontFamily = !string.IsNullOrEmpty(settingsFontFamily) && !settingsFontFamily.Equals("Standardschrift")
                     ? new System.Windows.Media.FontFamily(settingsFontFamily)
                     : new System.Windows.Media.FontFamily(new System.Uri("pack://application:,,,/"), "/Ixrero.Lesen;component/Data/#AaBbCc");
      // Labels use a fifth of the configured size, by integer division: a setting of 100 gives 20,
      // and 12 gives 2.
      fontSize = Settings.Default.FontSize/5;

      // Stays hidden until MarkLetter finds a valid selection.
      btnSave.Visibility = Visibility.Hidden;
      flcLetters.AllowItemMoving = false;

      lblSubTitle.Content = Fibel.Name;
      // Builds the labels first, so the saved selection below has labels to match.
      SetFibel(Fibel);

      // A null column means nothing has been saved yet, so every label stays unselected.
      List<string> letters = Child.IsLetterPracticeLettersNull()
                               ? new List<string>()
                               : Child.LetterPracticeLetters.Split(new[] {','}).ToList();
      // MarkLetter toggles, and freshly built labels never have red 220, so each matching label
      // becomes selected; if the Fibel lists a letter twice, both labels are marked.
      flcLetters.Children.OfType<Label>()
                         .Where(label => letters.Contains(label.Content as string))
                         .ForEach(MarkLetter);
    }

    private void Button_Click_MainMenu(object sender, RoutedEventArgs e)
    {
      // Discards pending edits in the Child table so a later Update does not write them.
      dataProvider.IxreroDataSet.Child.RejectChanges();
      if (NavigationService != null)
        NavigationService.Navigate(new MainMenuPage());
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
      // Collects the selected letters the same way MarkLetter counts them, skipping labels without
      // string content.
      var letters = flcLetters.Children.OfType<Label>()
                                 .Where(label => label.Background.ToSolidColorBrush().Color.R == 220)
                                 .Select(l => l.Content as string)
                                 .Where(letter => !string.IsNullOrEmpty(letter))
                                 .ToList();
      // Comma-joined so Loaded can split it back, e.g. a, m, l, o becomes "a,m,l,o".
      Child.LetterPracticeLetters = string.Join(",", letters);
      dataProvider.Update();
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

    private void MarkLetter(Label letter)
    {
      // Deselecting restores the vowel or consonant colour, looked up by the letter as SetFibel
      // does.
      if (letter.Background.ToSolidColorBrush().Color.R == 220)
      {
        var content = (letter.Content as string);
        if (content != null)
        {
          letter.Background = GetLetterBackground(vocalList.Contains(content)
                                                    ? LetterType.Vocal
                                                    : LetterType.Consonant);
        }
      }
      else
      {
        // Selection colour; its red value 220 is the marker the other methods test, and it differs
        // from the vocal (150) and consonant (200) reds.
        letter.Background = new SolidColorBrush
          {
            Color =
              System.Windows.Media.Color.FromArgb(255, 220, 23,
                                                  70)
          };
      }

      var letters = flcLetters.Children.OfType<Label>()
                                 .Where(label => label.Background.ToSolidColorBrush().Color.R == 220)
                                 .Select(l => l.Content as string)
                                 .Where(let => !string.IsNullOrEmpty(let))
                                 .ToList();
      // Saving needs at least four letters, with at least one vocal and at least one non-vocal: a,
      // m, l, o shows the button, while a, e, i, o hides it.
      btnSave.Visibility = letters.Count >= 4 &&
                          letters.Any(l => vocalList.Contains(l)) &&
                          !letters.All(l => vocalList.Contains(l))
                             ? Visibility.Visible
                             : Visibility.Hidden;
    }

    private void AddLetter(string content, LetterType type)
    {
      var label = new Label
        {
          Height = 30,
          Width = 50,
          Content = content,
          Background = GetLetterBackground(type),
          BorderBrush = new SolidColorBrush
            {
              Color = System.Windows.Media.Color.FromArgb(255, 0, 0, 0)
            },
          BorderThickness = new Thickness(1),
          VerticalContentAlignment = VerticalAlignment.Center,
          HorizontalContentAlignment = HorizontalAlignment.Center,
          FontSize = fontSize,
          FontFamily = fontFamily,
          Cursor = Cursors.Hand
        };
      label.MouseLeftButtonDown += Letter_Click;
      flcLetters.Children.Add(label);
      // Widens the panel once it holds more than 48 labels: 430 up to 48 labels, 450 from the
      // 49th.
      flcLetters.Width = (flcLetters.Children.OfType<Label>().Count() > 48 ? 450 : 430);
    }

    /// <summary>
    /// Returns a new brush on each call, so no two labels share one; any other type value gets
    /// white.
    /// </summary>
    private SolidColorBrush GetLetterBackground(LetterType type)
    {
      switch (type)
      {
        case LetterType.Vocal:
          return new SolidColorBrush
            {
              Color =
                System.Windows.Media.Color.FromArgb(255, 150, 200,
                                                    250)
            };
        case LetterType.Consonant:
          return new SolidColorBrush
            {
              Color =
                System.Windows.Media.Color.FromArgb(255, 200, 250,
                                                    150)
            };
      }
      return new SolidColorBrush
      {
        Color =
          System.Windows.Media.Color.FromArgb(255, 255,
                                              255, 255)
      };
    }

    private void SetFibel(FibelRow fibel)
    {
      // Clears the existing labels so repeated calls do not duplicate letters.
      flcLetters.Children.Clear();
      foreach (var letter in fibel.Letters.Split(new[] {','}).ToList())
      {
        // Letters are added in Fibel order, and the vocal list decides each one's colour.
        AddLetter(letter, vocalList.Contains(letter) ? LetterType.Vocal : LetterType.Consonant);
      }
    }
  }
}
