/*
 * Keeps a checkbox and the global debug logging flag in step: loading the panel shows the current
 * flag, and the checked handler writes the box state back.
 */
namespace QuabeNix.QuaneVik.Preferences
{
    using System.Windows;
    using QuabeNix.Foundation;

    /// <summary>
    ///     Interaction logic for LoggingPreferencesControl.xaml
    /// </summary>
    public partial class LoggingPreferencesControl
    {
        public LoggingPreferencesControl()
        {
            InitializeComponent();
        }

        private void LoggingEnabledBox_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so it is converted before being assigned to the flag.
            Log.Current.IsDebugEnabled = LoggingEnabledBox.IsChecked.MakeBool();
        }

        private void StackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            LoggingEnabledBox.IsChecked = Log.Current.IsDebugEnabled;
        }
    }
}
