using System.Windows.Controls;

namespace QuabeNix.Foundation.Windows.Updating
{
    /// <summary>
    /// Asks for the user name and password of the web proxy and stores them in <see cref="ProxySettings.Current" />.
    /// </summary>
    internal class ProxyCredentialsWindow : FormWindow
    {
        private readonly TextBox _userName;
        private readonly PasswordBox _password;

        private ProxyCredentialsWindow()
            : base("Proxy Credentials")
        {
            _userName = AddField("_User name:", new TextBox { Text = ProxySettings.Current.UserName });
            _password = AddField("_Password:", new PasswordBox { Password = ProxySettings.Current.Password.ToUnsecureString() });
        }

        /// <summary>
        /// Shows the dialog; returns true when the user saved new credentials.
        /// </summary>
        public static bool Open()
        {
            return new ProxyCredentialsWindow().ShowDialog(UIApp.App.GetActiveWindow());
        }

        protected override bool Accept()
        {
            ProxySettings.Current.UserName = _userName.Text;
            ProxySettings.Current.Password = _password.Password.ToSecureString();
            return true;
        }
    }
}
