/*
 * Base for repair steps. It adds shared helpers that stop a service together with its running
 * dependents and start them again within 30-second waits.
 */
namespace QuabeNix.RemoteAdminRepair.Engine {

	using QuabeNix.Foundation;
	using System;
	using System.Collections.Generic;
	using System.ServiceProcess;

	internal abstract class Repair : ProcessorItem {

		/// <summary>
		/// Works through the given services in array order and appends the main service last. Each
		/// one is refreshed before its cached status is read.
		/// </summary>
		public static void StartService(ServiceController[] dependentServices, ServiceController service) {

			var services = new List<ServiceController>(dependentServices) { service };

			foreach (var item in services) {

				item.Refresh();

				if (item.Status != ServiceControllerStatus.Running) {

					item.Start();
					item.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));
				}

				if (item.Status != ServiceControllerStatus.Running) {

					throw new InvalidOperationException("Unable to start {0} service".FormatWith(item.DisplayName));
				}
			}
		}

		/// <summary>
		/// Depth-first and recursive: each running dependent's own running dependents come before
		/// it. For example, if A depends on S and B depends on A, the result is [B, A].
		/// StartService then starts B, A and finally S. Dependents that are not running are neither
		/// stopped nor returned.
		/// </summary>
		public static ServiceController[] StopService(ServiceController service) {

			var dependants = new List<ServiceController>();

			foreach (var item in service.DependentServices) {

				if (item.Status == ServiceControllerStatus.Running) {

					dependants.AddRange(StopService(item));
					dependants.Add(item);
				}
			}

			if (service.Status == ServiceControllerStatus.Running) {

				service.Stop();
				service.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 30));

				if (service.Status != ServiceControllerStatus.Stopped) {

					throw new InvalidOperationException("Unable to stop {0} service".FormatWith(service.DisplayName));
				}
			}

			return dependants.ToArray();
		}
	}
}
