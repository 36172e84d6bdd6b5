/*
 * Exposes a read-only auto-update flag from the "Auto Update" preferences section. True is passed
 * as the fallback, so it defaults to enabled.
 */
namespace QuabeNix.QuaneVik.Preferences
{
    public static class AutoUpdatePreferences
    {
        private const string IsAutoUpdateEnabledName = "IsAutoUpdateEnabled";

        private static readonly Preferences Settings = new Preferences("Auto Update");

        public static bool OldIsAutoUpdateEnabled
        {
            get
            {
                return Settings.ReadBoolean(IsAutoUpdateEnabledName, true);
            }
        }
    }
}
