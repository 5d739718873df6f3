namespace Ixrero.Lesen.Utils
{
    using System;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Navigation;
    using System.Windows.Threading;

    /// <summary>
    /// This class helps to execute methods in other threads, but executes the result in the UI thread.
    /// </summary>
    public class ThreadHelper
    {
        #region Public Methods and Operators

        /// <summary>
        /// The navigate to new page.
        /// Starts a new thread and navigates to the new page, but this occurs in the UI thread afterwards.
        /// </summary>
        /// <param name="page">
        /// The page.
        /// </param>
        /// <param name="navigationService">
        /// The navigation service.
        /// </param>
        /// <param name="dispatcher">
        /// The dispatcher.
        /// </param>
        public static void NavigateToPage(Page page, NavigationService navigationService, Dispatcher dispatcher)
        {
            // If either argument is missing, navigation is silently skipped.
            if (navigationService == null || dispatcher == null)
            {
                return;
            }

            // The thread only queues the call. Navigate runs on the dispatcher's thread at
            // Background priority, after pending input and rendering, so the caller returns at
            // once.
            new Thread(
                delegate()
                {
                    dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { navigationService.Navigate(page); }));
                }).Start();
        }

        /// <summary>
        /// Sets the cursor to the wait cursor or arrow.
        /// </summary>
        /// <param name="show">
        /// The show.
        /// </param>
        public static void ShowWaitCursor(bool show)
        {
            // With no running Application the cursor is left unchanged.
            if (Application.Current == null)
            {
                return;
            }

            // Only a main window of type MainWindow gets the cursor.
            var window = Application.Current.MainWindow as MainWindow;
            if (window != null)
            {
                window.mainFrame.Cursor = show ? Cursors.Wait : Cursors.Arrow;
            }
        }

        #endregion
    }
}
