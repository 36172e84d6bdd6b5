/*
 * The contract the client casts the console-side object to: browse dialogs with optional owner
 * window handles, collection and computer queries, the database file name and the server version.
 */
using System;
using System.Collections.Generic;

using QuabeNix.Foundation;

namespace QuabeNix.GalmeVia.Integration {
    public interface IIntegrationServer {
        IEnumerable<Computer> BrowseComputers(IntPtr? ownerWindowHandle = null);

        Collection BrowseCollection(RowId currentCollectionId, IntPtr? ownerWindowHandle = null);

        IEnumerable<Collection> GetAllCollections();

        IEnumerable<Computer> GetAllComputers();

        IEnumerable<Computer> GetCollectionComputers(RowId collectionId);

        Collection GetCollection(RowId collectionId);

        String DatabaseFileName {
            get;
        }

        Version Version {
            get;
        }
    }
}
