/*
 * Checks that the caller can open the remote computer's LSA policy with the two requested access
 * rights. It closes the policy again straight away.
 */
namespace QuabeNix.RemoteAdminRepair.Engine.RemoteTests {
    using System;
    using System.ComponentModel;
    using QuabeNix.Foundation;

    internal class TestReadPrivileges : Test {

        public TestReadPrivileges(TestProcessor processor) : base(processor) {

        }

        protected override void Execute() {

            var handle = new IntPtr();
            var attributes = new Win32.LSA_OBJECT_ATTRIBUTES();
            var target = new Win32.LSA_UNICODE_STRING(Processor.ComputerName);
            var result = Win32.LsaOpenPolicy(ref target, ref attributes, 0x00000010 | 0x00000800, ref handle);

            if (result != 0) {

                // LsaOpenPolicy returns an NTSTATUS, which has to be converted before it can back
                // a Win32Exception.
                throw new Win32Exception((int)Win32.LsaNtStatusToWinError(result));
            }

            // Reached only on success, so the handle is closed only when it was opened.
            Win32.LsaClose(handle);
        }

        protected internal override string GetHelpTopic() {

            return "Repair_Read_Privileges.htm";
        }

        protected internal override string GetTitle() {

            return "Read Privileges";
        }
    }
}
