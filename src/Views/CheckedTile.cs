namespace Ixrero.Lesen.Views
{
    using System.Windows;
    using System.Windows.Media;

    using DevExpress.Xpf.LayoutControl;

    /// <summary>
    /// A tile that can be checked. While checked it shows a check mark in its top right corner,
    /// drawn as an extra visual child on top of the tile's template.
    /// </summary>
    public class CheckedTile : Tile
    {
        /// <summary>
        /// Identifies the <see cref="IsChecked"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            "IsChecked", typeof(bool), typeof(CheckedTile), new PropertyMetadata(false, OnIsCheckedChanged));

        private const double MarkSize = 28;

        private static readonly Geometry Tick = Geometry.Parse("M 8,14.5 L 12.5,19 L 20,9.5");

        private DrawingVisual checkMark;

        /// <summary>
        /// Gets or sets a value indicating whether the tile is checked.
        /// </summary>
        public bool IsChecked
        {
            get { return (bool)this.GetValue(IsCheckedProperty); }
            set { this.SetValue(IsCheckedProperty, value); }
        }

        /// <inheritdoc />
        protected override int VisualChildrenCount
        {
            get { return base.VisualChildrenCount + (this.checkMark != null ? 1 : 0); }
        }

        /// <inheritdoc />
        protected override Visual GetVisualChild(int index)
        {
            // The check mark comes last, so it is rendered above the template.
            return index < base.VisualChildrenCount ? base.GetVisualChild(index) : this.checkMark;
        }

        /// <inheritdoc />
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            this.DrawCheckMark();
        }

        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tile = (CheckedTile)d;
            if ((bool)e.NewValue)
            {
                tile.checkMark = new DrawingVisual();
                tile.AddVisualChild(tile.checkMark);
                tile.DrawCheckMark();
            }
            else if (tile.checkMark != null)
            {
                tile.RemoveVisualChild(tile.checkMark);
                tile.checkMark = null;
            }
        }

        private void DrawCheckMark()
        {
            if (this.checkMark == null)
            {
                return;
            }

            using (var dc = this.checkMark.RenderOpen())
            {
                dc.PushTransform(new TranslateTransform(this.RenderSize.Width - MarkSize - 4, 4));
                dc.DrawEllipse(Brushes.ForestGreen, new Pen(Brushes.White, 2), new Point(MarkSize / 2, MarkSize / 2), MarkSize / 2, MarkSize / 2);
                dc.DrawGeometry(null, new Pen(Brushes.White, 3) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round }, Tick);
            }
        }
    }
}
