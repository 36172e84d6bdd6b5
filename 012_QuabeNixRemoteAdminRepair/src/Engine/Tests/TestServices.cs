/*
 * Checks whether the Server and RPC services are running and proposes a repair for each one that
 * is not.
 */
namespace QuabeNix.RemoteAdminRepair.Engine.Tests {
	using QuabeNix.Foundation;
	using QuabeNix.RemoteAdminRepair.Engine.Repairs;
	using System;
	using System.Linq;
	using System.ServiceProcess;

	internal class TestServices : Test {

		public TestServices(TestProcessor processor) : base(processor) {

		}

		protected override void Execute() {

			// A missing service throws, which stops the later check. Run then records the error,
			// but a repair already added stays in the list.
			if (!TestService("LanmanServer")) {

				AddRepair(new RepairServerService());
			}

			if (!TestService("RpcSs")) {

				AddRepair(new RepairRpcService());
			}
		}

		protected internal override string GetHelpTopic() {

			return null;
		}

		protected internal override string GetTitle() {

			return "Necessary Services";
		}

		/// <summary>
		/// Looks up the service by a case-insensitive name and reports whether it is running at
		/// this moment.
		/// </summary>
		private static bool TestService(string serviceName) {

			var service = ServiceController.GetServices()
				.FirstOrDefault(item => item.ServiceName.Equals(serviceName, StringComparison.OrdinalIgnoreCase));

			if (service == null) {

				throw new InvalidOperationException("Computer has no {0} service".FormatWith(serviceName));
			}

			return service.Status == ServiceControllerStatus.Running;
		}
	}
}
