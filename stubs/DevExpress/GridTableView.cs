// Stand-in for the DevExpress WPF grid's table view, written from this program's callers: a WPF
// DataGrid that shows the rows of its GridControl.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;

namespace DevExpress.Xpf.Grid
{
    public class TableView : DataGrid
    {
        private bool isEditing;
        private bool autoWidth;
        private NewItemRowPosition newItemRowPosition;

        public TableView()
        {
            AutoGenerateColumns = false;
            CanUserAddRows = false;
            // Rows are deleted only through DeleteRow.
            CanUserDeleteRows = false;
            SelectionMode = DataGridSelectionMode.Single;
        }

        internal GridControl Grid { get; set; }

        /// <summary>Rows are not grouped here, so no group panel is ever shown.</summary>
        public bool ShowGroupPanel { get; set; }

        /// <summary>True stretches the columns over the view's width; false sizes them to their content.</summary>
        public bool AutoWidth
        {
            get { return autoWidth; }
            set
            {
                autoWidth = value;
                foreach (var column in Columns)
                {
                    column.Width = value ? new DataGridLength(1, DataGridLengthUnitType.Star) : DataGridLength.Auto;
                }
            }
        }

        /// <summary>Bottom shows a row at the end where a new item is entered.</summary>
        public NewItemRowPosition NewItemRowPosition
        {
            get { return newItemRowPosition; }
            set
            {
                newItemRowPosition = value;
                CanUserAddRows = value == NewItemRowPosition.Bottom;
            }
        }

        public IEnumerable<GridColumn> VisibleColumns
        {
            get
            {
                return Columns.OfType<GridColumn>().Where(c => c.Visibility == Visibility.Visible)
                    .OrderBy(c => c.DisplayIndex).ToList();
            }
        }

        /// <summary>True while a cell editor is open.</summary>
        public bool IsEditing
        {
            get { return isEditing; }
        }

        /// <summary>The focused row's index in the view, or -1.</summary>
        public int FocusedRowHandle
        {
            // In this stub, both "nothing focused" and "the new item row is focused" give -1;
            // DevExpress returns GridControl.InvalidRowHandle and GridControl.NewItemRowHandle for
            // these cases.
            get
            {
                var item = FocusedItem;
                return item == null ? -1 : Items.IndexOf(item);
            }
        }

        internal object FocusedItem
        {
            get
            {
                var item = CurrentItem ?? SelectedItem;
                return item == CollectionView.NewItemPlaceholder ? null : item;
            }
        }

        public event EventHandler<InitNewRowEventArgs> InitNewRow;

        public event EventHandler<RowEventArgs> RowUpdated;

        public void BestFitColumns()
        {
            foreach (var column in Columns)
            {
                column.Width = DataGridLength.Auto;
            }
            UpdateLayout();
        }

        public void DeleteRow(int rowHandle)
        {
            var row = GetRow(rowHandle);
            if (row == null || row == CollectionView.NewItemPlaceholder) return;
            IEditableCollectionView items = Items;
            if (items.IsAddingNew || items.IsEditingItem) CommitEdit(DataGridEditingUnit.Row, true);
            if (items.CanRemove) items.Remove(row);
        }

        public TableViewHitInfo CalcHitInfo(DependencyObject element)
        {
            for (var o = element; o != null && o != this;
                 o = o is Visual ? VisualTreeHelper.GetParent(o) : LogicalTreeHelper.GetParent(o))
            {
                var cell = o as DataGridCell;
                if (cell != null)
                {
                    return new TableViewHitInfo(cell.DataContext != CollectionView.NewItemPlaceholder, cell.Column as GridColumn);
                }
            }
            return new TableViewHitInfo(false, null);
        }

        internal object GetRow(int rowHandle)
        {
            return rowHandle >= 0 && rowHandle < Items.Count ? Items[rowHandle] : null;
        }

        protected override void OnInitializingNewItem(InitializingNewItemEventArgs e)
        {
            base.OnInitializingNewItem(e);
            var args = new InitNewRowEventArgs(Items.IndexOf(e.NewItem));
            InitNewRow?.Invoke(this, args);
            if (args.Handled)
            {
                Dispatcher.BeginInvoke(new Action(() => CancelEdit(DataGridEditingUnit.Row)));
            }
        }

        protected override void OnRowEditEnding(DataGridRowEditEndingEventArgs e)
        {
            base.OnRowEditEnding(e);
            if (!e.Cancel && e.EditAction == DataGridEditAction.Commit)
            {
                // Raised once the row has been written to its source.
                Dispatcher.BeginInvoke(new Action(() => RowUpdated?.Invoke(this, new RowEventArgs())),
                    DispatcherPriority.Background);
            }
        }

        protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e)
        {
            base.OnBeginningEdit(e);
            if (!e.Cancel) isEditing = true;
        }

        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            base.OnCellEditEnding(e);
            if (!e.Cancel) isEditing = false;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (Grid != null)
            {
                Grid.RaiseSelectedItemChanged(e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null, SelectedItem);
            }
        }
    }

    /// <summary>What lies under a point of a TableView.</summary>
    public class TableViewHitInfo
    {
        /// <summary>
        /// This stub tells only whether the point lies in a data cell and which column that cell
        /// belongs to; the DevExpress hit info also gives the row handle and which part of the view
        /// was hit.
        /// </summary>
        internal TableViewHitInfo(bool inRowCell, GridColumn column)
        {
            InRowCell = inRowCell;
            Column = column;
        }

        public bool InRowCell { get; }

        public GridColumn Column { get; }
    }
}
