/*
 * Checks write access to the ADMIN$ share of the remote computer by creating a folder there and
 * removing it again.
 */
namespace QuabeNix.RemoteAdminRepair.Engine.RemoteTests {

    using QuabeNix.Foundation;
    using System;

    internal class TestAdminShare : Test {

        public TestAdminShare(TestProcessor processor) : base(processor) {

        }

        protected override void Execute() {

            // A new GUID for the folder name keeps the probe from colliding with any existing
            // folder.
            var path = @"\\{0}\ADMIN$\{1}".FormatWith(Network.MakeUncName(Processor.ComputerName), Guid.NewGuid());

            System.IO.Directory.CreateDirectory(path);
            System.IO.Directory.Delete(path);
        }

        protected internal override string GetHelpTopic() {

            return "Repair_Access_Admin_Share.htm";
        }

        protected internal override string GetTitle() {

            return "Access Admin$ Share";
        }
    }
}
