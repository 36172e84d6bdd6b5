/*
 * Serializable record of one computer as the integration server returns it: display name, row id
 * and host name.
 */
using System;

using QuabeNix.Foundation;

namespace QuabeNix.GalmeVia.Integration {
    [Serializable()]
    public class Computer {
        public String Name {
            get;
            set;
        }

        public RowId ComputerId {
            get;
            set;
        }

        public String HostName {
            get;
            set;
        }
    }
}
