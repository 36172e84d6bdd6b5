/*
 * Hosts a button that asks for proxy credentials, then starts the update check.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuabeNix.Foundation.Windows.Updating
{
	/// <summary>
	/// Interaction logic for UpdateProxyControl.xaml
	/// </summary>
	internal partial class UpdateProxyControl : UserControl
	{
		public UpdateProxyControl()
		{
			InitializeComponent();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// If Open returns false, the check is not started.
			if (ProxyCredentialsWindow.Open())
				UpdateChecker.Current.Start();
		}
	}
}
