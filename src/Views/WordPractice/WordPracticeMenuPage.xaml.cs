/*
 * Shows the word lists as DevExpress tiles that the user checks to choose lists for a child, then
 * saves that choice or starts a practice. Each Loaded event reuses the tiles already in the tile
 * control and makes more when needed. It builds one group per book set from the data set, plus a
 * last group for lists that have no book set, then restores the tile order saved in a
 * user-settings XML file. A tile's Tag holds -1 for an add tile and the word list's ObjId
 * otherwise; the save, context-menu and filter handlers all read it back. Save writes the layout
 * and the child's settings first, then replaces the child's Child2WordList rows with the checked
 * lists before it navigates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ixrero.Lesen.Data;
using log4net;
using Ixrero.Lesen.Domain;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.LayoutControl;
using System.Xml;
using Ixrero.Lesen.Utils;
using Microsoft.Win32;
using DevExpress.Xpf.Editors;

namespace Ixrero.Lesen.Views.WordPractice
{
    /// <summary>
    /// Main menu page for the word practice module.
    /// </summary>
    public partial class WordPracticeMenuPage : Page
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(WordPracticeMenuPage));

        /// <summary>
        /// Gets the data provider mostly required for the configuration.
        /// </summary>
        private readonly DataProviderSQLite dataProvider;

        /// <summary>
        /// Filled on the first Loaded event only, with the tiles then in the control, and never
        /// reassigned. CreateNewTile copies styles from it by index modulo 18, so it must hold at
        /// least 18 tiles.
        /// </summary>
        private List<CheckedTile> initialTileList;

        /// <summary>
        /// Gets or sets the child, whose word lists the user should select.
        /// </summary>
        public SQLiteDataSet.ChildRow Child { get; set; }

        /// <summary>
        /// Gets or sets a preselected book set, which should be selected in menus.
        /// </summary>
        public SQLiteDataSet.FibelRow Fibel { get; set; }

        /// <summary>
        /// Gets or sets the usage type of this page.
        /// </summary>
        public PageType Type { get; set; }

        /// <summary>
        /// Gets or sets, whether the back button is visible.
        /// </summary>
        public bool BackButtonVisible { get; set; }

        /// <summary>
        /// Gets or sets, whether the user already did some configuration (e.g. by clicking on one of the add tiles).
        /// </summary>
        public bool WordListConfigured { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WordPracticeMenuPage"/> class.
        /// </summary>
        public WordPracticeMenuPage()
        {
            InitializeComponent();
            dataProvider = DataProviderSQLite.GetInstance();
            // The items are FibelRow objects sorted by Name; SetTileVisibility casts the selected
            // items back to FibelRow.
            cbeFibel.ItemsSource = dataProvider.IxreroDataSet.Fibel.ToList().OrderBy(f => f.Name);

            // apply data for this page
            Loaded += Page_Loaded;
        }

        /// <summary>
        /// Saves the tile layout.
        /// </summary>
        private void SaveLayout()
        {
            // The layout file is written only while the control holds at least one tile; a null
            // writer skips the write silently.
            if (tileLayoutControl.Children.OfType<CheckedTile>().Count() != 0)
            {
                XmlWriter userSettingsWriter = AppSettings.GetInstance().GetUserSettingsWriter("WordPracticeMenuLayout.xml");
                if (userSettingsWriter != null)
                {
                    tileLayoutControl.WriteToXML(userSettingsWriter);
                    userSettingsWriter.Close();
                }
            }

            if (Child != null)
            {
                // decimal.ToInt64 truncates toward zero, so 7.9 is stored as 7. The sign records
                // the practice-time combo: index 1 stores the value negated, so 5 becomes -5.
                // Page_Loaded splits the sign back off.
                Child.WordPracticeTime = decimal.ToInt64(sePracticeTime.Value);
                if (cbPracticeTime.SelectedIndex == 1)
                {
                    Child.WordPracticeTime *= -1;
                }
                Child.ShowAnimation = cbAnimation.IsChecked.GetValueOrDefault();                
                dataProvider.Update();
            }
        }

        /// <summary>
        /// Event which fires after page loaded.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">Additional event informations.</param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Log.Debug("WordPracticeMenuPage loaded.");

            // The same flag decides whether tile 0 stays an add tile, which sets the start index i
            // below.
            var canAddWordList = CanAddWordList();
            btnImport.Visibility = canAddWordList
                ? Visibility.Visible
                : Visibility.Hidden;
            btnBack.Visibility = BackButtonVisible ? Visibility.Visible : Visibility.Hidden;

            // All tiles are reused. The loop below turns every tile into a hidden add tile, and
            // only index 0 stays visible. Tiles that end up without a word list are never added
            // back to the control.
            var tileList = GetTileList();
            if (initialTileList == null)
            {
                initialTileList = GetTileList();
            }

            foreach (var tile in tileList)
            {
                // Removing both handlers before adding one keeps repeated Loaded events from
                // subscribing the same handler twice. Removing a handler that is not subscribed
                // does nothing.
                tile.Click -= Tile_Click;
                tile.Click -= newTile_Click;
                tile.Click += newTile_Click;
                tile.Tag = -1L;
                SetTileText(tile, "Wortliste hinzufügen");
                tile.Header = string.Empty;
                tile.Visibility = tileList.IndexOf(tile) == 0 ? Visibility.Visible : Visibility.Collapsed;
                FlowLayoutControl.SetIsFlowBreak(tile, false);
                TileLayoutControl.SetGroupHeader(tile, null);
            }
            // When adding lists is not allowed, index 0 is overwritten by the first word list tile
            // instead of staying an add tile.
            var i = canAddWordList ? 1 : 0;

            // Book sets come in Name order, and only those that own at least one list are kept.
            // Lists with no book set are added last as one extra group. Every group is therefore
            // non-empty, so First() below cannot fail.
            var wordListTree = dataProvider.IxreroDataSet.Fibel.ToList().OrderBy(f => f.Name).Where(f => f.GetWordListRows().Any()).Select(f => f.GetWordListRows()).ToList();
            if (dataProvider.IxreroDataSet.WordList.Any(l => l.IsThis2FibelNull()))
            {
                wordListTree.Add(dataProvider.IxreroDataSet.WordList.Where(l => l.IsThis2FibelNull()).ToArray());
            }

            foreach (var wordLists in wordListTree)
            {
                // CreateNewTile adds a tile only when i equals the list count, so existing tiles
                // are used up first.
                CreateNewTile(i, tileList);
                // The group header and flow break go on the tile at i, and the inner loop reuses
                // that same tile for the group's first list. Each group is therefore marked on its
                // first list tile, not on a separate tile.
                var groupTile = tileList[i];
                var fibelRow = wordLists.First().FibelRow;
                FlowLayoutControl.SetIsFlowBreak(groupTile, true);
                TileLayoutControl.SetGroupHeader(groupTile, fibelRow != null ? fibelRow.Name : Properties.Resources.General_NotReferenced);

                foreach (var list in wordLists)
                {
                    CreateNewTile(i, tileList);
                    var tile = tileList[i];
                    tile.Click -= Tile_Click;
                    tile.Click -= newTile_Click;
                    tile.Click += Tile_Click;
                    tile.Tag = list.ObjId;
                    tile.Header = list.IsThis2FibelNull() ? string.Empty : list.FibelRow.Name;
                    SetTileText(tile, list.Name);
                    // This name is the key used to match entries in the saved layout file further
                    // down.
                    tile.Name = string.Format("tile_{0}", list.ObjId);
                    tile.Visibility = Visibility.Visible;
                    ++i;
                }
            }

            // Clearing detaches every tile from the control, but tileList still holds them. The
            // add tile is placed first, and the later steps add the rest back from tileList.
            tileLayoutControl.Children.Clear();
            if (canAddWordList)
            {
                var tile = tileList[0];
                tileLayoutControl.Children.Add(tile);
                tileList.Remove(tile);
            }

            // Tiles named in the saved "Element"/"ID" entries are added in file order and removed
            // from tileList. IDs that match no tile, such as deleted lists, are skipped.
            var reader = AppSettings.GetInstance().GetUserSettingsReader("WordPracticeMenuLayout.xml");
            if (reader != null)
            {
                while (reader.ReadToFollowing("Element"))
                {
                    reader.MoveToAttribute("ID");
                    var id = reader.Value;

                    var moveTile = tileList.FirstOrDefault(t => t.Name.Equals(id));
                    if (moveTile != null)
                    {
                        tileLayoutControl.Children.Add(moveTile);
                        tileList.Remove(moveTile);
                    }
                }
                reader.Close();
            }

            // Handles the tiles the saved layout did not place, such as new lists or all of them
            // when no file exists. Tiles whose Tag is not positive, meaning add tiles and unused
            // reused tiles, are left out of the control.
            foreach (var tile in tileList)
            {
                var objId = tile.Tag as long?;
                var inserted = true;

                if (objId.HasValue && objId.Value > 0)
                {
                    // First throws if no word list has this ObjId.
                    var wordList = dataProvider.IxreroDataSet.WordList.First(l => l.ObjId == objId);

                    foreach (var child in tileLayoutControl.Children)
                    {
                        var childTile = child as CheckedTile;
                        if (childTile != null)
                        {
                            // Only tiles with a group header mark the start of a group. A group
                            // matches by the book set's name, or by the NotReferenced label for
                            // lists without a book set.
                            var headerText = TileLayoutControl.GetGroupHeader(childTile) as string;
                            if (!string.IsNullOrEmpty(headerText))
                            {
                                if (wordList.FibelRow == null && headerText.Equals(Properties.Resources.General_NotReferenced)
                                    || wordList.FibelRow != null && headerText.Equals(wordList.FibelRow.Name))
                                {
                                    // Starting at the group's first tile, this walks over tiles
                                    // whose Header equals the book set name, or is empty for
                                    // unreferenced lists, and inserts after them. For example,
                                    // with [add, A1, A2, B1] and a new A3, the walk passes indexes
                                    // 1 and 2 and stops at B1, so A3 goes to index 3.
                                    var childIndex = tileLayoutControl.Children.IndexOf(childTile);
                                    while (childIndex < tileLayoutControl.Children.Count
                                           && tileLayoutControl.Children[childIndex] is CheckedTile
                                           && ((CheckedTile)tileLayoutControl.Children[childIndex]).Header is string
                                           && (wordList.FibelRow != null && ((string)((CheckedTile)tileLayoutControl.Children[childIndex]).Header).Equals(wordList.FibelRow.Name)
                                               || wordList.FibelRow == null && string.IsNullOrEmpty((string)((CheckedTile)tileLayoutControl.Children[childIndex]).Header)))
                                    {
                                        childIndex++;
                                    }
                                    tileLayoutControl.Children.Insert(childIndex, tile);
                                    // inserted stays true only when no matching group was found,
                                    // and in that case the tile is appended below as the start of
                                    // a new group.
                                    inserted = false;
                                    break;
                                }
                            }
                        }
                    }

                    if (inserted)
                    {
                        tileLayoutControl.Children.Add(tile);
                        FlowLayoutControl.SetIsFlowBreak(tile, true);
                        TileLayoutControl.SetGroupHeader(tile, wordList.FibelRow != null ? wordList.FibelRow.Name : Properties.Resources.General_NotReferenced);
                    }
                }
            }

            tileLayoutControl.UpdateLayout();
            // The list is read again because the tile order in the control has changed since
            // tileList was built.
            tileList = GetTileList();

            foreach (var tile in tileList)
            {
                var objId = tile.Tag as long?;
                if (objId.HasValue && objId.Value > 0)
                {
                    var wordList = dataProvider.IxreroDataSet.WordList.First(l => l.ObjId == objId);
                    // A tile is checked only when the child has a Child2WordList row for that
                    // list. With no child, every tile is unchecked.
                    tile.IsChecked = Child != null && wordList.GetChild2WordListRows().Any(r => r.ChildRow.ObjId == Child.ObjId);
                    tile.UpdateLayout();
                }
            }

            if (Child != null)
            {
                if (!Child.IsWordPracticeTimeNull())
                {
                    // Only the size of the time goes into the editor; the sign picks the combo
                    // index below. A null time keeps the editor's current value and selects index
                    // 0. A stored 0 is not greater than 0, so it selects index 1. A null
                    // ShowAnimation counts as checked.
                    sePracticeTime.Value = Math.Abs(Child.WordPracticeTime);
                }
                cbAnimation.IsChecked = Child.IsShowAnimationNull() || Child.ShowAnimation;
                cbPracticeTime.SelectedIndex = Child.IsWordPracticeTimeNull() || Child.WordPracticeTime > 0
                                                   ? 0
                                                   : 1;
            }

            // Once the user has opened a list from the context menu, a later Loaded keeps the
            // current book-set filter. Otherwise the filter is reset to the preselected book set
            // or to all book sets.
            if (WordListConfigured)
            {
                SetTileVisibility();
            }
            else
            {
                // EditValue takes the ObjIds of the book sets to select, not the rows.
                cbeFibel.EditValue = Fibel == null
                                         ? dataProvider.IxreroDataSet.Fibel.Select(f => (object)f.ObjId).ToList()
                                         : new List<object> { Fibel.ObjId };
            }

            lblSubTitle.Content = Fibel != null
                ? Fibel.Name
                : string.Empty;
            lblChild.Content = Child != null ? DataSetHelper.GetFullName(Child) : string.Empty;
            // The same button saves in configuration mode and starts a practice otherwise;
            // Button_Click_Save branches on Type the same way.
            btnSave.ToolTip = Type == PageType.Configuration ? "Wortübung speichern" : "Wortübung starten";
        }

        /// <summary>
        /// Creates a new tile for the word list.
        /// </summary>
        /// <param name="i">At which index the new tile should be inserted.</param>
        /// <param name="tileList">List of tiles for add-tile generation.</param>
        private void CreateNewTile(int i, IList<CheckedTile> tileList)
        {
            // Does nothing unless i is exactly one past the last tile. A smaller i reuses an
            // existing tile, so callers must raise i by at most one between calls.
            if (i != tileList.Count)
            {
                return;
            }

            // The style is copied from one of the 18 XAML tiles. For example, i = 18 copies index 1
            // and i = 20 copies index 3.
            var sampleTile = initialTileList[(i + 1) % 18];

            var newTile = new CheckedTile
            {
                Name = "newTile",
                Width = sampleTile.Width,
                Height = sampleTile.Height,
                Background = sampleTile.Background,
                Cursor = sampleTile.Cursor,
                VerticalContentAlignment = sampleTile.VerticalContentAlignment,
                Padding = sampleTile.Padding,
                ContextMenu = sampleTile.ContextMenu,
                Content = new StackPanel(),
                Tag = -1L
            };

            // The handlers are attached directly because a tile built in code gets no XAML event
            // wiring. A tile later given a list has newTile_Click swapped for Tile_Click by
            // Page_Loaded.
            newTile.ContextMenuOpening += tile_ContextMenuOpening;
            newTile.Click += newTile_Click;

            var sampleContentPanel = sampleTile.Content as StackPanel;
            if (sampleContentPanel != null)
            {
                // The text block is copied only when the sample's first child is a TextBlock.
                // SetTileText expects that same layout and otherwise leaves the tile unchanged.
                var sampleText = sampleContentPanel.Children[0] as TextBlock;
                if (sampleText != null)
                {
                    ((StackPanel)newTile.Content).Children.Add(new TextBlock
                    {
                        Text = "Neue Wortliste",
                        TextWrapping = sampleText.TextWrapping,
                        HorizontalAlignment = sampleText.HorizontalAlignment,
                        TextAlignment = sampleText.TextAlignment,
                        VerticalAlignment = sampleText.VerticalAlignment,
                        Padding = sampleText.Padding,
                        FontFamily = sampleText.FontFamily,
                        FontStyle = sampleText.FontStyle,
                        FontSize = sampleText.FontSize
                    });
                }
            }

            tileList.Add(newTile);
        }

        /// <summary>
        /// Sets the text for a tile.
        /// </summary>
        /// <param name="tile">The Tile.</param>
        /// <param name="text">The Text.</param>
        private void SetTileText(Tile tile, string text)
        {
            var contentPanel = tile.Content as StackPanel;
            if (contentPanel != null)
            {
                // Assumes the text block is the first child of the StackPanel. An empty panel
                // would throw here, and any other content is ignored.
                var tileText = contentPanel.Children[0] as TextBlock;
                if (tileText != null)
                {
                    tileText.Text = text;
                }
            }
        }

        /// <summary>
        /// Backlink to the main menu (keeping tile layout).
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">Additional event informations.</param>
        private void Button_Click_MainMenu(object sender, RoutedEventArgs e)
        {
            // Unlike Back, this path saves the layout and the child's settings before leaving.
            this.SaveLayout();
            if (NavigationService != null)
            {
                NavigationService.Navigate(new MainMenuPage { Child = this.Child });
            }
        }

        /// <summary>
        /// Navigation action back to last page.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">Additional event informations.</param>
        private void Button_Click_Back(object sender, RoutedEventArgs e)
        {
            if (NavigationService != null)
            {
                NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Toggles the checked state if user clicks on a tile.
        /// </summary>
        /// <param name="sender">The sending tile.</param>
        /// <param name="e">Additional event informations.</param>
        private void Tile_Click(object sender, EventArgs e)
        {
            var tile = sender as CheckedTile;
            if (tile != null)
            {
                tile.IsChecked = !tile.IsChecked;
            }
        }

        /// <summary>
        /// Saves the configuration for selected tiles.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">Additional event informations.</param>
        private void Button_Click_Save(object sender, RoutedEventArgs e)
        {
            this.SaveLayout();
            var tileList = this.GetTileList();
            // wordListIds is a deferred query over the checked tiles. The ObjId of each word list
            // row is looked up in it.
            var wordListIds = tileList.Where(t => t.IsChecked).Select(t => t.Tag as long?);
            var wordLists = dataProvider.IxreroDataSet.WordList.Where(list => wordListIds.Contains(list.ObjId)).ToList();

            // save selection state in DB
            if (Child != null)
            {
                // All existing rows for the child are deleted and written first. New rows are then
                // added for the checked lists and written, so the stored set ends up equal to the
                // checked tiles.
                foreach (var row in Child.GetChild2WordListRows())
                {
                    row.Delete();
                }
                dataProvider.Update();

                foreach (var wordList in wordLists)
                {
                    var r = dataProvider.IxreroDataSet.Child2WordList.NewChild2WordListRow();
                    r.This2Child = Child.ObjId;
                    r.This2WordList = wordList.ObjId;
                    dataProvider.IxreroDataSet.Child2WordList.AddChild2WordListRow(r);
                }
                dataProvider.Update();
            }

            // In configuration mode the page returns to the main menu even when no list is
            // checked. In practice mode an empty choice shows an error and stays on the page.
            if (Type == PageType.Configuration)
            {
                if (NavigationService != null)
                {
                    NavigationService.Navigate(new MainMenuPage { Child = this.Child });
                }
            }
            else
            {
                if (!wordLists.Any())
                {
                    MessageBox.Show(Properties.Resources.WordPracticeMenuPage_NoWordList, Properties.Resources.WordPracticeMenuPage_Error_Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // create new practice entry
                SQLiteDataSet.PracticeRow practiceRow = null;
                // A practice row is created and written only when there is a child; without one,
                // the practice page receives a null PracticeRow.
                if (Child != null)
                {
                    practiceRow = dataProvider.IxreroDataSet.Practice.NewPracticeRow();
                    practiceRow.CreatedAt = DateTime.Now;
                    practiceRow.This2Child = Child.ObjId;
                    dataProvider.IxreroDataSet.Practice.AddPracticeRow(practiceRow);
                    dataProvider.Update();
                }

                // transition to word practice
                var practiceTime = decimal.ToInt32(sePracticeTime.Value);
                if (cbPracticeTime.SelectedIndex == 1)
                {
                    practiceTime *= -1;
                }
                var page = new WordPracticePage
                {
                    Child = Child,
                    Fibel = this.Fibel,
                    IsBeginner = false,
                    PracticeRow = practiceRow,
                    PracticeTime = practiceTime,
                    WordList = wordLists,
                    ShowAnimation = cbAnimation.IsChecked.GetValueOrDefault()
                };
                if (NavigationService != null)
                {
                    NavigationService.Navigate(page);
                }
            }
        }

        /// <summary>
        /// Navigation event to word practice configuration page.
        /// </summary>
        /// <param name="sender">The sending tile.</param>
        /// <param name="e">Additional event informations.</param>
        private void newTile_Click(object sender, EventArgs e)
        {
            var page = new WordPracticeConfigurationPage();
            if (NavigationService != null)
            {
                NavigationService.Navigate(page);
            }
        }

        /// <summary>
        /// Navigation event to word practice configuration page.
        /// </summary>
        /// <param name="sender">The sending tile.</param>
        /// <param name="e">Additional event informations.</param>
        private void MenuItem_Edit_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem == null)
            {
                return;
            }

            var contextMenu = menuItem.Parent as ContextMenu;
            if (contextMenu == null)
            {
                return;
            }

            // Set before navigating so that when Loaded fires again on this instance, the book-set
            // filter is kept instead of reset.
            WordListConfigured = true;
            var tile = contextMenu.PlacementTarget as CheckedTile;
            if (tile != null)
            {
                var wordListId = tile.Tag as long?;
                // The Tag is the list's ObjId. FirstOrDefault gives null for an unknown id, and
                // the configuration page then opens without a list.
                var wordList = dataProvider.IxreroDataSet.WordList.FirstOrDefault(list => list.ObjId == wordListId);
                var page = new WordPracticeConfigurationPage { WordList = wordList };
                if (NavigationService != null)
                {
                    NavigationService.Navigate(page);
                }
            }
        }

        /// <summary>
        /// Dis-/Enable context menu inner fields.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">Additional event informations.</param>
        private void tile_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var tile = sender as CheckedTile;
            // The unboxing cast requires every tile's Tag to be a boxed long, which Page_Loaded
            // and CreateNewTile ensure. Marking the event handled stops the context menu from
            // opening on add tiles.
            if (tile != null && (long)tile.Tag == -1)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Gets the tile panel.
        /// </summary>
        /// <returns>The list of tiles.</returns>
        private List<CheckedTile> GetTileList()
        {
            return tileLayoutControl.Children.OfType<CheckedTile>().ToList();
        }

        /// <summary>
        /// Opens a file dialog for previusly exported word lists and adds them to the database.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">Additional event informations.</param>
        private void Button_Click_Import(object sender, RoutedEventArgs e)
        {
            // create the file dialog
            var wordListFileDialog = new OpenFileDialog
                                   {
                                       DefaultExt = ".xml",
                                       Filter = "XML|*.xml",
                                       Title = Properties.Resources.WordPracticeConfigurationPage_ImportWordList_Caption
                                   };
            var result = wordListFileDialog.ShowDialog();
            if (result.HasValue && result.Value)
            {
                // try to read the the picked word list file
                try
                {
                    // Only the first WordList row in the file is used, and only its Name and Words
                    // are copied into a new row of the application's data set. The row is added to
                    // the in-memory table without calling Update here.
                    var importStream = wordListFileDialog.OpenFile();
                    var wordListDataSet = new SQLiteDataSet();
                    // DTD processing is prohibited and no resolver is set, so the file cannot pull
                    // in external content. Disposing the reader closes the file, also when reading
                    // throws.
                    using (var reader = XmlReader.Create(importStream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, CloseInput = true }))
                    {
                        // ReadXml fills a separate data set, so rows in the file never enter the
                        // application's tables directly.
                        wordListDataSet.ReadXml(reader);
                    }
                    var wordListRow = wordListDataSet.WordList.FirstOrDefault();
                    if (wordListRow != null)
                    {
                        // hack: import with new index
                        var newWordListRow = dataProvider.IxreroDataSet.WordList.NewWordListRow();
                        newWordListRow.Name = wordListRow.Name;
                        newWordListRow.Words = wordListRow.Words;
                        dataProvider.IxreroDataSet.WordList.AddWordListRow(newWordListRow);

                        // send user to configuration page
                        var page = new WordPracticeConfigurationPage { WordList = newWordListRow };
                        if (NavigationService != null)
                        {
                            NavigationService.Navigate(page);
                        }
                    }
                    else
                    {
                        // A file that parses but contains no word list gets the same warning as a
                        // file that fails to read; only the log message differs.
                        Log.Error("Error at WordList Import - no WordList found.");
                        MessageBox.Show(
                            Properties.Resources.WordPracticeConfigurationPage_Warning_Import,
                            "Fehler",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                    }
                    importStream.Close();
                }
                catch (Exception ex)
                {
                    // Any failure while opening, parsing or copying ends here; no row is added
                    // after an exception.
                    Log.Error("Error at WordList Import.", ex);
                    MessageBox.Show(
                        Properties.Resources.WordPracticeConfigurationPage_Warning_Import,
                        "Fehler",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Request a new Fibel.
        /// </summary>
        private void Button_Click_Request(object sender, RoutedEventArgs e)
        {
            // Outlook is checked before the dialog. If it is missing, confirming only logs the
            // request and no mail is sent. The mail has no recipients in its list.
            var isOutlookInstalled = MailHelper.IsOutlookInstalled();
            if (MessageBox.Show(
                Properties.Resources.FibelMenuPage_Request,
                Properties.Resources.FibelMenuPage_Request_Caption,
                MessageBoxButton.OKCancel,
                MessageBoxImage.Asterisk) != MessageBoxResult.OK)
            {
                return;
            }

            Log.Debug("New Fibel requested.");
            if (isOutlookInstalled)
            {
                MailHelper.SendEmail(
                    new List<string>(),
                    Properties.Resources.FibelMenuPage_Request_Caption,
                    Properties.Resources.FibelMenuPage_Request_Mail);
            }
        }

        /// <summary>
        /// Event, which fires if the fibel selection changes.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">Additional event informations.</param>
        private void cbeFibel_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            this.SetTileVisibility();
        }

        /// <summary>
        /// Sets visibility state of tiles dependent on the selection of fibels
        /// </summary>
        private void SetTileVisibility()
        {
            // The selected items are FibelRow objects from the ItemsSource set in the constructor.
            var filterFibelIDs = cbeFibel.SelectedItems.Select(o => ((SQLiteDataSet.FibelRow)o).ObjId).ToList();
            foreach (var tile in this.GetTileList())
            {
                var wordListId = tile.Tag as long?;
                // For a null Tag the lifted comparison is false, and for -1 it fails too, so add
                // tiles keep their visibility.
                if (wordListId > 0)
                {
                    // Single throws if no row or more than one row has this ObjId. Lists without a
                    // book set stay visible whatever the filter says.
                    var wordList = dataProvider.IxreroDataSet.WordList.Single(list => wordListId == list.ObjId);
                    tile.Visibility = wordList.IsThis2FibelNull() || filterFibelIDs.Contains(wordList.This2Fibel)
                                          ? Visibility.Visible
                                          : Visibility.Collapsed;
                    tile.UpdateLayout();
                }
            }
        }

        /// <summary>
        /// Re-select the tiles if tile order change.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ValueChangedEventArgs"/> instance containing the event data.</param>
        private void tileLayoutControl_ItemPositionChanged(object sender, ValueChangedEventArgs<int> e)
        {
            foreach (var tile in this.GetTileList())
            {
                if (tile.IsChecked)
                {
                    // Setting false then true on each checked tile raises two changes and ends in
                    // the same state, followed by a layout pass.
                    tile.IsChecked = false;
                    tile.IsChecked = true;
                    tile.UpdateLayout();
                }
            }
        }

        /// <summary>
        /// Can add new word lists for free?
        /// </summary>
        /// <returns>True, if the feature set allows adding word lists.</returns>
        private bool CanAddWordList()
        {
            var app = Application.Current as App;
            // Returns false whenever the current application is not an App instance.
            return app != null && app.FeatureSet.CanAddWordLists;
        }
    }
}
