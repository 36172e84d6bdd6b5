using System.Security;

namespace QuabeNix.QuaneVik
{
	/// <summary>
	/// The credentials of a deployment (or the default ones of the preferences) over the engine's <see cref="Authentication" />.
	/// </summary>
	public sealed class AuthenticationViewModel : ViewModelBase
	{
		public AuthenticationViewModel(Authentication authentication)
		{
			Authentication = authentication;
		}

		public Authentication Authentication { get; private set; }

		public SecureString Password
		{
			get { return Authentication.Password; }
			set
			{
				Authentication.Password = value;
				OnPropertyChanged("Password");
			}
		}

		public bool UseCurrent
		{
			get { return Authentication.UseCurrent; }
			set
			{
				Authentication.UseCurrent = value;
				OnPropertyChanged("UseCurrent");
			}
		}

		public string UserName
		{
			get { return Authentication.UserName; }
			set
			{
				Authentication.UserName = value;
				OnPropertyChanged("UserName");
			}
		}
	}
}
