/*
 * Names the LanmanServer service for the RepairService logic; TestAdminShare queues it when share
 * enumeration reports the server not started.
 */
namespace QuabeNix.RemoteAdminRepair.Engine.Repairs {

	internal class RepairServerService : RepairService {

		protected internal override string GetHelpTopic() {

			return "Repair_Enable_Server_Service.htm";
		}

		protected override string GetServiceName() {

			return "LanmanServer";
		}

		protected internal override string GetTitle() {

			return "Enable Server Service";
		}
	}
}
