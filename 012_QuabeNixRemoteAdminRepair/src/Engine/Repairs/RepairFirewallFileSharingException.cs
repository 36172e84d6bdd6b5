/*
 * Turns on the file sharing entry of the current Windows Firewall profile. TestFirewall queues
 * this repair when the firewall is on but that entry is disabled.
 */
namespace QuabeNix.RemoteAdminRepair.Engine.Repairs {

	using QuabeNix.Foundation;
	using System;
	using System.Globalization;
	using System.Reflection;

	internal class RepairFirewallFileSharingException : Repair {

		protected override void Execute() {

			// The firewall manager is created from its ProgID, and every member is reached by
			// reflection. Each call walks one level: manager, local policy, current profile,
			// services, entry.
			var type = Type.GetTypeFromProgID("HNetCfg.FwMgr");
			var firewallManager = Activator.CreateInstance(type);

			var localPolicy = type.InvokeMember("LocalPolicy", BindingFlags.GetProperty, null, firewallManager, new object[0], CultureInfo.CurrentCulture);
			var currentProfile = localPolicy.GetType().InvokeMember("CurrentProfile", BindingFlags.GetProperty, null, localPolicy, new object[0], CultureInfo.CurrentCulture);
			var services = currentProfile.GetType().InvokeMember("Services", BindingFlags.GetProperty, null, currentProfile, new object[0], CultureInfo.CurrentCulture);
			// Item is invoked as a method with argument 0; the entry it returns is the one this
			// code treats as file sharing.
			var fileSharing = services.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, services, new object[] { 0 }, CultureInfo.CurrentCulture);
			var fileSharingEnabled = fileSharing.GetType().InvokeMember("Enabled", BindingFlags.GetProperty, null, fileSharing, new object[0], CultureInfo.CurrentCulture).MakeBool();

			// Enabled is written only when it reads false, so an entry that is already enabled is
			// left untouched.
			if (!fileSharingEnabled) {

				fileSharing.GetType().InvokeMember("Enabled", BindingFlags.SetProperty, null, fileSharing, new object[] { true }, CultureInfo.CurrentCulture);
			}
		}

		protected internal override string GetHelpTopic() {

			return "Repair_Firewall_File_Sharing.htm";
		}

		protected internal override string GetTitle() {

			return "Firewall Exception - File Sharing";
		}
	}
}
