/*
 * Shows a modal list of the known domains, sorted by name, where the user can add, edit or delete
 * domains and pick one. SelectDomain preselects the caller's domain, shows the dialog and, if the
 * user confirms, connects the chosen domain and returns it. If the user cancels, the caller's
 * domain comes back unchanged. The command handlers all work on the list's current selection.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace QuabeNix.Foundation.Windows.ActiveDirectory {
    internal partial class SelectDomainWindow {
        public SelectDomainWindow() {
            InitializeComponent();

            // In the designer, stop before reading saved settings or binding to live domain data.
            if (this.GetIsDesignMode()) {
                return;
            }

            this.Settings().ReadWindowSize(this);

            List.ItemsSource = ADLookupViewModel.Domains.ToSortedCollectionViewSource("Name").View;
        }

        private void DeleteCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            // Delete needs at least one selected item but not every item selected, so this command
            // can never empty the list.
            e.CanExecute = IsLoaded && List.SelectedItems.Count > 0 && List.SelectedItems.Count < List.Items.Count;
        }

        /// <summary>
        /// The selection is copied to an array first, because removing domains would change
        /// SelectedItems while it is being enumerated.
        /// </summary>
        private void DeleteCommand_Executed(object sender, ExecutedRoutedEventArgs e) => List.SelectedItems.Cast<DomainViewModel>().ToArray().ForEach(item => ADLookupViewModel.RemoveDomain(item));

        /// <summary>
        /// A double-click routes to the Save command, which closes the dialog with the clicked
        /// domain.
        /// </summary>
        private void List_MouseDoubleClick(object sender, MouseButtonEventArgs e) => ApplicationCommands.Save.Execute(null, this);

        private void NewCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
            var source = new DomainViewModel();

            // Whatever the connect dialog returns becomes the list's selection.
            List.SelectedItem = DomainConnectWindow.ConnectDomain(this, source);
        }

        private void OpenCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = IsLoaded && List.SelectedItem != null;
        }

        private void OpenCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
            List.SelectedItem = DomainConnectWindow.ConnectDomain(this, List.SelectedItem as DomainViewModel);
        }

        private void SaveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = IsLoaded && List.SelectedItem != null;
        }

        private void SaveCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
            this.Close(true);
        }

        public static DomainViewModel SelectDomain(Window owner, DomainViewModel source) {
            var selectDomainWindow = new SelectDomainWindow();

            selectDomainWindow.List.SelectedItem = source;

            // The chosen item replaces source and is connected only after confirmation.
            if (selectDomainWindow.ShowDialog(owner)) {
                source = (DomainViewModel)selectDomainWindow.List.SelectedItem;
                source.Connect();
            }

            return source;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            List.Focus();
        }
    }
}
