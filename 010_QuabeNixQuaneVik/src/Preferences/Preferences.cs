/*
 * Registry-backed settings group. Its path is the product registry path combined with the given
 * section name, and it supplies a fixed key to the base class for secure values.
 */
namespace QuabeNix.QuaneVik.Preferences
{
    using System.IO;
    using QuabeNix.Foundation;
    using static QuabeNix.Foundation.AppInfo;

    public class Preferences : RegistrySettings
    {
        private const string SecureKey = "{6cb85fde-b069-443b-8161-8f21369a2a09}";

        public Preferences(string root)
            : base(true, System.IO.Path.Combine(Entry.ProductRegistryPath, root))
        {
        }

        protected override string GetSecureKey()
        {
            return SecureKey;
        }
    }
}
