namespace QuabeNix.QuaneVik.Preferences
{
    using System.Collections.Generic;
    using System.Security;
    using QuabeNix.Foundation;
    using QuabeNix.Foundation.Windows.ActiveDirectory;

    /// <summary>
    /// The one domain of the Active Directory look-up (an empty name is the current domain) with its credentials,
    /// kept in <see cref="ADConnectionPreferences" />.
    /// </summary>
    internal class ADConnectionDataProvider : IADLookupDataProvider
    {
        public bool IsSingleDomain
        {
            get { return true; }
        }

        public IEnumerable<string> GetDomainNames()
        {
            return new[] { ADConnectionPreferences.DomainName };
        }

        public string GetDomainUserName(string domainName)
        {
            return ADConnectionPreferences.UserName;
        }

        public string GetLastDomainName()
        {
            return ADConnectionPreferences.DomainName;
        }

        public SecureString GetUserPassword(string userName)
        {
            return ADConnectionPreferences.Password;
        }

        public void RemoveDomain(string domainName)
        {
            UpdateDomain(null, null, null);
        }

        public void SetLastDomainName(string domainName)
        {
            ADConnectionPreferences.DomainName = domainName.MakeString();
        }

        public void UpdateDomain(string domainName, string userName, SecureString password)
        {
            ADConnectionPreferences.DomainName = domainName.MakeString();
            ADConnectionPreferences.UserName = userName.MakeString();
            ADConnectionPreferences.Password = password ?? new SecureString();
        }
    }
}
