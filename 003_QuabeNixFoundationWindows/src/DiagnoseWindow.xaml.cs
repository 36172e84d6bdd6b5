/*
 * Shows an Error in a modal dialog. Show sets the error as DataContext, lets GetLinks subscribers
 * add hyperlinks, then opens the window over its owner. The click handlers read the error back
 * through Error to open a documentation redirect or an error report.
 */
using System.Collections.Generic;
using System.Windows;

namespace QuabeNix.Foundation.Windows
{
    /// <summary>
    /// Interaction logic for DiagnoseWindow.xaml
    /// </summary>
    public partial class DiagnoseWindow
    {
        public DiagnoseWindow()
        {
            InitializeComponent();

            this.Settings().ReadWindowWidth(this);
        }

        /// <summary>
        /// Reads back what Show placed in DataContext; the as cast gives null for anything else.
        /// </summary>
        private Error Error { get { return DataContext as Error; } }

        private void ErrorMoreInfoLink_Click(object sender, RoutedEventArgs e)
        {
            Documentation.OpenRedirect("error-" + Error.Type, new Dictionary<string, string>()
            {
                {"message", Error.Message}
            });
        }

        /// <summary>
        /// Static, so each handler runs for every dialog shown; handlers get a null sender and
        /// append to args.Links.
        /// </summary>
        public static event System.EventHandler<DiagnoseWindowGetLinksArgs> GetLinks;

        private static void OnGetLinks(DiagnoseWindowGetLinksArgs e)
        {
            if (GetLinks != null) GetLinks(null, e);
        }

        public static void Show(Window owner, Error error)
        {
            var window = new DiagnoseWindow { DataContext = error};
            // The placeholder block is shown only when error.Data has no entries.
            window.NoAdditionalInformationBlock.Show(error.Data.Count == 0);

            var args = new DiagnoseWindowGetLinksArgs(error);
            OnGetLinks(args);
            // Links is filled before ShowDialog, since a List does not tell the view about later
            // additions.
            window.Links.ItemsSource = args.Links;

            window.ShowDialog(owner);
        }

        private void SubmitErrorLink_Click(object sender, RoutedEventArgs e)
        {
            ErrorWindow.ShowError(Error, "{0} Diagnose Report".FormatWith(AppInfo.Entry.ProductName));
        }
    }

    public class DiagnoseWindowGetLinksArgs : System.EventArgs
    {
        public DiagnoseWindowGetLinksArgs(Error error)
        {
            Error = error;
            Links = new List<System.Windows.Documents.Hyperlink>();
        }

        public Error Error { get; private set; }
        public IList<System.Windows.Documents.Hyperlink> Links { get; private set; }
    }
}
