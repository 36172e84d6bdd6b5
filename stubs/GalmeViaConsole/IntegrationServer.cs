// Stand-in for the GalmeVia (ZALVOTO Inventory) product, which cannot be had: GalmeViaConsole.exe with the
// QuabeNix.GalmeVia.Integration.IntegrationServer that GalmeViaClient creates in its own AppDomain (ApplicationBase = InstallDir).
// It answers from the XML data file Inventory.xml beside this exe (its DatabaseFileName):
//   <Inventory>
//     <Collection Id="1" Name="Servers" Path="Company\Servers" [Selected="true"]>
//       <Computer Id="101" Name="File server" HostName="fs01" [Selected="true"] />
//     </Collection>
//     <Computer Id="301" Name="Spare laptop" HostName="nb-spare" />   (a computer in no collection)
//   </Inventory>
// A computer is known by its Id and may appear in several collections. The product's browse calls open its own picker;
// here they open no window and return what the file marks Selected="true" (BrowseCollection: else the current collection).
// Run as an exe, it lists the collections and computers of the file.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using QuabeNix.Foundation;

namespace QuabeNix.GalmeVia.Integration {
    public class IntegrationServer : MarshalByRefObject, IIntegrationServer {
        public static void Main() {
            var server = new IntegrationServer();
            Console.WriteLine("{0} {1}", server.DatabaseFileName, server.Version);
            foreach (var collection in server.GetAllCollections()) {
                Console.WriteLine("{0} {1}: {2}", collection.CollectionId, collection.Path,
                    Types.JoinWith(server.GetCollectionComputers(collection.CollectionId).Select(c => c.HostName), ", "));
            }
            Console.WriteLine("All: {0}", Types.JoinWith(server.GetAllComputers().Select(c => c.HostName), ", "));
        }

        // GalmeViaClient keeps this object for the life of its AppDomain, so its remoting lease must not run out.
        public override Object InitializeLifetimeService() {
            return null;
        }

        public String DatabaseFileName {
            get {
                return Path.Combine(Path.GetDirectoryName(typeof(IntegrationServer).Assembly.Location), "Inventory.xml");
            }
        }

        public Version Version {
            get {
                return typeof(IntegrationServer).Assembly.GetName().Version;
            }
        }

        #region Browse

        public IEnumerable<Computer> BrowseComputers(IntPtr? ownerWindowHandle = null) {
            return ToComputers(Load().Descendants("Computer").Where(IsSelected));
        }

        public Collection BrowseCollection(RowId currentCollectionId, IntPtr? ownerWindowHandle = null) {
            var collections = Load().Elements("Collection").ToList();
            var selected = collections.FirstOrDefault(IsSelected) ?? collections.FirstOrDefault(e => HasId(e, currentCollectionId));
            return selected == null ? null : ToCollection(selected);
        }

        #endregion

        #region Get

        public IEnumerable<Collection> GetAllCollections() {
            return Load().Elements("Collection").Select(ToCollection).ToList();
        }

        public IEnumerable<Computer> GetAllComputers() {
            return ToComputers(Load().Descendants("Computer"));
        }

        public IEnumerable<Computer> GetCollectionComputers(RowId collectionId) {
            return ToComputers(Load().Elements("Collection").Where(e => HasId(e, collectionId)).Elements("Computer"));
        }

        public Collection GetCollection(RowId collectionId) {
            var element = Load().Elements("Collection").FirstOrDefault(e => HasId(e, collectionId));
            return element == null ? null : ToCollection(element);
        }

        #endregion

        #region Util

        private XElement Load() {
            return XDocument.Load(DatabaseFileName).Root;
        }

        private static Boolean IsSelected(XElement e) {
            return Types.MakeBool((String)e.Attribute("Selected"));
        }

        private static Int64 Id(XElement e) {
            return Types.MakeLong((String)e.Attribute("Id"));
        }

        private static Boolean HasId(XElement e, RowId id) {
            return id != null && Id(e) == Types.MakeLong(id);
        }

        private static Collection ToCollection(XElement e) {
            return new Collection {
                CollectionId = RowId.Create(Id(e)),
                Name = (String)e.Attribute("Name"),
                Path = (String)e.Attribute("Path")
            };
        }

        // Lists cross the AppDomain boundary by serialization, so each result is a List, one entry per computer Id.
        private static List<Computer> ToComputers(IEnumerable<XElement> elements) {
            return elements.GroupBy(Id).Select(g => g.First()).Select(e => new Computer {
                ComputerId = RowId.Create(Id(e)),
                Name = (String)e.Attribute("Name"),
                HostName = (String)e.Attribute("HostName")
            }).ToList();
        }

        #endregion
    }
}
