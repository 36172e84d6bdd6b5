/*
 * Thrown when the console build is too old; the message names the given version as the minimum.
 */
using System;

using QuabeNix.Foundation;

namespace QuabeNix.GalmeVia.Integration {
    [Serializable()]
    public class GalmeViaVersionException : Exception {
        public GalmeViaVersionException(Version version)
            : base("ZALVOTO Inventory needs to be updated to at least version " + AppInfo.GetVersionText(version)) {
        }
    }
}
