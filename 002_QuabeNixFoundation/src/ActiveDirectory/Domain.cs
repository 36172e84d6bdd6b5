/*
 * Wraps one Active Directory domain. The constructor resolves the domain, with credentials if a
 * user name is given, and loads its root as an ADObject. It also keeps the name and credentials
 * that every later LDAP bind reuses. Each query turns a GUID into a distinguished-name path
 * through GetPath and opens a fresh DirectoryEntry through GetDirectoryEntry. It then enumerates
 * children, runs a paged search or walks group membership, and wraps each hit through ToADObject.
 * Query errors that Win32.IsWin32ErrorMessage matches against 8240 are rethrown as
 * ADObjectNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Authentication;
using System.Security.Permissions;

using JetBrains.Annotations;

namespace QuabeNix.Foundation.ActiveDirectory
{
	public class Domain
	{
		private readonly string _connectName;
		private readonly SecureString _password;
		private readonly string _userName;

		/// <summary>
		/// Filled on first access to ComputerContainingClasses and reused for the lifetime of the
		/// instance.
		/// </summary>
		private HashSet<string> _computerContainingClasses;

		[UsedImplicitly]
		public Domain()
			: this(null)
		{
		}

		/// <summary>
		/// An empty domainName falls back to CurrentDomainName. Credentials are used only when
		/// userName is non-empty; otherwise the current security context binds.
		/// </summary>
		public Domain(string domainName, string userName = null, SecureString password = null)
		{
			var isAuthenticating = Types.IsNotEmpty(userName);

			if (Types.IsEmpty(domainName))
				domainName = CurrentDomainName;

			var context = isAuthenticating
				? new System.DirectoryServices.ActiveDirectory.DirectoryContext(
					System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain,
					domainName,
					userName,
					Encryption.ToUnsecureString(password))
				: new System.DirectoryServices.ActiveDirectory.DirectoryContext(
					System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain,
					domainName);

			try
			{
				using (var domain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(context))
				using (var entry = domain.GetDirectoryEntry())
				{
					Name = domainName;
					ReadProperties(new ADObject(this, entry));
					_connectName = domainName;
				}
			} catch (AuthenticationException ex)
			{
				// Only authentication failures are wrapped; any other exception from resolving the
				// domain propagates unchanged.
				throw new ADAuthenticationException(ex);
			}

			if (isAuthenticating)
			{
				_userName = userName;
				// The password is copied, so disposing the caller's SecureString does not affect
				// later binds. A null password becomes an empty read-only SecureString, so both
				// fields are set whenever a user name was given.
				_password = password == null ? Encryption.ToSecureString("") : password.Copy();
				_password.MakeReadOnly();
			}
		}

		public ADObject ADObject { get; private set; }

		/// <summary>
		/// Case-insensitive set of schema class names whose objects may directly contain a computer
		/// or a group. It starts from those two classes and follows possible superiors
		/// transitively.
		/// </summary>
		private HashSet<string> ComputerContainingClasses
		{
			[EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
			get
			{
				if (_computerContainingClasses == null)
				{
					_computerContainingClasses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
					GetContainersForClass(_computerContainingClasses, new[] {"computer", "group"});
				}
				return _computerContainingClasses;
			}
		}

		public static string CurrentDomainName
		{
			// USERDNSDOMAIN is tried first. Environment.UserDomainName is used when Types.IfEmpty
			// treats the variable as empty.
			get { return Types.IfEmpty(Environment.GetEnvironmentVariable("USERDNSDOMAIN"), Environment.UserDomainName); }
		}

		[UsedImplicitly]
		public string FullName { get; private set; }

		[UsedImplicitly]
		public Guid Guid { get; private set; }

		/// <summary>
		/// Reset at the start of every GetComputers call and set to true only when the feedback
		/// callback returns false.
		/// </summary>
		public bool LastGetComputersAborted { get; private set; }

		[UsedImplicitly]
		public string Name { get; private set; }

		public string UserName
		{
			get { return _userName; }
		}

		/// <summary>
		/// Lists only the direct children of the parent whose schema class is in
		/// ComputerContainingClasses. Each child entry is disposed after it is checked.
		/// </summary>
		public IEnumerable<ADObject> GetComputerContainers(Guid parentId)
		{
			try
			{
				var adObjects = new List<ADObject>();
				using (var entry = GetDirectoryEntry(GetPath(parentId)))
				{
					foreach (System.DirectoryServices.DirectoryEntry e in entry.Children)
					{
						using (e)
							if (ComputerContainingClasses.Contains(e.SchemaClassName))
							{
								var adObject = ToADObject(e);
								if (adObject != null)
									adObjects.Add(adObject);
							}
					}
				}
				return adObjects.ToArray();
			} catch (Exception ex)
			{
				if (Win32.IsWin32ErrorMessage(ex, 8240L))
					throw new ADObjectNotFoundException(ex);
				throw;
			}
		}

		/// <summary>
		/// If the parent is a group, its members are expanded recursively and both includeChildren
		/// and feedback are ignored. Otherwise a paged search runs over one level or the whole
		/// subtree. After each object is added, feedback receives the running count. If it returns
		/// false at count 50, those 50 objects are returned and LastGetComputersAborted is true.
		/// </summary>
		public IEnumerable<ADObject> GetComputers(Guid parentId, bool includeChildren, GetComputersFeedback feedback = null)
		{
			LastGetComputersAborted = false;
			try
			{
				var adObjects = new List<ADObject>();
				using (var entry = GetDirectoryEntry(GetPath(parentId)))
				{
					if (entry.SchemaClassName == "group")
						return GetGroupComputers(parentId, new HashSet<Guid>());
					using (var searcher = new System.DirectoryServices.DirectorySearcher(entry, "(objectClass=computer)", ADObject.PropertiesToLoad, includeChildren ? System.DirectoryServices.SearchScope.Subtree : System.DirectoryServices.SearchScope.OneLevel))
					{
						// Setting a page size makes the search page through results instead of
						// stopping at the server's size limit.
						searcher.PageSize = 100;
						using (var results = searcher.FindAll())
						foreach (System.DirectoryServices.SearchResult e in results)
						{
							var adObject = ToADObject(e);
							if (adObject != null)
							{
								adObjects.Add(adObject);
								if (feedback != null && !feedback(adObjects.Count))
								{
									LastGetComputersAborted = true;
									break;
								}
							}
						}
					}
				}
				return adObjects.ToArray();
			} catch (Exception ex)
			{
				if (Win32.IsWin32ErrorMessage(ex, 8240L))
					throw new ADObjectNotFoundException(ex);
				throw;
			}
		}

		/// <summary>
		/// Reads the configuration naming context from RootDSE to locate the schema. For each
		/// target class it reads systemPossSuperiors and recurses on each superior not yet in
		/// classNames. That membership check keeps cycles in the superior chain from recursing
		/// forever.
		/// </summary>
		private void GetContainersForClass(HashSet<string> classNames, params string[] targetClassNames)
		{
			using (var rootDse = GetDirectoryEntry("RootDSE"))
			{
				var configurationNamingContext = Types.MakeString(rootDse.Properties["configurationNamingContext"].Value);
				var schemaPath = Formatting.FormatWith("CN=Schema,{0}", configurationNamingContext);
				var schema = GetDirectoryEntry(schemaPath);

				try
				{
					foreach (var targetClassName in targetClassNames)
					{
						using (var searcher = new System.DirectoryServices.DirectorySearcher(schema))
						{
							searcher.SearchScope = System.DirectoryServices.SearchScope.OneLevel;
							searcher.Filter = Formatting.FormatWith("(lDAPDisplayName={0})", targetClassName);
							searcher.PropertiesToLoad.Add("systemPossSuperiors");
							var result = searcher.FindOne();

							foreach (string className in result.Properties["systemPossSuperiors"])
								if (!classNames.Contains(className))
								{
									classNames.Add(className);
									GetContainersForClass(classNames, new[] {className});
								}
						}
					}
				} finally
				{
					if (schema != null)
						schema.Dispose();
				}
			}
		}

		[EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
		internal System.DirectoryServices.DirectoryEntry GetDirectoryEntry(string path)
		{
			var domainPath = Formatting.FormatWith("LDAP://{0}/{1}", _connectName, path);
			if (_userName != null && _password != null)
				return new System.DirectoryServices.DirectoryEntry(domainPath, _userName, Encryption.ToUnsecureString(_password));
			return new System.DirectoryServices.DirectoryEntry(domainPath);
		}

		/// <summary>
		/// openedGroups records each group already expanded, so nested or circular membership
		/// terminates. If A contains B and B contains A, A and B are opened once and A is skipped
		/// the second time. Members that are neither computers nor groups are ignored.
		/// </summary>
		private IEnumerable<ADObject> GetGroupComputers(Guid groupId, HashSet<Guid> openedGroups)
		{
			var adObjects = new List<ADObject>();
			if (!openedGroups.Contains(groupId))
			{
				openedGroups.Add(groupId);
				using (var entry = GetDirectoryEntry(GetPath(groupId)))
				{
					foreach (string computerPath in entry.Properties["member"])
					{
						var computerEntry = GetDirectoryEntry(computerPath);
						using (computerEntry)
						{
							if (computerEntry.SchemaClassName == "computer")
							{
								var adObject = ToADObject(computerEntry);
								if (adObject != null)
									adObjects.Add(adObject);
							} else
										if (computerEntry.SchemaClassName == "group")
								adObjects.AddRange(GetGroupComputers(computerEntry.Guid, openedGroups));
						}
					}
				}
			}
			return adObjects.ToArray();
		}

		public IEnumerable<ADObject> GetGroups(Guid parentId)
		{
			try
			{
				var adObjects = new List<ADObject>();
				using (var entry = GetDirectoryEntry(GetPath(parentId)))
				using (var searcher = new System.DirectoryServices.DirectorySearcher(entry, "(objectClass=group)", ADObject.PropertiesToLoad, System.DirectoryServices.SearchScope.OneLevel))
				{
					searcher.PageSize = 100;
					using (var results = searcher.FindAll())
					foreach (System.DirectoryServices.SearchResult e in results)
					{
						var adObject = ToADObject(e);
						if (adObject != null)
							adObjects.Add(adObject);
					}
				}
				return adObjects;
			} catch (Exception ex)
			{
				if (Win32.IsWin32ErrorMessage(ex, 8240L))
					throw new ADObjectNotFoundException(ex);
				throw;
			}
		}

		public ADObject GetObject(Guid guid)
		{
			try
			{
				using (var entry = GetDirectoryEntry(GetPath(guid)))
				{
					return ToADObject(entry);
				}
			} catch (Exception ex)
			{
				if (Win32.IsWin32ErrorMessage(ex, 8240L))
					throw new ADObjectNotFoundException(ex);
				throw;
			}
		}

		private string GetPath(Guid id)
		{
			// Binds through the <GUID=...> form to read the object's distinguished name.
			var entry = GetDirectoryEntry(Formatting.FormatWith("<GUID={0}>", id));
			using (entry)
				return entry.Properties.Contains("distinguishedName") ? ((string) entry.Properties["distinguishedName"].Value).Replace("/", "\\/") : "";
		}

		private void ReadProperties(ADObject adObject)
		{
			// Called from the constructor to cache the root object's full name and GUID on this
			// domain.
			ADObject = adObject;
			FullName = adObject.FullName;
			Guid = adObject.Guid;
		}

		private ADObject ToADObject(System.DirectoryServices.DirectoryEntry entry)
		{
			// Entries lacking distinguishedName map to null, and every caller skips null results.
			return entry.Properties.Contains("distinguishedName") ? new ADObject(this, entry) : null;
		}

		private ADObject ToADObject(System.DirectoryServices.SearchResult entry)
		{
			return entry.Properties.Contains("distinguishedName") ? new ADObject(this, entry) : null;
		}

		/// <summary>
		/// Receives the number of computers collected so far. Returning false stops GetComputers
		/// early.
		/// </summary>
		public delegate bool GetComputersFeedback(int count);
	}
}
