using System.ComponentModel;
using System.Windows;
using Ixrero.Lesen.Utils;

namespace Ixrero.Lesen
{
    /// <summary>
    /// The main window. Its frame shows the pages, starting with the main menu.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Placement from the settings, already fitted to the screen.
        /// </summary>
        private readonly WindowPreferences preferences = new WindowPreferences();

        public MainWindow()
        {
            InitializeComponent();
            Top = preferences.WindowTop;
            Left = preferences.WindowLeft;
            Height = preferences.WindowHeight;
            Width = preferences.WindowWidth;
            WindowState = preferences.WindowState;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // RestoreBounds is the normal placement in every state, so a maximized window keeps
            // the size it returns to. WindowPreferences.Save skips a minimized window.
            preferences.WindowTop = RestoreBounds.Top;
            preferences.WindowLeft = RestoreBounds.Left;
            preferences.WindowHeight = RestoreBounds.Height;
            preferences.WindowWidth = RestoreBounds.Width;
            preferences.WindowState = WindowState;
            preferences.Save();
        }
    }
}
