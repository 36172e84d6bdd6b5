/*
 * Gives callers one shared entry point to an inventory console installed on the machine, hosted in
 * a separate application domain. The first use of Server finds the install folder in the registry,
 * checks that GalmeViaConsole.exe exists and is new enough, then creates the domain and an
 * IIntegrationServer object kept in static fields for later calls. Every browse and get member,
 * and Collection.GetComputers, forwards to that server, so any of them can throw the not-installed
 * or version exception on first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Drawing;

using System.Windows.Interop;
using System.Windows;

using Microsoft.Win32;

using QuabeNix.Foundation;

namespace QuabeNix.GalmeVia.Integration {
    public class GalmeViaClient {
        private static readonly GalmeViaClient _current = new GalmeViaClient();

        /// <summary>
        /// Both stay null until Server first runs; a non-null _domain marks setup as done and makes
        /// later calls skip it.
        /// </summary>
        private static AppDomain _domain;
        private static IIntegrationServer _server;

        private GalmeViaClient() {
        }

        public static GalmeViaClient Current {
            get {
                return _current;
            }
        }

        private static Boolean IsDebug {
            get {
                return false;
            }
        }

        /// <summary>
        /// Reads InstallDir from the product's local-machine key, falling back to the Wow6432 path
        /// when the first lookup gives an empty value; the result builds the executable path and
        /// the domain's base folder.
        /// </summary>
        private static String InstallDir {
            get {
                if (IsDebug) {
                    return @"c:\aa\inventory\1.0pro\console\bin\debug";
                }
                var installDir = Types.MakeString(Registry.GetValue(AppInfo.Executing.ProductRegistryPathLocalMachine, "InstallDir", null));
                if (Types.IsEmpty(installDir)) {
                    installDir = Types.MakeString(Registry.GetValue(AppInfo.Executing.ProductRegistryPathWow6432LocalMachine, "InstallDir", null));
                }
                return installDir;
            }
        }

        public static Icon MainIcon {
            get {
                return Properties.Resources.MainIcon;
            }
        }

        #region Browse

        public Collection BrowseCollection() {
            return BrowseCollection(null, null);
        }

        public Collection BrowseCollection(RowId currentCollectionId) {
            return BrowseCollection(currentCollectionId, null);
        }

        public Collection BrowseCollection(IntPtr? ownerWindowHandle) {
            return BrowseCollection(null, ownerWindowHandle);
        }

        /// <summary>
        /// The shorter overloads land here, passing null for whichever of the current id and owner
        /// handle they lack.
        /// </summary>
        public Collection BrowseCollection(RowId currentCollectionId, IntPtr? ownerWindowHandle) {
            return Server.BrowseCollection(currentCollectionId, ownerWindowHandle);
        }

        public IEnumerable<Computer> BrowseComputers() {
            return Server.BrowseComputers(null);
        }

        /// <summary>
        /// Only this overload catches GalmeViaNotInstalledException: it shows the not-installed
        /// dialog and returns null, so callers must check for null; version errors still propagate.
        /// </summary>
        public IEnumerable<Computer> BrowseComputers(Window ownerWindow) {
            try {
                return Server.BrowseComputers(new WindowInteropHelper(ownerWindow).Handle);
            } catch (GalmeViaNotInstalledException) {
                ShowNotInstalledWindow();
                return null;
            }
        }

        public IEnumerable<Computer> BrowseComputers(IntPtr ownerWindowHandle) {
            return Server.BrowseComputers(ownerWindowHandle);
        }

        #endregion

        #region Get

        public IEnumerable<Collection> GetAllCollections() {
            return Server.GetAllCollections();
        }

        public IEnumerable<Computer> GetAllComputers() {
            return Server.GetAllComputers();
        }

        public Collection GetCollection(RowId collectionId) {
            return Server.GetCollection(collectionId);
        }

        public String DatabaseFileName {
            get {
                return this.Server.DatabaseFileName;
            }
        }

        public Version ServerVersion {
            get {
                return Server.Version;
            }
        }

        /// <summary>
        /// Taken from the running application rather than the server, so it can differ from
        /// ServerVersion.
        /// </summary>
        public Version ClientVersion {
            get {
                return AppInfo.Executing.Version;
            }
        }

        #endregion

        #region Util

        public void ShowNotInstalledWindow() {
            new NotInstalledWindow().ShowDialog();
        }

        #endregion

        internal IIntegrationServer Server {
            get {
                if (_domain == null) {
                    var galmeViaConsoleExe = Path.Combine(InstallDir, "GalmeViaConsole.exe");
                    if (!File.Exists(galmeViaConsoleExe)) {
                        throw new GalmeViaNotInstalledException();
                    }
                    Version galmeViaConsoleVersion = Types.MakeVersion(FileVersionInfo.GetVersionInfo(galmeViaConsoleExe).ProductVersion);
                    // Versions compare field by field: 1.0.0.16000 is below 1.0.0.17008 and
                    // throws, while 1.0.0.17008 passes.
                    if (galmeViaConsoleVersion < new Version("1.0.0.17008")) {
                        throw new GalmeViaVersionException(new Version("1.0.0.18000"));
                    }
                    AppDomainSetup domainSetup = new AppDomainSetup();
                    // Both the base and private bin paths point at the install folder, so the new
                    // domain loads the console's assemblies from there.
                    domainSetup.PrivateBinPath = domainSetup.ApplicationBase = InstallDir;
                    _domain = AppDomain.CreateDomain("ZALVOTO Inventory Integration Client", null, domainSetup);
                    // Creates the named type from the GalmeViaConsole assembly inside the new
                    // domain and casts the unwrapped result to IIntegrationServer.
                    _server = (IIntegrationServer)_domain.CreateInstanceAndUnwrap("GalmeViaConsole", "QuabeNix.GalmeVia.Integration.IntegrationServer");
                }
                return _server;
            }
        }
    }
}
