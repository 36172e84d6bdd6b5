/*
 * Keeps one process-wide authentication view model in step with the "Authentication" preferences
 * section. The static constructor loads the stored values into a new Authentication object, wraps
 * it and subscribes to its change notifications. From then on, changes to the user name, the
 * use-current flag or the password are written straight back, so no explicit save is needed.
 */
namespace QuabeNix.QuaneVik.Preferences
{
    using System.ComponentModel;
    using QuabeNix.Foundation;

    internal static class AuthenticationPreferences
    {
        private static readonly Preferences Settings;

        static AuthenticationPreferences()
        {
            // Settings has to be assigned first, because the initializer below reads from it.
            Settings = new Preferences("Authentication");
            Authentication = new AuthenticationViewModel(new Authentication
                                                             {
                                                                 UseCurrent =
                                                                     Settings.ReadBoolean("Use Current", true),
                                                                 UserName =
                                                                     Settings.ReadString("User Name", string.Empty),
                                                                 Password = Settings.ReadSecureString("Password")
                                                             });
            Authentication.PropertyChanged += Authentication_PropertyChanged;
        }

        public static AuthenticationViewModel Authentication { get; private set; }

        /// <summary>
        /// The three checks are independent rather than else-if, so an event that matches more than
        /// one property writes each matching value.
        /// </summary>
        private static void Authentication_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.HasProperty("UserName"))
            {
                Settings.WriteString("User Name", Authentication.UserName);
            }

            if (e.HasProperty("UseCurrent"))
            {
                Settings.WriteBoolean("Use Current", Authentication.UseCurrent);
            }

            if (e.HasProperty("Password"))
            {
                Settings.WriteSecureString("Password", Authentication.Password);
            }
        }
    }
}
