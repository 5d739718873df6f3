// Stand-in for the DevExpress WPF editors, written from this program's callers: the validation
// error, the helper that shows it on an editor, and two extension methods the program uses.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpf.Editors.Validation;

namespace DevExpress.Xpf.Editors.Validation
{
    public class BaseValidationError
    {
        public BaseValidationError(string errorContent)
        {
            ErrorContent = errorContent;
        }

        internal string ErrorContent { get; private set; }
    }
}

namespace DevExpress.Xpf.Editors.Helpers
{
    public static class BaseEditHelper
    {
        /// <summary>Shows the error's text as ToolTip and a red border on the editor; null clears both.</summary>
        public static void SetValidationError(BaseEdit edit, BaseValidationError error)
        {
            if (error == null)
            {
                edit.ClearValue(FrameworkElement.ToolTipProperty);
                edit.ClearValue(Control.BorderBrushProperty);
                edit.ClearValue(Control.BorderThicknessProperty);
                return;
            }
            edit.ToolTip = error.ErrorContent;
            edit.BorderBrush = Brushes.Red;
            edit.BorderThickness = new Thickness(1);
        }
    }

    public static class EditorsHelperExtensions
    {
        /// <summary>The brush itself if it is a SolidColorBrush, otherwise a transparent one.</summary>
        public static SolidColorBrush ToSolidColorBrush(this Brush brush)
        {
            return brush as SolidColorBrush ?? new SolidColorBrush(Colors.Transparent);
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }
    }
}
