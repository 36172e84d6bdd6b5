/*
 * A link that opens a new, non-modal update-check window on each click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace QuabeNix.Foundation.Windows.Updating
{
public partial class UpdateCheckLink
{
    public UpdateCheckLink()
        : base()
    {
        InitializeComponent();

        // In the designer, the visibility binding is removed and the panel is shown, so it can be
        // laid out.
        if (this.GetIsDesignMode())
        {
            BindingOperations.ClearBinding(MainStackPanel, VisibilityManager.IsVisibleProperty);
            MainStackPanel.Show();
        }
    }

    private void HyperLinkClick(object sender, RoutedEventArgs e)
    {
        new UpdateCheckWindow().Show();
    }
}
}
