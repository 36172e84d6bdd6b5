/*
 * Re-enables the automatic administrative shares and restarts the Server service and its running
 * dependents.
 */
namespace QuabeNix.RemoteAdminRepair.Engine.Repairs {

	using QuabeNix.Foundation;
	using Microsoft.Win32;
	using System;
	using System.Linq;
	using System.ServiceProcess;

	internal class RepairEnableAdminShare : Repair {

		private const string ParametersKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\LanmanServer\Parameters";

		protected override void Execute() {

			// Only an explicit 0 is switched to 1. A missing value reads as -1 and is not created.
			if (Registry.GetValue(ParametersKey, "AutoShareWks", -1).MakeInt() == 0) {

				Registry.SetValue(ParametersKey, "AutoShareWks", 1);
			}

			if (Registry.GetValue(ParametersKey, "AutoShareServer", -1).MakeInt() == 0) {

				Registry.SetValue(ParametersKey, "AutoShareServer", 1);
			}

			var service = ServiceController.GetServices()
				.FirstOrDefault(item => item.ServiceName.Equals("LanmanServer", StringComparison.OrdinalIgnoreCase));

			if (service == null) {

				throw new InvalidOperationException("Computer has no Server service");
			}

			// StopService returns the running dependents it stopped, so they are started again
			// along with the Server service.
			var dependentServices = StopService(service);

			StartService(dependentServices, service);
		}

		protected internal override string GetHelpTopic() {

			return "Repair_Enable_Admin_Share.htm";
		}

		protected internal override string GetTitle() {

			return "Enable Admin Share";
		}
	}
}
