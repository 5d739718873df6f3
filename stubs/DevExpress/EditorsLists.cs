// Stand-in for the DevExpress WPF editors, written from this program's callers: the combo box and
// list box editors, their content items and the item collection they share.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

namespace DevExpress.Xpf.Editors
{
    /// <summary>Editor items; between BeginUpdate and EndUpdate changes are reported once, at the end.</summary>
    public class EditorItemCollection : ObservableCollection<object>
    {
        private int updates;

        public void BeginUpdate()
        {
            updates++;
        }

        public void EndUpdate()
        {
            if (updates > 0 && --updates == 0)
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (updates == 0)
                base.OnCollectionChanged(e);
        }
    }

    public class ComboBoxEditItem : ComboBoxItem
    {
    }

    public class ListBoxEditItem : ListBoxItem
    {
    }

    /// <summary>Set as ComboBoxEdit.StyleSettings, lets several items be checked.</summary>
    public class CheckedComboBoxStyleSettings
    {
    }

    /// <summary>
    /// A ComboBox over Items, or over ItemsSource when that is set. EditValue is the ValueMember
    /// value of the selected item (the item itself without ValueMember). With
    /// CheckedComboBoxStyleSettings every item gets a check box; the checked items are the
    /// selection and EditValue is the list of their values.
    /// </summary>
    [ContentProperty("Items")]
    public class ComboBoxEdit : BaseEdit
    {
        public static readonly RoutedEvent SelectedIndexChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedIndexChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ComboBoxEdit));

        private readonly ComboBox box = new ComboBox();
        private readonly TextBlock overlay = new TextBlock
        {
            Margin = new Thickness(6, 0, 24, 0),
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
            IsHitTestVisible = false
        };
        private readonly EditorItemCollection items = new EditorItemCollection();
        private IEnumerable itemsSource;
        private string displayMember, valueMember, nullText;
        private object styleSettings;
        private List<CheckItem> checkItems; // null unless items are checked
        private int pendingIndex = -1;
        private bool syncing;

        public ComboBoxEdit()
        {
            box.SelectionChanged += OnBoxSelectionChanged;
            var grid = new System.Windows.Controls.Grid();
            grid.Children.Add(box);
            grid.Children.Add(overlay);
            Host(grid, box);
            Reload();
            items.CollectionChanged += (s, e) =>
            {
                if (itemsSource == null && checkItems != null)
                    Reload();
                ApplyPendingIndex();
            };
        }

        public event RoutedEventHandler SelectedIndexChanged
        {
            add { AddHandler(SelectedIndexChangedEvent, value); }
            remove { RemoveHandler(SelectedIndexChangedEvent, value); }
        }

        public EditorItemCollection Items
        {
            get { return items; }
        }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set { itemsSource = value; Reload(); }
        }

        public string DisplayMember
        {
            get { return displayMember; }
            set { displayMember = value; Reload(); }
        }

        public string ValueMember
        {
            get { return valueMember; }
            set { valueMember = value; }
        }

        /// <summary>Shown while nothing is selected.</summary>
        public string NullText
        {
            get { return nullText; }
            set { nullText = value; UpdateOverlay(); }
        }

        public bool IsTextEditable
        {
            get { return box.IsEditable; }
            set { box.IsEditable = value; UpdateOverlay(); }
        }

        public object StyleSettings
        {
            get { return styleSettings; }
            set { styleSettings = value; Reload(); }
        }

        /// <summary>Index of the selected item; with checked items the index of the first checked one.</summary>
        public int SelectedIndex
        {
            get { return checkItems != null ? checkItems.FindIndex(c => c.IsChecked) : box.SelectedIndex; }
            set
            {
                // An index set before its items exist (XAML attributes come before the items) is
                // applied once there are enough items.
                pendingIndex = value >= box.Items.Count ? value : -1;
                if (pendingIndex < 0)
                    SelectIndex(value);
            }
        }

        public object SelectedItem
        {
            get { return checkItems != null ? SelectedItems.FirstOrDefault() : box.SelectedItem; }
            set { SelectedIndex = value == null ? -1 : SourceList().IndexOf(value); }
        }

        /// <summary>The checked items, or the selected item alone.</summary>
        public IList<object> SelectedItems
        {
            // This stub builds a new list on every get, so adding to or removing from it changes
            // no selection; in DevExpress, SelectedItems is the editor's own collection, and
            // changing it changes which items are selected.
            get
            {
                if (checkItems != null)
                    return checkItems.Where(c => c.IsChecked).Select(c => c.Item).ToList();
                return box.SelectedItem == null ? new List<object>() : new List<object> { box.SelectedItem };
            }
        }

        /// <summary>Index of the first item whose ValueMember value equals keyValue, or -1.</summary>
        public int GetIndexByKeyValue(object keyValue)
        {
            return SourceList().FindIndex(i => Equals(GetMember(i, valueMember), keyValue));
        }

        public override void EndInit()
        {
            base.EndInit();
            ApplyPendingIndex();
        }

        internal void OnCheckChanged()
        {
            if (!syncing)
                OnSelectionChanged();
        }

        internal override void OnEditValueChanged(object newValue)
        {
            if (!syncing)
            {
                var oldIndex = SelectedIndex;
                syncing = true;
                if (checkItems != null)
                    CheckValues(newValue);
                else
                    box.SelectedIndex = newValue == null ? -1 : GetIndexByKeyValue(newValue);
                syncing = false;
                // An assigned list of checked values is a new selection even when the same items
                // end up checked.
                if (checkItems != null || SelectedIndex != oldIndex)
                {
                    UpdateOverlay();
                    RaiseEvent(new RoutedEventArgs(SelectedIndexChangedEvent, this));
                }
            }
            base.OnEditValueChanged(newValue);
        }

        private static object GetMember(object item, string member)
        {
            if (item == null || string.IsNullOrEmpty(member))
                return item;
            var property = TypeDescriptor.GetProperties(item).Find(member, false);
            return property != null ? property.GetValue(item) : null;
        }

        private static DataTemplate CreateCheckTemplate()
        {
            var check = new FrameworkElementFactory(typeof(CheckBox));
            check.SetBinding(ContentControl.ContentProperty, new Binding("Text"));
            check.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsChecked"));
            return new DataTemplate { VisualTree = check };
        }

        private List<object> SourceList()
        {
            return (itemsSource ?? items).Cast<object>().ToList();
        }

        private void Reload()
        {
            if (styleSettings is CheckedComboBoxStyleSettings)
            {
                syncing = true;
                checkItems = SourceList().Select(i => new CheckItem(this, i,
                    Convert.ToString(GetMember(i, displayMember), CultureInfo.CurrentCulture))).ToList();
                box.DisplayMemberPath = null;
                box.ItemTemplate = box.ItemTemplate ?? CreateCheckTemplate();
                box.ItemsSource = checkItems;
                CheckValues(EditValue);
                syncing = false;
            }
            else
            {
                checkItems = null;
                box.ItemTemplate = null;
                box.DisplayMemberPath = displayMember;
                box.ItemsSource = itemsSource ?? items;
            }
            ApplyPendingIndex();
            UpdateOverlay();
        }

        private void ApplyPendingIndex()
        {
            if (pendingIndex >= 0 && pendingIndex < box.Items.Count)
            {
                var index = pendingIndex;
                pendingIndex = -1;
                SelectIndex(index);
            }
        }

        private void SelectIndex(int index)
        {
            if (checkItems == null)
            {
                box.SelectedIndex = index; // OnBoxSelectionChanged follows
                return;
            }
            syncing = true;
            var changed = false;
            for (var i = 0; i < checkItems.Count; i++)
            {
                changed |= checkItems[i].IsChecked != (i == index);
                checkItems[i].IsChecked = i == index;
            }
            syncing = false;
            if (changed)
                OnSelectionChanged();
        }

        /// <summary>Checks the items whose values are in value (a list or a single value).</summary>
        private void CheckValues(object value)
        {
            var list = value as IEnumerable;
            var values = value == null ? new List<object>()
                : list != null && !(value is string) ? list.Cast<object>().ToList() : new List<object> { value };
            foreach (var item in checkItems)
                item.IsChecked = values.Contains(GetMember(item.Item, valueMember));
        }

        private void OnBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource != box)
                return;
            e.Handled = true;
            if (syncing)
                return;
            if (checkItems != null)
            {
                // A click on a row beside its check box toggles that row; the box keeps no selection.
                var row = box.SelectedItem as CheckItem;
                if (row == null)
                    return;
                syncing = true;
                box.SelectedIndex = -1;
                syncing = false;
                row.IsChecked = !row.IsChecked;
                return;
            }
            OnSelectionChanged();
        }

        private void OnSelectionChanged()
        {
            syncing = true;
            EditValue = checkItems != null
                ? checkItems.Where(c => c.IsChecked).Select(c => GetMember(c.Item, valueMember)).ToList()
                : GetMember(box.SelectedItem, valueMember);
            syncing = false;
            UpdateOverlay();
            RaiseEvent(new RoutedEventArgs(SelectedIndexChangedEvent, this));
        }

        private void UpdateOverlay()
        {
            var none = SelectedIndex < 0;
            overlay.Opacity = none ? 0.6 : 1;
            overlay.Text = !none && checkItems != null
                ? string.Join(", ", checkItems.Where(c => c.IsChecked).Select(c => c.Text))
                : none && !box.IsEditable ? nullText : null;
        }
    }

    /// <summary>One row of a checked ComboBoxEdit.</summary>
    internal sealed class CheckItem : INotifyPropertyChanged
    {
        private readonly ComboBoxEdit owner;
        private bool isChecked;

        public CheckItem(ComboBoxEdit owner, object item, string text)
        {
            this.owner = owner;
            Item = item;
            Text = text;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object Item { get; private set; }

        public string Text { get; private set; }

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                var handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs("IsChecked"));
                owner.OnCheckChanged();
            }
        }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>A ListBox over Items; EditValue is the selected item.</summary>
    [ContentProperty("Items")]
    public class ListBoxEdit : BaseEdit
    {
        public static readonly RoutedEvent SelectedIndexChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedIndexChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ListBoxEdit));

        private readonly ListBox box = new ListBox();
        private readonly EditorItemCollection items = new EditorItemCollection();
        private bool syncing;

        public ListBoxEdit()
        {
            box.ItemsSource = items;
            box.SelectionChanged += (s, e) =>
            {
                if (e.OriginalSource != box)
                    return;
                e.Handled = true;
                if (!syncing)
                {
                    syncing = true;
                    // This stub has no ValueMember, so EditValue is always the selected item
                    // itself; the DevExpress ListBoxEdit takes the item's ValueMember value when
                    // ValueMember is set.
                    EditValue = box.SelectedItem;
                    syncing = false;
                }
                RaiseEvent(new RoutedEventArgs(SelectedIndexChangedEvent, this));
            };
            Host(box, box);
        }

        public event RoutedEventHandler SelectedIndexChanged
        {
            add { AddHandler(SelectedIndexChangedEvent, value); }
            remove { RemoveHandler(SelectedIndexChangedEvent, value); }
        }

        public EditorItemCollection Items
        {
            get { return items; }
        }

        public int SelectedIndex
        {
            get { return box.SelectedIndex; }
            set { box.SelectedIndex = value; }
        }

        internal override void OnEditValueChanged(object newValue)
        {
            if (!syncing)
            {
                syncing = true;
                box.SelectedItem = newValue;
                syncing = false;
            }
            base.OnEditValueChanged(newValue);
        }
    }
}
