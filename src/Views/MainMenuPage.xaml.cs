using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using Ixrero.Lesen.Data;
using Ixrero.Lesen.Domain;
using Ixrero.Lesen.Utils;
using Ixrero.Lesen.Views.LetterPractice;
using Ixrero.Lesen.Views.WordPractice;
using log4net;

namespace Ixrero.Lesen.Views
{
    /// <summary>
    /// Interaction logic for MainMenuPage.xaml
    /// </summary>
    public partial class MainMenuPage
    {
        /// <summary>
        /// One logger per type, named after this page.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly DataProviderSQLite dataProvider;

        /// <summary>
        /// Another page can set this before navigating here. Page_Loaded then selects this child
        /// ahead of dataProvider.CurrentChild.
        /// </summary>
        public SQLiteDataSet.ChildRow Child { get; set; }

        /// <summary>
        /// Loaded is raised each time the page is shown again, for example on Back navigation, so
        /// Page_Loaded must stay repeatable.
        /// </summary>
        public MainMenuPage()
        {
            InitializeComponent();
            dataProvider = DataProviderSQLite.GetInstance();

            Loaded += Page_Loaded;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Log.Debug("MainMenuPage loaded.");

            // OpenPage shows this overlay before leaving the page, so returning to the page has to
            // hide it again.
            loadingGrid.Visibility = Visibility.Hidden;
            var app = Application.Current as App;

            if (app != null)
            {
              // Navigation to the licence page is only requested here. The rest of this method
              // still runs and fills the page.
              if ((app.LicenceExceeded ||
                  app.HardwareIdDiffers) &&
                  NavigationService != null)
              {
                NavigationService.Navigate(new LicencePage { ShowNavigation = false });
              }

                // Example of the label: "Ixrero <feature set> <version> - Lizenz gültig bis
                // 31.12.2025".
                lblVersion.Content = "Ixrero " + app.FeatureSet.Name + " " + app.Version + " - Lizenz gültig bis " + app.ValidUntil.ToString("dd.MM.yyyy");
                // The update hint is only added when a server version is known and is higher than
                // the running version.
                if (app.ServerVersion != null && app.ServerVersion > app.Version)
                    lblVersion.Content += " - Update verfügbar!";

                // Hidden keeps the tile's space in the layout. The single-letter tile is never
                // hidden by the feature set.
                if (!app.FeatureSet.EnableLetterPractice)
                    tileLetterPractice.Visibility = Visibility.Hidden;

                if (!app.FeatureSet.EnableWordPractice)
                    tileWordPractice.Visibility = Visibility.Hidden;

                if (!app.FeatureSet.EnableCombinationPractice)
                    tileCombinationPractice.Visibility = Visibility.Hidden;

                if (!app.FeatureSet.EnableExam)
                    tileExam.Visibility = Visibility.Hidden;
            }

            // The child list is rebuilt on every load. BeginUpdate/EndUpdate batch the changes,
            // and the finally block makes sure EndUpdate runs even if filling the list throws.
            var itemsColl = cbeChild.Items;
            itemsColl.BeginUpdate();
            try
            {
                itemsColl.Clear();
                // Entries are plain full-name strings, sorted by last name, then first name.
                // GetSelectedChild maps a name back to a row, so two children with the same full
                // name resolve to the first match.
                dataProvider.IxreroDataSet.Child
                    .OrderBy(c => c.LastName)
                    .ThenBy(c => c.FirstName)
                    .ToList()
                    .ForEach(f => itemsColl.Add(DataSetHelper.GetFullName(f)));
                // This entry is always last and is only offered while the feature set allows
                // another child. Its text must match the check in cbeChild_SelectedIndexChanged.
                if (CanAddChild())
                {
                    itemsColl.Add("Neues Kind anlegen ...");
                }
            }
            finally
            {
                itemsColl.EndUpdate();
            }
            // Setting SelectedIndex raises cbeChild_SelectedIndexChanged, which sets Child and
            // CurrentChild.
            if (Child != null)
                cbeChild.SelectedIndex = cbeChild.GetIndexByKeyValue(DataSetHelper.GetFullName(Child));
            else if (dataProvider.CurrentChild != null)
                cbeChild.SelectedIndex = cbeChild.GetIndexByKeyValue(DataSetHelper.GetFullName(dataProvider.CurrentChild));
            // Called directly as well, so the buttons are also updated when no child gets
            // selected.
            SetConfigurationVisibility();
            // Resetting to no selection shows the placeholder and lets the same entry be picked
            // again. The resulting index -1 falls into the default case of
            // cbeSetting_SelectedIndexChanged.
            cbeSetting.SelectedItem = null;
        }

        /// <summary>
        /// The exam always starts from the child page, even when a child is already selected.
        /// </summary>
        private void Tile_Click_Exam(object sender, System.EventArgs e)
        {
            OpenChildPage(PageType.Exam, false);
        }

        /// <summary>
        /// The order is: no child leads to the child page, no primer leads to primer selection, a
        /// complete configuration starts the practice, and anything else opens its configuration
        /// page.
        /// </summary>
        private void Tile_Click_LetterPractice(object sender, System.EventArgs e)
        {
            if (Child != null)
            {
                if (Child.IsThis2FibelNull())
                {
                  var fibelMenuPage = new FibelMenuPage
                  {
                    Child = Child,
                    Type = PageType.LetterPractice,
                    Configuration = false
                  };

                  if (NavigationService != null)
                  { 
                    NavigationService.Navigate(fibelMenuPage);
                  }
                }
                else
                {
                    // Unlike single-letter practice, this also requires LetterPracticeConfig.
                    if (IsLetterPraticeConfigured(Child))
                        StartLetterPractice(Child.LetterPracticeConfig);
                    else
                    {
                        var letterPracticeMenuPage = new LetterPracticeMenuPage
                        {
                            Child = Child,
                            Fibel = Child.FibelRow,
                            Type = PageType.LetterPractice,
                            BackButtonVisible = true
                        };

                        if (NavigationService != null)
                        { 
                          NavigationService.Navigate(letterPracticeMenuPage);
                        }
                    }
                }
            }
            else
            {
                OpenChildPage(PageType.LetterPractice, false);
            }
        }

        private void Tile_Click_SingleLetterPractice(object sender, System.EventArgs e)
        {
            if (Child != null)
            {
                if (Child.IsThis2FibelNull())
                {
                    var fibelMenuPage = new FibelMenuPage
                    {
                        Child = Child,
                        Type = PageType.LetterPractice,
                        Configuration = false,
                        SingleLetterPractice = true
                    };

                    if (NavigationService != null)
                    {
                        NavigationService.Navigate(fibelMenuPage);
                    }
                }
                else
                {
                    // Single-letter practice does not use the child's LetterPracticeConfig. It
                    // always looks up the practice entry whose Config is "1-A".
                    if (IsSingleLetterPraticeConfigured(Child))
                        StartLetterPractice("1-A");
                    else
                    {
                        var letterPracticeMenuPage = new LetterPracticeMenuPage
                        {
                            Child = Child,
                            Fibel = Child.FibelRow,
                            Type = PageType.LetterPractice,
                            BackButtonVisible = true,
                            SingleLetterPractice = true
                        };

                        if (NavigationService != null)
                        {
                            NavigationService.Navigate(letterPracticeMenuPage);
                        }
                    }
                }
            }
            else
            {
                OpenChildPage(PageType.LetterPractice, true);
            }
        }

        /// <summary>
        /// Callers only get here after the matching Is...Configured check and a primer check. The
        /// Convert and FibelRow reads below depend on that.
        /// </summary>
        void StartLetterPractice(string letterPracticeConfig)
        {
            if (Child == null)
                return;

            // practice is null when no entry in the practice list has this Config.
            var practice = AppSettings.GetInstance().Settings.PracticeSettings.PracticeList.FirstOrDefault(
              p => p.Config.Equals(letterPracticeConfig));

            // The practice row is added and saved before navigating, so a record exists as soon as
            // the practice page opens.
            SQLiteDataSet.PracticeRow practiceRow = dataProvider.IxreroDataSet.Practice.NewPracticeRow();
            practiceRow.CreatedAt = DateTime.Now;
            practiceRow.This2Child = Child.ObjId;
            dataProvider.IxreroDataSet.Practice.AddPracticeRow(practiceRow);
            dataProvider.Update();

            int nrOfLetters = Convert.ToInt32(Child.LetterPracticeNrOfLetters);

            // An explicit letter list on the child takes precedence. Otherwise the primer's
            // comma-separated letters are used.
            var letters = !Child.IsLetterPracticeLettersNull() ? Child.LetterPracticeLetters.Split(new[] { ',' }).ToList() :
                                                           Child.FibelRow.Letters.Split(new[] { ',' }).ToList();

            // Only the primer list is truncated. For example, primer letters "m,a,i,o,l" with
            // nrOfLetters 3 give m, a, i. An explicit list is passed on in full.
            if (Child.IsLetterPracticeLettersNull() && letters.Count > nrOfLetters)
                letters.RemoveRange(nrOfLetters, (letters.Count - nrOfLetters));

            var practicePage = new PracticePage
            {
                Fibel = Child.FibelRow,
                Letters = letters,
                Practice = practice,
                NrOfLetters = nrOfLetters,
                PracticeTime = Convert.ToInt32(Child.LetterPracticeTime),
                PracticeRow = practiceRow,
                Child = Child,
                IsBeginner = Child.LetterPracticeIsBeginner,
                FirstLetterUpper = (!Child.IsLetterPracticeFirstUpperNull()) ? Child.LetterPracticeFirstUpper : (bool?)null,
                ShowAnimation = Child.ShowAnimation
            };

            if (NavigationService != null)
            {
                NavigationService.Navigate(practicePage);
            }
        }

        /// <summary>
        /// Word practice counts as configured when a time is set and at least one word list is
        /// assigned. IsBeginner is always false here.
        /// </summary>
        private void Tile_Click_WordPractice(object sender, System.EventArgs e)
        {
            if (Child != null)
            {
                if (Child.IsThis2FibelNull())
                {
                  var fibelMenuPage = new FibelMenuPage
                  {
                    Child = Child,
                    Type = PageType.WordPractice,
                    Configuration = false
                  };

                  if (NavigationService != null)
                  {
                    NavigationService.Navigate(fibelMenuPage);
                  }
                }
                else
                {
                    if (IsWordPraticeConfigured(Child))
                    {
                        SQLiteDataSet.PracticeRow practiceRow = null;

                        if (Child != null)
                        {
                            practiceRow = dataProvider.IxreroDataSet.Practice.NewPracticeRow();
                            practiceRow.CreatedAt = DateTime.Now;
                            practiceRow.This2Child = Child.ObjId;
                            dataProvider.IxreroDataSet.Practice.AddPracticeRow(practiceRow);
                            dataProvider.Update();
                        }

                        var wordPracticePage = new WordPracticePage
                        {
                            Fibel = Child.FibelRow,
                            Child = Child,
                            IsBeginner = false,
                            ShowAnimation = Child.ShowAnimation,
                            PracticeRow = practiceRow,
                            PracticeTime = Convert.ToInt32(Child.WordPracticeTime),
                            WordList = Child.GetChild2WordListRows().Select(c2W => c2W.WordListRow)
                        };

                        if (NavigationService != null)
                        {
                            NavigationService.Navigate(wordPracticePage);
                        }
                    }
                    else
                    {
                        var wordPracticeMenuPage = new WordPracticeMenuPage
                        {
                            Child = Child,
                            Fibel = Child.FibelRow,
                            Type = PageType.WordPractice,
                            BackButtonVisible = true
                        };

                        if (NavigationService != null)
                        {
                          NavigationService.Navigate(wordPracticeMenuPage);
                        }
                    }
                }
            }
            else
            {
                OpenChildPage(PageType.WordPractice, false);
            }
        }

        /// <summary>
        /// The combination practice page gets no primer, but a primer is still required before it
        /// can start from the tile.
        /// </summary>
        private void Tile_Click_CombinationPractice(object sender, System.EventArgs e)
        {
            if (Child != null)
            {
                if (Child.IsThis2FibelNull())
                {
                  var fibelMenuPage = new FibelMenuPage
                  {
                    Child = Child,
                    Type = PageType.CombinationPractice,
                    Configuration = false
                  };

                  if (NavigationService != null)
                  {
                    NavigationService.Navigate(fibelMenuPage);
                  }
                }
                else
                {
                    if (IsCombinationPraticeConfigured(Child))
                    {
                        var practice = AppSettings.GetInstance().Settings.PracticeSettings.PracticeList.FirstOrDefault(
                            p => p.Config.Equals(Child.CombinationPracticeConfig));

                        SQLiteDataSet.PracticeRow practiceRow = null;

                        if (Child != null)
                        {
                            practiceRow = dataProvider.IxreroDataSet.Practice.NewPracticeRow();
                            practiceRow.CreatedAt = DateTime.Now;
                            practiceRow.This2Child = Child.ObjId;
                            dataProvider.IxreroDataSet.Practice.AddPracticeRow(practiceRow);
                            dataProvider.Update();
                        }

                        var cpPracticePage = new CombinationPractice.CombinationPracticePage
                        {
                            Practice = practice,
                            PracticeTime = Convert.ToInt32(Child.CombinationPracticeTime),
                            PracticeRow = practiceRow,
                            Child = Child,
                            FirstLetterUpper = (!Child.IsCombinationPracticeFirstUpperNull()) ? Child.CombinationPracticeFirstUpper : (bool?)null,
                            ShowAnimation = Child.ShowAnimation
                        };

                        if (NavigationService != null)
                        {
                            NavigationService.Navigate(cpPracticePage);
                        }
                    }
                    else
                    {
                        var cpPracticeMenuPage = new CombinationPractice.CombinationPracticeMenuPage
                        {
                            Child = Child,
                            Type = PageType.CombinationPractice,
                            BackButtonVisible = true
                        };

                        if (NavigationService != null)
                        {
                            NavigationService.Navigate(cpPracticeMenuPage);
                        }
                    }
                }
            }
            else
            {
                OpenChildPage(PageType.CombinationPractice, false);
            }
        }

        /// <summary>
        /// Used whenever a child must be picked or created first. singleLetterPractice is passed
        /// through so the right practice can follow.
        /// </summary>
        private void OpenChildPage(PageType pageType, bool singleLetterPractice)
        {
            Log.Debug("Open ChildMenuPage. PageType: " + pageType);
            var childMenuPage = new ChildMenuPage { Type = pageType, SingleLetterPractice = singleLetterPractice };

            OpenPage(childMenuPage);
        }

        /// <summary>
        /// The wait cursor and the overlay are shown before navigating, and InvalidateVisual
        /// requests a redraw.
        /// </summary>
        private void OpenPage(Page page)
        {
            ThreadHelper.ShowWaitCursor(true);

            loadingGrid.Visibility = Visibility.Visible;
            this.InvalidateVisual();

            ThreadHelper.NavigateToPage(page, NavigationService, this.Dispatcher);
        }

        private void cbeChild_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            var childName = cbeChild.SelectedItem as string;
            // Choosing the create entry opens the child configuration, and the previously selected
            // Child is kept unchanged.
            if (childName != null && cbeChild.SelectedItem != null && childName.Equals("Neues Kind anlegen ..."))
            {
                OpenChildPage(PageType.Configuration, false);
                return;
            }
            // CurrentChild is shared through the data provider, so this selection is restored the
            // next time the page loads without a preset Child.
            Child = GetSelectedChild();
            dataProvider.CurrentChild = Child;
            SetConfigurationVisibility();
        }

        /// <summary>
        /// Returns null when nothing is selected or no child's full name matches.
        /// </summary>
        private SQLiteDataSet.ChildRow GetSelectedChild()
        {
            string childName = (cbeChild.SelectedItem as string);
            if (childName != null)
                return dataProvider.IxreroDataSet.Child.FirstOrDefault(f =>
                    {
                        return DataSetHelper.GetFullName(f).Equals(childName);
                    });
            return null;
        }

        /// <summary>
        /// Single-letter and letter practice share the LetterPractice* columns (beginner flag,
        /// number of letters, time). Only letter practice also needs LetterPracticeConfig.
        /// </summary>
        private bool IsSingleLetterPraticeConfigured(SQLiteDataSet.ChildRow child)
        {
            return !child.IsLetterPracticeIsBeginnerNull() &&
                !child.IsLetterPracticeNrOfLettersNull() &&
                !child.IsLetterPracticeTimeNull();
        }

        private bool IsLetterPraticeConfigured(SQLiteDataSet.ChildRow child)
        {
            return !child.IsLetterPracticeIsBeginnerNull() &&
                !child.IsLetterPracticeNrOfLettersNull() &&
                !child.IsLetterPracticeTimeNull() && !child.IsLetterPracticeConfigNull();
        }

        private bool IsWordPraticeConfigured(SQLiteDataSet.ChildRow child)
        {
            return !child.IsWordPracticeTimeNull() &&
                child.GetChild2WordListRows().Any();
        }

        private bool IsCombinationPraticeConfigured(SQLiteDataSet.ChildRow child)
        {
            return !child.IsCombinationPracticeConfigNull() &&
                !child.IsCombinationPracticeTimeNull();
        }

        /// <summary>
        /// Each tooltip reads the typed row's columns only after the matching Is...Configured check
        /// passed. Reading a null column of a typed row throws.
        /// </summary>
        private void SetConfigurationVisibility()
        {
            if (Child != null)
            {
                btnFibelConfiguration.Visibility = Visibility.Visible;
                lblFibelConfiguration.Visibility = Visibility.Visible;
                // Without a primer, the label shows "Fibel: " with an empty name.
                lblFibelConfiguration.Content = string.Format("Fibel: {0}", Child.IsThis2FibelNull() ? string.Empty : Child.FibelRow.Name);

                btnWordPracticeConfiguration.Visibility = Visibility.Visible;

                // The time sign selects the unit: a positive value is minutes, zero or a negative
                // value is words. Examples: 10 gives "10 Minuten", 1 gives "1 Minute", -20 gives
                // "20 Wörter", and 0 gives "0 Wort". The lists follow, as in "10 Minuten, Liste A,
                // Liste B".
                string srtConfiguration = !IsWordPraticeConfigured(Child) ? "Wortübung wechseln/bearbeiten" : string.Format("Wortübung wechseln/bearbeiten:\n{1} {2}, {0}",
                        string.Join(", ", Child.GetChild2WordListRows().Select(c2W => c2W.WordListRow.Name)), Math.Abs(Child.WordPracticeTime), Child.WordPracticeTime > 0 ? Math.Abs(Child.WordPracticeTime) > 1 ? "Minuten" : "Minute" : Math.Abs(Child.WordPracticeTime) > 1 ? "Wörter" : "Wort");

                btnWordPracticeConfiguration.ToolTip = srtConfiguration;

                btnPracticeConfiguration.Visibility = Visibility.Visible;
                // The letter count is the length of the explicit list if one is set, otherwise the
                // stored number, which may be larger than the primer's list. Example: "12 Laute, 5
                // Minuten, Erstleser, <configuration name>".
                btnPracticeConfiguration.ToolTip = !IsLetterPraticeConfigured(Child) ? "Lautübung wechseln/bearbeiten" : string.Format("Lautübung wechseln/bearbeiten:\n{0} Laute, {1} {2}{3}, {4}",
                                                                                                  Child.IsLetterPracticeLettersNull() ? Child.LetterPracticeNrOfLetters :
                                                                                                    Child.LetterPracticeLetters.Split(new[] { ',' }).Length, // Nr. of letters
                                                                                                  Math.Abs(Child.LetterPracticeTime), // Time
                                                                                                  (Child.LetterPracticeTime > 0) ? ((Math.Abs(Child.LetterPracticeTime) > 1) ? "Minuten" : "Minute") : ((Math.Abs(Child.LetterPracticeTime) > 1) ? "Wörter" : "Wort"),
                                                                                                  (Child.LetterPracticeIsBeginner) ? ", Erstleser" : string.Empty,
                                                                                                  Practice.Configurations[Child.LetterPracticeConfig]); // Konfiguration

                btnSinglePracticeConfiguration.Visibility = Visibility.Visible;
                btnSinglePracticeConfiguration.ToolTip = !IsSingleLetterPraticeConfigured(Child) ? "Buchstabe-Laut-Zuordnung wechseln/bearbeiten" : string.Format("Buchstabe-Laut-Zuordnung wechseln/bearbeiten:\n{0} Laute, {1} {2}{3}",
                                                                                                                    Child.IsLetterPracticeLettersNull() ? Child.LetterPracticeNrOfLetters :
                                                                                                                        Child.LetterPracticeLetters.Split(new[] { ',' }).Length, // Nr. of letters
                                                                                                                    Math.Abs(Child.LetterPracticeTime), // Time
                                                                                                                    (Child.LetterPracticeTime > 0) ? ((Math.Abs(Child.LetterPracticeTime) > 1) ? "Minuten" : "Minute") : ((Math.Abs(Child.LetterPracticeTime) > 1) ? "Wörter" : "Wort"),
                                                                                                                    (Child.LetterPracticeIsBeginner) ? ", Erstleser" : string.Empty);
                
                btnCombinationPracticeConfiguration.Visibility = Visibility.Visible;
                btnCombinationPracticeConfiguration.ToolTip = !IsCombinationPraticeConfigured(Child) ? "Konsonanten-Cluster-Übung wechseln/bearbeiten" : string.Format("Konsonanten-Cluster-Übung wechseln/bearbeiten:\n{0} {1}, {2}",
                                                                                                                Math.Abs(Child.CombinationPracticeTime), // Time
                                                                                                                (Child.CombinationPracticeTime > 0) ? ((Math.Abs(Child.CombinationPracticeTime) > 1) ? "Minuten" : "Minute") : ((Math.Abs(Child.CombinationPracticeTime) > 1) ? "Wörter" : "Wort"),
                                                                                                                Practice.Configurations[Child.CombinationPracticeConfig]); // Konfiguration
            }
            else
            {
                // Hidden keeps the bottom row's height when no child is selected.
                btnFibelConfiguration.Visibility = Visibility.Hidden;
                lblFibelConfiguration.Visibility = Visibility.Hidden;

                btnPracticeConfiguration.Visibility = Visibility.Hidden;
                btnSinglePracticeConfiguration.Visibility = Visibility.Hidden;
                btnWordPracticeConfiguration.Visibility = Visibility.Hidden;
                btnCombinationPracticeConfiguration.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Does nothing without a child. The button is hidden in that case anyway.
        /// </summary>
        private void btnFibelConfiguration_Click(object sender, RoutedEventArgs e)
        {
            if (Child != null)
            {
              var fibelMenuPage = new FibelMenuPage
              {
                Child = Child,
                Type = PageType.Configuration,
                Configuration = true
              };

              if (NavigationService != null)
              {
                NavigationService.Navigate(fibelMenuPage);
              }
            }
        }

        private void btnSinglePracticeConfiguration_Click(object sender, RoutedEventArgs e)
        {
            if (Child != null)
            {
                if (!Child.IsThis2FibelNull())
                {
                    var letterPracticeMenuPage = new LetterPracticeMenuPage
                    {
                        Child = Child,
                        Fibel = Child.FibelRow,
                        Type = PageType.Configuration,
                        BackButtonVisible = true,
                        SingleLetterPractice = true
                    };

                    if (NavigationService != null)
                    {
                        NavigationService.Navigate(letterPracticeMenuPage);
                    }
                }
                else
                {
                    var fibelMenuPage = new FibelMenuPage
                    {
                        Child = Child,
                        Type = PageType.LetterPractice,
                        Configuration = true,
                        SingleLetterPractice = true
                    };

                    if (NavigationService != null)
                    {
                        NavigationService.Navigate(fibelMenuPage);
                    }
                }
            }
        }

        private void btnPracticeConfiguration_Click(object sender, RoutedEventArgs e)
        {
            if (Child != null)
            {
                if (!Child.IsThis2FibelNull())
                {
                    var letterPracticeMenuPage = new LetterPracticeMenuPage
                    {
                        Child = Child,
                        Fibel = Child.FibelRow,
                        Type = PageType.Configuration,
                        BackButtonVisible = true
                    };

                    if (NavigationService != null)
                    {
                        NavigationService.Navigate(letterPracticeMenuPage);
                    }
                }
                else
                {
                    var fibelMenuPage = new FibelMenuPage
                    {
                        Child = Child,
                        Type = PageType.LetterPractice,
                        Configuration = true
                    };

                    if (NavigationService != null)
                    {
                        NavigationService.Navigate(fibelMenuPage);
                    }
                }
            }
        }

        private void btnWordPracticeConfiguration_Click(object sender, RoutedEventArgs e)
        {
            if (Child != null)
            {
                if (!Child.IsThis2FibelNull())
                {
                    var wordPracticeMenuPage = new WordPracticeMenuPage
                    {
                        Child = Child,
                        Fibel = Child.FibelRow,
                        Type = PageType.Configuration,
                        BackButtonVisible = true
                    };

                    if (NavigationService != null)
                    {
                        NavigationService.Navigate(wordPracticeMenuPage);
                    }
                }
                else
                {
                    var fibelMenuPage = new FibelMenuPage
                    {
                        Child = Child,
                        Type = PageType.WordPractice,
                        Configuration = true
                    };

                    if (NavigationService != null)
                    {
                        NavigationService.Navigate(fibelMenuPage);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the other configuration buttons, this one does not check for a primer first.
        /// </summary>
        private void btnCombinationPracticeConfiguration_Click(object sender, RoutedEventArgs e)
        {
            if (Child != null)
            {
                var cpPracticeMenuPage = new CombinationPractice.CombinationPracticeMenuPage
                {
                    Child = Child,
                    Type = PageType.Configuration,
                    BackButtonVisible = true
                };

                if (NavigationService != null)
                {
                  NavigationService.Navigate(cpPracticeMenuPage);
                }
            }
        }

        /// <summary>
        /// The cases follow the order of the items in the XAML. Reordering those items changes
        /// which page each entry opens.
        /// </summary>
        private void cbeSetting_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            switch (cbeSetting.SelectedIndex)
            {
                case 0:
                    OpenChildPage(PageType.Configuration, false);
                    break;
                case 1:
                    var fibelMenuPage = new FibelMenuPage
                    {
                        Type = PageType.Configuration,
                        Configuration = true
                    };

                    if (NavigationService != null)
                    {
                        NavigationService.Navigate(fibelMenuPage);
                    }
                    break;
                case 2:
                    var wordPracticeMenuPage = new WordPracticeMenuPage
                    {
                        Type = PageType.Configuration,
                        BackButtonVisible = true
                    };

                    if (NavigationService != null)
                    {
                        NavigationService.Navigate(wordPracticeMenuPage);
                    }
                    break;
                case 3:
                    var combinationSettingPage = new CombinationPractice.CombinationSettingPage();

                    if (NavigationService != null)
                    {
                        NavigationService.Navigate(combinationSettingPage);
                    }
                    break;
                case 4:
                    // The practice history needs a child, so without one the child page is opened
                    // instead.
                    if (Child == null)
                    {
                        OpenChildPage(PageType.Configuration, false);
                        return;
                    }
                    // Takes a snapshot of this child's practice rows at the moment of clicking.
                    var summaryPage = new PracticeSummaryPage(dataProvider.IxreroDataSet.Practice.Where(ex => ex.This2Child == Child.ObjId).ToList())
                    {
                        Child = Child
                    };
                    OpenPage(summaryPage);
                    break;
                case 5:
                    if (NavigationService != null)
                    {
                        NavigationService.Navigate(new FontConfigurationPage());
                    }
                    break;
                case 6:
                    if (NavigationService != null)
                    {
                      NavigationService.Navigate(new LicencePage { ShowNavigation = true });
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A negative NumberOfChildren means no limit. With a limit of 3 and 3 children stored, the
        /// result is false. Without an App instance, no child can be added.
        /// </summary>
        private bool CanAddChild()
        {
            App app = Application.Current as App;
            if (app != null)
                return (app.FeatureSet.NumberOfChildren < 0 ||
                        dataProvider.IxreroDataSet.Child.Count < app.FeatureSet.NumberOfChildren);
            else
                return false;
        }
    }
}
