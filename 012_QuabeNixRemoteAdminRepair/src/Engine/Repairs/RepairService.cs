/*
 * Base for repairs that make a named service start automatically and ensure it is running.
 * Subclasses supply only the service name.
 */
namespace QuabeNix.RemoteAdminRepair.Engine.Repairs {

	using QuabeNix.Foundation;
	using System;
	using System.ComponentModel;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.ServiceProcess;

	internal abstract class RepairService : Repair {

		protected abstract string GetServiceName();

		protected override void Execute() {

			var serviceName = GetServiceName();
			var service = ServiceController.GetServices()
				.FirstOrDefault(item => item.ServiceName.Equals(serviceName, StringComparison.OrdinalIgnoreCase));

			if (service == null) {

				throw new InvalidOperationException("Computer has no {0} service".FormatWith(serviceName));
			}

			// uint.MaxValue is SERVICE_NO_CHANGE, so the service type and error control stay as
			// they are. Only the start type changes, to 2, which is SERVICE_AUTO_START.
			var changeResult = QuabeNix.Foundation.Win32.ChangeServiceConfig(service.ServiceHandle.DangerousGetHandle(), uint.MaxValue, 2, uint.MaxValue, null, null, IntPtr.Zero, null, null, null, null);

			if (!changeResult) {

				throw new Win32Exception(Marshal.GetLastWin32Error());
			}

			// A service that is already running is not restarted.
			if (service.Status != ServiceControllerStatus.Running) {

				service.Start();
				service.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));

				if (service.Status != ServiceControllerStatus.Running) {

					throw new InvalidOperationException("Unable to start {0} service".FormatWith(service.DisplayName));
				}
			}
		}
	}
}
