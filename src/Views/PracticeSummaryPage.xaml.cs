/*
 * Lists the practice rows passed in for one child in a grid, with the child's full name as the
 * subtitle. The Delete key removes the focused practice after a confirmation, and the practice
 * time column is filled in code by formatting each row's stored time. Changes to the data set are
 * written back when a row is deleted and again when the page unloads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using Ixrero.Lesen.Data;
using Ixrero.Lesen.Properties;
using Ixrero.Lesen.Utils;
using log4net;

namespace Ixrero.Lesen.Views
{
  /// <summary>
  /// Interaction logic for PracticeSummaryPage.xaml
  /// </summary>
  public partial class PracticeSummaryPage : Page
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(PracticeSummaryPage));

    /// <summary>
    /// Selected child.
    /// </summary>
    public SQLiteDataSet.ChildRow Child { get; set; }

    #region WPF管理

    /// <summary>
    /// Constructor
    /// </summary>
    public PracticeSummaryPage(List<SQLiteDataSet.PracticeRow> practiceList)
    {
      InitializeComponent();
      // The list is also read back from DataContext by the unbound column handler, so it must stay
      // a list of practice rows.
      gcPractices.DataContext = practiceList;

      Loaded += PracticeSummaryPage_Loaded;
      Unloaded += PracticeSummaryPage_Unloaded;
    }

    /// <summary>
    /// Event on page loaded.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void PracticeSummaryPage_Loaded(object sender, RoutedEventArgs e)
    {
      Log.Debug("PracticeSummaryPage loaded.");
      lblSubTitle.Content = DataSetHelper.GetFullName(Child);
      ThreadHelper.ShowWaitCursor(false);
      // Columns are first fitted to their content; AutoWidth is switched on only when the grid is
      // wider than their sum, so columns stretch to fill spare space but are never squeezed below
      // their best fit.
      gvPractices.BestFitColumns();
      var fullWidthColumns = gvPractices.VisibleColumns.Sum(c => c.ActualWidth);
      gvPractices.AutoWidth = gvPractices.ActualWidth > fullWidthColumns;
    }

    private void PracticeSummaryPage_Unloaded(object sender, RoutedEventArgs e)
    {
      // Writes any pending changes to the data set when the page is left.
      DataProviderSQLite.GetInstance().Update();
    }

    /// <summary>
    /// Event on main menu click.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Button_Click_MainMenu(object sender, RoutedEventArgs e)
    {
      if (NavigationService != null)
      {
        NavigationService.Navigate(new MainMenuPage { Child = Child });
      }
    }

    /// <summary>
    /// Event on back click.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Button_Click_Back(object sender, RoutedEventArgs e)
    {
      if (NavigationService != null)
      {
        NavigationService.GoBack();
      }
    }

    /// <summary>
    /// Event on grid control key down.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void gcPractices_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Ignored while a cell is being edited, so Delete inside an editor does not remove the row.
      if (e.Key == Key.Delete && !gvPractices.IsEditing)
      {
        var practiceRow = gcPractices.GetFocusedRow() as SQLiteDataSet.PracticeRow;
        if (practiceRow == null)
        {
          return;
        }
        if (MessageBox.Show(Properties.Resources.PracticeSummaryPage_Delete_Text, Properties.Resources.PracticeSummaryPage_Delete_Caption, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.Cancel)
        {
          // On cancel, focus goes back to the grid and the row is kept.
          gvPractices.Focus();
          return;
        }
        // The row is removed from the grid, marked deleted in the data set, then the deletion is
        // written through the shared provider.
        gvPractices.DeleteRow(gvPractices.FocusedRowHandle);
        practiceRow.Delete();
        DataProviderSQLite.GetInstance().Update();
      }
    }

    /// <summary>
    /// Event on grid control unbound column data request.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void gcPractices_CustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
    {
      var practiceList = gcPractices.DataContext as List<SQLiteDataSet.PracticeRow>;
      // Only the practice time column is computed here: the row's PracticeTime is taken by its
      // source index, with a bounds check on the list, and shown as a formatted time string.
      if (e.Column == gcPracticesPracticeTime && e.IsGetData && practiceList != null && practiceList.Count > e.ListSourceRowIndex)
      {
        var practiceTime = practiceList[e.ListSourceRowIndex].PracticeTime;
        e.Value = DataSetHelper.GetTimeString(practiceTime);
      }
    }

    #endregion

  }
}
