using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using QuabeNix.Foundation;
using QuabeNix.Foundation.Integration;

namespace QuabeNix.QuaneVik.Integration {

    public class QuaneVikClient : IntegrationClient {

        public QuaneVikClient() : base(AppInfo.Executing.Version) { }

        static string InstallDir {
            get {
                var result = Microsoft.Win32.Registry.GetValue(AppInfo.Executing.ProductRegistryPathLocalMachine,
                                                               "InstallDir",
                                                               null) as string;
                if (Types.IsEmpty(result)) {
                    result = Microsoft.Win32.Registry.GetValue(AppInfo.Executing.ProductRegistryPathWow6432LocalMachine,
                                                               "InstallDir",
                                                               null) as string;
                }
                return result;
            }
        }

        public static Icon InstallerFolderIcon {
            get { return Properties.Resources.Folder; }
        }

        public static Icon InstallerIcon {
            get { return Properties.Resources.Installer; }
        }

        public static Icon MainIcon {
            get { return Properties.Resources.MainIcon; }
        }

        static bool IsDebug {
            get {
                #if DEBUG
                    return true;
                #else
                    return false;
                #endif
            }
        }

        public override string ServerFileName {
            get {
                if (InstallDir == null) {
                    return null;
                }
                var result = Path.Combine(InstallDir, "QuaneVikIntegrationServer.exe");
                if (File.Exists(result)) {
                    return result;
                }
                else {
                    return Path.Combine(InstallDir, "QuaneVikIntegrationApiServer.exe");
                }
            }
        }

        public void DeployTo(int installerId, IEnumerable<string> targets) {
            var parameters = new Dictionary<string, string>();
            parameters["InstallerId"] = installerId.ToString();
            parameters["targets"] = targets.JoinWith(",");
            Run("DeployTo", parameters);
        }

        public IEnumerable<Folder> GetAllFolders() {
            return Run("GetAllFolders").Elements("Folder").Select( item => new Folder(item) );
        }

        public IEnumerable<Installer> GetAllInstallers() {
            return Run("GetAllInstallers").Elements("Installer").Select( item => new Installer(item) );
        }

    }

    public class Installer {

        public Installer(XContainer element) {
            InstallerId = element.GetElementValue("InstallerId").MakeInt();
            FolderId = element.GetElementValue("FolderId").MakeInt0();
            Name = element.GetElementValue("Name");
        }

        public int? FolderId { get; private set; }
        public int InstallerId { get; private set; }
        public string Name { get; private set; }

    }

    public class Folder {

        internal Folder(XContainer element) {
            FolderId = element.GetElementValue("FolderId").MakeInt();
            ParentId = element.GetElementValue("ParentId").MakeInt0();
            Name = element.GetElementValue("Name");
        }

        public int FolderId { get; private set; }
        public string Name { get; private set; }
        public int? ParentId { get; private set; }

    }

}
