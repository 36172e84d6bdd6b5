using System.Security;
using QuabeNix.Foundation.ActiveDirectory;

namespace QuabeNix.Foundation.Windows.ActiveDirectory
{
    /// <summary>
    /// A domain of the look-up with the credentials to connect to it; an empty name means the current domain
    /// (the one of the logged-on user).
    /// </summary>
    public class DomainViewModel
    {
        private readonly string _name;

        public DomainViewModel()
        {
        }

        public DomainViewModel(string domainName, string userName, SecureString password)
        {
            _name = domainName;
            IsCurrent = domainName.IsEmpty();
            ChangeUser(userName, password);
        }

        /// <summary>
        /// The connection made by <see cref="Connect" />; null until then.
        /// </summary>
        public Domain Domain { get; private set; }

        public bool IsCurrent { get; private set; }

        public string Name { get { return IsCurrent ? Domain.CurrentDomainName : _name; } }

        public SecureString Password { get; private set; }

        public string UserName { get; private set; }

        /// <summary>
        /// Takes other credentials; the next <see cref="Connect" /> connects with them.
        /// </summary>
        public void ChangeUser(string userName, SecureString password)
        {
            UserName = userName;
            Password = password;
            Domain = null;
        }

        /// <summary>
        /// Connects to the domain (unless connected) and stores it as the last domain used.
        /// </summary>
        public void Connect()
        {
            ADLookup.VerifyCallbacks();
            if (Domain == null)
            {
                Domain = new Domain(_name, UserName, Password);
            }
            ADLookup.DataProvider.SetLastDomainName(_name);
        }
    }
}
