/*
 * Names the RpcSs service, with a title and help topic, for the shared RepairService logic to act
 * on.
 */
namespace QuabeNix.RemoteAdminRepair.Engine.Repairs {

	internal class RepairRpcService : RepairService {

		protected internal override string GetHelpTopic() {

			return "Repair_Firewall_Remote.htm";
		}

		protected override string GetServiceName() {

			return "RpcSs";
		}

		protected internal override string GetTitle() {

			return "Enable RPC Service";
		}
	}
}
