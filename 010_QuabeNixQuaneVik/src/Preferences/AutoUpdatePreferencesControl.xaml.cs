/*
 * Ties a checkbox to the shared update checker's automatic-check flag. On load the box takes the
 * checker's value, and the Checked handler writes the box state back.
 */
namespace QuabeNix.QuaneVik.Preferences
{
    using System.Windows;
    using QuabeNix.Foundation;
    using static QuabeNix.Foundation.AppInfo;
    using QuabeNix.Foundation.Windows.Updating;

    /// <summary>
    /// Interaction logic for AutoUpdatePreferencesControl.xaml
    /// </summary>
    public partial class AutoUpdatePreferencesControl
    {
        public AutoUpdatePreferencesControl()
        {
            InitializeComponent();
            // This has to run after InitializeComponent, which creates NoteBlock. The XAML text is
            // used as a format template that receives the product name.
            NoteBlock.Text = NoteBlock.Text.FormatWith(Entry.ProductName);
        }
        
        private void AutoUpdateBox_Checked(object sender, RoutedEventArgs e)
        {
            UpdateChecker.Current.IsAutoCheckEnabled = AutoUpdateBox.IsChecked.MakeBool();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            AutoUpdateBox.IsChecked = UpdateChecker.Current.IsAutoCheckEnabled;
        }
    }
}
