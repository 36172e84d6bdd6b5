/*
 * Turns simple file sharing off by setting the ForceGuest value under the Lsa key to 0. The key
 * and value names are shared with TestSimpleFileSharing.
 */
namespace QuabeNix.RemoteAdminRepair.Engine.Repairs {

	using QuabeNix.Foundation;
	using Microsoft.Win32;

	internal class RepairDisableSimpleFileSharing : Repair {

		internal const string RegistryKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Lsa";
		internal const string RegistryValue = "ForceGuest";

		protected override void Execute() {

			// A missing value reads as -1, so only an explicit 1 is rewritten and every other
			// state is left alone.
			if (Registry.GetValue(RegistryKey, RegistryValue, -1).MakeInt() == 1) {

				Registry.SetValue(RegistryKey, RegistryValue, 0);
			}
		}

		protected internal override string GetHelpTopic() {

			return "Repair_Disable_Simple_File_Sharing.htm";
		}

		protected internal override string GetTitle() {

			return "Disable Simple File Sharing";
		}
	}
}
