/*
 * Lets the user create, edit, import, export or delete a primer: a named, comma-separated sequence
 * of letters stored as a row in the shared SQLite-backed data set. The letters are shown as
 * clickable labels in a panel; one label at a time is marked, and the text box edits that label's
 * content live. On save, the labels are read back, validated and written to the primer row,
 * followed by any word lists taken from an import. Leaving through Back or Main Menu rejects
 * pending primer-table changes, so only Save or Delete commits anything. A separate button sorts
 * the configured standard words into buckets by primer letter and only logs the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using log4net;
using Microsoft.Win32;
using Color = System.Windows.Media.Color;
using FontFamily = System.Windows.Media.FontFamily;

namespace Ixrero.Lesen.Views
{
    public partial class FibelConfigurationPage
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FibelConfigurationPage));

        /// <summary>
        /// Letters counted as vocals. Membership is an exact, case-sensitive list lookup, used for
        /// both coloring and save validation.
        /// </summary>
        private readonly List<string> vocalList;
        /// <summary>
        /// Standard words from the practice settings, split on commas. Any part containing a
        /// newline keeps only the text from two characters after that newline, and is then trimmed.
        /// </summary>
        private readonly List<string> standardWords;
        /// <summary>
        /// Shared data provider. All reads and writes on this page go through its data set, and its
        /// Update call commits them.
        /// </summary>
        private readonly Data.DataProviderSQLite dataProvider;

        /// <summary>
        /// Label currently selected for editing, or null when the text box is locked.
        /// </summary>
        private Label markedLetter;
        private FontFamily fontFamily;
        /// <summary>
        /// Label font size, derived in the Loaded handler as the stored setting divided by five
        /// with integer division, e.g. 100 gives 20.
        /// </summary>
        private int fontSize;

        /// <summary>
        /// Primer being edited. It is null when a new primer is being created, which also covers
        /// the state after an import. Save adds a new row when this is null and updates this row
        /// otherwise.
        /// </summary>
        public Data.SQLiteDataSet.FibelRow Fibel { get; set; }
        /// <summary>
        /// Word list rows read from an imported file. On save, their names and words are copied
        /// into new rows linked to the saved primer.
        /// </summary>
        public List<Data.SQLiteDataSet.WordListRow> ImportedWordLists { get; set; }

        public FibelConfigurationPage()
        {
            InitializeComponent();

            this.dataProvider = Data.DataProviderSQLite.GetInstance();
            // Template choices are all existing primers sorted by name. Picking one copies its
            // letters without its name.
            cbePattern.ItemsSource = (from f in this.dataProvider.IxreroDataSet.Fibel.ToList() orderby f.Name select f);

            this.vocalList = Utils.AppSettings.GetInstance().Settings.PracticeSettings.VocalList;
            // Example: "Ball,\n Hund" splits into "Ball" and "\n Hund". The second part is cut to
            // start two characters after the newline, which gives "Hund".
            this.standardWords = Utils.AppSettings.GetInstance().Settings.PracticeSettings.StandardWords.Split(',').ToList().Select(s => (s.Contains("\n") ? s.Substring(s.IndexOf("\n", StringComparison.Ordinal) + 2) : s).Trim()).ToList();

            Loaded += FibelConfigurationPage_Loaded;
        }

        /// <summary>
        /// Runs after the page and its controls exist. Font and visibility setup therefore happens
        /// here rather than in the constructor, and it must precede UpdateUi, which creates labels
        /// with these fonts.
        /// </summary>
        private void FibelConfigurationPage_Loaded(object sender, RoutedEventArgs e)
        {
            Log.Debug("FibelConfigurationPage loaded.");

            var fontFamilyName = Properties.Settings.Default.FontFamily;

            // An empty setting, or the value "Standardschrift", selects the font embedded in the
            // application resources. Any other value is used as a system font family name.
            this.fontFamily = !string.IsNullOrEmpty(fontFamilyName) && !fontFamilyName.Equals("Standardschrift")
                ? new FontFamily(fontFamilyName) : new FontFamily(new Uri("pack://application:,,,/"), "/Ixrero.Lesen;component/Data/#AaBbCc");
            this.fontSize = Properties.Settings.Default.FontSize / 5;

            teLetter.IsReadOnly = true;

            // An existing primer hides the template chooser. A read-only primer also loses its
            // Delete and Save buttons, so it can only be viewed or exported.
            if (this.Fibel != null)
            {
                cbePattern.Visibility = Visibility.Hidden;
                lblPattern.Visibility = Visibility.Hidden;
                btnDeleteFibel.Visibility = this.Fibel.IsReadOnly ? Visibility.Hidden : Visibility.Visible;
                btnSave.Visibility = this.Fibel.IsReadOnly ? Visibility.Hidden : Visibility.Visible;
                this.UpdateUi(this.Fibel);
            }

            // Import is offered only for a new primer, export and word lists only for an existing one.
            btnImport.Visibility = this.Fibel != null ? Visibility.Hidden : Visibility.Visible;
            btnExport.Visibility = this.Fibel == null ? Visibility.Hidden : Visibility.Visible;
            btnCreateWordList.Visibility = this.Fibel == null ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// Switches the editing controls on or off from the row's IsReadOnly flag, shows its name
        /// as the subtitle, then rebuilds the letter labels and name box from the row.
        /// </summary>
        private void UpdateUi(Data.SQLiteDataSet.FibelRow fibelRow)
        {
            teLetter.Visibility = fibelRow.IsReadOnly ? Visibility.Hidden : Visibility.Visible;
            btnNewLetter.Visibility = fibelRow.IsReadOnly ? Visibility.Hidden : Visibility.Visible;
            btnDeleteLetter.Visibility = fibelRow.IsReadOnly ? Visibility.Hidden : Visibility.Visible;
            teName.IsReadOnly = fibelRow.IsReadOnly;
            flcLetters.AllowItemMoving = !fibelRow.IsReadOnly;

            lblSubTitle.Content = fibelRow.Name;

            this.SetFibel(fibelRow, true);
        }


        private void Button_Click_MainMenu(object sender, RoutedEventArgs e)
        {
            // Discards uncommitted edits to primer rows before leaving. Label edits never reach a
            // row until Save, so nothing else needs undoing.
            this.dataProvider.IxreroDataSet.Fibel.RejectChanges();

            if (this.NavigationService != null)
            {
                this.NavigationService.Navigate(new MainMenuPage());
            }
        }

        /// <summary>
        /// Same discard as the main-menu button, then returns to the previous page.
        /// </summary>
        private void Button_Click_Back(object sender, RoutedEventArgs e)
        {
            this.dataProvider.IxreroDataSet.Fibel.RejectChanges();

            if (this.NavigationService != null)
            {
                this.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Validates in order: a non-empty name, a name unique among the other primers, and at
        /// least one vocal plus at least one non-vocal. These errors abort. Soft warnings are then
        /// collected and confirmed in a single dialog before writing.
        /// </summary>
        private void Button_Click_Save(object sender, RoutedEventArgs e)
        {
            Log.Debug("Save Fibel: Start saving");
            if (string.IsNullOrEmpty(this.teName.Text))
            {
                MessageBox.Show(Properties.Resources.FibelConfigurationPage_NameEmpty, Properties.Resources.FibelConfigurationPage_Error_Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // The name comparison is exact and case-sensitive. The primer being edited is excluded
            // by ObjId, so it can keep its own name.
            if (this.dataProvider.IxreroDataSet.Fibel.Any(f => f.Name.Equals(this.teName.Text) && (this.Fibel == null || this.Fibel.ObjId != f.ObjId)))
            {
                MessageBox.Show(string.Format(Properties.Resources.FibelConfigurationPage_NameExists, this.teName.Text), Properties.Resources.FibelConfigurationPage_Error_Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            Log.Debug("Save Fibel: Read letters");
            // A fresh row collects the name and letters. It is added to the table only for a new
            // primer; for an existing one, its values are copied onto that row instead.
            var newFibel = this.dataProvider.IxreroDataSet.Fibel.NewFibelRow();
            newFibel.Name = this.teName.Text;
            var confirmList = new List<string>();
            // Letters are read in the current visual order of the labels. Empty labels are
            // skipped, so a label added but never typed into is not saved.
            var letters = flcLetters.Children.OfType<Label>().Select(l => l.Content as string).Where(letter => !string.IsNullOrEmpty(letter)).ToList();

            Log.Debug("Save Fibel: Validate");
            // Rejects an empty set, a set without any vocal, and a set made only of vocals.
            // Example: with vocals a and e, {a, e} fails and {a, m} passes.
            if (letters.Count == 0 || !letters.Any(l => this.vocalList.Contains(l)) || letters.All(l => this.vocalList.Contains(l)))
            {
                MessageBox.Show(Properties.Resources.FibelConfigurationPage_NoVocalsOrCons, Properties.Resources.FibelConfigurationPage_Error_Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // The count warning uses threshold 8 below 8 letters and threshold 16 for 8 to 15
            // letters. From 16 letters on, no count warning is raised.
            if (letters.Count < 8)
            {
                confirmList.Add(string.Format(Properties.Resources.FibelConfigurationPage_Warning_NrOfLetters, 8));
            }
            else if (letters.Count < 16)
            {
                confirmList.Add(string.Format(Properties.Resources.FibelConfigurationPage_Warning_NrOfLetters,16));
            }
            // Letters that appear more than once, each listed a single time, e.g. m,a,m,a gives
            // "m, a".
            var doubleLetters = letters.GroupBy(x => x).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
            if (doubleLetters.Count > 0)
            {
                confirmList.Add(Properties.Resources.FibelConfigurationPage_Warning_DoubleLetters + string.Join(", ", doubleLetters));
            }
            // One warning per letter that contains any non-letter character, e.g. "a1" or "-".
            // Multi-character letters such as "ch" pass.
            confirmList.AddRange(from letter in letters where !letter.All(char.IsLetter) select Properties.Resources.FibelConfigurationPage_Warning_Irregular + letter);
            // Warnings are joined with line breaks in one Yes/No dialog. Answering No leaves
            // everything unsaved and keeps the page open.
            if (confirmList.Count > 0 && MessageBox.Show(confirmList.Aggregate((r, i) => r + "\r\n" + i) + Properties.Resources.FibelConfigurationPage_Warning_Save, "Warnung", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
            {
                return;
            }

            Log.Debug("Save Fibel: Fibel to DB");
            // Stored back as a single comma-separated string, the same format SetFibel and the
            // word-list builder split on.
            newFibel.Letters = string.Join(",", letters);
            newFibel.IsReadOnly = false;
            // Saved primers are always stored as editable, including imported ones that were
            // flagged read-only in the file.
            if (this.Fibel == null)
            {
                Log.DebugFormat("Add new Fibel {0}.", newFibel.Name);
                this.dataProvider.IxreroDataSet.Fibel.AddFibelRow(newFibel);
            }
            else
            {
                Log.DebugFormat("Update Fibel {0} with ObjId {1}.", newFibel.Name, this.Fibel.ObjId);
                this.Fibel.Name = newFibel.Name;
                this.Fibel.Letters = newFibel.Letters;
            }
            // The primer is committed first. The word-list rows below take their primer ObjId as
            // read after this commit.
            this.dataProvider.Update();

            // Only set by an import that the user chose to include word lists for.
            if (this.ImportedWordLists != null && this.ImportedWordLists.Any())
            {
                Log.Debug("Save Fibel: Wordlists to DB");
                foreach (var importedWordList in this.ImportedWordLists)
                {
                    var newWordList = this.dataProvider.IxreroDataSet.WordList.NewWordListRow();
                    newWordList.Name = importedWordList.Name;
                    newWordList.Words = importedWordList.Words;
                    // Links the list to the existing primer when editing, otherwise to the newly
                    // added row.
                    newWordList.This2Fibel = this.Fibel != null ? this.Fibel.ObjId : newFibel.ObjId;
                    Log.DebugFormat("Add new WordList {0}.", newWordList.Name);
                    this.dataProvider.IxreroDataSet.WordList.AddWordListRow(newWordList);
                }
                this.dataProvider.Update();
            }

            Log.Debug("Save Fibel: Finished");
            if (this.NavigationService != null)
            {
                this.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Reads an XML file into a fresh typed data set and loads its first primer into the page
        /// as a new, unsaved primer. Only the first primer row in the file is used. Any failure
        /// while reading ends in the catch with a warning dialog.
        /// </summary>
        private void Button_Click_Import(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog
            {
                DefaultExt = ".xml",
                Filter = "XML|*.xml",
                Title = Properties.Resources.FibelConfigurationPage_ImportFibel_Caption
            };

            var showDialog = openFileDialog.ShowDialog();
            if (showDialog != null && showDialog.Value)
            {
                try
                {
                    var stream = openFileDialog.OpenFile();
                    var dataSet = new Data.SQLiteDataSet();
                    // DTDs are prohibited and no resolver is set. A file containing a DTD
                    // therefore throws and ends in the catch below. Disposing the reader closes
                    // the file, also when reading throws.
                    using (var reader = System.Xml.XmlReader.Create(stream, new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Prohibit, XmlResolver = null, CloseInput = true }))
                    {
                        dataSet.ReadXml(reader);
                    }

                    // A file without a primer row is reported as an import error. The page stays
                    // unchanged in that case.
                    var fibelRow = dataSet.Fibel.FirstOrDefault();
                    if (fibelRow != null)
                    {
                        // Clearing Fibel makes the next save insert a new row instead of
                        // overwriting the primer that was open.
                        this.Fibel = null;
                        cbePattern.Visibility = Visibility.Hidden;
                        lblPattern.Visibility = Visibility.Hidden;
                        btnDeleteFibel.Visibility = Visibility.Hidden;
                        btnSave.Visibility = Visibility.Visible;
                        // The imported row's own IsReadOnly flag decides whether the letter
                        // editing controls are shown.
                        UpdateUi(fibelRow);
                        if (MessageBox.Show(Properties.Resources.FibelConfigurationPage_ImportWordLists, Properties.Resources.FibelConfigurationPage_ImportFibel_Caption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            this.ImportedWordLists = dataSet.WordList.ToList();
                        }
                        else
                        {
                            // Lists kept from an earlier import are dropped with it.
                            this.ImportedWordLists = null;
                        }
                    }
                    else
                    {
                        Log.Error("Error at Fibel Import - no Fibel found.");
                        MessageBox.Show(Properties.Resources.FibelConfigurationPage_Warning_Import, "Fehler", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                    stream.Close();
                }
                catch (Exception ex)
                {
                    Log.Error("Error at Fibel Import.", ex);
                    MessageBox.Show(Properties.Resources.FibelConfigurationPage_Warning_Import, "Fehler", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Copies the current primer, and optionally its word lists, into an empty data set and
        /// writes that set as XML. The resulting file is the format Button_Click_Import reads back.
        /// </summary>
        private void Button_Click_Export(object sender, RoutedEventArgs e)
        {
            if (this.Fibel == null)
            {
                MessageBox.Show(Properties.Resources.FibelConfigurationPage_Warning_Export, "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var dataSet = new Data.SQLiteDataSet();
            // ImportRow copies the row into the separate data set, so the live table is not
            // touched.
            dataSet.Fibel.ImportRow(this.Fibel);
            if (MessageBox.Show(Properties.Resources.FibelConfigurationPage_ExportWordLists, Properties.Resources.FibelConfigurationPage_ExportFibel_Caption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Word lists are matched by their primer reference. Lists without a primer are
                // skipped.
                foreach (var wordList in this.dataProvider.IxreroDataSet.WordList.Where(w => !w.IsThis2FibelNull() && w.This2Fibel == this.Fibel.ObjId))
                {
                    dataSet.WordList.ImportRow(wordList);
                }
            }

            var saveFileDialog = new SaveFileDialog
            {
				Filter = "XML|*.xml",
				Title = Properties.Resources.FibelConfigurationPage_ExportFibel_Caption,
				FileName = this.Fibel.Name
			};

			var showDialog = saveFileDialog.ShowDialog();

            if (showDialog != null && showDialog.Value && !string.IsNullOrEmpty(saveFileDialog.FileName))
            {
                using (var stream = saveFileDialog.OpenFile())
                {
                    dataSet.WriteXml(stream);
                }
            }
        }

        /// <summary>
        /// For each standard word, finds the latest position in the primer's letter order among the
        /// letters the word contains, after skipping some letter-combination cases. The word then
        /// goes into the bucket for that position. The buckets and comparison figures are only
        /// written to the debug log.
        /// </summary>
        private void Button_Click_CreateWordList(object sender, RoutedEventArgs e)
        {
            var wordListsList = new List<List<string>>();
            var fibelLetterList = this.Fibel.Letters.Split(',').ToList();
            // All words from the word lists linked to this primer. They are only used for the
            // comparison logs below.
            var fibelWords = this.Fibel.GetWordListRows().SelectMany(l => l.Words.Split(',')).ToList();

            Log.Debug("Anzahl der Standard-Wörter: " + this.standardWords.Count);
            Log.Debug("Anzahl der Wörter in der Fibel: " + fibelWords.Count);
            Log.Debug("Falsch oder zu viel: " + string.Join(",", fibelWords.Where(f => !this.standardWords.Contains(f)) ));
            Log.Debug("Fehlt: " + string.Join(",", this.standardWords.Where(f => !fibelWords.Contains(f))));
            Log.Debug("Doppelt: " + string.Join(",", fibelWords.GroupBy(w => w).Where(group => group.Count() > 1).Select(g => g.Key)));

            // One bucket per primer letter, in primer order.
            for (var i = 0; i < fibelLetterList.Count; i++)
            {
                wordListsList.Add(new List<string>());
            }

            // Example with letters m,a,l,i,ch and the word "Milch": m counts at 0, i at 3, l at 2
            // and ch at 4, so the word goes into the ch bucket at index 4.
            foreach (var standardWord in this.standardWords)
            {
                // Stays 0 when no primer letter is found in the word, so such words land in the
                // first letter's bucket.
                var index = 0;
                foreach (var letter in fibelLetterList)
                {
                    if (!standardWord.ToLower().Contains(letter.ToLower()))
                    {
                        continue;
                    }

                    // IndexOf returns the first occurrence. A letter listed twice in the primer
                    // therefore counts at its earlier position.
                    var letterIndex = fibelLetterList.IndexOf(letter);

                    // Only the first lowercase "c" in the word is checked. If it is followed by
                    // "h" or "k", the letter c is not counted for this word.
                    if (letter.ToLower().Equals("c"))
                    {
                        var position = standardWord.IndexOf("c", StringComparison.Ordinal);
                        if (position > -1 && standardWord.Length > position + 1)
                        {
                            if (standardWord[position + 1].Equals('h'))
                            {
                                continue;
                            }
                            if (standardWord[position + 1].Equals('k'))
                            {
                                continue;
                            }
                        }
                    }
                    else if (letter.ToLower().Equals("ch"))
                    {
                        // A "ch" directly after an "s", as in "Schule", is not counted. Only the
                        // first "ch" occurrence is checked.
                        var position = standardWord.IndexOf("ch", StringComparison.OrdinalIgnoreCase);
                        if (position > 0 && standardWord.ToLower()[position - 1].Equals('s'))
                        {
                            continue;
                        }
                    }
                    else if (letter.ToLower().Equals("h"))
                    {
                        // An "h" directly after a "c" is part of "ch" and is not counted. Only the
                        // first "h" in the word is checked.
                        var position = standardWord.IndexOf("h", StringComparison.OrdinalIgnoreCase);
                        if (position > 0 && standardWord.ToLower()[position - 1].Equals('c'))
                        {
                            continue;
                        }
                    }
                    else if (letter.ToLower().Equals("st"))
                    {
                        // "st" counts only when the word starts with it. An "st" found further in,
                        // as in "Post", is skipped.
                        var position = standardWord.IndexOf("st", StringComparison.OrdinalIgnoreCase);
                        if (position > 0)
                        {
                            continue;
                        }
                    }

                    // Keeps the largest qualifying letter position, i.e. the last primer letter
                    // needed for the word.
                    if (letterIndex > index)
                    {
                        index = letterIndex;
                    }
                }

                wordListsList[index].Add(standardWord);
            }

            Log.Debug("Wortlisten für Fibel " + this.Fibel.Name);
            // Logs each letter followed by the words assigned to it.
            for (var i = 0; i < fibelLetterList.Count; i++)
            {
                Log.Debug(fibelLetterList[i] + ": ");
                if (wordListsList[i] != null)
                {
                    Log.Debug(string.Join(",", wordListsList[i]));
                }
            }
        }

        /// <summary>
        /// Clicking any letter label selects it for editing in the text box.
        /// </summary>
        private void Letter_Click(object sender, MouseButtonEventArgs e)
        {
            var label = sender as Label;
            if (label != null)
            {
                this.MarkLetter(label);
            }
        }

        /// <summary>
        /// Appends an empty white label, selects it and focuses the text box, so typing fills the
        /// new letter straight away.
        /// </summary>
        private void Button_Click_AddLetter(object sender, RoutedEventArgs e)
        {
            var letter = this.AddLetter(string.Empty, LetterType.None);
            this.MarkLetter(letter);
            this.teLetter.IsReadOnly = false;
            this.teLetter.Focus();
        }

        /// <summary>
        /// Return adds a further empty letter the same way as the add button, so letters can be
        /// typed one after another.
        /// </summary>
        private void teLetter_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var letter = this.AddLetter(string.Empty, LetterType.None);
                this.MarkLetter(letter);
                this.teLetter.IsReadOnly = false;
                this.teLetter.Focus();
            }
        }

        /// <summary>
        /// Removes the selected label, if any, and always clears the selection and locks the text
        /// box.
        /// </summary>
        private void Button_Click_DeleteLetter(object sender, RoutedEventArgs e)
        {
            if (this.markedLetter != null)
            {
                flcLetters.Children.Remove(this.markedLetter);
            }
            this.NoLetterMarked();

            // The panel widens from 430 to 450 once it holds more than 48 labels. AddLetter
            // applies the same rule.
            flcLetters.Width = flcLetters.Children.OfType<Label>().Count() > 48 ? 450 : 430;
        }

        /// <summary>
        /// Mirrors every text change into the selected label. The label's color is only updated
        /// when another label gets selected.
        /// </summary>
        private void teLetter_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (this.markedLetter != null)
            {
                this.markedLetter.Content = teLetter.Text;
            }
        }

        /// <summary>
        /// Copies the chosen template's letters but keeps the typed name, and Fibel stays null, so
        /// saving creates a new primer.
        /// </summary>
        private void cbePattern_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            var fibelRow = cbePattern.SelectedItem as Data.SQLiteDataSet.FibelRow;
            if (fibelRow != null)
            {
                this.SetFibel(fibelRow, false);
            }
        }

        /// <summary>
        /// After confirmation, clears the primer reference on every child row that points to this
        /// primer, deletes the primer row and commits. Its word lists are only logged here.
        /// </summary>
        private void Button_Click_DeleteFibel(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(string.Format(Properties.Resources.FibelConfigurationPage_DeleteFibel_Text, this.Fibel.Name), Properties.Resources.FibelConfigurationPage_DeleteFibel_Caption, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.Cancel)
            {
                return;
            }

            Log.DebugFormat("Fibel {0} with ObjId {1} gets deleted.", this.Fibel.Name, this.Fibel.ObjId);
            foreach (var wordList in this.Fibel.GetWordListRows())
            {
                Log.DebugFormat("WordList {0} with ObjId {1} gets deleted.", wordList.Name, wordList.ObjId);
            }
            // Child references are cleared before the primer row is deleted, so no child keeps
            // pointing at a removed ObjId.
            this.dataProvider.IxreroDataSet.Child.Where(c => !c.IsThis2FibelNull() && c.This2Fibel == this.Fibel.ObjId).ToList().ForEach(c => c.SetThis2FibelNull());
            this.Fibel.Delete();

            this.dataProvider.Update();

            if (this.NavigationService != null)
            {
                this.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// The new letter is highlighted. The previously marked one, unless it is the same, is
        /// recolored from its current content, so edits typed into it take effect in its color
        /// here.
        /// </summary>
        private void MarkLetter(Label letter)
        {
            letter.Background = new SolidColorBrush { Color = Color.FromArgb(255, 220, 23, 70) };
            if (this.markedLetter != null && this.markedLetter != letter)
            {
                var markedLetterStr = this.markedLetter.Content as string;
                if (markedLetterStr != null)
                {
                    // Empty content gives white, a vocal gives blue, and anything else gives
                    // green. Vocals are looked up as in SetFibel.
                    var type = string.IsNullOrEmpty(markedLetterStr) ? LetterType.None :
                                                    this.vocalList.Contains(markedLetterStr) ? LetterType.Vocal : LetterType.Consonant;

                    this.markedLetter.Background = this.GetLetterBackground(type);
                }
            }

            this.markedLetter = letter;
            this.teLetter.Text = letter.Content as string;
            this.teLetter.IsReadOnly = false;
            this.teLetter.Focus();
        }

        /// <summary>
        /// Creates a label with the given text and color type, hooks up its click handler and
        /// appends it at the end of the panel. The panel's width is then adjusted to the new label
        /// count.
        /// </summary>
        private Label AddLetter(string content, LetterType type)
        {
            var letter = new Label { Height = 30, Width = 50, Content = content, Background = this.GetLetterBackground(type), BorderBrush = new SolidColorBrush { Color = Color.FromArgb(255, 0, 0, 0) },
                                                BorderThickness = new Thickness(1), VerticalContentAlignment = VerticalAlignment.Center, HorizontalContentAlignment = HorizontalAlignment.Center,
                                                FontSize = this.fontSize, FontFamily = this.fontFamily, Cursor = Cursors.Hand};

            letter.MouseLeftButtonDown += Letter_Click;

            flcLetters.Children.Add(letter);
            flcLetters.Width = flcLetters.Children.OfType<Label>().Count() > 48 ? 450 : 430;

            return letter;
        }

        /// <summary>
        /// Vocals get light blue and consonants light green. Any other type, in practice None, gets
        /// white.
        /// </summary>
        private SolidColorBrush GetLetterBackground(LetterType type)
        {
            switch (type)
            {
                case LetterType.Vocal:
                    return new SolidColorBrush { Color = Color.FromArgb(255, 150, 200, 250) };
                case LetterType.Consonant:
                    return new SolidColorBrush { Color = Color.FromArgb(255, 200, 250, 150) };
            }
            return new SolidColorBrush { Color = Color.FromArgb(255, 255, 255, 255) };
        }

        /// <summary>
        /// Clears the selection and every label, optionally copies the name, then creates one label
        /// per comma-separated letter. Each letter is colored as a vocal or a consonant by exact
        /// lookup in the vocal list.
        /// </summary>
        private void SetFibel(Data.SQLiteDataSet.FibelRow fibel, bool setName)
        {
            this.NoLetterMarked();
            flcLetters.Children.Clear();
            if (setName)
            {
                this.teName.Text = fibel.Name;
            }

            foreach (var letter in fibel.Letters.Split(',').ToList())
            {
                this.AddLetter(letter, this.vocalList.Contains(letter) ? LetterType.Vocal : LetterType.Consonant);
            }
        }

        /// <summary>
        /// Resets to the no-selection state: empty, read-only text box and no marked label. Later
        /// text changes therefore update no label.
        /// </summary>
        private void NoLetterMarked()
        {
            teLetter.Text = string.Empty;
            teLetter.IsReadOnly = true;
            this.markedLetter = null;
        }

        /// <summary>
        /// Color category of a letter label. None is used only for newly added, still empty labels.
        /// </summary>
        private enum LetterType
        {
            Vocal = 0,
            Consonant = 1,
            None = 2
        }
    }
}
