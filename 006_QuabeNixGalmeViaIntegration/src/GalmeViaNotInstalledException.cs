/*
 * Thrown when GalmeViaConsole.exe is absent from the install folder; the message is fixed.
 */
using System;

using QuabeNix.Foundation;

namespace QuabeNix.GalmeVia.Integration {
    [Serializable()]
    public class GalmeViaNotInstalledException : Exception {
        public GalmeViaNotInstalledException()
            : base("ZALVOTO Inventory is not installed") {
        }
    }
}
