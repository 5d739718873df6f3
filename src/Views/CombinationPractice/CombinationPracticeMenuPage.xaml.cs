/*
 * Menu where a child's combination practice is set up and started. The Loaded handler fills the
 * time, time-mode, first-letter and animation controls from the child row, and SaveLayout writes
 * them back and persists them before leaving through the main menu, a tile or letter selection.
 * The back button leaves without saving. Clicking a tile stores the chosen practice config on the
 * child; outside Configuration mode it also records a new Practice row and opens the practice page
 * with the current control values. Without a child, nothing is stored and letter selection is
 * disabled.
 */
using System;
using System.Linq;
using DevExpress.Xpf.LayoutControl;
using Ixrero.Lesen.Domain;
using log4net;
using System.Windows;
using System.Windows.Controls;
using Ixrero.Lesen.Data;
using MessageBox = System.Windows.MessageBox;
using NavigationService = System.Windows.Navigation.NavigationService;

namespace Ixrero.Lesen.Views.CombinationPractice
{
    /// <summary>
    /// Visual configuration of the combination practice.
    /// </summary>
    public partial class CombinationPracticeMenuPage
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CombinationPracticeMenuPage));

        public Data.SQLiteDataSet.ChildRow Child { get; set; }

        /// <summary>
        /// In Configuration mode a tile click only records the chosen practice and returns to the
        /// main menu; any other value starts the practice.
        /// </summary>
        public PageType Type { get; set; }

        public bool BackButtonVisible { get; set; }

        private readonly DataProviderSQLite dataProvider;

        public CombinationPracticeMenuPage()
        {
            InitializeComponent();
            dataProvider = DataProviderSQLite.GetInstance();
            Loaded += Page_Loaded;
        }

        private void SaveLayout()
        {
            if (this.Child != null)
            {
                // The time-mode box is encoded in the sign: index 1 stores the value negated, so 5
                // becomes -5. Page_Loaded reverses this with Math.Abs and the sign.
                this.Child.CombinationPracticeTime = decimal.ToInt64(sePracticeTime.Value);
                if (cbPracticeTime.SelectedIndex == 1)
                    this.Child.CombinationPracticeTime = this.Child.CombinationPracticeTime * -1;
                this.Child.ShowAnimation = cbAnimation.IsChecked.GetValueOrDefault();
                var firstLetterUpper = GetCbFirstLetterValue();
                // The three-way first-letter choice maps to false, true or a null column.
                if (firstLetterUpper != null)
                    this.Child.CombinationPracticeFirstUpper = firstLetterUpper.Value;
                else
                    this.Child.SetCombinationPracticeFirstUpperNull();
                this.dataProvider.Update();
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Log.Debug("CombinationPracticeMenuPage loaded.");

            this.lblChild.Content = this.Child != null ? Utils.DataSetHelper.GetFullName(this.Child) : string.Empty;
            btnSelectLetters.IsEnabled = Child != null;
            // The tooltip shows the stored letter string unchanged, in its ';' and ',' format.
            btnSelectLetters.ToolTip = Child != null && !Child.IsCombinationPracticeLettersNull() ? Child.CombinationPracticeLetters : "Bitte Laute auswählen";
            this.btnBack.Visibility = this.BackButtonVisible ? Visibility.Visible : Visibility.Hidden;
            if (this.Child != null)
            {
                if (!this.Child.IsCombinationPracticeTimeNull())
                    this.sePracticeTime.Value = Math.Abs(this.Child.CombinationPracticeTime);
                // Index 2 stands for no stored preference (null), 1 for upper and 0 for not upper,
                // matching GetCbFirstLetterValue.
                cbFirstLetter.SelectedIndex = this.Child.IsCombinationPracticeFirstUpperNull() ? 2 : this.Child.CombinationPracticeFirstUpper ? 1 : 0;
                // Animation defaults to on when the column is null.
                cbAnimation.IsChecked = this.Child.IsShowAnimationNull() || this.Child.ShowAnimation;
                // Only a positive stored time selects index 0; zero or a negative value selects
                // index 1.
                this.cbPracticeTime.SelectedIndex = this.Child.IsCombinationPracticeTimeNull() || this.Child.CombinationPracticeTime > 0 ? 0 : 1;
            }
        }

        private bool? GetCbFirstLetterValue()
        {
            bool? firstLetterUpper = null;
            // Any index other than 0 or 1, including 2 or -1 when nothing is selected, yields
            // null.
            switch (cbFirstLetter.SelectedIndex)
            {
                case 0:
                    firstLetterUpper = false;
                    break;
                case 1:
                    firstLetterUpper = true;
                    break;
            }
            return firstLetterUpper;
        }

        private void Button_Click_MainMenu(object sender, RoutedEventArgs e)
        {
            // Saves the controls here, unlike the back button.
            SaveLayout();
            if (this.NavigationService != null)
                this.NavigationService.Navigate(new MainMenuPage { Child = Child });
        }

        private void Button_Click_Back(object sender, RoutedEventArgs e)
        {
            if (NavigationService != null)
                NavigationService.GoBack();
        }

        private void tile_Click(object sender, EventArgs e)
        {
            // Saved before the sender check, so the settings persist even when the click did not
            // come from a Tile.
            SaveLayout();
            var tile = sender as Tile;
            if (tile == null)
                return;
            var practiceConfig = tile.Tag.ToString();
            // The tile's Tag must equal a configured practice's Config; when nothing matches, a
            // message is shown instead.
            var practice = Utils.AppSettings.GetInstance().Settings.PracticeSettings.PracticeList.FirstOrDefault(p => p.Config.Equals(practiceConfig));
            if (practice != null)
            {
                if (this.Child != null)
                {
                    this.Child.CombinationPracticeConfig = practice.Config;
                    this.dataProvider.Update();
                }

                if (Type == PageType.Configuration)
                {
                    if (NavigationService != null)
                        NavigationService.Navigate(new MainMenuPage { Child = this.Child });
                    return;
                }

                // Without a child, no Practice row is created and the practice page receives null.
                Data.SQLiteDataSet.PracticeRow practiceRow = null;
                if (this.Child != null)
                {
                    // ReSharper disable once PossibleNullReferenceException
                    practiceRow = dataProvider.IxreroDataSet.Practice.NewPracticeRow();
                    // The new row is timestamped, linked to the child through ObjId, and persisted
                    // before the practice page opens.
                    practiceRow.CreatedAt = DateTime.Now;
                    practiceRow.This2Child = this.Child.ObjId;
                    dataProvider.IxreroDataSet.Practice.AddPracticeRow(practiceRow);
                    dataProvider.Update();
                }

                // Uses the same sign encoding as SaveLayout, but reads the controls directly and
                // produces an Int32.
                var practiceTime = decimal.ToInt32(sePracticeTime.Value);
                if (cbPracticeTime.SelectedIndex == 1)
                    practiceTime = practiceTime * -1;
                var page = new CombinationPracticePage
                {
                    PracticeTime = practiceTime,
                    Child = this.Child,
                    PracticeRow = practiceRow,
                    Practice = practice,
                    ShowAnimation = cbAnimation.IsChecked.GetValueOrDefault(),
                    FirstLetterUpper = GetCbFirstLetterValue()
                };
                if (NavigationService != null)
                    NavigationService.Navigate(page);
            }
            else
            {
                MessageBox.Show("Übung nicht konfiguriert");
            }
        }

        private void tileLayoutControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Shows the giraffe element only when the tile area is taller than 250 units.
            this.giraffe.Visibility = this.tileLayoutControl.ActualHeight > 250 ? Visibility.Visible : Visibility.Hidden;
        }

        private void Button_Click_SelectLetters(object sender, RoutedEventArgs e)
        {
            // Saves first so the current settings are kept while the user is on the letter page.
            SaveLayout();
            var page = new CombinationConfigurationPage { Child = this.Child };
            if (this.NavigationService != null)
                this.NavigationService.Navigate(page);
        }
    }
}
