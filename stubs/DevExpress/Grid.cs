// Stand-in for the DevExpress WPF grid (GridControl, GridColumn and their event arguments),
// written from this program's callers. The rows are shown by a WPF DataGrid: the grid's TableView.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DevExpress.Data;

namespace DevExpress.Xpf.Grid
{
    /// <summary>Shows the rows of ItemsSource in its View, with the columns of Columns.</summary>
    public class GridControl : Decorator
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(object), typeof(GridControl),
            new PropertyMetadata(null, (d, e) => ((GridControl)d).ApplyItemsSource()));

        private TableView view;

        static GridControl()
        {
            // The view's cells mark a left click handled; handlers set on the grid still get it.
            EventManager.RegisterClassHandler(typeof(GridControl), MouseLeftButtonDownEvent,
                new MouseButtonEventHandler((s, e) => e.Handled = false), true);
        }

        public GridControl()
        {
            Columns = new ObservableCollection<GridColumn>();
            Columns.CollectionChanged += (s, e) => ApplyColumns();
            View = new TableView();
        }

        /// <summary>A list of rows, or a DataTable (its rows are then shown as DataRowView).</summary>
        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public ObservableCollection<GridColumn> Columns { get; }

        public TableView View
        {
            get { return view; }
            set
            {
                if (view != null)
                {
                    view.Columns.Clear();
                    view.ItemsSource = null;
                    view.Grid = null;
                }
                view = value;
                Child = value;
                if (view != null)
                {
                    view.Grid = this;
                    ApplyColumns();
                    ApplyItemsSource();
                }
            }
        }

        /// <summary>Raised for each cell of a column whose UnboundType is not Bound.</summary>
        public event EventHandler<GridColumnDataEventArgs> CustomUnboundColumnData;

        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChanged;

        public object GetFocusedRow()
        {
            return view != null ? view.FocusedItem : null;
        }

        /// <summary>Writes value into the field of the row with the given handle (its index in the view).</summary>
        public void SetCellValue(int rowHandle, string fieldName, object value)
        {
            var row = view != null ? view.GetRow(rowHandle) : null;
            var property = row != null ? TypeDescriptor.GetProperties(row)[fieldName] : null;
            // A field name that is not a property of the row, such as an unbound column's, is
            // silently ignored in this stub; DevExpress instead passes the value to
            // CustomUnboundColumnData as set data for unbound columns.
            if (property != null)
            {
                property.SetValue(row, value);
            }
        }

        public void ClearSorting()
        {
            if (view == null) return;
            view.Items.SortDescriptions.Clear();
            foreach (var column in view.Columns)
            {
                column.SortDirection = null;
            }
        }

        internal object GetUnboundValue(GridColumn column, object row)
        {
            // ListSourceRowIndex is the row's index in the data source: for a DataRowView its
            // DataTable's rows, otherwise the source list.
            var rowView = row as DataRowView;
            var list = view != null ? view.ItemsSource as IList : null;
            int index = rowView != null ? rowView.Row.Table.Rows.IndexOf(rowView.Row)
                : list != null ? list.IndexOf(row) : -1;
            if (index < 0 || CustomUnboundColumnData == null) return null;
            var args = new GridColumnDataEventArgs(column, index);
            CustomUnboundColumnData(this, args);
            return args.Value;
        }

        internal void RaiseSelectedItemChanged(object oldItem, object newItem)
        {
            SelectedItemChanged?.Invoke(this, new SelectedItemChangedEventArgs(oldItem, newItem));
        }

        private void ApplyColumns()
        {
            if (view == null) return;
            view.Columns.Clear();
            foreach (var column in Columns)
            {
                view.Columns.Add(column);
            }
        }

        private void ApplyItemsSource()
        {
            if (view == null) return;
            var source = ItemsSource;
            var listSource = source as IListSource;
            view.ItemsSource = listSource != null ? listSource.GetList() : source as IEnumerable;
        }
    }

    /// <summary>A grid column showing the row's FieldName, or values from CustomUnboundColumnData.</summary>
    public class GridColumn : DataGridTextColumn
    {
        private string fieldName;
        private UnboundColumnType unboundType;

        public string FieldName
        {
            get { return fieldName; }
            set
            {
                fieldName = value;
                Binding = string.IsNullOrEmpty(value) ? null : new Binding(value);
                SortMemberPath = value;
            }
        }

        public bool ReadOnly
        {
            get { return IsReadOnly; }
            set { IsReadOnly = value; }
        }

        public UnboundColumnType UnboundType
        {
            get { return unboundType; }
            set
            {
                unboundType = value;
                // In this stub, users cannot sort unbound columns; DevExpress sorts them by the
                // values that CustomUnboundColumnData supplies.
                CanUserSort = value == UnboundColumnType.Bound;
            }
        }

        public ColumnSortOrder SortOrder
        {
            get
            {
                return SortDirection == null ? ColumnSortOrder.None
                    : SortDirection == ListSortDirection.Ascending ? ColumnSortOrder.Ascending : ColumnSortOrder.Descending;
            }
            set
            {
                SortDirection = value == ColumnSortOrder.None ? (ListSortDirection?)null
                    : value == ColumnSortOrder.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending;
                var owner = DataGridOwner;
                if (owner == null || string.IsNullOrEmpty(SortMemberPath)) return;
                // Columns sorted one after another sort by the first, then by the next.
                var sorts = owner.Items.SortDescriptions;
                for (int i = sorts.Count - 1; i >= 0; i--)
                {
                    if (sorts[i].PropertyName == SortMemberPath) sorts.RemoveAt(i);
                }
                if (SortDirection != null) sorts.Add(new SortDescription(SortMemberPath, SortDirection.Value));
            }
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            if (unboundType == UnboundColumnType.Bound) return base.GenerateElement(cell, dataItem);
            var view = DataGridOwner as TableView;
            object value = view != null && view.Grid != null && dataItem != CollectionView.NewItemPlaceholder
                && !(dataItem is DataRowView && ((DataRowView)dataItem).IsNew)
                ? view.Grid.GetUnboundValue(this, dataItem) : null;
            return new TextBlock { Text = Convert.ToString(value, CultureInfo.CurrentCulture), Style = ElementStyle };
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return unboundType == UnboundColumnType.Bound
                ? base.GenerateEditingElement(cell, dataItem) : GenerateElement(cell, dataItem);
        }
    }

    /// <summary>
    /// This stub has only None and Bottom; the DevExpress enum also has Top, which puts the new
    /// item row above the data rows.
    /// </summary>
    public enum NewItemRowPosition
    {
        None,
        Bottom
    }

    public class GridColumnDataEventArgs : EventArgs
    {
        internal GridColumnDataEventArgs(GridColumn column, int listSourceRowIndex)
        {
            Column = column;
            ListSourceRowIndex = listSourceRowIndex;
        }

        public GridColumn Column { get; }

        /// <summary>Always true here: the grid only asks for values; unbound cells are not edited.</summary>
        public bool IsGetData
        {
            get { return true; }
        }

        public int ListSourceRowIndex { get; }

        public object Value { get; set; }
    }

    /// <summary>
    /// In this stub the event arguments carry neither the row nor its handle, unlike DevExpress,
    /// whose RowEventArgs gives both.
    /// </summary>
    public class RowEventArgs : EventArgs
    {
    }

    public class InitNewRowEventArgs : EventArgs
    {
        internal InitNewRowEventArgs(int rowHandle)
        {
            RowHandle = rowHandle;
        }

        public int RowHandle { get; }

        /// <summary>Set to true to drop the new row.</summary>
        public bool Handled { get; set; }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        internal SelectedItemChangedEventArgs(object oldItem, object newItem)
        {
            OldItem = oldItem;
            NewItem = newItem;
        }

        public object OldItem { get; }

        public object NewItem { get; }
    }
}
