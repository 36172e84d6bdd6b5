using System;

namespace QuabeNix.Foundation.Windows.ActiveDirectory
{
    /// <summary>
    /// Settings of the Active Directory look-up that the application gives before using it.
    /// </summary>
    public static class ADLookup
    {
        /// <summary>
        /// The store of the domains and their credentials (set by the application).
        /// </summary>
        public static IADLookupDataProvider DataProvider { get; set; }

        /// <summary>
        /// Shows computers by their DNS host name instead of their name.
        /// </summary>
        public static bool DisplayHostName { get; set; }

        /// <summary>
        /// Throws when the application has not set <see cref="DataProvider" />.
        /// </summary>
        public static void VerifyCallbacks()
        {
            if (DataProvider == null)
            {
                throw new InvalidOperationException("ADLookup.DataProvider must be set before the Active Directory look-up is used");
            }
        }
    }
}
