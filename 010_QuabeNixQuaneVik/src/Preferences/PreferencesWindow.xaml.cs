/*
 * Shows a preferences window that remembers its size and last selected tab in the settings store.
 * The constructor restores both, and closing saves the tab index for the next opening.
 */
namespace QuabeNix.QuaneVik.Preferences
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using QuabeNix.Foundation;
    using QuabeNix.Foundation.Windows;

    public partial class PreferencesWindow
    {
        public PreferencesWindow()
        {
            InitializeComponent();
            this.Settings().ReadWindowSize(this);

            // ReSharper disable CatchAllClause
            try
            {
                // The stored tab index falls back to the current one; any failure here is only
                // logged, leaving the default tab.
                Tabs.SelectedIndex = this.Settings().ReadInt("Selected Tab", Tabs.SelectedIndex);
            }
            catch (Exception ex)
            {
                Log.Current.Error(ex);
            }

            // ReSharper restore CatchAllClause
        }

        public static void ShowWindow(Window owner)
        {
            // Reuses an open preferences window, so repeated calls bring the same one forward.
            var window = Application.Current.Windows.OfType<PreferencesWindow>().FirstOrDefault() ??
                         new PreferencesWindow();
            window.Owner = owner;
            window.Show();
            window.Activate();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            this.Settings().WriteInt("Selected Tab", Tabs.SelectedIndex);
        }
    }
}
