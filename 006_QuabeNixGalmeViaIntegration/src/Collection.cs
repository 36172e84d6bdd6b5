/*
 * Serializable record of a collection's name, path and row id; its member computers are not stored
 * but fetched on demand.
 */
using System;
using System.Collections.Generic;

using QuabeNix.Foundation;

namespace QuabeNix.GalmeVia.Integration {
    [Serializable()]
    public class Collection {
        public String Name {
            get;
            set;
        }

        public String Path {
            get;
            set;
        }

        public RowId CollectionId {
            get;
            set;
        }

        /// <summary>
        /// Each call asks the shared server anew, so it can throw when the console is missing.
        /// </summary>
        public IEnumerable<Computer> GetComputers() {
            return GalmeViaClient.Current.Server.GetCollectionComputers(CollectionId);
        }
    }
}
