/*
 * Proposes disabling simple file sharing when the ForceGuest value under the Lsa key is exactly 1.
 */
namespace QuabeNix.RemoteAdminRepair.Engine.Tests {
	using QuabeNix.Foundation;
    using QuabeNix.RemoteAdminRepair.Engine.Repairs;
    using Microsoft.Win32;

	internal class TestSimpleFileSharing : Test {

		public TestSimpleFileSharing(TestProcessor processor) : base(processor) {

		}

		protected override void Execute() {

            // Uses the same key, value and -1 default as the repair, so the test and the repair
            // agree on which state needs fixing.
            if (Registry.GetValue(RepairDisableSimpleFileSharing.RegistryKey, RepairDisableSimpleFileSharing.RegistryValue, -1).MakeInt() == 1) {

                AddRepair(new RepairDisableSimpleFileSharing());
			}
		}

		protected internal override string GetHelpTopic() {

			return null;
		}

		protected internal override string GetTitle() {

			return "Simple File Sharing";
		}
	}
}
