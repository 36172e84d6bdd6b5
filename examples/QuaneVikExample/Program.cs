using System;
using QuabeNix.Foundation;

namespace QuabeNix.QuaneVik.Integration.Example {

    /// <summary>
    /// Lists the QuaneVik folders and installers through the integration server (found through the HKLM InstallDir);
    /// with arguments "installerId computer[,computer…]" it also asks the server to open a deployment of that installer to those computers.
    /// </summary>
    static class Program {

        static int Main(string[] args) {
            var client = new QuaneVikClient();

            if (!client.ServerExists) {
                Console.Error.WriteLine("No QuaneVik integration server: set InstallDir (see README). Looked for " + client.ServerFileName);
                return 1;
            }

            Console.WriteLine("Server version {0}, client version {1}", client.ServerVersion, client.ClientVersion);

            foreach (var folder in client.GetAllFolders()) {
                Console.WriteLine("Folder {0} {1} (parent {2})", folder.FolderId, folder.Name, folder.ParentId?.ToString() ?? "-");
            }

            foreach (var installer in client.GetAllInstallers()) {
                Console.WriteLine("Installer {0} {1} (folder {2})", installer.InstallerId, installer.Name, installer.FolderId?.ToString() ?? "-");
            }

            if (args.Length == 2) {
                try {
                    client.DeployTo(int.Parse(args[0]), args[1].Split(','));
                    Console.WriteLine("Asked to deploy installer {0} to {1}", args[0], args[1]);
                }
                catch (ErrorException ex) {
                    // The server's error, e.g. "ZALVOTO Deploy Console not found" when InstallDir holds no QuaneVikConsole.exe.
                    Console.Error.WriteLine(ex.Message);
                    return 1;
                }
            }

            return 0;
        }

    }

}
