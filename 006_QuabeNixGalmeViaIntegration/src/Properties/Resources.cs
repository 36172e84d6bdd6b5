using System;
using System.Drawing;

namespace QuabeNix.GalmeVia.Integration.Properties {
    internal static class Resources {
        // MainIcon.ico is a blank placeholder; the product's own art is not in the repo.
        internal static Icon MainIcon {
            get {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("QuabeNix.GalmeVia.Integration.Properties.MainIcon.ico")) {
                    return new Icon(stream);
                }
            }
        }
    }
}
