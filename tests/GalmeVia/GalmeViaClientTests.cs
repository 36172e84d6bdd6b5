using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Microsoft.Win32;

using QuabeNix.Foundation;
using QuabeNix.GalmeVia.Integration;

using Xunit;

namespace QuabeNix.Tests.GalmeVia {
    // GalmeViaClient.Current keeps the server it has found for the life of its AppDomain, so each test drives the client in an
    // AppDomain of its own (HKLM is the run's temporary registry, see TestEnvironment). InstallDir is set where an installer of the
    // inventory product sets it, and the stand-in GalmeViaConsole is copied there.
    public class GalmeViaClientTests : IDisposable {
        private readonly String _installDir = TestEnvironment.NewFolder();
        private readonly AppDomain _domain;
        private readonly Client _client;

        public GalmeViaClientTests() {
            _domain = AppDomain.CreateDomain(nameof(GalmeViaClientTests), null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            _client = (Client)_domain.CreateInstanceAndUnwrap(typeof(Client).Assembly.FullName, typeof(Client).FullName);
            _client.SetInstallDir(_installDir);
        }

        public void Dispose() {
            AppDomain.Unload(_domain);
        }

        private void InstallGalmeVia() {
            foreach (var file in new[] { "GalmeViaConsole.exe", "QuabeNix.GalmeVia.Integration.dll", "QuabeNix.Foundation.dll" }) {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(_installDir, file));
            }
            File.WriteAllText(Path.Combine(_installDir, "Inventory.xml"), @"<Inventory>
  <Collection Id='1' Name='Servers' Path='Company\Servers'>
    <Computer Id='101' Name='File server' HostName='fs01' />
    <Computer Id='7' Name='Backup' HostName='bak01' />
  </Collection>
  <Collection Id='2' Name='Office' Path='Company\Office'>
    <Computer Id='201' Name='Reception' HostName='ws01' />
    <Computer Id='7' Name='Backup' HostName='bak01' />
  </Collection>
  <Computer Id='301' Name='Spare' HostName='nb01' />
</Inventory>");
        }

        private static String Text(IEnumerable<Computer> computers) {
            return String.Join(", ", computers.Select(c => "{0} {1} {2}".FormatWith(Types.MakeLong(c.ComputerId), c.Name, c.HostName)));
        }

        [Fact]
        public void GetCallsReturnWhatTheDataFileHolds() {
            InstallGalmeVia();

            Assert.Equal(AssemblyName.GetAssemblyName(Path.Combine(_installDir, "GalmeViaConsole.exe")).Version, _client.ServerVersion);
            Assert.Equal(Path.Combine(_installDir, "Inventory.xml"), _client.DatabaseFileName);
            var collections = _client.GetAllCollections();
            Assert.Equal(new[] { @"1 Servers Company\Servers", @"2 Office Company\Office" },
                collections.Select(c => "{0} {1} {2}".FormatWith(Types.MakeLong(c.CollectionId), c.Name, c.Path)));
            Assert.Equal("101 File server fs01, 7 Backup bak01, 201 Reception ws01, 301 Spare nb01", Text(_client.GetAllComputers()));
            Assert.Equal("Office", _client.GetCollection(collections[1].CollectionId).Name);
            Assert.Equal("201 Reception ws01, 7 Backup bak01", Text(_client.GetCollectionComputers(collections[1].CollectionId)));
            Assert.Null(_client.GetCollection(RowId.Create(5L)));
        }

        [Fact]
        public void MissingConsoleGivesNotInstalledUntilInstalled() {
            Assert.Equal(typeof(GalmeViaNotInstalledException), _client.GetAllCollectionsError());

            InstallGalmeVia();
            Assert.Null(_client.GetAllCollectionsError());
        }

        // Runs in the test's own AppDomain; what it returns crosses back by serialization.
        private class Client : MarshalByRefObject {
            public void SetInstallDir(String installDir) {
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\QuabeNix\Inventory", "InstallDir", installDir);
            }

            public Version ServerVersion => GalmeViaClient.Current.ServerVersion;

            public String DatabaseFileName => GalmeViaClient.Current.DatabaseFileName;

            public List<Collection> GetAllCollections() => GalmeViaClient.Current.GetAllCollections().ToList();

            public List<Computer> GetAllComputers() => GalmeViaClient.Current.GetAllComputers().ToList();

            public Collection GetCollection(RowId collectionId) => GalmeViaClient.Current.GetCollection(collectionId);

            // Through Collection.GetComputers, as callers list a collection's computers.
            public List<Computer> GetCollectionComputers(RowId collectionId) => GalmeViaClient.Current.GetCollection(collectionId).GetComputers().ToList();

            public Type GetAllCollectionsError() {
                try {
                    GalmeViaClient.Current.GetAllCollections();
                    return null;
                } catch (Exception ex) {
                    return ex.GetType();
                }
            }
        }
    }
}
