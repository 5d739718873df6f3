// Stand-in for the DevExpress WPF editors, written from this program's callers: the base editor,
// the text, password, spin and check editors. Each wraps the nearest WPF control and keeps its
// state in EditValue, so it can be read and written before the editor is shown.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace DevExpress.Xpf.Editors
{
    public delegate void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e);

    /// <summary>
    /// These event arguments carry no values in this stub, unlike DevExpress, whose
    /// EditValueChangedEventArgs gives the OldValue and NewValue of the edit value.
    /// </summary>
    public class EditValueChangedEventArgs : EventArgs
    {
    }

    /// <summary>Common base: hosts one inner WPF control inside a border and holds EditValue.</summary>
    public abstract class BaseEdit : Control
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            "EditValue", typeof(object), typeof(BaseEdit), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((BaseEdit)d).OnEditValueChanged(e.NewValue)));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            "IsReadOnly", typeof(bool), typeof(BaseEdit),
            new PropertyMetadata(false, (d, e) => ((BaseEdit)d).ApplyReadOnly((bool)e.NewValue)));

        private readonly Border border = new Border();
        private Control main;

        protected BaseEdit()
        {
            IsTabStop = false;
            // BorderBrush and BorderThickness of the editor show around the inner control.
            border.SetBinding(Border.BorderBrushProperty, new Binding("BorderBrush") { Source = this });
            border.SetBinding(Border.BorderThicknessProperty, new Binding("BorderThickness") { Source = this });
            AddVisualChild(border);
        }

        /// <summary>
        /// In this stub EditValueChanged is a plain CLR event that does not bubble, unlike
        /// DevExpress, where it is a routed event registered as BaseEdit.EditValueChangedEvent.
        /// </summary>
        public event EditValueChangedEventHandler EditValueChanged;

        public object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        internal void Host(UIElement content, Control mainControl)
        {
            border.Child = content;
            main = mainControl;
        }

        internal virtual void OnEditValueChanged(object newValue)
        {
            var handler = EditValueChanged;
            if (handler != null)
                handler(this, new EditValueChangedEventArgs());
        }

        internal virtual void ApplyReadOnly(bool readOnly)
        {
            main.IsHitTestVisible = !readOnly;
            main.Focusable = !readOnly;
        }

        protected override Visual GetVisualChild(int index)
        {
            return border;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            border.Measure(constraint);
            return border.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            border.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // Focus() on the editor moves the keyboard focus on to the inner control.
            if (e.NewFocus == this && main != null)
                main.Focus();
        }
    }

    /// <summary>A TextBox whose text is the EditValue.</summary>
    public class TextEdit : BaseEdit
    {
        internal readonly TextBox textBox = new TextBox();
        private bool showing;

        public TextEdit()
        {
            textBox.SetBinding(VerticalContentAlignmentProperty, new Binding("VerticalContentAlignment") { Source = this });
            textBox.TextChanged += (s, e) =>
            {
                if (!showing)
                    OnTextEdited(textBox.Text);
            };
            Host(textBox, textBox);
        }

        public string Text
        {
            get { return Convert.ToString(EditValue, CultureInfo.CurrentCulture); }
            set { EditValue = value; }
        }

        public TextWrapping TextWrapping
        {
            get { return textBox.TextWrapping; }
            set { textBox.TextWrapping = value; }
        }

        public bool AcceptsReturn
        {
            get { return textBox.AcceptsReturn; }
            set { textBox.AcceptsReturn = value; }
        }

        internal virtual void OnTextEdited(string text)
        {
            EditValue = text;
        }

        internal void ShowText()
        {
            var text = Text;
            if (textBox.Text == text)
                return;
            showing = true;
            textBox.Text = text;
            showing = false;
        }

        internal override void OnEditValueChanged(object newValue)
        {
            ShowText();
            base.OnEditValueChanged(newValue);
        }

        internal override void ApplyReadOnly(bool readOnly)
        {
            textBox.IsReadOnly = readOnly;
        }
    }

    /// <summary>A PasswordBox whose password is the EditValue.</summary>
    public class PasswordBoxEdit : BaseEdit
    {
        private readonly PasswordBox box = new PasswordBox();
        private bool showing;

        public PasswordBoxEdit()
        {
            box.PasswordChanged += (s, e) =>
            {
                if (!showing)
                    EditValue = box.Password;
            };
            Host(box, box);
        }

        public string Text
        {
            get { return Convert.ToString(EditValue, CultureInfo.CurrentCulture); }
            set { EditValue = value; }
        }

        internal override void OnEditValueChanged(object newValue)
        {
            var text = Text;
            if (box.Password != text)
            {
                showing = true;
                box.Password = text;
                showing = false;
            }
            base.OnEditValueChanged(newValue);
        }
    }

    /// <summary>
    /// A number editor: EditValue is always a decimal, kept between MinValue and MaxValue and
    /// rounded to a whole number unless IsFloatValue. Typed text is taken on Enter or when the
    /// editor loses focus; the buttons and the Up/Down keys step by one.
    /// </summary>
    public class SpinEdit : TextEdit
    {
        private readonly UniformGrid buttons = new UniformGrid { Columns = 1 };
        private decimal? minValue, maxValue;
        private bool isFloatValue = true;

        static SpinEdit()
        {
            EditValueProperty.OverrideMetadata(typeof(SpinEdit), new FrameworkPropertyMetadata(0m, null, Coerce));
        }

        public SpinEdit()
        {
            buttons.Children.Add(SpinButton("\u25B2", 1));
            buttons.Children.Add(SpinButton("\u25BC", -1));
            DockPanel.SetDock(buttons, Dock.Right);
            var panel = new DockPanel();
            Host(panel, textBox);
            panel.Children.Add(buttons);
            panel.Children.Add(textBox);
            textBox.LostKeyboardFocus += (s, e) => Commit();
            ShowText();
        }

        public decimal Value
        {
            // Text still being typed counts, as the pages read Value on a tile's click.
            get { if (textBox.IsKeyboardFocused) Commit(); return (decimal)EditValue; }
            set { EditValue = value; }
        }

        public decimal? MinValue
        {
            get { return minValue; }
            set { minValue = value; CoerceValue(EditValueProperty); }
        }

        public decimal? MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; CoerceValue(EditValueProperty); }
        }

        public bool IsFloatValue
        {
            get { return isFloatValue; }
            set { isFloatValue = value; CoerceValue(EditValueProperty); }
        }

        internal override void OnTextEdited(string text)
        {
            // Partly typed numbers are not clamped; Commit takes the text.
        }

        internal override void ApplyReadOnly(bool readOnly)
        {
            base.ApplyReadOnly(readOnly);
            buttons.IsEnabled = !readOnly;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Handled)
                return;
            if (e.Key == Key.Enter)
                Commit();
            else if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Spin(e.Key == Key.Up ? 1 : -1);
                e.Handled = true;
            }
        }

        private static object Coerce(DependencyObject d, object value)
        {
            var edit = (SpinEdit)d;
            decimal number;
            try
            {
                number = Convert.ToDecimal(value ?? 0m, CultureInfo.CurrentCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return edit.EditValue;
            }
            if (!edit.isFloatValue)
                number = decimal.Round(number, MidpointRounding.AwayFromZero);
            if (edit.maxValue.HasValue && number > edit.maxValue.Value)
                number = edit.maxValue.Value;
            if (edit.minValue.HasValue && number < edit.minValue.Value)
                number = edit.minValue.Value;
            return number;
        }

        private RepeatButton SpinButton(string glyph, int step)
        {
            var button = new RepeatButton { Content = glyph, FontSize = 7, Width = 16, Padding = new Thickness(0), Focusable = false };
            button.Click += (s, e) => Spin(step);
            return button;
        }

        private void Commit()
        {
            EditValue = Coerce(this, textBox.Text);
            ShowText();
        }

        private void Spin(int step)
        {
            if (IsReadOnly)
                return;
            Commit();
            EditValue = Coerce(this, Value + step);
        }
    }

    /// <summary>A CheckBox whose IsChecked is the EditValue.</summary>
    public class CheckEdit : BaseEdit
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            "IsChecked", typeof(bool?), typeof(CheckEdit), new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((CheckEdit)d).OnIsCheckedChanged((bool?)e.NewValue)));

        public static readonly RoutedEvent CheckedEvent = EventManager.RegisterRoutedEvent(
            "Checked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CheckEdit));

        public static readonly RoutedEvent UncheckedEvent = EventManager.RegisterRoutedEvent(
            "Unchecked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CheckEdit));

        private readonly CheckBox box = new CheckBox { VerticalAlignment = VerticalAlignment.Center };

        static CheckEdit()
        {
            EditValueProperty.OverrideMetadata(typeof(CheckEdit), new FrameworkPropertyMetadata(false));
        }

        public CheckEdit()
        {
            box.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsChecked") { Source = this });
            Host(box, box);
        }

        public event RoutedEventHandler Checked
        {
            add { AddHandler(CheckedEvent, value); }
            remove { RemoveHandler(CheckedEvent, value); }
        }

        public event RoutedEventHandler Unchecked
        {
            add { AddHandler(UncheckedEvent, value); }
            remove { RemoveHandler(UncheckedEvent, value); }
        }

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        internal override void OnEditValueChanged(object newValue)
        {
            IsChecked = newValue as bool?;
            base.OnEditValueChanged(newValue);
        }

        private void OnIsCheckedChanged(bool? value)
        {
            EditValue = value;
            if (value.HasValue)
                RaiseEvent(new RoutedEventArgs(value.Value ? CheckedEvent : UncheckedEvent, this));
        }
    }
}
