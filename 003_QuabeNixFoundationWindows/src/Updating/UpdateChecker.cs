using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace QuabeNix.Foundation.Windows.Updating
{
    /// <summary>
    /// Checks the web site for a newer version of the product. The page <c>update</c> (see <see cref="Documentation.GetUrl" />)
    /// answers <c>&lt;Update&gt;&lt;Version&gt;1.2.3.4&lt;/Version&gt;&lt;DownloadUrl&gt;…setup.msi&lt;/DownloadUrl&gt;&lt;/Update&gt;</c>.
    /// When that version is newer than the running one and the user did not skip it, <see cref="UpdateCheckWindow" /> is shown.
    /// The preferences are kept in HKCU\&lt;ProductRegistryPath&gt;\Auto Update.
    /// </summary>
    public class UpdateChecker
    {
        private static readonly UpdateChecker _current = new UpdateChecker();

        private readonly RegistrySettings _settings = new RegistrySettings(true, AppInfo.Entry.ProductRegistryPath, "Auto Update");

        public static UpdateChecker Current { get { return _current; } }

        /// <summary>
        /// The address of the installer (.exe or .msi) of the version found by the last check.
        /// </summary>
        public string DownloadUrl { get; private set; }

        /// <summary>
        /// Whether the application checks for updates when it starts (the program calls <see cref="Start" /> then).
        /// </summary>
        public bool IsAutoCheckEnabled
        {
            get { return _settings.ReadBoolean("Auto Check", true); }
            set { _settings.WriteBoolean("Auto Check", value); }
        }

        /// <summary>
        /// The version found by the last check.
        /// </summary>
        public Version Version { get; private set; }

        private IEnumerable<string> SkippedVersions { get { return _settings.ReadStrings("Skipped Versions", new string[0]); } }

        /// <summary>
        /// Remembers that the user does not want to be told about this version again.
        /// </summary>
        public void AddSkippedVersion(Version version)
        {
            _settings.WriteStrings("Skipped Versions", SkippedVersions.Concat(new[] { version.ToString() }).Distinct().ToArray());
        }

        /// <summary>
        /// Checks for an update in the background; failures are logged.
        /// </summary>
        public void Start()
        {
            Threads.StartBackgroundThread(Check, "Update check");
        }

        private void Check()
        {
            try
            {
                string text;
                using (var client = new WebClient())
                {
                    client.Proxy.Credentials = ProxySettings.Current.Credentials;
                    text = client.DownloadString(Documentation.GetUrl("update", null));
                }

                var update = XElement.Parse(text);
                var version = update.GetElementValue("Version").MakeVersion();
                if (version == null || update.GetElementValue("DownloadUrl").IsEmpty())
                {
                    throw new InvalidDataException("The update page gave no version or download address: " + text);
                }
                Version = version;
                DownloadUrl = update.GetElementValue("DownloadUrl");

                if (Version > AppInfo.Entry.Version && !SkippedVersions.Contains(Version.ToString()))
                {
                    UIApp.Dispatcher.BeginInvoke(new Action(() => new UpdateCheckWindow { Title = "{0} {1} is available".FormatWith(AppInfo.Entry.ProductName, Version) }.Show()));
                }
            }
            catch (Exception ex)
            {
                Log.Current.Warning(ex, "Update check failed");
            }
        }
    }
}
