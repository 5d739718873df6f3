// Stand-in for the DevExpress WPF layout control's Tile, written from this program's callers.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DevExpress.Xpf.LayoutControl
{
    /// <summary>
    /// Only Small and Large exist in this stub. The DevExpress TileSize enumeration also has
    /// ExtraSmall and ExtraLarge.
    /// </summary>
    public enum TileSize
    {
        Small,
        Large
    }

    /// <summary>
    /// A coloured square (Small) or wide (Large) tile showing its Content, with Header at the
    /// bottom left; a left click raises Click.
    /// </summary>
    public class Tile : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            "Header", typeof(object), typeof(Tile));

        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register(
            "Size", typeof(TileSize), typeof(Tile),
            new FrameworkPropertyMetadata(TileSize.Small, FrameworkPropertyMetadataOptions.AffectsMeasure));

        private static readonly ControlTemplate TileTemplate = CreateTemplate();
        private bool pressed;

        static Tile()
        {
            BackgroundProperty.OverrideMetadata(typeof(Tile), new FrameworkPropertyMetadata(Brushes.SteelBlue));
        }

        public Tile()
        {
            Template = TileTemplate;
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public TileSize Size
        {
            get { return (TileSize)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        public event EventHandler Click;

        /// <summary>The size given by Size; an explicit Width or Height takes precedence.</summary>
        protected override Size MeasureOverride(Size constraint)
        {
            var size = new Size(Size == TileSize.Large ? 310 : 150, 150);
            base.MeasureOverride(new Size(Math.Min(size.Width, constraint.Width), Math.Min(size.Height, constraint.Height)));
            return size;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            pressed = CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!pressed) return;
            pressed = false;
            ReleaseMouseCapture();
            e.Handled = true;
            if (new Rect(RenderSize).Contains(e.GetPosition(this)))
            {
                Click?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            pressed = false;
        }

        private static ControlTemplate CreateTemplate()
        {
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(HorizontalAlignmentProperty, new TemplateBindingExtension(HorizontalContentAlignmentProperty));
            content.SetValue(VerticalAlignmentProperty, new TemplateBindingExtension(VerticalContentAlignmentProperty));
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(HeaderProperty));
            header.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Left);
            header.SetValue(VerticalAlignmentProperty, VerticalAlignment.Bottom);
            var grid = new FrameworkElementFactory(typeof(System.Windows.Controls.Grid));
            grid.AppendChild(content);
            grid.AppendChild(header);
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(PaddingProperty));
            border.AppendChild(grid);
            var template = new ControlTemplate(typeof(Tile)) { VisualTree = border };
            template.Seal();
            return template;
        }
    }
}
