using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.LayoutControl;
using log4net;
using Ixrero.Lesen.Data;
using static Ixrero.Lesen.Data.SQLiteDataSet;
using Ixrero.Lesen.Domain;
using Ixrero.Lesen.Utils;
using System;
using System.Data;
using System.Linq;

namespace Ixrero.Lesen.Views.LetterPractice
{
    public partial class LetterPracticeMenuPage
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private readonly DataProviderSQLite dataProvider;

        public ChildRow Child { get; set; }

        public FibelRow Fibel { get; set; }

        public PageType Type { get; set; }

        public bool BackButtonVisible { get; set; }

        public bool SingleLetterPractice { get; set; }

        public LetterPracticeMenuPage()
        {
            InitializeComponent();
            dataProvider = DataProviderSQLite.GetInstance();
            Loaded += Page_Loaded;
        }

        private void SaveLayout()
        {
            if (Child != null)
            {
                // The sign of LetterPracticeTime carries the unit: positive means minutes and
                // negative means number of tasks. For example, 5 tasks is stored as -5.
                // Page_Loaded reads the value back with Math.Abs, and the sign selects the combo
                // index.
                Child.LetterPracticeTime = Decimal.ToInt64(sePracticeTime.Value);
                if (cbPracticeTime.SelectedIndex == 1)
                {
                    Child.LetterPracticeTime *= -1;
                }
                Child.LetterPracticeIsBeginner = cbBeginner.IsChecked.GetValueOrDefault();
                Child.LetterPracticeNrOfLetters = Decimal.ToInt64(seLetters.Value);
                Child.ShowAnimation = cbAnimation.IsChecked.GetValueOrDefault();
                var letterPracticeFirstUpper = GetCbFirstLetterValue();
                if (letterPracticeFirstUpper != null)
                {
                    Child.LetterPracticeFirstUpper = (bool) letterPracticeFirstUpper;
                }
                else
                {
                    Child.SetLetterPracticeFirstUpperNull();
                }
                dataProvider.Update();
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Log.Debug("LetterPracticeMenuPage loaded.");

            // A detached Fibel row belongs to no table. The page shows the wait overlay, goes back
            // to the child menu and returns before reading any primer data.
            if (Fibel.RowState == DataRowState.Detached)
            {
                ThreadHelper.ShowWaitCursor(true);
                loadingGrid.Visibility = Visibility.Visible;
                InvalidateVisual();
                ThreadHelper.NavigateToPage(new ChildMenuPage {Type = PageType.LetterPractice}, NavigationService, Dispatcher);
                return;
            }
            lblSubTitle.Content = Fibel.Name;
            lblChild.Content = Child != null ? DataSetHelper.GetFullName(Child) : String.Empty;
            var letterList = Fibel.Letters.Split(',').ToList();
            seLetters.MaxValue = letterList.Count;
            List<string> vocalList = AppSettings.GetInstance().Settings.PracticeSettings.VocalList;
            var consonants = new List<string>();
            var vocals = new List<string>();
            int n = 0;
            // Finds the shortest prefix of the primer's letters that holds at least one consonant
            // and one vowel. If no prefix does, n ends at the full letter count. For example, with
            // "a,e,m,..." n becomes 3.
            while ((consonants.Count == 0 || vocals.Count == 0) && n < Fibel.Letters.Split(',').Length)
            {
                n++;
                List<string> initialLetters = Fibel.Letters.Split(',').ToList();
                // Keeps only the first n letters.
                initialLetters.RemoveRange(n, initialLetters.Count - n);
                consonants = initialLetters.Where(l => !vocalList.Contains(l)).ToList();
                vocals = initialLetters.Where(l => vocalList.Contains(l)).ToList();
            }
            // The letter count is never below the prefix found above, and never below 4.
            seLetters.MinValue = Math.Max(n, 4);
            btnSelectLetters.ToolTip = Child != null && !Child.IsLetterPracticeLettersNull()
                ? Child.LetterPracticeLetters
                : "Bitte Laute auswählen";
            btnBack.Visibility = BackButtonVisible ? Visibility.Visible : Visibility.Hidden;
            tile4.Visibility = SingleLetterPractice ? Visibility.Visible : Visibility.Collapsed;
            tile1.Visibility = SingleLetterPractice ? Visibility.Collapsed : Visibility.Visible;
            tile2.Visibility = SingleLetterPractice ? Visibility.Collapsed : Visibility.Visible;
            tile3.Visibility = SingleLetterPractice ? Visibility.Collapsed : Visibility.Visible;
            tile5.Visibility = SingleLetterPractice ? Visibility.Collapsed : Visibility.Visible;
            tile6.Visibility = SingleLetterPractice ? Visibility.Collapsed : Visibility.Visible;
            tile7.Visibility = SingleLetterPractice ? Visibility.Collapsed : Visibility.Visible;
            if (Child != null)
            {
                if (!Child.IsLetterPracticeTimeNull())
                {
                    sePracticeTime.Value = Math.Abs(Child.LetterPracticeTime);
                }
                if (!Child.IsLetterPracticeIsBeginnerNull())
                {
                    cbBeginner.IsChecked = Child.LetterPracticeIsBeginner;
                    if (Child.LetterPracticeIsBeginner)
                    {
                        // Beginners only see tiles whose Tag starts with "1" or "2". Hidden keeps
                        // the space of the other tiles, and the narrower MaxWidth reflows the
                        // layout.
                        tileLayoutControl.Children.OfType<Tile>().Where(
                            t => !t.Tag.ToString().StartsWith("1") && !t.Tag.ToString().StartsWith("2"))
                            .ToList()
                            .ForEach(t => t.Visibility = Visibility.Hidden);
                        tileLayoutControl.MaxWidth = 350;
                    }
                }
                if (!Child.IsLetterPracticeNrOfLettersNull())
                {
                    // The stored count may lie outside the range the current primer allows, so it
                    // is clamped into [MinValue, MaxValue].
                    if (Child.LetterPracticeNrOfLetters < seLetters.MinValue)
                    {
                        seLetters.Value = seLetters.MinValue.Value;
                    }
                    else if (Child.LetterPracticeNrOfLetters > seLetters.MaxValue)
                    {
                        seLetters.Value = seLetters.MaxValue.Value;
                    }
                    else
                    {
                        seLetters.Value = Child.LetterPracticeNrOfLetters;
                    }
                }
                else if (letterList.Count < 8)
                {
                    // With no stored count, the default of 8 is lowered as it is without a child.
                    seLetters.Value = letterList.Count;
                }
                // The mapping is null → "gemischt" (2), true → "groß" (1), false → "klein" (0). It
                // must match GetCbFirstLetterValue.
                cbFirstLetter.SelectedIndex = Child.IsLetterPracticeFirstUpperNull() ? 2 : Child.LetterPracticeFirstUpper ? 1 : 0;
                // Animation is on when nothing is stored.
                cbAnimation.IsChecked = Child.IsShowAnimationNull() || Child.ShowAnimation;
                // A missing time counts as minutes, the same as a positive value.
                cbPracticeTime.SelectedIndex = Child.IsLetterPracticeTimeNull() || Child.LetterPracticeTime > 0 ? 0 : 1;
                // Index 0 means the child's own letter selection and index 1 means the first N
                // letters. Without a saved selection, the first-N mode is chosen.
                lbeLetters.SelectedIndex = Child.IsLetterPracticeLettersNull() ? 1 : 0;
            }
            else
            {
                // Without a child there is nowhere to keep a letter selection. Only first-N mode
                // is offered, and the default of 8 is lowered when the primer has fewer letters.
                if (letterList.Count < 8)
                {
                    seLetters.Value = letterList.Count;
                }
                lbeLetters.SelectedIndex = 1;
                lbeiSelectLetters.IsEnabled = false;
            }
        }

        private bool? GetCbFirstLetterValue()
        {
            // Index 2 ("gemischt") and any unknown index give null.
            bool? letterPracticeFirstUpper = null;
            switch (cbFirstLetter.SelectedIndex)
            {
                case 0:
                    letterPracticeFirstUpper = false;
                    break;
                case 1:
                    letterPracticeFirstUpper = true;
                    break;
            }
            return letterPracticeFirstUpper;
        }

        private void Button_Click_MainMenu(object sender, RoutedEventArgs e)
        {
            // Settings are saved before leaving for the main menu. Back leaves without saving.
            SaveLayout();

            if (NavigationService != null)
            {
                NavigationService.Navigate(new MainMenuPage {Child = Child});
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

            var tile = sender as Tile;
            if (tile == null)
            {
                return;
            }

            string practiceConfig = tile.Tag.ToString();
            List<Practice> practiceList = AppSettings.GetInstance().Settings.PracticeSettings.PracticeList;

            if (Fibel != null)
            {
                // A tile's Tag must equal the Config of a Practice entry, otherwise a message is
                // shown.
                Practice practice = practiceList.FirstOrDefault(p => p.Config.Equals(practiceConfig));
                if (practice != null)
                {
                    if (Child != null)
                    {
                        // The "1-A" tile is never stored as the child's practice config.
                        if (!practiceConfig.Equals("1-A"))
                        {
                            Child.LetterPracticeConfig = practice.Config;
                        }
                        // Choosing first-N mode discards the saved letter selection, so the next
                        // load starts in first-N mode.
                        if (lbeLetters.SelectedIndex == 1)
                        {
                            Child.SetLetterPracticeLettersNull();
                        }
                        dataProvider.Update();
                    }

                    // In configuration mode the settings are saved and no practice run starts.
                    if (Type == PageType.Configuration)
                    {
                        if (NavigationService != null)
                        {
                            NavigationService.Navigate(new MainMenuPage {Child = Child});
                        }
                        return;
                    }

                    PracticeRow practiceRow = null;
                    if (Child != null)
                    {
                        // A practice row is created and saved only for a child, and before the
                        // practice page opens.
                        practiceRow = dataProvider.IxreroDataSet.Practice.NewPracticeRow();
                        practiceRow.CreatedAt = DateTime.Now;
                        practiceRow.This2Child = Child.ObjId;
                        dataProvider.IxreroDataSet.Practice.AddPracticeRow(practiceRow);
                        dataProvider.Update();
                    }
                    var nrOfLetters = Decimal.ToInt32(seLetters.Value);
                    var letters = Child != null && !Child.IsLetterPracticeLettersNull()
                        ? Child.LetterPracticeLetters.Split(',').ToList()
                        : Fibel.Letters.Split(',').ToList();
                    // The letter list is cut to the first N only when it comes from the primer. A
                    // child's own selection is used as stored. N never exceeds the primer's letter
                    // count because seLetters.MaxValue is that count.
                    if (Child == null || Child.IsLetterPracticeLettersNull())
                    {
                        letters.RemoveRange(nrOfLetters, letters.Count - nrOfLetters);
                    }
                    var practiceTime = Decimal.ToInt32(sePracticeTime.Value);
                    // Same sign convention as SaveLayout: negative means a task count.
                    if (cbPracticeTime.SelectedIndex == 1)
                    {
                        practiceTime *= -1;
                    }
                    var practicePage = new PracticePage
                    {
                        Fibel = Fibel,
                        Letters = letters,
                        Practice = practice,
                        NrOfLetters = nrOfLetters,
                        PracticeTime = practiceTime,
                        PracticeRow = practiceRow,
                        Child = Child,
                        IsBeginner = cbBeginner.IsChecked.GetValueOrDefault(),
                        ShowAnimation = cbAnimation.IsChecked.GetValueOrDefault(),
                        FirstLetterUpper = GetCbFirstLetterValue()
                    };
                    if (NavigationService != null)
                    {
                        NavigationService.Navigate(practicePage);
                    }
                }
                else
                {
                    MessageBox.Show("Übung nicht konfiguriert");
                }
            }
            else
            {
                MessageBox.Show("Fibel nicht konfiguriert");
            }
        }

        private void cbBeginner_Checked(object sender, RoutedEventArgs e)
        {
            tileLayoutControl.Children.OfType<Tile>().Where(
                t => !t.Tag.ToString().StartsWith("1") && !t.Tag.ToString().StartsWith("2"))
                .ToList()
                .ForEach(t => t.Visibility = Visibility.Hidden);
            tileLayoutControl.MaxWidth = 350;
        }

        private void cbBeginner_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!SingleLetterPractice)
            {
                // Only tiles not starting with "1" are shown again. The "1-x" tiles keep the
                // visibility set from SingleLetterPractice in Page_Loaded.
                tileLayoutControl.Children.OfType<Tile>().Where(
                    t => !t.Tag.ToString().StartsWith("1"))
                    .ToList()
                    .ForEach(t => t.Visibility = Visibility.Visible);
                tileLayoutControl.MaxWidth = 500;
            }
        }

        private void tileLayoutControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void lbeLetters_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            if (lbeLetters.SelectedIndex == 0)
            {
                seLetters.IsEnabled = false;
                btnSelectLetters.IsEnabled = true;
                btnSelectLetters.ToolTip = Child != null && !Child.IsLetterPracticeLettersNull()
                    ? Child.LetterPracticeLetters
                    : "Bitte Laute auswählen";
            }
            else if (lbeLetters.SelectedIndex == 1)
            {
                seLetters.IsEnabled = true;
                btnSelectLetters.IsEnabled = false;
            }
        }

        private void Button_Click_SelectLetters(object sender, RoutedEventArgs e)
        {
            // The current settings are saved first, so they are reloaded when this page opens
            // again after the letter selection.
            SaveLayout();

            var letterPage = new LetterConfigurationPage {Fibel = Fibel, Child = Child};
            if (NavigationService != null)
            {
                NavigationService.Navigate(letterPage);
            }
        }
    }
}
