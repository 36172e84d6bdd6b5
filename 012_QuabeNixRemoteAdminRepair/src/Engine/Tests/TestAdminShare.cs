/*
 * Enumerates the computer's shares and queues a repair from the outcome. A "server not started"
 * status queues the server service repair. A share list without ADMIN$ queues the admin share
 * repair, and any other error throws.
 */
namespace QuabeNix.RemoteAdminRepair.Engine.Tests {
	using QuabeNix.RemoteAdminRepair.Engine.Repairs;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Runtime.InteropServices;

	internal class TestAdminShare : Test {

		private const int NERR_Success = 0;
		private const int ERROR_MORE_DATA = 234;
		private const int NERR_ServerNotStarted = 2114;

		public TestAdminShare(TestProcessor processor)
			: base(processor) {

		}

		protected override void Execute() {

			var names = GetShareNames();

			// Null comes only from NERR_ServerNotStarted; a set, even an empty one, means
			// enumeration worked.
			if (names == null) {

				AddRepair(new RepairServerService());

				return;
			}

			if (!names.Contains("ADMIN$")) {

				AddRepair(new RepairEnableAdminShare());
			}
		}

		protected internal override string GetHelpTopic() {

			return null;
		}

		private static HashSet<string> GetShareNames() {

			// The comparison ignores case, so a share listed as "admin$" still satisfies the
			// ADMIN$ check.
			var result = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
			var resumeHandle = 0;
			var entriesRead = 0;
			var totalEntries = 0;
			var buffer = IntPtr.Zero;
			// Level 0 with a maximum length of -1 asks for every entry at once. ERROR_MORE_DATA is
			// still accepted, and only the entriesRead entries are used.
			var status = QuabeNix.Foundation.Win32.NetShareEnum(null, 0, ref buffer, -1, ref entriesRead, ref totalEntries, ref resumeHandle);

			if (status == NERR_ServerNotStarted) {

				return null;
			}

			switch (status) {

				case ERROR_MORE_DATA:
				case NERR_Success:

					for (var i = 0; i < entriesRead; i++) {

						// Each level-0 record holds one string pointer, so the stride is the
						// pointer size. On 64-bit, entry 2 is at buffer + 16.
						var item = new IntPtr(buffer.ToInt64() + Marshal.SizeOf(buffer) * i);
						var ptr = Marshal.ReadIntPtr(item);
						var name = Marshal.PtrToStringUni(ptr);

						result.Add(name);
					}

					QuabeNix.Foundation.Win32.NetApiBufferFree(buffer);

					return result;
			}

			throw new Win32Exception(status);
		}

		protected internal override string GetTitle() {

			return "Admin Share Enabled";
		}
	}
}
