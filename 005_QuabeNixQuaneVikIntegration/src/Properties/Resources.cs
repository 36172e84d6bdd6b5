using System.Drawing;

namespace QuabeNix.QuaneVik.Integration.Properties {

    /// <summary>The icons of the integration, embedded from src/Resources/*.ico (blank placeholders).</summary>
    internal static class Resources {

        internal static Icon Folder {
            get { return GetIcon("Folder"); }
        }

        internal static Icon Installer {
            get { return GetIcon("Installer"); }
        }

        internal static Icon MainIcon {
            get { return GetIcon("MainIcon"); }
        }

        static Icon GetIcon(string name) {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream(typeof(Resources).Namespace + "." + name + ".ico")) {
                return new Icon(stream);
            }
        }

    }

}
