using System.Windows;
using QuabeNix.Foundation;

namespace QuabeNix.QuaneVik
{
	// Edits credentials (an AuthenticationViewModel): the current user's or a given user name and password
	partial class AuthenticationStepControl
	{
		public AuthenticationStepControl()
		{
			InitializeComponent();
		}

		private AuthenticationViewModel Authentication
		{
			get { return DataContext as AuthenticationViewModel; }
		}

		// The password box cannot be bound, so its changes are copied here
		private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
		{
			if (Authentication != null) Authentication.Password = PasswordBox.SecurePassword;
		}

		private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (Authentication != null) PasswordBox.Password = Authentication.Password.ToUnsecureString();
		}
	}
}
