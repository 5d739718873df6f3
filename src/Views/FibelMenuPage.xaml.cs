/*
 * Shows one tile per stored Fibel, sorted by name, plus an optional tile for adding one, and
 * routes a tile click to a follow-up page picked by Type. Each time the page loads, Page_Loaded
 * reuses the tiles already in tileLayoutControl and creates more with CreateNewTile when there are
 * more Fibels than tiles. It then restores the saved tile order from a per-user XML file, which
 * SaveLayout writes before the page is left through the main menu or a tile. The import button
 * reads a Fibel from an XML file and opens it on the configuration page as a new row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using DevExpress.Xpf.LayoutControl;
using log4net;
using Ixrero.Lesen.Data;
using Ixrero.Lesen.Domain;
using Ixrero.Lesen.Utils;
using Microsoft.Win32;

namespace Ixrero.Lesen.Views
{
    public partial class FibelMenuPage
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FibelMenuPage));

        private readonly DataProviderSQLite dataProvider;
        /// <summary>
        /// Snapshot of the tiles present on the first load, used only as style templates by
        /// CreateNewTile. Because it is indexed with (i + 1) % 18, it needs at least 18 entries.
        /// </summary>
        private List<Tile> initialTileList;

        /// <summary>
        /// Decides which page tile_Click opens. Configuration additionally opens the practice menu
        /// pages in their configuration mode.
        /// </summary>
        public PageType Type { get; set; }

        public bool Configuration { get; set; }

        public SQLiteDataSet.ChildRow Child { get; set; }

        public bool SingleLetterPractice { get; set; }

        public FibelMenuPage()
        {
            InitializeComponent();

            dataProvider = DataProviderSQLite.GetInstance();
            Loaded += Page_Loaded;
        }

        private void SaveLayout()
        {
            // With no tiles there is nothing to write, so any previously saved order stays in
            // place instead of being replaced by an empty one.
            if (tileLayoutControl.Children.OfType<Tile>().Count() == 0)
            {
                return;
            }

            // The writer may be null, in which case nothing is saved. Closing it flushes the XML
            // to the file.
            XmlWriter writer = AppSettings.GetInstance().GetUserSettingsWriter("FibelMenuLayout.xml");
            if (writer != null)
            {
                tileLayoutControl.WriteToXML(writer);
                writer.Close();
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Log.Debug("FibelMenuPage loaded.");

            lblChild.Content = Child != null ? Child.GetFullName() : string.Empty;

            bool canAddFibel= false;
            App app = Application.Current as App;
            if (app != null)
            {
                // A negative limit means unlimited. Otherwise adding is allowed while the stored
                // count is below the limit: with a limit of 3, two rows allow adding and three do
                // not.
                canAddFibel = app.FeatureSet.NumberOfFibelConfigurations < 0 ||
                    dataProvider.IxreroDataSet.Fibel.Count < app.FeatureSet.NumberOfFibelConfigurations;
                tbHelp.Text = app.FeatureSet.Name.Equals("Testversion") ?
                    Properties.Resources.FibelMenuPage_HelpDemo :
                    Properties.Resources.FibelMenuPage_Help;
            }

            // Hidden rather than collapsed, so the button keeps its space in the layout.
            btnImport.Visibility = canAddFibel ? Visibility.Visible : Visibility.Hidden;

            // The tiles currently in the control are reused, because this handler runs again every
            // time the page is loaded, for example after GoBack.
            List<Tile> tileList = GetTileList();
            if (initialTileList == null)
            {
                initialTileList = GetTileList();
            }

            // Every existing tile is first reset to the "add" state with Tag -1, and only the
            // first one stays visible. Both handlers are removed before one is added, so repeated
            // loads never stack handlers.
            foreach (Tile tile in tileList)
            {
                tile.Click -= tile_Click;
                tile.Click -= newTile_Click;
                tile.Click += newTile_Click;
                tile.Tag = -1L;
                SetTileText(tile, "Fibel hinzufügen");
                tile.Visibility = tileList.IndexOf(tile) == 0 ? Visibility.Visible : Visibility.Collapsed;
            }

            // Slot 0 is kept for the add tile when adding is allowed, otherwise the Fibels start
            // at slot 0. Example: adding allowed and two Fibels puts them at indices 1 and 2.
            int i = canAddFibel ? 1 : 0;
            foreach (SQLiteDataSet.FibelRow row in dataProvider.IxreroDataSet.Fibel.OrderBy(f => f.Name).ToList())
            {
                // Appends a tile only when i has reached the end of tileList, which happens once
                // there are more Fibels than tiles.
                CreateNewTile(i, tileList);

                Tile tile = tileList[i];
                tile.Click -= tile_Click;
                tile.Click -= newTile_Click;
                tile.Click += tile_Click;
                tile.Tag = row.ObjId;
                SetTileText(tile, row.Name);
                // This name is what the saved layout stores as the element ID, so a Fibel with
                // ObjId 7 is matched by "tile_7".
                tile.Name = string.Format("tile_{0}", row.ObjId);
                tile.Visibility = Visibility.Visible;

                i++;
            }

            // The control is refilled in order: the add tile first, then the tiles in their saved
            // order, then the remaining Fibel tiles.
            tileLayoutControl.Children.Clear();

            if (canAddFibel)
            {
                Tile newFibelTile = tileList[0];
                tileLayoutControl.Children.Add(newFibelTile);
                // Taking tiles out of tileList keeps the later loops from adding them a second
                // time.
                tileList.Remove(newFibelTile);
            }

            XmlReader reader = AppSettings.GetInstance().GetUserSettingsReader("FibelMenuLayout.xml");
            if (reader != null)
            {
                // Tiles are added in the order their IDs appear in the file. IDs with no matching
                // tile, such as a removed Fibel, are skipped.
                while (reader.ReadToFollowing("Element"))
                {
                    reader.MoveToAttribute("ID");
                    string id = reader.Value;
                    Tile tileToMove = tileList.FirstOrDefault(t => t.Name.Equals(id));
                    if (tileToMove != null)
                    {
                        tileLayoutControl.Children.Add(tileToMove);
                        tileList.Remove(tileToMove);
                    }
                }
                reader.Close();
            }

            // These are the Fibels not yet in the saved layout, for example newly created ones,
            // and they are appended at the end. Leftover tiles still tagged -1 are dropped from
            // the control.
            foreach (Tile tile in tileList)
            {
                long? tileId = tile.Tag as long?;
                if (tileId != null && tileId > 0)
                {
                    tileLayoutControl.Children.Add(tile);
                }
            }

            tileLayoutControl.UpdateLayout();
        }

        private List<Tile> GetTileList()
        {
            return tileLayoutControl.Children.OfType<Tile>().ToList();
        }

        private void CreateNewTile(int i, IList<Tile> tileList)
        {
            if (i != tileList.Count)
            {
                return;
            }

            // Picks a template tile by position. Example: i = 18 uses template 1, and i = 17 uses
            // template 0.
            Tile template = initialTileList[(i + 1) % 18];

            // The tile copies the template's look and context menu and starts in the "add" state.
            // Page_Loaded then overwrites its Tag, Name and click handler for the Fibel it shows.
            Tile tile = new Tile
            {
                Name = "newTile",
                Width = template.Width,
                Height = template.Height,
                Background = template.Background,
                Cursor = template.Cursor,
                VerticalContentAlignment = template.VerticalContentAlignment,
                Padding = template.Padding,
                ContextMenu = template.ContextMenu,
                Content = new StackPanel(),
                Tag = -1L
            };
            // Hooked so the context menu stays closed while the tile is still an "add" tile.
            tile.ContextMenuOpening += tile_ContextMenuOpening;
            tile.Click += newTile_Click;
            StackPanel templatePanel = template.Content as StackPanel;
            if (templatePanel != null)
            {
                // Only the template's first TextBlock is copied, because SetTileText writes into
                // Children[0].
                TextBlock templateText = templatePanel.Children[0] as TextBlock;
                if (templateText != null)
                {
                    ((StackPanel) tile.Content).Children.Add(new TextBlock
                    {
                        Text = "Fibel hinzufügen",
                        TextWrapping = templateText.TextWrapping,
                        HorizontalAlignment = templateText.HorizontalAlignment,
                        TextAlignment = templateText.TextAlignment,
                        VerticalAlignment = templateText.VerticalAlignment,
                        Padding = templateText.Padding,
                        FontFamily = templateText.FontFamily,
                        FontStyle = templateText.FontStyle,
                        FontSize = templateText.FontSize
                    });
                }
            }
            tileList.Add(tile);
        }

        private void SetTileText(Tile tile, string text)
        {
            StackPanel panel = tile.Content as StackPanel;
            if (panel != null)
            {
                TextBlock tileText = panel.Children[0] as TextBlock;
                if (tileText != null)
                {
                    tileText.Text = text;
                    tileText.FontSize = 24;
                    // The size starts at 24 and drops by one point until the widest word fits
                    // within 130 units. A word measuring 150 at size 24 therefore forces smaller
                    // sizes.
                    while (GetTextWidth(text, tileText) > 130)
                    {
                        tileText.FontSize--;
                    }
                }
            }
        }

        private double GetTextWidth(string text, TextBlock field)
        {
            // The text is split at spaces, hyphens and underscores, and each piece is measured
            // with the field's current font. The widest piece is returned, so the longest word
            // alone decides the size. Each call uses the FontSize that SetTileText has just
            // lowered.
            return text
                .Split(new[] { ' ', '-', '_' })
                .Max(t => new FormattedText(t, System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface(field.FontFamily, field.FontStyle, field.FontWeight, field.FontStretch),
                    field.FontSize,
                    Brushes.Black).Width);
        }

        private void Button_Click_MainMenu(object sender, RoutedEventArgs e)
        {
            // The current tile order is stored before leaving. The back button does not store it.
            SaveLayout();

            if (NavigationService != null)
            {
                NavigationService.Navigate(new MainMenuPage { Child = Child });
            }
        }

        private void Button_Click_Back(object sender, RoutedEventArgs e)
        {
            if (NavigationService != null)
            {
                NavigationService.GoBack();
            }
        }

        private void tile_Click(object sender, EventArgs e)
        {
            SaveLayout();

            Tile tile = sender as Tile;
            if (tile == null)
            {
                return;
            }
            
            // If Tag is not a boxed long, fibelId is null, no row matches, and the pages below
            // receive a null Fibel.
            long? fibelId = tile.Tag as long?;

            SQLiteDataSet.FibelRow fibel = dataProvider.IxreroDataSet.Fibel.FirstOrDefault(f => f.ObjId == fibelId);
            // The chosen Fibel is remembered on the child and written to the database before any
            // navigation.
            if (fibel != null && Child != null)
            {
                Child.FibelRow = fibel;
                dataProvider.Update();
            }
            switch (Type)
            {
                case PageType.Exam:
                    if (Child != null)
                    {
                        // For an exam, a new Exam row for the child is created and stored before
                        // ExamPage opens.
                        SQLiteDataSet.ExamRow row = dataProvider.IxreroDataSet.Exam.NewExamRow();
                        row.CreatedAt = DateTime.Now;
                        row.ModifiedAt = DateTime.Now;
                        row.This2Child = Child.ObjId;
                        dataProvider.IxreroDataSet.Exam.AddExamRow(row);
                        dataProvider.Update();
                    }

                    var examPage = new ExamPage { Child = Child, Fibel = fibel };
                    if (NavigationService != null)
                    {
                        NavigationService.Navigate(examPage);
                    }
                    break;
                case PageType.LetterPractice:
                    var lpage = new LetterPractice.LetterPracticeMenuPage
                    {
                        Child = Child,
                        Fibel = fibel,
                        BackButtonVisible = true,
                        SingleLetterPractice = SingleLetterPractice
                    };
                    if (Configuration)
                    {
                        lpage.Type = PageType.Configuration;
                    }
                    if (NavigationService != null)
                    {
                        NavigationService.Navigate(lpage);
                    }
                    break;
                case PageType.WordPractice:
                    var wpage = new WordPractice.WordPracticeMenuPage
                    {
                        Child = Child,
                        Fibel = fibel,
                        BackButtonVisible = true
                    };
                    if (Configuration)
                    {
                        wpage.Type = PageType.Configuration;
                    }
                    if (NavigationService != null)
                    {
                        NavigationService.Navigate(wpage);
                    }
                    break;
                case PageType.CombinationPractice:
                    // Unlike the other practice pages, this one gets no Fibel property. The
                    // child's FibelRow set above is the only link.
                    var cpage = new CombinationPractice.CombinationPracticeMenuPage
                    {
                        Child = Child,
                        BackButtonVisible = true
                    };
                    if (Configuration)
                    {
                        cpage.Type = PageType.Configuration;
                    }
                    if (NavigationService != null)
                    {
                        NavigationService.Navigate(cpage);
                    }
                    break;
                // In configuration mode a tile only assigns the Fibel to the child, then returns
                // to the main menu.
                case PageType.Configuration:
                    if (NavigationService != null)
                    {
                        NavigationService.Navigate(new MainMenuPage { Child = Child });
                    }
                    break;
            }
        }

        /// <summary>
        /// An "add" tile opens an empty configuration page.
        /// </summary>
        private void newTile_Click(object sender, EventArgs e)
        {
            var configPage = new FibelConfigurationPage();
            if (NavigationService != null)
            {
                NavigationService.Navigate(configPage);
            }
        }

        private void MenuItem_Edit_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null)
            {
                return;
            }
            
            // The ContextMenu is the item's parent only for top-level menu items. Its
            // PlacementTarget is the tile that was right-clicked.
            ContextMenu contextMenu = menuItem.Parent as ContextMenu;
            if (contextMenu == null)
            {
                return;
            }

            Tile tile = contextMenu.PlacementTarget as Tile;
            if (tile != null)
            {
                long? fibelId = tile.Tag as long?;

                SQLiteDataSet.FibelRow fibel = dataProvider.IxreroDataSet.Fibel.FirstOrDefault(f => f.ObjId == fibelId);
                var configPage = new FibelConfigurationPage
                {
                    Fibel = fibel
                };
                if (NavigationService != null)
                {
                    NavigationService.Navigate(configPage);
                }
            }
        }

        private void tile_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            Tile tile = sender as Tile;
            // Tiles tagged -1 are "add" tiles, and their Edit menu is suppressed by marking the
            // event handled.
            if (tile != null && (long)tile.Tag == -1L)
            {
                e.Handled = true;
            }
        }

        private void Button_Click_Import(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                DefaultExt = ".xml",
                Filter = "XML|*.xml",
                Title = Properties.Resources.FibelConfigurationPage_ImportFibel_Caption
            };
            bool? result = dialog.ShowDialog();
            // A null or false result means the dialog was cancelled, and nothing is imported.
            if (result == null || !result.Value)
            {
                return;
            }

            try
            {
                var stream = dialog.OpenFile();
                var importSet = new SQLiteDataSet();
                // DTDs are rejected and no external resources are resolved while reading the
                // imported file. Disposing the reader closes the file, also when reading throws.
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, CloseInput = true };
                using (XmlReader xmlReader = XmlReader.Create(stream, settings))
                {
                    importSet.ReadXml(xmlReader);
                }

                // Only the first Fibel row in the file is taken.
                SQLiteDataSet.FibelRow newFibel = importSet.Fibel.FirstOrDefault();
                if (newFibel != null)
                {
                    // ObjId -1 marks the row as new and not yet stored. ImportRow copies it into
                    // the application's table, and the copy is then found again by that marker.
                    newFibel.ObjId = -1L;
                    newFibel.IsReadOnly = false;
                    dataProvider.IxreroDataSet.Fibel.ImportRow(newFibel);
                    SQLiteDataSet.FibelRow fibel = dataProvider.IxreroDataSet.Fibel.FirstOrDefault(f => f.ObjId == -1L);

                    var configPage = new FibelConfigurationPage
                    {
                        Fibel = fibel
                    };
                    // When the user agrees, every WordList row from the file is handed to the
                    // configuration page along with the Fibel.
                    if (MessageBox.Show(Properties.Resources.FibelConfigurationPage_ImportWordLists,
                        Properties.Resources.FibelConfigurationPage_ImportFibel_Caption,
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        configPage.ImportedWordLists = importSet.WordList.ToList();
                    }
                    if (NavigationService != null)
                    {
                        NavigationService.Navigate(configPage);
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

        private void Button_Click_Request(object sender, RoutedEventArgs e)
        {
            // Outlook is checked before asking. If the user confirms but Outlook is missing, only
            // the log entry is written and no mail is sent.
            bool emailAvail = MailHelper.IsOutlookInstalled();
            if (MessageBox.Show(Properties.Resources.FibelMenuPage_Request, Properties.Resources.FibelMenuPage_Request_Caption , MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK)
            {
                Log.Debug("New Fibel requested.");

                if (emailAvail)
                {
                    MailHelper.SendEmail(new List<string>(), Properties.Resources.FibelMenuPage_Request_Caption, Properties.Resources.FibelMenuPage_Request_Mail);
                }
            }
        }
    }
}
