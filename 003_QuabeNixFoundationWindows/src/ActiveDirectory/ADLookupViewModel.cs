/*
 * Keeps one process-wide list of Active Directory domain entries, each holding the user name and
 * password used for it, and exposes it read-only for binding. Initialize fills the list from
 * ADLookup.DataProvider and makes sure there is a current-domain entry. AddDomain updates a
 * matching entry rather than adding a second one. RemoveDomain takes the entry out of both the
 * provider and the list. Nested types wrap directory objects for display in views.
 */
using System.Linq;
using System.Security;
using System.Collections.ObjectModel;
using QuabeNix.Foundation.ActiveDirectory;

namespace QuabeNix.Foundation.Windows.ActiveDirectory
{
    internal static class ADLookupViewModel
    {
        /// <summary>
        /// Callers see this only through Domains, so every change goes through AddDomain,
        /// RemoveDomain or Initialize.
        /// </summary>
        private static readonly NotifyCollection<DomainViewModel> DomainsSource = new NotifyCollection<DomainViewModel>();

        public static ReadOnlyObservableCollection<DomainViewModel> Domains
        {
            get
            {
                return DomainsSource.ReadOnly;
            }
        }

        public static DomainViewModel AddDomain(bool isCurrent, string domainName, string userName, SecureString password)
        {
            // The current domain is matched by its IsCurrent flag, not by name; other domains
            // match by name ignoring case, so adding "Corp" when "CORP" exists updates that entry.
            var result = isCurrent ? DomainsSource.FirstOrDefault(item => item.IsCurrent) : DomainsSource.FirstOrDefault(item => item.Name.EqualsIgnoreCase(domainName));
            if (result != null)
            {
                // The existing entry keeps its place in the list and only has its credentials
                // replaced.
                result.ChangeUser(userName, password);
            }
            else
            {
                result = new DomainViewModel(domainName, userName, password);
                DomainsSource.Add(result);
            }
            return result;
        }

        internal static void Initialize()
        {
            ADLookup.VerifyCallbacks();

            // Provider data is loaded only into an empty list, so calling Initialize again adds no
            // duplicates.
            if (DomainsSource.IsEmpty())
            {
                var names = ADLookup.DataProvider.GetDomainNames();
                foreach (var name in names)
                {
                    var user = ADLookup.DataProvider.GetDomainUserName(name);
                    var pass = ADLookup.DataProvider.GetUserPassword(user);
                    // An empty stored name stands for the current domain's saved credentials.
                    AddDomain(name.IsEmpty(), name, user, pass);
                }
            }

            // Adds a current-domain entry with no credentials when none was stored.
            if (!DomainsSource.Any(item => item.IsCurrent))
                AddDomain(true, null, null, null);
        }

        public static void RemoveDomain(DomainViewModel item)
        {
            // The provider keys the current domain as null rather than by its name.
            ADLookup.DataProvider.RemoveDomain(item.IsCurrent ? null : item.Name);
            DomainsSource.Remove(item);
        }

        public class Computer
        {
            public Computer(ADObject @object)
            {
                ADObject = @object;
            }

            public ADObject ADObject { get; private set; }

            public string DisplayName
            {
                get
                {
                    if (!ADLookup.DisplayHostName)
                        return Name;
                    return HostName;
                }
            }

            public string HostName
            {
                get
                {
                    // Falls back to the plain object name when the object has no DNS host name.
                    return !ADObject.DnsHostName.IsEmpty() ? ADObject.DnsHostName : ADObject.Name;
                }
            }

            public string Name
            {
                get
                {
                    return ADObject.Name;
                }
            }
        }

        [TreeListNoLazyLoad]
        public class ContainerGroup : ContainerViewModel
        {
            private static readonly System.Windows.Media.Imaging.BitmapImage GroupIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("../Images/Group.ico", System.UriKind.Relative));

            public ContainerGroup(DomainViewModel domain, Foundation.ActiveDirectory.ADObject adObject)
                : base(domain, adObject, false)
            {
            }

            public override System.Windows.Media.ImageSource Icon
            {
                get { return GroupIcon; }
            }

            public override bool SupportSubtree
            {
                get { return false; }
            }
        }
    }
}
