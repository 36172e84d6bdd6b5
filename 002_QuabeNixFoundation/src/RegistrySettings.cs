using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security.Permissions;
using Microsoft.Win32;
using IO = System.IO;

namespace QuabeNix.Foundation
{
    /// <summary>Handles registry operations</summary>
    public class RegistrySettings
    {
        
        private const string DefaultSecureKey = "SECURE_KEY_PLACEHOLDER";
        private readonly string _root;
        private bool _isWritable;
        private RegistryKey _rootKey;
        
        /// <summary>Initializes the type</summary>
        /// <param name="isUser"> </param>
        /// <param name="path"> </param>
        public RegistrySettings(bool isUser, params string[] path)
        {
            IsUser = isUser;
            // Secure strings default to the same scope as the hive chosen here.
            EncryptAsUser = isUser;
            
            // With no usable path segment the instance has no root: reads return defaults or empty
            // results and writes are dropped.
            if(Types.IsEmpty(path) || path.All(item => Types.IsEmpty(item)))
            {
                _root = null;
                _rootKey = null;
            }
            else
            {
                _root = Types.JoinWith(path, @"\");
                _rootKey = IsUser ? Registry.CurrentUser : Registry.LocalMachine;
                // OpenSubKey opens read-only and returns null when the key is absent, so reads
                // then give defaults and OpenWritable later swaps in a writable handle.
                _rootKey = _rootKey.OpenSubKey(_root);
            }
        }
        
        /// <summary>Uses user encryption keys for encrypting secure strings when true</summary>
        public bool EncryptAsUser { get; set; }

        private bool IsUser { get; set; }

        /// <summary>Gets the full root path for the registry node being accessed</summary>
        public string Path { get { return _root; } }
        
        /// <summary>Opens the parent node</summary>
        public RegistrySettings OpenParent()
        {
            return new RegistrySettings(IsUser, FileSystem.TryGetDirectoryName(Path));
        }
        
        /// <summary>Opens a child node with the specified name</summary>
        /// <param name="name"> </param>
        public RegistrySettings OpenChild(string name)
        {
            return new RegistrySettings(IsUser, Path, name);
        }
        
        /// <summary>Deletes a child key/node by name</summary>
        /// <param name="name"> </param>
        public void DeleteKeyTree(string name)
        {
            try
            {
                OpenWritable();
                // Failures, including a missing subkey or no root key, are ignored.
                _rootKey.DeleteSubKeyTree(name);
            }
            catch(Exception)
            {
            }
        }
        
        /// <summary>Deletes a value within a key/node by name</summary>
        /// <param name="name"> </param>
        public void DeleteValue(string name)
        {
            try
            {
                OpenWritable();
                _rootKey.DeleteValue(name);
            }
            catch(Exception)
            {
            }
        }

        /// <summary>Gets the custom secured encryption key</summary>
        protected virtual string GetSecureKey()
        {
            // Subclasses override this to supply their own key; changing the returned key leaves
            // earlier secure values unreadable, and they then read as empty.
            return DefaultSecureKey;
        }

        /// <summary>Gets child value names that exist under the current key</summary>
        public IEnumerable<string> GetValueNames()
        {
            if(_rootKey == null)
            {
                return new string[0];
            }
            else
            {
                return _rootKey.GetValueNames();
            }
        }
        
        /// <summary>Locks down the security access for this registry node/branch to only the specified identities</summary>
        /// <param name="sids"> </param>
        public void LockDown(params SecurityIdentifier[] sids)
        {
            // the key, created when missing, opened with the right to change its access rules
            OpenWritable();
            // A second handle is opened because ChangePermissions is needed to save the ACL;
            // OpenWritable only makes sure the key exists.
            RegistryKey key = (IsUser ? Registry.CurrentUser : Registry.LocalMachine).OpenSubKey(_root, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.ReadKey | RegistryRights.ChangePermissions);
            RegistrySecurity sec = key.GetAccessControl();

            // stop inheriting rules
            sec.SetAccessRuleProtection(true, false);

            // remove all access rules for all users
            foreach(RegistryAccessRule rule in sec.GetAccessRules(true, false, typeof(SecurityIdentifier)).Cast<RegistryAccessRule>().ToArray())
            {
                // The rules are copied with ToArray first because removing them while enumerating
                // would change the collection being walked.
                sec.RemoveAccessRuleAll(rule);
            }


            // add custom sids
            foreach(SecurityIdentifier sid in sids)
            {
                // The inherit flags pass each grant down to subkeys. With no sids, the saved ACL
                // holds no allow rules, since every explicit rule was removed and inheritance is
                // cut.
                sec.AddAccessRule(new RegistryAccessRule(sid, RegistryRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
            }

            
            // save custom ACL
            key.SetAccessControl(sec);
            key.Close();
        }
        
        private void OpenWritable()
        {
            // The flag makes CreateSubKey run once per instance; with no root, _rootKey stays
            // null.
            if(!_isWritable && _root != null)
            {
                _rootKey = IsUser ? Registry.CurrentUser : Registry.LocalMachine;
                _rootKey = _rootKey.CreateSubKey(_root);
                _isWritable = true;
            }
        }

        #region Read methods
        /// <summary>Reads a byte array/binary value by name. Returns null if not found.</summary>
        /// <param name="name"> </param>
        public byte[] ReadBinary(string name)
        {
            object result = ReadObject(name, null);
            if(result is byte[])
            {
                return (byte[])result;
            }
            else
            {
                return null;
            }
        }
        
        /// <summary>Reads a boolean value from a T|F dword value by name. Returns the default value if not found.</summary>
        /// <param name="name"> </param>
        public bool ReadBoolean(string name, bool defaultValue)
        {
            return Types.MakeBool(ReadObject(name, defaultValue));
        }
        
        /// <summary>Returns sub key child names under the current key</summary>
        public string[] ReadChildNames()
        {
            if(_rootKey == null)
            {
                return new string[0];
            }
            else
            {
                return _rootKey.GetSubKeyNames();
            }
        }

        /// <summary>Reads a key value by name as a Guid type value</summary>
        /// <param name="name"> </param>
        public Guid ReadGuid(string name, Guid defaultValue)
        {
            return Types.MakeGuid(ReadObject(name, defaultValue));
        }
        
        /// <summary>Reads a key value by name as a collection of Guid type values</summary>
        /// <param name="name"> </param>
        public IEnumerable<Guid> ReadGuids(string name, IEnumerable<Guid> defaultValue)
        {
            // Defaults are turned into strings so they go through the same parsing as stored
            // values; the result is lazy and parses on enumeration.
            IEnumerable<string> strings = defaultValue == null ? null : defaultValue.Select(item => item.ToString());
            IEnumerable<string> values = ReadStrings(name, strings);
            return values.Select(item => Types.MakeGuid(item));
        }

        /// <summary>Reads an integer value by name</summary>
        /// <param name="name"> </param>
        public int ReadInt(string name, int defaultValue)
        {
            return Types.MakeInt(ReadObject(name, defaultValue));
        }

        /// <summary>Reads a long integer value by name</summary>
        /// <param name="name"> </param>
        public long ReadLong(string name, long defaultValue)
        {
            return Types.MakeLong(ReadObject(name, defaultValue));
        }
        
        /// <summary>Reads integer values by name</summary>
        /// <param name="name"> </param>
        public IEnumerable<int> ReadInts(string name, IEnumerable<int> defaultValue)
        {
            IEnumerable<string> strings = defaultValue == null ? null : defaultValue.Select(item => item.ToString());
            IEnumerable<string> values = ReadStrings(name, strings);
            return values.Select(item => Types.MakeInt(item));
        }
        
        /// <summary>Reads an object value by name</summary>
        /// <param name="name"> </param>
        public object ReadObject(string name, object defaultValue)
        {
            if(_rootKey == null)
            {
                return defaultValue;
            }
            else
            {
                return _rootKey.GetValue(name) ?? defaultValue;
            }
        }

        /// <summary>Reads a SecureString value by name</summary>
        /// <param name="name"> </param>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public SecureString ReadSecureString(string name)
        {
            SecureString result = null;
            byte[] encrypted = null;
            try
            {
                encrypted = ReadBinary(name);
                // A missing or zero-length value yields an empty SecureString rather than null.
                if(encrypted != null && encrypted.Length > 0)
                {
                    if(EncryptAsUser)
                    {
                        // EncryptAsUser must match the setting used when the value was written; a
                        // mismatch or bad key that raises CryptographicException reads as an empty
                        // string.
                        result = Encryption.ToSecureString(Types.Utf8Decode(Encryption.UnprotectForUser(Encryption.Decrypt(encrypted, GetSecureKey()))));
                    }
                    else
                    {
                        result = Encryption.ToSecureString(Types.Utf8Decode(Encryption.UnprotectForMachine(Encryption.Decrypt(encrypted, GetSecureKey()))));
                    }
                }
                else
                {
                    result = new SecureString();
                }
            }
            catch(CryptographicException)
            {
                result = Encryption.ToSecureString("");
            }

            return result;
        }
        
        /// <summary>Reads a string value by name. Returns the default value if not found.</summary>
        /// <param name="name"> </param>
        public string ReadString(string name, string defaultValue)
        {
            return Types.MakeString(ReadObject(name, defaultValue));
        }

        /// <summary>Reads array of string values for name. Returns the default value or an empty array if none was found.</summary>
        /// <param name="name"> </param>
        public IEnumerable<string> ReadStrings(string name, IEnumerable<string> defaultValue)
        {
            object value = ReadObject(name, null);
            // Multi-string values come back as string[]; a single string value is wrapped as a
            // one-item array.
            if(value is string[])
            {
                return (string[])value;
            }
            else if(value is string)
            {
                return new[] { (string)value };
            }
            else if(defaultValue != null)
            {
                return defaultValue;
            }
            else
            {
                return new string[0];
            }
        }
        #endregion

        
        /// <summary>Removes a subkey with the specified name</summary>
        /// <param name="name"> </param>
        public void RemoveSubkey(string name)
        {
            try
            {
                OpenWritable();
                _rootKey.DeleteSubKeyTree(name);
            }
            catch(Exception)
            {
            }
        }

        #region Write overloads
        /// <summary>Writes a binary value by name</summary>
        /// <param name="name"> </param>
        public void WriteBinary(string name, byte[] value)
        {
            // Empty arrays remove the value instead of storing zero bytes.
            WriteObject(name, Types.IsEmpty(value) ? null : value);
        }

        /// <summary>Writes a T|F dword value for this boolean for name</summary>
        public void WriteBoolean(string name, bool value)
        {
            // Stored as a 1 or 0 dword, which ReadBoolean turns back into a bool.
            WriteObject(name, value ? 1 : 0);
        }
        
        /// <summary>Writes or removes a value if profferred value is the same as the clear value</summary>
        public void WriteBoolean(string name, bool value, bool clearValue)
        {
            // A removed value makes reads fall back to the caller's default, so clearValue should
            // equal the default passed to ReadBoolean.
            if(value == clearValue)
            {
                DeleteValue(name);
            }
            else
            {
                WriteObject(name, value ? 1 : 0);
            }
        }

        /// <summary>Writes a Guid value by name</summary>
        /// <param name="name"> </param>
        public void WriteGuid(string name, Guid value)
        {
            WriteString(name, value.ToString());
        }
        
        /// <summary>Writes a Guid values by name</summary>
        /// <param name="name"> </param>
        public void WriteGuids(string name, IEnumerable<Guid> values)
        {
            WriteStrings(name, values == null ? null : values.Select(item => item.ToString()));
        }

        /// <summary>Writes an int value by name</summary>
        /// <param name="name"> </param>
        public void WriteInt(string name, int value)
        {
            WriteObject(name, value);
        }
        
        /// <summary>Writes a long value by name</summary>
        /// <param name="name"> </param>
        public void WriteLong(string name, long value)
        {
            // SetValue without a value kind stores only int as a dword, so a long is written as
            // string text and ReadLong parses it back.
            WriteObject(name, value);
        }
        
        /// <summary>Writes int values by name</summary>
        /// <param name="name"> </param>
        public void WriteInts(string name, IEnumerable<int> values)
        {
            // Ints are kept as multi-string text, one entry per number, which ReadInts parses.
            WriteStrings(name, values == null ? null : values.Select(item => item.ToString()));
        }
        
        /// <summary>Writes an object value by name</summary>
        /// <param name="name"> </param>
        public void WriteObject(string name, object value)
        {
            try
            {
                // Without a root there is nowhere to write, so the value is silently dropped.
                if(_root == null)
                {
                    return;
                }

                OpenWritable();
                
                if(value == null)
                {
                    // DeleteValue throws when the name is missing, so the value is checked first
                    // and null writes of absent values do nothing.
                    if(_rootKey.GetValue(name) != null)
                    {
                        _rootKey.DeleteValue(name);
                    }
                }
                else
                {
                    _rootKey.SetValue(name, value);
                }
            }
            catch(Exception ex)
            {
                // Write failures are logged and never thrown to the caller.
                Log.Current.Error(ex);
            }
        }

        /// <summary>Writes a SecureString value by name</summary>
        /// <param name="name"> </param>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public void WriteSecureString(string name, SecureString value)
        {
            string insecure = Encryption.ToUnsecureString(value);

            // An empty secret removes the value, which ReadSecureString reads back as empty, so
            // the round trip holds.
            if(insecure.Length == 0)
            {
                WriteBinary(name, null);
            }
            else
            {
                if(EncryptAsUser)
                {
                    // Write order is UTF-8 encode, protect, then encrypt with GetSecureKey;
                    // ReadSecureString undoes these in reverse, so both sides must change
                    // together.
                    WriteBinary(name, Encryption.Encrypt(Encryption.ProtectForUser(Types.Utf8Encode(insecure)), GetSecureKey()));
                }
                else
                {
                    WriteBinary(name, Encryption.Encrypt(Encryption.ProtectForMachine(Types.Utf8Encode(insecure)), GetSecureKey()));
                }
            }
        }

        /// <summary>Writes a string value by name</summary>
        /// <param name="name"> </param>
        public void WriteString(string name, string value)
        {
            // An empty string removes the value, so ReadString returns the caller's default.
            WriteObject(name, Types.IsEmpty(value) ? null : value);
        }
        
        /// <summary>Writes an array of string values by name</summary>
        /// <param name="name"> </param>
        public void WriteStrings(string name, IEnumerable<string> strings)
        {
            // ToArray matters because RegistryKey.SetValue stores only a string[] as a
            // multi-string value; a lazy sequence would be saved as its own ToString text.
            WriteObject(name, strings == null ? null : strings.ToArray());
        }
        #endregion
    }
}
