/*
 * Exposes the Active Directory connection settings as static properties. Each get or set reads or
 * writes one named value in the "Active Directory Connection" preferences section on every access,
 * and nothing is cached here.
 */
namespace QuabeNix.QuaneVik.Preferences
{
    using System.IO;
    using System.Security;
    using System.Security.Permissions;

    public static class ADConnectionPreferences
    {
        private static readonly Preferences Settings = new Preferences("Active Directory Connection");

        public static string DomainName
        {
            get
            {
                // An empty string is passed as the fallback, so callers get an empty domain rather
                // than null to test.
                return Settings.ReadString("Domain Name", string.Empty);
            }

            set
            {
                Settings.WriteString("Domain Name", value);
            }
        }

        public static SecureString Password
        {
            // The password uses the secure-string read and write pair instead of plain strings.
            // The link demand requires each immediate caller to hold unrestricted environment
            // permission.
            [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
            get
            {
                return Settings.ReadSecureString("Password");
            }

            [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
            set
            {
                Settings.WriteSecureString("Password", value);
            }
        }

        public static string UserName
        {
            get
            {
                return Settings.ReadString("User Name", string.Empty);
            }

            set
            {
                Settings.WriteString("User Name", value);
            }
        }
    }
}
