/*
 * A WPF page for creating or editing one word list: its name, an optional Fibel assignment, the
 * words shown as clickable Label tiles, and the children it is mapped to. The constructor fills
 * the three combo boxes from the shared data set. Loaded reads the font settings and, if WordList
 * was set before navigation, switches to edit mode and fills the page through UpdateUi and
 * SetWordList. markedWord tracks the tile whose text is mirrored in teWord, and edits in teWord
 * flow back into that tile. Save checks the input, writes the list row, then replaces its
 * Child2WordList mappings, calling dataProvider.Update after each stage; import and export move a
 * list through XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Editors;
using Ixrero.Lesen.Data;
using Ixrero.Lesen.Data.SQLiteDataSetTableAdapters;
using Ixrero.Lesen.Properties;
using Ixrero.Lesen.Utils;
using Microsoft.Win32;
using log4net;

namespace Ixrero.Lesen.Views.WordPractice
{
  /// <summary>
  /// Interaction logic for WordPracticeConfigurationPage.xaml
  /// </summary>
  public partial class WordPracticeConfigurationPage
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(WordPracticeConfigurationPage));
    private readonly DataProviderSQLite dataProvider;

    /// <summary>
    /// When set before the page loads, the page edits this row; null means a new list is being
    /// created. Save, export and delete all act on it, and import resets it to null.
    /// </summary>
    public SQLiteDataSet.WordListRow WordList { get; set; }

    /// <summary>
    /// The highlighted tile whose text teWord shows and edits; null when no tile is selected.
    /// MarkWord sets it and NoWordMarked clears it.
    /// </summary>
    private Label markedWord;
    /// <summary>
    /// Applied by AddWord to every new tile; set in Loaded before UpdateUi creates tiles, so that
    /// order in Loaded matters.
    /// </summary>
    private FontFamily fontFamily;
    private int fontSize;

    public WordPracticeConfigurationPage()
    {
      InitializeComponent();

      dataProvider = DataProviderSQLite.GetInstance();

      // cbeFibel holds FibelRow objects directly (Save casts SelectedItem to FibelRow), while the
      // other two combos hold FullNamedComboItem values that are looked up again by ObjId.
      cbeFibel.ItemsSource = dataProvider.IxreroDataSet.Fibel.ToList().OrderBy(f => f.Name);
      cbePattern.ItemsSource = dataProvider.IxreroDataSet.WordList.ToList().Select(w => new FullNamedComboItem {ObjId = w.ObjId, Name = w.GetFullName()}).OrderBy(l => l.Name);
      cbeChild.ItemsSource = dataProvider.IxreroDataSet.Child.ToList().Select(c => new FullNamedComboItem { ObjId = c.ObjId, Name = c.GetFullName() }).OrderBy(l => l.Name);

      Loaded += WordPracticeConfigurationPage_Loaded;
    }

    private void WordPracticeConfigurationPage_Loaded(object sender, RoutedEventArgs e)
    {
      Log.Debug("WordPracticeConfigurationPage loaded.");

      var fontFamilyName = Settings.Default.FontFamily;
      // An empty setting or the value "Standardschrift" selects the font embedded in the
      // application resources; any other value is used as a system font family name.
      fontFamily = string.IsNullOrEmpty(fontFamilyName) || fontFamilyName.Equals("Standardschrift")
        ? new FontFamily(new Uri("pack://application:,,,/"), "/Ixrero.Lesen;component/Data/#AaBbCc")
        : new FontFamily(fontFamilyName);
      // Integer division of the stored size, e.g. 100 gives 20 and 62 gives 12.
      fontSize = Settings.Default.FontSize / 5;

      teWord.IsReadOnly = true;

      // Edit mode hides the pattern picker and shows the delete button only when the application's
      // feature set allows adding word lists.
      if (WordList != null) {
        cbePattern.Visibility = Visibility.Hidden;
        lblPattern.Visibility = Visibility.Hidden;
        btnDeleteWordList.Visibility = CanAddWordList() ? Visibility.Visible : Visibility.Hidden;
        UpdateUi(WordList);
      }

      // Import is offered only for a new list and export only for an existing one.
      btnImport.Visibility = WordList == null ? Visibility.Visible : Visibility.Hidden;
      btnExport.Visibility = WordList == null ? Visibility.Hidden : Visibility.Visible;
    }

    private void UpdateUi(SQLiteDataSet.WordListRow wordListRow)
    {
      lblSubTitle.Content = wordListRow.Name;

      SetWordList(wordListRow, true);

      // Ist die WordList einem Fibel zugeordnet
      if (!wordListRow.IsThis2FibelNull())
      {
        // This2Fibel holds the Fibel id, which is what the combo's EditValue expects.
        cbeFibel.EditValue = wordListRow.This2Fibel;
      }

      // Welchen Kindern ist sie zugeordnet
      cbeChild.EditValue = wordListRow.GetChild2WordListRows().Select(r => r.ChildRow.ObjId).ToList();
    }

    private void Button_Click_MainMenu(object sender, RoutedEventArgs e)
    {
      // Discards any uncommitted changes in the WordList table before leaving the page.
      dataProvider.IxreroDataSet.WordList.RejectChanges();

      if (NavigationService != null) {
        NavigationService.Navigate(new MainMenuPage());
      }
    }

    private void Button_Click_Back(object sender, RoutedEventArgs e)
    {
      dataProvider.IxreroDataSet.WordList.RejectChanges();

      if (NavigationService != null) {
        NavigationService.GoBack();
      }
    }

    private void Button_Click_Save(object sender, RoutedEventArgs e)
    {
      // The checks run in order: name, duplicate name, word count and limit; each failure shows an
      // error and saves nothing.
      if (string.IsNullOrEmpty(teName.Text))
      {
        MessageBox.Show(Properties.Resources.WordPracticeConfigurationPage_NameEmpty, Properties.Resources.FibelConfigurationPage_Error_Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
        return;
      }

      // A name clashes only with a list in the same Fibel (both unassigned or the same Fibel id),
      // and the row being edited is excluded. Example: editing list 7 named "Tiere" and keeping
      // the name matches only list 7 itself, so it passes.
      if (
        dataProvider.IxreroDataSet.WordList.Any(
          w =>
          w.Name.Equals(teName.Text) &&
          (cbeFibel.SelectedItem == null && w.IsThis2FibelNull() ||
           cbeFibel.SelectedItem != null && !w.IsThis2FibelNull() && w.This2Fibel == (long)cbeFibel.EditValue) &&
          (WordList == null || WordList.ObjId != w.ObjId)))
      {
        var fibelName = cbeFibel.SelectedItem != null ? string.Format("für die Fibel {0}", ((SQLiteDataSet.FibelRow)cbeFibel.SelectedItem).Name) : "(unzugeordnet)";
        MessageBox.Show(string.Format(Properties.Resources.WordPracticeConfigurationPage_NameExists, teName.Text, fibelName), Properties.Resources.FibelConfigurationPage_Error_Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
        return;
      }

      // A staging row is built in both modes; it is added to the table only for a new list, while
      // in edit mode its values are copied onto WordList.
      var wordListRow = dataProvider.IxreroDataSet.WordList.NewWordListRow();
      wordListRow.Name = teName.Text;

      // Zuordnung wenn eine Fibel angegeben wird
      if (cbeFibel.SelectedItem != null)
      {
        wordListRow.This2Fibel = (long)cbeFibel.EditValue;
      }

      var warnings = new List<string>();

      // Collects the tile texts in display order and skips empty tiles, such as one added but
      // never typed into.
      var words = flcWords.Children.OfType<Label>().Select(w => w.Content as string).Where(word => !string.IsNullOrEmpty(word)).ToList();
      if (words.Count == 0)
      {
        MessageBox.Show(Properties.Resources.WordPracticeConfigurationPage_NoWords, Properties.Resources.FibelConfigurationPage_Error_Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
        return;
      }

      // At most 100 words are allowed; e.g. 103 words reports 3 with the plural "Wörter".
      if (words.Count > 100)
      {
        var count = words.Count - 100;
        MessageBox.Show(string.Format(Properties.Resources.WordPracticeConfigurationPage_TooManyWords, count, count == 1 ? "Wort" : "Wörter"), Properties.Resources.FibelConfigurationPage_Error_Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
        return;
      }

      // Words that appear more than once, e.g. "Haus, Haus, Maus" yields "Haus".
      var doubleWords = words.GroupBy(x => x).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
      if (doubleWords.Count > 0)
      {
        warnings.Add(Properties.Resources.WordPracticeConfigurationPage_Warning_DoubleWords + string.Join(", ", doubleWords));
      }

      // Each word containing any non-letter character, such as a digit or hyphen, adds its own
      // warning line.
      warnings.AddRange(words.Where(word => !word.All(char.IsLetter)).Select(word => Properties.Resources.WordPracticeConfigurationPage_Warning_Irregular + word));

      // Warnings do not block saving; the user can still cancel by answering No.
      if (warnings.Count > 0 && MessageBox.Show(string.Join("\r\n", warnings) + Properties.Resources.FibelConfigurationPage_Warning_Save, "Warnung", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
      {
        return;
      }

      // Stored comma-joined; SetWordList splits on commas when the list is shown again.
      wordListRow.Words = string.Join(",", words);

      // Update
      if (WordList == null) {
        Log.DebugFormat("Add new WordList {0}.", wordListRow.Name);
        dataProvider.IxreroDataSet.WordList.AddWordListRow(wordListRow);
      }
      else {
        Log.DebugFormat("Update WordList {0} with ObjId {1}.", wordListRow.Name, WordList.ObjId);
        WordList.Name = wordListRow.Name;
        WordList.Words = wordListRow.Words;
        if (wordListRow.IsThis2FibelNull()) {
          WordList.SetThis2FibelNull();
        }
        else {
          WordList.This2Fibel = wordListRow.This2Fibel;
        }
      }

      // Persists the list row first; the mapping loop below reads wordListRow.ObjId after this
      // call for a new list.
      dataProvider.Update();

      // Delete old mappings
      if (WordList != null) {
        // The old mappings are deleted and then rebuilt from the current selection rather than
        // compared.
        foreach (var rowToDelete in WordList.GetChild2WordListRows()) {
          rowToDelete.Delete();
        }
      }

      dataProvider.Update();

      // Create new mappings
      var selectedItems = cbeChild.SelectedItems;
      if (selectedItems != null && selectedItems.Count > 0)
      {
        foreach (FullNamedComboItem item in selectedItems)
        {
          var child = dataProvider.IxreroDataSet.Child.First(c => c.ObjId == item.ObjId);

          var mapping = dataProvider.IxreroDataSet.Child2WordList.NewChild2WordListRow();
          mapping.This2Child = child.ObjId;
          // Edit mode links to the existing row; a new list links to the row added above.
          mapping.This2WordList = WordList != null ? WordList.ObjId : wordListRow.ObjId;
          dataProvider.IxreroDataSet.Child2WordList.AddChild2WordListRow(mapping);
        }
      }

      dataProvider.Update();

      if (NavigationService != null)
      {
        NavigationService.GoBack();
      }
    }

    private void Button_Click_Import(object sender, RoutedEventArgs e)
    {
      var openFileDialog = new OpenFileDialog
      {
        DefaultExt = ".xml",
        Filter = "XML|*.xml",
        Title = Properties.Resources.WordPracticeConfigurationPage_ImportWordList_Caption
      };

      var result = openFileDialog.ShowDialog();
      if (result.HasValue && result.Value)
      {
        try
        {
          var file = openFileDialog.OpenFile();

          var dataSet = new SQLiteDataSet();
          // The file is closed also when reading throws.
          using (file)
          {
            // Reads into a fresh data set, so nothing from the file enters the shared data set
            // until Save.
            dataSet.ReadXml(file);
          }
          
          // Only the first WordList row in the file is used.
          var wordListRow = dataSet.WordList.FirstOrDefault();
          if (wordListRow != null)
          {
            cbePattern.Visibility = Visibility.Hidden;
            lblPattern.Visibility = Visibility.Hidden;
            btnDeleteWordList.Visibility = Visibility.Hidden;
            btnSave.Visibility = Visibility.Visible;

            // Clearing WordList makes a later Save create a new row, and the Fibel link from the
            // file is dropped so the list starts unassigned.
            WordList = null;
            wordListRow.SetThis2FibelNull();
            UpdateUi(wordListRow);
          }
          else
          {
            Log.Error("Error at WordList Import - no WordList found.");
            MessageBox.Show(Properties.Resources.WordPracticeConfigurationPage_Warning_Import, "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
          }

          file.Close();
        }
        catch (Exception ex)
        {
          Log.Error("Error at WordList Import.", ex);
          MessageBox.Show(Properties.Resources.WordPracticeConfigurationPage_Warning_Import, "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
      }
    }

    private void Button_Click_Export(object sender, RoutedEventArgs e)
    {
      if (WordList == null)
      {
        MessageBox.Show(Properties.Resources.WordPracticeConfigurationPage_Warning_Export, "Warnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        return;
      }

      // Only name and words go into a fresh data set, so the file carries no Fibel or child
      // mappings.
      var dataSet = new SQLiteDataSet();
      var newWordList = dataSet.WordList.NewWordListRow();
      newWordList.Name = WordList.Name;
      newWordList.Words = WordList.Words;
      dataSet.WordList.AddWordListRow(newWordList);

      var sfd = new SaveFileDialog {Filter = "XML|*.xml", Title = Properties.Resources.WordPracticeConfigurationPage_ExportWordList_Caption, FileName = WordList.Name};

      var result = sfd.ShowDialog();
      if (result.HasValue && result.Value && !string.IsNullOrEmpty(sfd.FileName))
      {
        using (var file = sfd.OpenFile())
        {
          dataSet.WordList.WriteXml(file);
        }
      }
    }

    private void Word_Click(object sender, MouseButtonEventArgs e)
    {
      var word = sender as Label;
      if (word != null)
      {
        MarkWord(word);
      }
    }

    private void Button_Click_AddWord(object sender, RoutedEventArgs e)
    {
      // Adds an empty tile and selects it so the user can type its text straight away.
      var word = AddWord(string.Empty);
      MarkWord(word);

      teWord.IsReadOnly = false;
      teWord.Focus();
    }

    private void teWord_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Return in the editor starts the next tile, so words can be entered one per Enter.
      if (e.Key == Key.Return)
      {
        var word = AddWord(string.Empty);
        MarkWord(word);

        teWord.IsReadOnly = false;
        teWord.Focus();
      }
    }

    private void Button_Click_DeleteWord(object sender, RoutedEventArgs e)
    {
      if (markedWord != null) {
        flcWords.Children.Remove(markedWord);
      }

      // Clears the editor even when no tile was marked.
      NoWordMarked();
    }

    private void teWord_EditValueChanged(object sender, EditValueChangedEventArgs e)
    {
      if (markedWord != null) {
        // Live mirror of the editor into the selected tile; with no tile marked the text goes
        // nowhere.
        markedWord.Content = teWord.Text;
      }
    }

    private void cbePattern_SelectedIndexChanged(object sender, RoutedEventArgs e)
    {
      // Copies the words of another list into the tiles but keeps the current name (setName is
      // false).
      var wordListRow = dataProvider.IxreroDataSet.WordList.First(c => c.ObjId == ((FullNamedComboItem)cbePattern.SelectedItem).ObjId);
      SetWordList(wordListRow, false);
    }

    private void Button_Click_DeleteWordList(object sender, RoutedEventArgs e)
    {
      if (MessageBox.Show(string.Format(Properties.Resources.WordPracticeConfigurationPage_DeleteWordList_Text, WordList.Name), Properties.Resources.WordPracticeConfigurationPage_DeleteWordList_Caption, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.Cancel)
      {
        return;
      }

      Log.DebugFormat("WordList {0} with ObjId {1} gets deleted.", WordList.Name, WordList.ObjId);

      // Mappings are deleted before the list row itself, and both are written by the single
      // Update.
      foreach (var rowToDelete in WordList.GetChild2WordListRows())
      {
        rowToDelete.Delete();
      }

      WordList.Delete();
      dataProvider.Update();

      if (NavigationService != null) {
        NavigationService.GoBack();
      }
    }

    /// <summary>
    /// Marks a tile, resets the previous one, unless it is the same, to white and loads the
    /// tile's text for editing.
    /// </summary>
    private void MarkWord(Label word)
    {
      // Mark selected
      word.Background = new SolidColorBrush {Color = Color.FromArgb(255, 220, 23, 70)};
      // Unmark last selected
      if (markedWord != null && markedWord != word)
      {
        // Skipped when re-clicking the same tile, which would otherwise turn the just-marked tile
        // white again.
        markedWord.Background = new SolidColorBrush {Color = Color.FromArgb(255, 255, 255, 255)};
      }

      // Remeber last marked word
      markedWord = word;

      // A tile whose Content is not a string loads as empty text.
      teWord.Text = word.Content as string;
      teWord.IsReadOnly = false;
      teWord.Focus();
    }

    private Label AddWord(string content)
    {
      var word = new Label
      {
        Height = 30,
        MinWidth = 50,
        Content = content,
        Background = new SolidColorBrush { Color = Color.FromArgb(255, 255, 255, 255) },
        BorderBrush = new SolidColorBrush { Color = Color.FromArgb(255, 0, 0, 0) },
        BorderThickness = new Thickness(1),
        VerticalContentAlignment = VerticalAlignment.Center,
        HorizontalContentAlignment = HorizontalAlignment.Center,
        Padding = new Thickness(5, 0, 5, 0),
        FontSize = fontSize,
        FontFamily = fontFamily,
        Cursor = Cursors.Hand
      };

      // Clicking the tile marks it through MarkWord.
      word.MouseLeftButtonDown += Word_Click;

      flcWords.Children.Add(word);
      return word;
    }

    private void SetWordList(SQLiteDataSet.WordListRow wordList, bool setName)
    {
      // Cleared before the tiles are removed so markedWord never refers to a tile no longer shown.
      NoWordMarked();
      
      flcWords.Children.Clear();

      if (setName) {
        teName.Text = wordList.Name;
      }

      // An empty Words string still splits into one empty element, giving one blank tile.
      var words = wordList.Words.Split(',');
      foreach (var word in words) {
        AddWord(word);
      }
    }

    private void NoWordMarked()
    {
      teWord.Text = string.Empty;
      teWord.IsReadOnly = true;
      markedWord = null;
    }

    private bool CanAddWordList()
    {
      var app = Application.Current as App;
      // False when the running application is not an App instance.
      return app != null && app.FeatureSet.CanAddWordLists;
    }
  }

  /// <summary>
  /// Combo item for lists and children; Save and the pattern handler cast selected items back to
  /// this struct and use ObjId to find the row.
  /// </summary>
  public struct FullNamedComboItem
  {
    public long ObjId { get; set; }
    public string Name { get; set; }
  }
}
