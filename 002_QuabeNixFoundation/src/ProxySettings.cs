/*
 * Stores proxy credentials in a registry-backed settings section named Proxy under the product's
 * registry path, shared through Current.
 */
using System.Net;
using System.Security;
using JetBrains.Annotations;

namespace QuabeNix.Foundation {
    [PublicAPI]
    public class ProxySettings {
        private readonly RegistrySettings _settings = new RegistrySettings(true
            , AppInfo.Entry.ProductRegistryPath
            , "Proxy");

        [PublicAPI]
        public static ProxySettings Current { get { return _current; } }

        [PublicAPI]
        public SecureString Password {
            get { return _settings.ReadSecureString("Password"); }
            set {
                _settings.WriteSecureString("Password", value);
            }
        }

        public string UserName {
            get { return _settings.ReadString("User Name", ""); }
            set { _settings.WriteString("User Name", value); }
        }

        public ICredentials Credentials {
            // Builds a new credential on every read from the stored user name, which defaults to
            // empty, and the password converted to plain text.
            get { return new NetworkCredential(UserName, Password.ToUnsecureString()); }
        }

        /// <summary>
        /// Although it is declared after Current, this is set during type initialization, before
        /// Current can be read.
        /// </summary>
        private static readonly ProxySettings _current = new ProxySettings();
    }
}
