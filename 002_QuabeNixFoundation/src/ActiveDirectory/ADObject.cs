/*
 * Wraps one Active Directory object as a snapshot built from either a DirectoryEntry or a
 * SearchResult, copying its GUID, short name, distinguished name, disabled flag, host name,
 * description and class. Both constructors reduce the distinguished name to a slash-separated Path
 * with FlattenPath and then raise the static ObjectCreated event. The static helpers split
 * distinguished names on unescaped commas, either keeping the non-domain parts as a path or
 * joining the domain parts with dots. The parent GUID is looked up lazily on first access and
 * cached, and Clone copies the loaded fields into a new instance.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.DirectoryServices;
using System.Linq;
using System.Text.RegularExpressions;

namespace QuabeNix.Foundation.ActiveDirectory
{
    public class ADObject : ICloneable
    {
        /// <summary>
        /// Names every attribute the SearchResult constructor reads, so a search that loads this
        /// list supplies all of them.
        /// </summary>
        [NotNull]
        public static string[] PropertiesToLoad
        {
            get { return _propertiesToLoad; }
        }

        [NotNull] private static readonly string[] _propertiesToLoad = {
                                                                           "distinguishedName",
                                                                           "userAccountControl",
                                                                           "dnsHostName",
                                                                           "description",
                                                                           "objectGuid",
                                                                           "objectClass",
                                                                           "name",
                                                                       };

        /// <summary>
        /// Holds the parent GUID once ParentGuid has looked it up; null means it has not been
        /// looked up yet.
        /// </summary>
        [CanBeNull]
        private Guid? _parentGuid;

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        internal ADObject(Domain domain, DirectoryEntry entry)
        {
            Guid = entry.Guid;
            Name = entry.Name;
            // The lazy match splits at the first '=' only, so "CN=PC1" gives "PC1" and "OU=a=b"
            // gives "a=b"; a name without '=' is kept as is.
            var m = Regex.Match(Name, @".+?=(.+)");
            if (m.Success)
                Name = m.Groups[1].Value;
            DistinguishedName = Types.MakeString(entry.Properties["distinguishedName"].Value);
            Domain = domain;
            Path = FlattenPath(DistinguishedName);

            if (entry.Properties.Contains("userAccountControl"))
            {
                int uac = Types.MakeInt(entry.Properties["userAccountControl"].Value);
                // Bit 2 of userAccountControl is the account-disabled flag, e.g. 514 = 512 + 2
                // gives Disabled = true while 512 leaves it false.
                if ((uac & 2) == 2)
                    Disabled = true;
            }
            if (entry.Properties.Contains("dnsHostName"))
                DnsHostName = Types.MakeString(entry.Properties["dnsHostName"].Value);
            if (entry.Properties.Contains("description"))
                Description = Types.MakeString(entry.Properties["description"].Value);

            ClassName = entry.SchemaClassName;

            OnObjectCreated(new ADObjectCreatedEventArgs(this));
        }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        internal ADObject(Domain domain, SearchResult entry)
        {
            // Each attribute is multi-valued in a SearchResult, so only the first value of the
            // expected type is used; a missing value gives FirstOrDefault's default to the Types
            // helper.
            Guid = Types.MakeGuid(entry.Properties["objectguid"].OfType<Byte[]>().FirstOrDefault());
            Name = Types.MakeString(entry.Properties["name"].OfType<String>().FirstOrDefault());
            var m = Regex.Match(Name, @".+?=(.+)");
            if (m.Success)
                Name = m.Groups[1].Value;
            DistinguishedName = Types.MakeString(entry.Properties["distinguishedName"].OfType<String>().FirstOrDefault());
            Domain = domain;
            Path = FlattenPath(DistinguishedName);

            if (entry.Properties.Contains("userAccountControl"))
            {
                int uac = Types.MakeInt(entry.Properties["userAccountControl"].OfType<int>().FirstOrDefault());
                if ((uac & 2) == 2)
                    Disabled = true;
            }
            if (entry.Properties.Contains("dnsHostName"))
                DnsHostName = Types.MakeString(entry.Properties["dnsHostName"].OfType<String>().FirstOrDefault());
            if (entry.Properties.Contains("description"))
                Description = Types.MakeString(entry.Properties["description"].OfType<String>().FirstOrDefault());

            // objectClass runs from the most general class to the most specific, e.g. top, person,
            // user, computer, so the last value is the concrete class.
            ClassName = Types.MakeString(entry.Properties["objectclass"].OfType<String>().LastOrDefault());

            OnObjectCreated(new ADObjectCreatedEventArgs(this));
        }

        public class ADObjectCreatedEventArgs : EventArgs
        {
            public ADObjectCreatedEventArgs(ADObject adObject)
            {
                ADObject = adObject;
            }

            [PublicAPI]
            public ADObject ADObject { get; private set; }
        }

        [JetBrains.Annotations.PublicAPI]
        public static event EventHandler<ADObject.ADObjectCreatedEventArgs> ObjectCreated;

        /// <summary>
        /// Copying the delegate to a local keeps the null check and the call on the same handler
        /// list if a subscriber detaches in between; sender is null because the event is static.
        /// </summary>
        private static void OnObjectCreated(ADObjectCreatedEventArgs e)
        {
            var objectCreated = ObjectCreated;
            if (objectCreated != null)
                objectCreated(null, e);
        }

        [NotNull]
        [PublicAPI]
        private static IEnumerable<string> ParseDn([CanBeNull] string dn)
        {
            dn = StripHostFromPath(dn);

            var path = new List<string>();
            var buf = "";
            var inEscape = false;

            foreach (var c in dn)
            {
                // A backslash makes the next character literal, so "CN=a\,b" stays one component
                // "CN=a,b" and the backslash itself is dropped.
                if (inEscape)
                {
                    buf += c;
                    inEscape = false;
                    continue;
                }

                if (c == '\\')
                {
                    inEscape = true;
                    continue;
                }

                if (c == ',')
                {
                    path.Add(buf);
                    buf = "";
                    continue;
                }

                buf += c;
            }
            // Adds the text after the last comma, which no comma has flushed.
            path.Add(buf);
            path.Reverse();

            return path;
        }

        private static string StripHostFromPath([JetBrains.Annotations.NotNull] string dn)
        {
            var path = dn;
            var m = Regex.Match(dn, @"ldap://(?:.+?(?<!\\)/)?(.+)", RegexOptions.IgnoreCase);
            if (m.Success)
                path = m.Groups[1].Value;

            return path;
        }

        [CanBeNull]
        [JetBrains.Annotations.PublicAPI]
        public static string FlattenPath([JetBrains.Annotations.NotNull] string path)
        {
            var pathList = new List<string>();
            var buf = "";
            var inEscape = false;

            foreach (var c in path)
            {
                if (inEscape)
                {
                    buf += c;
                    inEscape = false;
                    continue;
                }

                if (c == '\\')
                {
                    inEscape = true;
                    continue;
                }

                if (c == ',')
                {
                    pathList.Add(buf);
                    buf = "";
                    continue;
                }

                buf += c;
            }
            pathList.Add(buf);
            pathList.Reverse();

            var flat = "";
            foreach (var entry in pathList)
            {
                var e = entry;
                // Domain components are skipped here; GetDomainName turns them into the domain
                // name instead.
                if (e.StartsWith("dc=", StringComparison.CurrentCultureIgnoreCase))
                    continue;
                if (flat != "")
                    flat += '/';
                var idx = e.IndexOf("=");
                if (idx > -1)
                    e = e.Substring(idx + 1);

                // The split removed escape backslashes, so a backslash that remains is a literal
                // one and is doubled to keep it marked in the result.
                e = e.Replace("\\", "\\\\");
                flat += e;
            }

            return flat;
        }

        /// <summary>
        /// Joins the dc= components in DN order with dots, e.g. "CN=PC1,DC=corp,DC=local" gives
        /// "corp.local"; the list is not reversed, because DNs already name domains most specific
        /// first.
        /// </summary>
        public static string GetDomainName([JetBrains.Annotations.NotNull] string dn)
        {
            var pathList = new List<string>();
            var buf = "";
            var inEscape = false;

            foreach (var c in dn)
            {
                if (inEscape)
                {
                    buf += c;
                    inEscape = false;
                    continue;
                }

                if (c == '\\')
                {
                    inEscape = true;
                    continue;
                }

                if (c == ',')
                {
                    pathList.Add(buf);
                    buf = "";
                    continue;
                }

                buf += c;
            }
            pathList.Add(buf);

            var domainName = "";
            foreach (var entry in pathList)
            {
                var e = entry;
                if (!e.StartsWith("dc=", StringComparison.CurrentCultureIgnoreCase))
                    continue;
                if (domainName != "")
                    domainName += '.';
                var idx = e.IndexOf("=");
                if (idx > -1)
                    e = e.Substring(idx + 1);

                // Doubles literal backslashes and escapes '/' as "\/" so the name cannot be read
                // as containing a path separator.
                e = e.Replace("\\", "\\\\").Replace("/", "\\/");
                domainName += e;
            }

            return domainName;
        }

        public Guid ParentGuid
        {
            // The first access binds the object's entry through Domain and reads its parent, and
            // the result is cached; on any failure the warning is logged and Guid.Empty is cached,
            // so the lookup is not repeated.
            get
            {
                if (_parentGuid != null)
                    return _parentGuid.Value;

                // The using block disposes the entry after the lookup whether it succeeded or
                // failed.
                using (var entry = Domain.GetDirectoryEntry(DistinguishedName))
                {
                    try
                    {
                        _parentGuid = entry.Parent.Guid;
                    }
                    catch (Exception ex)
                    {
                        Log.Current.Warning(ex);
                        _parentGuid = Guid.Empty;
                    }

                    return _parentGuid.Value;
                }
            }
        }

        #region Public Properties
        [NotNull]
        [JetBrains.Annotations.PublicAPI]
        public string ClassName { get; private set; }
        [NotNull]
        [JetBrains.Annotations.PublicAPI]
        public string Description { get; private set; }
        [JetBrains.Annotations.PublicAPI]
        public bool Disabled { get; private set; }
        [NotNull]
        [JetBrains.Annotations.PublicAPI]
        public string DistinguishedName { get; private set; }
        [CanBeNull]
        public string DnsHostName { get; private set; }
        [NotNull]
        [JetBrains.Annotations.PublicAPI]
        public Domain Domain { get; private set; }
        [NotNull]
        public string FullName
        {
            // Prefixes the domain name to Path, e.g. Path "Labs/PC1" gives
            // "<Domain.Name>/Labs/PC1"; an empty Path gives the domain name alone.
            get
            {
                if (Types.IsEmpty(Path))
                    return Domain.Name;
                return "{0}/{1}".FormatWith(Domain.Name, Path);
            }
        }
        public Guid Guid { get; private set; }
        [NotNull]
        public string Name { get; private set; }
        [NotNull]
        [JetBrains.Annotations.PublicAPI]
        public string Path { get; private set; }
        #endregion

        #region ICloneable Members
        [JetBrains.Annotations.NotNull]
        Object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Copies the field values; the copy starts with no cached parent GUID and raises no
        /// ObjectCreated event.
        /// </summary>
        private ADObject(ADObject source)
        {
            Guid = source.Guid;
            Name = source.Name;
            DistinguishedName = source.DistinguishedName;
            Description = source.Description;
            Disabled = source.Disabled;
            DnsHostName = source.DnsHostName;
            Domain = source.Domain;
            Path = source.Path;
            ClassName = source.ClassName;
        }

        [JetBrains.Annotations.NotNull]
        [JetBrains.Annotations.PublicAPI]
        public ADObject Clone()
        {
            return new ADObject(this);
        }
        #endregion
    }
}
