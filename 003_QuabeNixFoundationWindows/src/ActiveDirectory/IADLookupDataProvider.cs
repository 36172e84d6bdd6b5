/*
 * Declares the contract for Active Directory lookup data kept per domain: the known domain names,
 * each domain's user name and SecureString password, and the last domain used.
 */
using System.Collections.Generic;
using System.Security;

namespace QuabeNix.Foundation.Windows.ActiveDirectory {
    public interface IADLookupDataProvider {
        bool IsSingleDomain { get; }

        IEnumerable<string> GetDomainNames();

        string GetDomainUserName(string domainName);

        string GetLastDomainName();

        SecureString GetUserPassword(string userName);

        void RemoveDomain(string domainName);

        void SetLastDomainName(string domainName);

        void UpdateDomain(string domainName, string userName, SecureString password);
    }
}
