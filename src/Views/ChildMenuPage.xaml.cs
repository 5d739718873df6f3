/*
 * Lists the children stored in the shared SQLite data set in an editable grid and hands the chosen
 * child to the next page. The page's Type decides where the Next button leads: back to the main
 * menu in configuration mode, straight into an exam or practice menu when the child already has a
 * Fibel, or otherwise to the Fibel or combination menu. Grid edits and deletions are written back
 * through the data provider singleton as they happen, and CanAddChild re-checks the feature set's
 * child limit after each change. Selection changes keep the last row that lost selection as a
 * fallback for Next and show or hide the history buttons.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using Ixrero.Lesen.Data;
using Ixrero.Lesen.Data.SQLiteDataSetTableAdapters;
using Ixrero.Lesen.Domain;
using Ixrero.Lesen.Utils;
using Ixrero.Lesen.Views.CombinationPractice;
using Ixrero.Lesen.Views.LetterPractice;
using Ixrero.Lesen.Views.WordPractice;
using log4net;
using Ixrero.Lesen.Properties;

namespace Ixrero.Lesen.Views
{
    /// <summary>
    /// Interaction logic for ChildMenuPage.xaml
    /// </summary>
    public partial class ChildMenuPage
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ChildMenuPage));

        /// <summary>
        /// Shared provider singleton; the grid binds directly to its Child table, so grid edits
        /// change the same rows other pages read.
        /// </summary>
        private readonly DataProviderSQLite dataProvider;

        /// <summary>
        /// Selects the destination in Button_Click_Next; it has to be set before the user presses
        /// Next.
        /// </summary>
        public PageType Type { get; set; }

        /// <summary>
        /// Passed on unchanged to LetterPracticeMenuPage or FibelMenuPage.
        /// </summary>
        public bool SingleLetterPractice { get; set; }


        /// <summary>
        /// Row that most recently lost selection, recorded by gcChildren_SelectedItemChanged unless
        /// it was deleted; Next uses it only when no row is focused and lastSelectedObjId is
        /// negative.
        /// </summary>
        private SQLiteDataSet.ChildRow lastSelectedRow;
        private long lastSelectedObjId;

        public ChildMenuPage()
        {
            InitializeComponent();
            dataProvider = DataProviderSQLite.GetInstance();
            // The grid shows the Child table as DataRowViews, in the table's row order.
            gcChildren.ItemsSource = dataProvider.IxreroDataSet.Child;
            gcChildren.SelectedItemChanged += gcChildren_SelectedItemChanged;

            Loaded += Page_Loaded;
        }

        #region Page Event handlers

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Log.Debug("ChildMenuPage loaded.");

            // Also clears the loading overlay and wait cursor that NavigateToPracticeSummary turns
            // on, in case this page is loaded again later.
            loadingGrid.Visibility = Visibility.Collapsed;
            ThreadHelper.ShowWaitCursor(false);

            // unbound columns cannot size to content
            gvChildren.BestFitColumns();

            // clear sorting triggered by BestFit
            gcChildren.ClearSorting();

            // prevent wide columns
            double visibleColumnsWidth = gvChildren.VisibleColumns.Sum(c => c.ActualWidth);
            // Stretch columns only if the fitted columns leave room: a 800 wide view with 600 of
            // fitted columns gets AutoWidth, while 900 of columns keeps the fitted widths.
            gvChildren.AutoWidth = gvChildren.ActualWidth > visibleColumnsWidth;

            // set sorting order
            gcChildrenColumnLastName.SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
            gcChildrenColumnFirstName.SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;

            // The new-item row is shown only while the feature set still allows another child.
            gvChildren.NewItemRowPosition = CanAddChild() ? NewItemRowPosition.Bottom : NewItemRowPosition.None;

            // configure help text
            var app = Application.Current as Ixrero.Lesen.App;
            if (app != null)
            {
                // The "Testversion" feature set gets its own help text.
                tbHelp.Text = app.FeatureSet.Name.Equals("Testversion") 
                    ? Ixrero.Lesen.Properties.Resources.ChildMenuPage_HelpDemo
                    : Ixrero.Lesen.Properties.Resources.ChildMenuPage_Help;
            }
        }

        private void Button_Click_MainMenu(object sender, RoutedEventArgs e)
        {
            if (NavigationService != null) NavigationService.Navigate(new MainMenuPage());
        }

        private void Button_Click_Back(object sender, RoutedEventArgs e)
        {
            if (NavigationService != null) NavigationService.GoBack();
        }

        private void Button_Click_Next(object sender, RoutedEventArgs e)
        {
            // Resolves the child in priority order: the focused grid row, then the remembered
            // last-selected row if its ObjId is negative, and otherwise a confirmation that going
            // on without a child is intended.
            e.Handled = true;
            SQLiteDataSet.ChildRow currentChild = null;
            if (gcChildren.GetFocusedRow() != null)
            {
                DataRowView selectedItem = gcChildren.GetFocusedRow() as DataRowView;
                if (selectedItem != null)
                {
                    currentChild = (selectedItem.Row as SQLiteDataSet.ChildRow);
                }
            }
            else if (lastSelectedRow != null && lastSelectedObjId < 0)
            {
                currentChild = lastSelectedRow;
            }
            else if (Type != PageType.Configuration)
            {
                // The placeholder gets the practice wording for the three practice types and the
                // exam wording for every other type.
                var message = String.Format(
                    Ixrero.Lesen.Properties.Resources.ChildMenuPage_NoChild_Text,
                    (Type == PageType.LetterPractice || Type == PageType.WordPractice || Type == PageType.CombinationPractice) ? Ixrero.Lesen.Properties.Resources.General_Practice : Ixrero.Lesen.Properties.Resources.General_Exam);
                var caption = Ixrero.Lesen.Properties.Resources.ChildMenuPage_NoChild_Caption;
                // Cancel stays on the page; OK continues with currentChild still null.
                if (MessageBox.Show(message, caption, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) ==
                    MessageBoxResult.Cancel)
                {
                    gvChildren.Focus();
                    return;
                }
            }

            // Stored on the provider before any navigation, so a null child also clears the
            // previous choice.
            dataProvider.CurrentChild = currentChild;
            if (Type == PageType.Configuration)
            {
                if (NavigationService != null) NavigationService.Navigate(new MainMenuPage { Child = currentChild });
            }
            else
            {
                // A child that already has a Fibel skips Fibel selection and goes straight to the
                // matching page; every case in this switch returns.
                if (currentChild != null && !currentChild.IsThis2FibelNull())
                {
                    switch (Type)
                    {
                        case PageType.Configuration:
                            return;
                        case PageType.Exam:
                            {
                                // The exam row is added and saved before the ExamPage opens, so
                                // the exam exists even if the user never finishes it.
                                var examRow = dataProvider.IxreroDataSet.Exam.NewExamRow();

                                examRow.CreatedAt = DateTime.Now;
                                examRow.ModifiedAt = DateTime.Now;
                                examRow.This2Child = currentChild.ObjId;

                                dataProvider.IxreroDataSet.Exam.AddExamRow(examRow);
                                dataProvider.Update();

                                var examPage = new ExamPage { Child = currentChild, Fibel = currentChild.FibelRow };
                                if (NavigationService != null) NavigationService.Navigate(examPage);
                                return;
                            }
                        case PageType.LetterPractice:
                            {
                                if (NavigationService != null) NavigationService.Navigate(new LetterPracticeMenuPage { Child = currentChild, Fibel = currentChild.FibelRow, BackButtonVisible = true, SingleLetterPractice = SingleLetterPractice });
                                return;
                            }
                        case PageType.WordPractice:
                            {
                                if (NavigationService != null) NavigationService.Navigate(new WordPracticeMenuPage { Child = currentChild, Fibel = currentChild.FibelRow, BackButtonVisible = true});
                                return;
                            }
                        case PageType.CombinationPractice:
                            {
                                if (NavigationService != null) NavigationService.Navigate(new CombinationPracticeMenuPage { Child = currentChild, BackButtonVisible = true });
                                return;
                            }
                        default:
                            return;
                    }
                }

                // Reached with no child or with a child that has no Fibel; combination practice
                // does not use a Fibel, while the other types first pick one in FibelMenuPage.
                if (Type == PageType.CombinationPractice)
                {
                    if (NavigationService != null) NavigationService.Navigate(new CombinationPracticeMenuPage { Child = currentChild, BackButtonVisible = true });
                }
                else
                {
                    if (NavigationService != null) NavigationService.Navigate(new FibelMenuPage { Child = currentChild, Type = Type, Configuration = (Type == PageType.Configuration), SingleLetterPractice = SingleLetterPractice });
                }
            }
        }

        private void Button_Click_Practice(object sender, RoutedEventArgs e)
        {
            NavigateToPracticeSummary();
        }

        private void Button_Click_Exam(object sender, RoutedEventArgs e)
        {
            NavigateToExamSummary();
        }

        private void Button_Click_Analysis(object sender, RoutedEventArgs e)
        {
        }

        private void gcChildren_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // Only the row being left is remembered, and only while it has not been deleted, so
            // Next never falls back to a removed child.
            if (e.OldItem is DataRowView selectedRow && (selectedRow.Row.RowState != DataRowState.Deleted))
            {
                lastSelectedRow = selectedRow.Row as SQLiteDataSet.ChildRow;
                if (lastSelectedRow != null)
                {
                    lastSelectedObjId = lastSelectedRow.ObjId;
                }
            }

            if (e.NewItem != null)
            {
                // Each button appears only if the newly selected child has related rows: practice
                // rows for Practice, exam rows for Exam and Analysis. A non-null item that is not
                // a DataRowView leaves the buttons as they were.
                if (e.NewItem is DataRowView currentRowView)
                {
                    SQLiteDataSet.ChildRow childRow = currentRowView.Row as SQLiteDataSet.ChildRow;
                    btnPractice.Visibility = childRow != null && childRow.GetPracticeRows().Any() ? Visibility.Visible : Visibility.Hidden;
                    btnExam.Visibility = childRow != null && childRow.GetExamRows().Any() ? Visibility.Visible : Visibility.Hidden;
                    btnAnalysis.Visibility = childRow != null && childRow.GetExamRows().Any() ? Visibility.Visible : Visibility.Hidden;
                    return;
                }
            }
            else
            {
                // With nothing selected, no history button is shown.
                btnPractice.Visibility = Visibility.Hidden;
                btnExam.Visibility = Visibility.Hidden;
                btnAnalysis.Visibility = Visibility.Hidden;
            }
        }

        private void TableView_RowUpdated(object sender, RowEventArgs e)
        {
            // Each committed row edit is saved right away, and the add limit is checked again
            // because the child count may have changed.
            dataProvider.Update();
            gvChildren.NewItemRowPosition = CanAddChild() ? NewItemRowPosition.Bottom : NewItemRowPosition.None;
        }

        private void TableView_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            // Sets the timestamps on a new child; when the limit is reached the event is marked
            // handled and no values are filled in.
            if (CanAddChild())
            {
                gcChildren.SetCellValue(e.RowHandle, "CreatedAt", DateTime.Now);
                gcChildren.SetCellValue(e.RowHandle, "ModifiedAt", DateTime.Now);
            }
            else
            {
                e.Handled = true;
            }
        }

        private void gcChildren_CustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
        {
            // Fills the unbound last-practice column by using the grid's list-source index as an
            // index into the Child table; the Count check guards indexes past the table's end.
            if (e.Column == gcChildrenColumnLastPractice && e.IsGetData && dataProvider.IxreroDataSet.Child.Count > e.ListSourceRowIndex)
            {
                // Takes the child's practice with the latest CreatedAt; for a child without
                // practice rows e.Value stays unset and the cell is empty.
                var lastPractice = dataProvider.IxreroDataSet.Practice
                    .Where(pr => pr.This2Child == dataProvider.IxreroDataSet.Child[e.ListSourceRowIndex].ObjId)
                    .OrderBy(pr => pr.CreatedAt)
                    .LastOrDefault();
                if (lastPractice != null) e.Value = lastPractice.CreatedAt;
            }
        }

        private void gcChildren_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete is handled only outside cell editing, so the key still deletes text inside an
            // open editor.
            if (e.Key == Key.Delete && !gvChildren.IsEditing)
            {
                var selectedChildView = gcChildren.GetFocusedRow() as DataRowView;
                if (selectedChildView == null) return;
                var selectedRow = selectedChildView.Row as SQLiteDataSet.ChildRow;
                if (selectedRow == null) return;
                
                var fullName = DataSetHelper.GetFullName(selectedRow);

                if (MessageBox.Show(String.Format(Ixrero.Lesen.Properties.Resources.ChildMenuPage_DeleteChild_Text, fullName), Ixrero.Lesen.Properties.Resources.ChildMenuPage_DeleteChild_Caption, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.Cancel)
                {
                    gvChildren.Focus();
                    return;
                }

                Log.Debug($"Delete child. ObjId: {selectedRow.ObjId}, Name: {fullName}");

                // The child's exam and practice rows are marked deleted before the child itself,
                // and the single Update after DeleteRow writes all of these changes together.
                foreach (var ex in dataProvider.IxreroDataSet.Exam.Where(ex => ex.This2Child == selectedRow.ObjId)) ex.Delete();

                foreach (var ex in dataProvider.IxreroDataSet.Practice.Where(ex => ex.This2Child == selectedRow.ObjId)) ex.Delete();

                gvChildren.DeleteRow(gvChildren.FocusedRowHandle);
                dataProvider.Update();

                // Removing a child can bring the count back under the limit, so the new-item row
                // may reappear.
                gvChildren.NewItemRowPosition = CanAddChild() ? NewItemRowPosition.Bottom : NewItemRowPosition.None;

                // If the provider still points at the deleted child and that row is now detached,
                // the reference is dropped so later pages get no child instead of the removed row.
                if (dataProvider.CurrentChild != null && dataProvider.CurrentChild.RowState == DataRowState.Detached)
                {
                    dataProvider.CurrentChild = null;
                }
            }
        }

        private void Grid_Click(object sender, RoutedEventArgs e)
        {
            // Hit testing finds the cell under the click; only a click on a last-practice cell of
            // a child with practice rows opens the practice summary.
            var hi = gvChildren.CalcHitInfo(e.OriginalSource as DependencyObject);
            if (hi.InRowCell && hi.Column == gcChildrenColumnLastPractice)
            {
                var currentChild = GetFocusedChild();
                if (currentChild == null) return;

                if (currentChild.GetPracticeRows().Any()) NavigateToPracticeSummary();
            }
        }

        private void NavigateToPracticeSummary()
        {
            // Does nothing without a focused child; otherwise shows the loading overlay and wait
            // cursor while ThreadHelper navigates, passing the child's practice rows as a list
            // built at the time of the click.
            var childRow = GetFocusedChild();
            if (childRow == null) return;

            // show loading indicator
            loadingGrid.Visibility = Visibility.Visible;
            InvalidateVisual();
            ThreadHelper.ShowWaitCursor(true);

            ThreadHelper.NavigateToPage(new PracticeSummaryPage(dataProvider.IxreroDataSet.Practice.Where(ex => ex.This2Child == childRow.ObjId).ToList()) { Child = childRow }, NavigationService, Dispatcher);
        }

        private void NavigateToExamSummary()
        {
            // Same steps as NavigateToPracticeSummary: it returns without a focused child, shows
            // the loading overlay, and navigates with the child's practice rows.
            var childRow = GetFocusedChild();
            if (childRow == null) return;

            // show loading indicator
            loadingGrid.Visibility = Visibility.Visible;
            InvalidateVisual();
            ThreadHelper.ShowWaitCursor(true);

            ThreadHelper.NavigateToPage(new PracticeSummaryPage(dataProvider.IxreroDataSet.Practice.Where(ex => ex.This2Child == childRow.ObjId).ToList()) { Child = childRow }, NavigationService, Dispatcher);
        }

        #endregion

        #region helper methods

        private SQLiteDataSet.ChildRow GetFocusedChild()
        {
            // Returns null when no row is focused or the focused item is not a Child row, for
            // example while the new-item row has focus.
            if (!(gcChildren.GetFocusedRow() is DataRowView selectedRowView)) return null;
            return selectedRowView.Row as SQLiteDataSet.ChildRow;
        }

        private bool CanAddChild()
        {
            var app = Application.Current as App;
            // A negative NumberOfChildren means no limit; with a limit of 3 and three Child rows
            // the result is false. It is also false when the current application is not this App.
            return app != null && (app.FeatureSet.NumberOfChildren < 0 || dataProvider.IxreroDataSet.Child.Count < app.FeatureSet.NumberOfChildren);
        }
        #endregion
    }
}
