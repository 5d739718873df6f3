/*
 * A WPF page that, once loaded, shows the Fibel's name and the child's full name; its Cancel
 * button navigates to a new main menu page carrying the same Child.
 */
using log4net;
using System.Windows;
using System.Windows.Controls;
using DSet = Ixrero.Lesen.Data.SQLiteDataSet;
using Ixrero.Lesen.Utils;

namespace Ixrero.Lesen.Views
{
    public partial class ExamPage : Page
    {
        /// <summary>
        /// Set this before the page loads, since Page_Loaded reads its Name without a null check.
        /// </summary>
        public DSet.FibelRow Fibel { get; set; }
        public DSet.ChildRow Child { get; set; }

        /// <summary>
        /// The Logger
        /// </summary>
        static readonly ILog Log = LogManager.GetLogger(typeof(ExamPage));

        public ExamPage()
        {
            InitializeComponent();
            Loaded += Page_Loaded;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Log.Debug("ExamPage loaded.");
            lblSubTitle.Content = Fibel.Name;
            // A null Child leaves the label empty.
            lblChild.Content = Child != null ? Child.GetFullName() : string.Empty;
        }

        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            // NavigationService is null when the page has no navigation host, and then Cancel does
            // nothing.
            if (NavigationService != null)
            {
                NavigationService.Navigate(new MainMenuPage() { Child = Child });
            }
        }
    }
}
