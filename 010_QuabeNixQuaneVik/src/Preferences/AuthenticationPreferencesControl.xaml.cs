/*
 * Shows the authentication preferences view, with its bindings pointed at
 * AuthenticationPreferences.Authentication.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuabeNix.QuaneVik.Preferences
{
	/// <summary>
	/// Interaction logic for AuthenticationPreferencesControl.xaml
	/// </summary>
	internal partial class AuthenticationPreferencesControl : UserControl
	{
		public AuthenticationPreferencesControl()
		{
			InitializeComponent();
			// Child controls inherit this, so XAML bindings without their own source resolve
			// against it.
			DataContext = AuthenticationPreferences.Authentication;
		}
	}
}
