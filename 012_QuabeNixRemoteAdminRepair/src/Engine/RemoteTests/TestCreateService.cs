/*
 * Checks that the remote service control manager lets this caller create services. It registers a
 * throwaway service under a GUID name and deletes it at once. Any failing call raises a
 * Win32Exception carrying the last Win32 error.
 */
namespace QuabeNix.RemoteAdminRepair.Engine.RemoteTests {

    using QuabeNix.Foundation;
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;

    internal class TestCreateService : Test {

        public TestCreateService(TestProcessor processor) : base(processor) {

        }

        protected override void Execute() {

            const int ALL_ACCESS = 0xF003F;
            const int SERVICE_DEMAND_START = 0x3;
            const int SERVICE_ERROR_NORMAL = 0x1;
            const int SERVICE_WIN32_OWN_PROCESS = 0x10;

            // ALL_ACCESS is requested on the remote manager itself, so a caller with only partial
            // rights already fails here.
            var scm = Win32.OpenSCManager(Processor.ComputerName, null, ALL_ACCESS);

            if (scm == IntPtr.Zero) {

                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            try {

                var uniqueName = Guid.NewGuid().ToString();

                var service = Win32.CreateService(
                    scm,
                    uniqueName,
                    uniqueName,
                    ALL_ACCESS,
                    SERVICE_WIN32_OWN_PROCESS,
                    SERVICE_DEMAND_START,
                    SERVICE_ERROR_NORMAL,
                    "%windir%",
                    null,
                    null,
                    null,
                    null,
                    null
                );

                if (service == IntPtr.Zero) {

                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                if (!Win32.DeleteService(service)) {

                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            finally {

                Win32.CloseServiceHandle(scm);
            }
        }

        protected internal override string GetHelpTopic() {

            return "Repair_Create_Service.htm";
        }

        protected internal override string GetTitle() {

            return "Create Service";
        }
    }
}
