namespace Ixrero.Lesen.Utils
{
    using System.Windows;
    using System.Windows.Controls;

    using Ixrero.Lesen.Properties;

    /// <summary>
    /// Keeps the window position, size and state in the application settings.
    /// </summary>
    public class WindowPreferences
    {
        #region Public Properties

        public double WindowHeight { get; set; }

        public double WindowLeft { get; set; }

        public double WindowTop { get; set; }
        
        public double WindowWidth { get; set; }

        public WindowState WindowState { get; set; }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowPreferences"/> class.
        /// </summary>
        public WindowPreferences()
        {
            // The size is clamped before the position, because MoveIntoView works with the clamped
            // height and width.
            this.Load();
            this.SizeToFit();
            this.MoveIntoView();
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The save.
        /// </summary>
        public void Save()
        {
            // A minimized placement is not stored, so the last normal or maximized values are
            // kept.
            if (this.WindowState != WindowState.Minimized)
            {
                Settings.Default.WindowTop = this.WindowTop;
                Settings.Default.WindowLeft = this.WindowLeft;
                Settings.Default.WindowHeight = this.WindowHeight;
                Settings.Default.WindowWidth = this.WindowWidth;
                Settings.Default.WindowState = this.WindowState;
                Settings.Default.Save();
            }
        }

        #endregion

        #region Methods

        private void Load()
        {
            this.WindowTop = Settings.Default.WindowTop;
            this.WindowLeft = Settings.Default.WindowLeft;
            this.WindowHeight = Settings.Default.WindowHeight;
            this.WindowWidth = Settings.Default.WindowWidth;
            this.WindowState = Settings.Default.WindowState;
        }

        /// <summary>
        /// A window counts as off-screen once its centre passes the right or bottom edge of the
        /// virtual screen, which spans all monitors; it is then moved so that it touches that
        /// edge. Example: virtual screen top 0, height 1080, window height 600, top 900: 900 + 300
        /// &gt; 1080, so the top becomes 480. Values before the virtual screen's top or left edge,
        /// which is negative for a monitor left of or above the primary one, are set to that edge
        /// last, so the top-left corner stays visible.
        /// </summary>
        private void MoveIntoView()
        {
            if (this.WindowTop + (this.WindowHeight / 2) > SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight)
            {
                this.WindowTop = SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight - this.WindowHeight;
            }

            if (this.WindowLeft + (this.WindowWidth / 2) > SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth)
            {
                this.WindowLeft = SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - this.WindowWidth;
            }

            if (this.WindowTop < SystemParameters.VirtualScreenTop)
            {
                this.WindowTop = SystemParameters.VirtualScreenTop;
            }

            if (this.WindowLeft < SystemParameters.VirtualScreenLeft)
            {
                this.WindowLeft = SystemParameters.VirtualScreenLeft;
            }
        }

        private void SizeToFit()
        {
            if (this.WindowHeight > SystemParameters.VirtualScreenHeight)
            {
                this.WindowHeight = SystemParameters.VirtualScreenHeight;
            }

            if (this.WindowWidth > SystemParameters.VirtualScreenWidth)
            {
                this.WindowWidth = SystemParameters.VirtualScreenWidth;
            }
        }

        #endregion
    }
}
