/*
 * Checks the current Windows Firewall profile through late-bound COM calls. It queues
 * RepairFirewallFileSharingException when the firewall is on but its file sharing entry is
 * disabled. It walks the same manager, policy, profile and services chain as that repair, so both
 * read the same entry.
 */
namespace QuabeNix.RemoteAdminRepair.Engine.Tests {

	using QuabeNix.Foundation;
	using QuabeNix.RemoteAdminRepair.Engine.Repairs;
	using System;
	using System.Globalization;
	using System.Reflection;

	internal class TestFirewall : Test {

		public TestFirewall(TestProcessor processor)
			: base(processor) {

		}

		protected override void Execute() {

			var type = Type.GetTypeFromProgID("HNetCfg.FwMgr");
			var firewallManager = Activator.CreateInstance(type);

			var localPolicy = type.InvokeMember("LocalPolicy", BindingFlags.GetProperty, null, firewallManager, new object[0], CultureInfo.CurrentCulture);
			var currentProfile = localPolicy.GetType().InvokeMember("CurrentProfile", BindingFlags.GetProperty, null, localPolicy, new object[0], CultureInfo.CurrentCulture);
			var firewallEnabled = currentProfile.GetType().InvokeMember("FirewallEnabled", BindingFlags.GetProperty, null, currentProfile, new object[0], CultureInfo.CurrentCulture).MakeBool();

			// With the firewall off, nothing is blocked, so no exception needs repairing and the
			// services are never read.
			if (!firewallEnabled) {

				return;
			}

			var services = currentProfile.GetType().InvokeMember("Services", BindingFlags.GetProperty, null, currentProfile, new object[0], CultureInfo.CurrentCulture);
			// Item with argument 0 returns the entry that the repair later enables. Both classes
			// must pass the same argument for the test and the fix to agree.
			var fileSharing = services.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, services, new object[] { 0 }, CultureInfo.CurrentCulture);
			var fileSharingEnabled = fileSharing.GetType().InvokeMember("Enabled", BindingFlags.GetProperty, null, fileSharing, new object[0], CultureInfo.CurrentCulture).MakeBool();

			if (!fileSharingEnabled) {

				AddRepair(new RepairFirewallFileSharingException());
			}
		}

		protected internal override string GetHelpTopic() {

			return null;
		}

		protected internal override string GetTitle() {

			return "Firewall Exceptions";
		}
	}
}
