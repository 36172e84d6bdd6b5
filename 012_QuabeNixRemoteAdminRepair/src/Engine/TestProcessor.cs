/*
 * Builds the test list for one target. A null computer name selects the local tests, and any other
 * name selects the remote ones. After the tests have run, GetRepairs collects their proposed
 * repairs, one per repair type.
 */
namespace QuabeNix.RemoteAdminRepair.Engine {
	using QuabeNix.Foundation;
	using QuabeNix.RemoteAdminRepair.Engine.Tests;
	using System.Collections.Generic;
	using System.Linq;
	using System.Security;
	using QuabeNix.RemoteAdminRepair.Engine.RemoteTests;

	internal class TestProcessor : Processor {

		internal string ComputerName { get; private set; }
		internal SecureString Password { get; private set; }
		internal string UserName { get; private set; }

		public TestProcessor(string computerName, string userName, SecureString password) {

			ComputerName = computerName;
			UserName = userName;
			Password = password;

			if (computerName == null) {

                AddItems(
				    new TestFirewall(this),
				    new TestServices(this),
				    new TestSimpleFileSharing(this),
				    new Tests.TestAdminShare(this)
                );
            }
            else {

                AddItems(
				    new TestConnectToIPC(this),
				    new RemoteTests.TestAdminShare(this),
				    new TestCreateService(this),
				    new TestReadPrivileges(this)
                );
			}
		}

		/// <summary>
		/// Returns null when no password was given.
		/// </summary>
		internal string GetPassword() {

			if (Password != null) {

				return Password.ToUnsecureString();
			}

			return null;
		}

		public Repair[] GetRepairs() {

			var result = new List<Repair>();

			foreach (var test in GetTests()) {

				foreach (var repair in test.GetRepairs()) {

					// Duplicates are judged by runtime type, so when two tests propose the same
					// repair class, only the first one found is kept.
					if (result.All(item => item.GetType() != repair.GetType())) {

						result.Add(repair);
					}
				}
			}

			return result.ToArray();
		}

		public Test[] GetTests() {

			return GetItems().Cast<Test>().ToArray();
		}
	}
}
