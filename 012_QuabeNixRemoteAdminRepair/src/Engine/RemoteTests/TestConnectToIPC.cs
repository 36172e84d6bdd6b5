/*
 * Checks that the remote computer's IPC$ share can be reached by opening a temporary connection to
 * it with the processor's user name and password. Cleanup drops that connection again afterwards.
 */
namespace QuabeNix.RemoteAdminRepair.Engine.RemoteTests {

    using QuabeNix.Foundation;
    using System.ComponentModel;

    internal class TestConnectToIPC : Test {

        public TestConnectToIPC(TestProcessor processor) : base(processor) {

        }

        protected internal override void Cleanup() {

            // Passing true forces the connection closed even if it is still in use, so the test
            // leaves no session open.
            Win32.WNetCancelConnection(@"\\{0}\IPC$".FormatWith(Network.MakeUncName(Processor.ComputerName)), true);
        }

        protected override void Execute() {

            var resource = new Win32.NetResource {

                ResourceType = Win32.ResourceType.Any,
                LocalName = null,
                RemoteName = @"\\{0}\ipc$".FormatWith(Network.MakeUncName(Processor.ComputerName)),
            };

            var result = Win32.WNetAddConnection2(resource, Processor.GetPassword(), Processor.UserName, Win32.CONNECT_TEMPORARY);

            // A nonzero result is a Windows error code; Win32Exception carries it out of Execute
            // with its system message.
            if (result != 0) {

                throw new Win32Exception(result);
            }
        }

        protected internal override string GetHelpTopic() {

            return "Repair_Connect_to_IPC_Share.htm";
        }

        protected internal override string GetTitle() {

            return "Connect to IPC$ Share";
        }
    }
}
