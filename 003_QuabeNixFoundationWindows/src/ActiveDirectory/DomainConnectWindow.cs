using System;
using System.Windows;
using System.Windows.Controls;
using QuabeNix.Foundation.ActiveDirectory;

namespace QuabeNix.Foundation.Windows.ActiveDirectory
{
    /// <summary>
    /// Asks for a domain and the credentials to connect to it, tests the connection and adds the domain to the look-up's list
    /// and to the data provider.
    /// </summary>
    internal class DomainConnectWindow : FormWindow
    {
        private readonly TextBox _domainName;
        private readonly TextBox _userName;
        private readonly PasswordBox _password;

        private DomainConnectWindow(DomainViewModel source)
            : base("Connect to Domain")
        {
            _domainName = AddField("_Domain (empty for the current domain):", new TextBox { Text = source.IsCurrent ? "" : source.Name });
            _userName = AddField("_User name (empty for the current user):", new TextBox { Text = source.UserName });
            _password = AddField("_Password:", new PasswordBox { Password = source.Password.ToUnsecureString() });
        }

        private DomainViewModel Result { get; set; }

        /// <summary>
        /// Shows the dialog for the domain; returns the connected domain of the list, or the source when the user cancels.
        /// </summary>
        public static DomainViewModel ConnectDomain(Window owner, DomainViewModel source)
        {
            var window = new DomainConnectWindow(source);
            return window.ShowDialog(owner) ? window.Result : source;
        }

        protected override bool Accept()
        {
            Prompt.ShowWaitPointer();
            try
            {
                ADLookup.VerifyCallbacks();
                var domainName = _domainName.Text.Trim();
                var userName = _userName.Text.Trim();
                var password = _password.Password.ToSecureString();

                // Throws when the domain cannot be reached or the credentials are refused.
                new Domain(domainName, userName, password);

                Result = ADLookupViewModel.AddDomain(domainName.IsEmpty(), domainName, userName, password);
                ADLookup.DataProvider.UpdateDomain(domainName.IsEmpty() ? null : domainName, userName, password);
                return true;
            }
            catch (Exception ex)
            {
                "Unable to connect to the domain".Warning(ex);
                return false;
            }
        }
    }
}
