// Stand-in for the DevExpress WPF layout control (FlowLayoutControl, TileLayoutControl), written
// from this program's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using DevExpress.Xpf.Core;

namespace DevExpress.Xpf.LayoutControl
{
    /// <summary>
    /// Lays its children out one after another in lines (rows when Horizontal), starting a new
    /// line when the next child does not fit or has IsFlowBreak set. With AllowItemMoving the user
    /// drags a child to another place. Lines beyond its size are reached with the mouse wheel.
    /// </summary>
    public class FlowLayoutControl : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation", typeof(Orientation), typeof(FlowLayoutControl),
            new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty IsFlowBreakProperty = DependencyProperty.RegisterAttached(
            "IsFlowBreak", typeof(bool), typeof(FlowLayoutControl),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        private const double HeaderSpace = 28;
        private readonly List<KeyValuePair<string, Point>> headers = new List<KeyValuePair<string, Point>>();
        private UIElement dragItem;
        private Point dragStart;
        private int dragStartIndex;
        private bool dragging;
        private double scrollOffset, lineExtent;

        public FlowLayoutControl()
        {
            ClipToBounds = true;
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public bool AllowItemMoving { get; set; }

        public static bool GetIsFlowBreak(UIElement element)
        {
            return (bool)element.GetValue(IsFlowBreakProperty);
        }

        public static void SetIsFlowBreak(UIElement element, bool value)
        {
            element.SetValue(IsFlowBreakProperty, value);
        }

        /// <summary>Space between neighbouring children.</summary>
        internal virtual double ItemSpace
        {
            // Fixed at 0 here, and at 10 in TileLayoutControl. In DevExpress, ItemSpace is a
            // public property that callers can set.
            get { return 0; }
        }

        /// <summary>A header shown above the line that the child starts, or null.</summary>
        internal virtual object GetLineHeader(UIElement child)
        {
            return null;
        }

        internal virtual void OnItemMoved(int oldIndex, int newIndex)
        {
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var childSize = Orientation == Orientation.Horizontal
                ? new Size(availableSize.Width, double.PositiveInfinity)
                : new Size(double.PositiveInfinity, availableSize.Height);
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(childSize);
            }
            return Flow(availableSize, false);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var old = new List<KeyValuePair<string, Point>>(headers);
            headers.Clear();
            Flow(finalSize, true);
            bool changed = old.Count != headers.Count;
            for (int i = 0; !changed && i < old.Count; i++)
            {
                changed = old[i].Key != headers[i].Key || old[i].Value != headers[i].Value;
            }
            if (changed) InvalidateVisual();
            return finalSize;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            foreach (var header in headers)
            {
                var text = new FormattedText(header.Key, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, FontWeights.SemiBold, FontStretches.Normal),
                    16, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                dc.DrawText(text, header.Value);
            }
        }

        // u runs along a line, v across the lines.
        private Size Flow(Size size, bool arrange)
        {
            bool horizontal = Orientation == Orientation.Horizontal;
            double limit = horizontal ? size.Width : size.Height;
            double u = 0, v = 0, lineSize = 0, extent = 0;
            int inLine = 0;
            foreach (UIElement child in InternalChildren)
            {
                if (child.Visibility == Visibility.Collapsed) continue;
                var desired = child.DesiredSize;
                double du = horizontal ? desired.Width : desired.Height;
                double dv = horizontal ? desired.Height : desired.Width;
                var header = GetLineHeader(child);
                if (header != null && header.ToString().Length == 0) header = null;
                double pos = inLine > 0 ? u + ItemSpace : 0;
                if (inLine > 0 && (header != null || GetIsFlowBreak(child) || pos + du > limit))
                {
                    v += lineSize + ItemSpace;
                    pos = 0;
                    lineSize = 0;
                    inLine = 0;
                }
                if (header != null)
                {
                    if (arrange) headers.Add(new KeyValuePair<string, Point>(header.ToString(), horizontal ? new Point(0, v - scrollOffset) : new Point(v - scrollOffset, 0)));
                    v += HeaderSpace;
                }
                if (arrange) child.Arrange(horizontal ? new Rect(pos, v - scrollOffset, du, dv) : new Rect(v - scrollOffset, pos, dv, du));
                u = pos + du;
                lineSize = Math.Max(lineSize, dv);
                extent = Math.Max(extent, u);
                inLine++;
            }
            v += lineSize;
            lineExtent = v;
            return horizontal ? new Size(extent, v) : new Size(v, extent);
        }

        /// <summary>
        /// This stub scrolls only with the mouse wheel and draws no scroll bar. DevExpress's
        /// FlowLayoutControl shows scroll bars when its content does not fit.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            var viewport = Orientation == Orientation.Horizontal ? RenderSize.Height : RenderSize.Width;
            var offset = Math.Max(0, Math.Min(scrollOffset - e.Delta, lineExtent - viewport));
            if (offset == scrollOffset) return;
            scrollOffset = offset;
            InvalidateArrange();
            e.Handled = true;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            dragItem = AllowItemMoving ? ChildAt(e.OriginalSource as DependencyObject) : null;
            dragStart = e.GetPosition(this);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (dragItem == null) return;
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                EndDrag();
                return;
            }
            var p = e.GetPosition(this);
            if (!dragging)
            {
                if (Math.Abs(p.X - dragStart.X) < SystemParameters.MinimumHorizontalDragDistance
                    && Math.Abs(p.Y - dragStart.Y) < SystemParameters.MinimumVerticalDragDistance) return;
                dragging = true;
                dragStartIndex = Children.IndexOf(dragItem);
                CaptureMouse();
            }
            // The dragged child takes the place of the child under the mouse.
            for (int i = 0; i < Children.Count; i++)
            {
                var child = Children[i] as FrameworkElement;
                if (child != null && child != dragItem && child.Visibility == Visibility.Visible
                    && LayoutInformation.GetLayoutSlot(child).Contains(p))
                {
                    Children.Remove(dragItem);
                    Children.Insert(i, dragItem);
                    UpdateLayout();
                    break;
                }
            }
            e.Handled = true;
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (dragging) e.Handled = true;
            EndDrag();
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            // A child losing the mouse to this panel's drag reports here too.
            if (e.OriginalSource == this) EndDrag();
        }

        private void EndDrag()
        {
            var item = dragItem;
            bool wasDragging = dragging;
            dragItem = null;
            dragging = false;
            if (!wasDragging) return;
            if (IsMouseCaptured) ReleaseMouseCapture();
            int index = Children.IndexOf(item);
            if (index != dragStartIndex) OnItemMoved(dragStartIndex, index);
        }

        private UIElement ChildAt(DependencyObject element)
        {
            while (element != null)
            {
                var parent = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
                if (parent == this) return element as UIElement;
                element = parent;
            }
            return null;
        }
    }

    /// <summary>
    /// A FlowLayoutControl of tiles, which can be grouped under headers. Its tiles can be moved
    /// unless AllowItemMoving is set False.
    /// </summary>
    public class TileLayoutControl : FlowLayoutControl
    {
        public static readonly DependencyProperty GroupHeaderProperty = DependencyProperty.RegisterAttached(
            "GroupHeader", typeof(object), typeof(TileLayoutControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        public static object GetGroupHeader(UIElement element)
        {
            return element.GetValue(GroupHeaderProperty);
        }

        /// <summary>The tile starts a new group, shown under this header.</summary>
        public static void SetGroupHeader(UIElement element, object value)
        {
            element.SetValue(GroupHeaderProperty, value);
        }

        public TileLayoutControl()
        {
            AllowItemMoving = true;
        }

        /// <summary>Raised after the user has dragged a tile to another place (old and new index).</summary>
        public event EventHandler<ValueChangedEventArgs<int>> ItemPositionChanged;

        internal override double ItemSpace
        {
            get { return 10; }
        }

        /// <summary>Writes the children's order: one Element, with the child's Name as ID, per child.</summary>
        public void WriteToXML(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("TileLayoutControl");
            foreach (UIElement child in Children)
            {
                var element = child as FrameworkElement;
                xmlWriter.WriteStartElement("Element");
                xmlWriter.WriteAttributeString("ID", element != null ? element.Name : string.Empty);
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
        }

        internal override object GetLineHeader(UIElement child)
        {
            return GetGroupHeader(child);
        }

        internal override void OnItemMoved(int oldIndex, int newIndex)
        {
            ItemPositionChanged?.Invoke(this, new ValueChangedEventArgs<int>(oldIndex, newIndex));
        }
    }
}
