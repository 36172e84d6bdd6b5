// Example for QuabeNix.GalmeVia.Integration: finds GalmeViaConsole.exe through InstallDir under HKLM\SOFTWARE\QuabeNix\Inventory
// and prints the server version, all collections, all computers and the computers of one collection (the first, or the one named).

using System;
using System.Collections.Generic;
using System.Linq;

using QuabeNix.GalmeVia.Integration;

namespace QuabeNix.GalmeVia.Example {
    public static class Program {
        public static int Main(string[] args) {
            try {
                var client = GalmeViaClient.Current;
                Console.WriteLine("ServerVersion: {0}", client.ServerVersion);
                Console.WriteLine("Database: {0}", client.DatabaseFileName);
                var collections = client.GetAllCollections().ToList();
                Console.WriteLine("Collections:");
                foreach (var collection in collections) {
                    Console.WriteLine("  {0} {1} ({2})", collection.CollectionId, collection.Name, collection.Path);
                }
                Console.WriteLine("Computers:");
                Print(client.GetAllComputers());
                var chosen = args.Length > 0 ? collections.FirstOrDefault(c => c.Name == args[0]) : collections.FirstOrDefault();
                if (chosen != null) {
                    Console.WriteLine("Computers of {0}:", chosen.Name);
                    Print(client.GetCollection(chosen.CollectionId).GetComputers());
                }
                return 0;
            } catch (Exception ex) when (ex is GalmeViaNotInstalledException || ex is GalmeViaVersionException) {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        private static void Print(IEnumerable<Computer> computers) {
            foreach (var computer in computers) {
                Console.WriteLine("  {0} {1} ({2})", computer.ComputerId, computer.Name, computer.HostName);
            }
        }
    }
}
