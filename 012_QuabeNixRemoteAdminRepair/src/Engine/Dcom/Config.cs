/*
 * Reads and changes the machine-wide DCOM switch and the DCOM access and launch lists under
 * HKLM\SOFTWARE\Microsoft\Ole. The Enabled property goes through the COM+ admin catalog.
 * GetPermissions and SetPermission work on the raw security descriptor held in the registry value
 * named by the PermissionSet. Both turn those bytes into a RawSecurityDescriptor with
 * ParseSecurityDescriptor. SetPermission then writes the rebuilt descriptor back to the same
 * value.
 */
namespace QuabeNix.RemoteAdminRepair.Engine.Dcom {

	using QuabeNix.Foundation;
	using COMAdmin;
	using Microsoft.Win32;
	using System;
	using System.Collections.Generic;
	using System.Security.AccessControl;
	using System.Security.Principal;

	internal static class Config {

		/// <summary>
		/// Each get or set connects to a new catalog. It uses only the first item of the
		/// LocalComputer collection. The setter commits only through SaveChanges.
		/// </summary>
		public static bool Enabled {

			get {

				var catalogCollection = GetLocalComputerCatalog();
				var item = catalogCollection[0] as COMAdminCatalogObject;

				return item.Value["DCOMEnabled"].MakeBool();
			}
			set {

				var catalogCollection = GetLocalComputerCatalog();
				var item = catalogCollection[0] as COMAdminCatalogObject;

				item.Value["DCOMEnabled"] = value;

				catalogCollection.SaveChanges();
			}
		}

		private static COMAdminCatalogCollection GetLocalComputerCatalog() {

			var catalog = new COMAdminCatalogClass();
			var collection = catalog.Connect(null) as COMAdminCatalogCollection;
			var result = collection.GetCollection("LocalComputer", collection.Name) as COMAdminCatalogCollection;

			result.Populate();

			return result;
		}

		/// <summary>
		/// Returns null when the registry value is absent, and an empty map when no ACE matches any
		/// limit. For each limit it walks the ACEs from last to first. So for a given SID and
		/// limit, the call for the earliest matching ACE in the list comes last.
		/// </summary>
		public static IDictionary<string, Permissions> GetPermissions(PermissionSet set) {

			var result = new Dictionary<string, Permissions>();

			var data = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Ole", set.ToString(), null) as byte[];

			if (data == null) {

				return null;
			}

			var descriptor = ParseSecurityDescriptor(data);
			var limits = new[] { Limit.Local, Limit.Remote, Limit.LocalActivation, Limit.RemoteActivation };

			foreach (var limit in limits) {

				for (var index = descriptor.DiscretionaryAcl.Count - 1; index >= 0; index--) {

					var ace = descriptor.DiscretionaryAcl[index] as CommonAce;

					// An ACE counts for a limit only when its mask holds every bit of that limit.
					if ((ace.AccessMask & (int)limit) != (int)limit) {

						continue;
					}

					var sid = ace.SecurityIdentifier.ToString();

					if (!result.ContainsKey(sid)) {

						result[sid] = new Permissions();
					}

					result[sid].SetPermission(limit, ace.AceType == AceType.AccessAllowed);
				}
			}

			return result;
		}

		private static RawSecurityDescriptor ParseSecurityDescriptor(byte[] rawAcl) {

			try {

				return new RawSecurityDescriptor(rawAcl, 0);
			}
			catch {

				throw new InvalidOperationException("Failed to parse ACL from registry.");
			}
		}

		/// <summary>
		/// First strips the limit from every ACE of the account, both allowed and denied. A true
		/// value then grants it again. False and null both leave the limit simply removed, and no
		/// deny entry is added.
		/// </summary>
		public static void SetPermission(PermissionSet set, string sid, Limit limit, bool? value) {

			var data = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Ole", set.ToString(), null) as byte[];
			var descriptor = ParseSecurityDescriptor(data);
			var account = new SecurityIdentifier(sid);

			for (var index = descriptor.DiscretionaryAcl.Count - 1; index >= 0; index--) {

				var ace = descriptor.DiscretionaryAcl[index] as CommonAce;

				if (ace.SecurityIdentifier != account) {

					continue;
				}

				// An ACE whose mask is exactly the limit plus the lowest bit is dropped entirely.
				// Any other ACE of the account only loses the limit's bits.
				if (ace.AccessMask == ((int)limit | 1)) {

					descriptor.DiscretionaryAcl.RemoveAce(index);
				}
				else {

					ace.AccessMask &= ~(int)limit;
				}
			}

			if (value != null && value.Value) {

				var exists = false;

				// Grants by adding to the account's first allow ACE, if there is one. Otherwise a
				// new allow ACE is appended with the same mask shape that the removal step
				// recognises.
				foreach (CommonAce ace in descriptor.DiscretionaryAcl) {

					if (ace.SecurityIdentifier != account || ace.AceType != AceType.AccessAllowed) {

						continue;
					}

					ace.AccessMask |= (int)limit;
					exists = true;

					break;
				}

				if (!exists) {

					var qualifier = AceQualifier.AccessAllowed;
					var permissions = new CommonAce(AceFlags.None, qualifier, (int)limit | 1, account, false, null);

					descriptor.DiscretionaryAcl.InsertAce(descriptor.DiscretionaryAcl.Count, permissions);
				}
			}

			// Rebuilds the list with every deny ACE ahead of every allow ACE, keeping their
			// relative order within each group. ACEs of any other type are not copied.
			var fixedAcl = new RawAcl(descriptor.DiscretionaryAcl.Revision, descriptor.DiscretionaryAcl.Count);

			foreach (CommonAce ace in descriptor.DiscretionaryAcl) {

				if (ace.AceType == AceType.AccessDenied) {

					fixedAcl.InsertAce(fixedAcl.Count, ace);
				}
			}

			foreach (CommonAce ace in descriptor.DiscretionaryAcl) {

				if (ace.AceType == AceType.AccessAllowed) {

					fixedAcl.InsertAce(fixedAcl.Count, ace);
				}
			}

			descriptor.DiscretionaryAcl = fixedAcl;

			var updated = new byte[descriptor.BinaryLength];

			descriptor.GetBinaryForm(updated, 0);

			Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Ole", set.ToString(), updated);
		}
	}
}
