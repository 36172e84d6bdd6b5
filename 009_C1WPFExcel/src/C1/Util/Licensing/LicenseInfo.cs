using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Collections;

namespace C1.Util.Licensing
{
    internal enum LicenseStatus
    {
        Unlicensed,
        Valid,
        Expired,
    }

    // LicenseInfo encapsulates information about a particular licensed component,
    // including the type of license, and the exact status.  It's invoked by ProviderInfo.
    internal class LicenseInfo : License
    {
        const int EVAL_DURATION = 30;

        // ** ILicense interface

        public override void Dispose()
        {
        }
        public override string LicenseKey
        {
            get { return License == null ? null : License.Key; }
        }

        // ** object model

        internal LicenseInfo(Type type, LicenseStatus licenseStatus, ProductLicense license)
        {
            this.Type = type;
            this.LicenseStatus = licenseStatus;
            this.License = license;
        }
        internal LicenseInfo(Type type, LicenseStatus licenseStatus)
            : this(type, licenseStatus, null)
        {
        }

        internal LicenseStatus LicenseStatus { get; set; }
        internal ProductLicense License { get; set; }
        internal Type Type { get; set; }

        internal int EvaluationDaysElapsed
        {
            get
            {
                // if this type is not licensed, return here
                if (LicenseStatus == LicenseStatus.Unlicensed)
                {
                    return -1;
                }

                // find out when we first started checking this type
                var start = DateTime.Today;
                try
                {
                    // get evaluation record from the registry
                    const string keyName = @"Software\VelteNor\UsageData";
                    var key = Registry.CurrentUser.CreateSubKey(keyName);
                    if (key != null)
                    {
                        // get day of first license check/installation
                        var id = Type.ToString().GetHashCode().ToString();
                        var date = key.GetValue(id);

                        // first use on this machine, save today's date
                        if (date == null)
                        {
                            key.SetValue(id, DateTime.Today.ToBinary().ToString());
                        }

                        // not first use
                        else if (date is string)
                        {
                            start = DateTime.FromBinary(long.Parse((string)date));
                        }                            
                    }
                }
                catch { }

                // return number of days in evaluation
                return (int)DateTime.Today.Subtract(start).TotalDays;
            }
        }
        internal int EvaluationDaysLeft
        {
            get { return EVAL_DURATION - EvaluationDaysElapsed; }
        }
        internal bool ShouldNag { get; set; }

        internal bool IsValid
        {
            get { return LicenseStatus == LicenseStatus.Valid; }
        }
        internal bool IsExpired
        {
            get { return LicenseStatus == LicenseStatus.Expired; }
        }
        internal bool IsLocalHost { get; set; }

        // COMPATIBILITY

        [Obsolete("Use 'IsValid' or 'LicenseStatus' instead.")]
        internal bool Full { get { return IsValid; } }

        [Obsolete("Use 'IsExpired' or 'LicenseStatus' instead.")]
        internal bool Expired { get { return IsExpired; } }
    }

	 // General way to fetch the saved license key reflecting that Microsoft is constantly
	// changing details of the design-time license mecanism (the changes make us have to
	// adapt a lot to their changes automatically; the problem here is the inconsisently
	// throwing exceptions TargetInvocationException and MethodAccessException
	// when the normal approach is not understanding the situation and running some fallback plan.
	// We already see different behaviour between:
	//
	// Normal compile issued from Visual Studio vs building on build server (First exception thrown), and
	// Running design-time vs compiling (exceptions thrown)
	//
	// Saving our clients from having exceptions thrown from our licensing dll is our wish here by
	// supplying a fallback for the primitives that can throw exceptions.

    internal static class SafeLicenseContext
    {
        static Hashtable _savedLicenseKeys = new Hashtable();

        // Problem we solve below besides the exceptions for which we must have a fallback is the bad runtime
        // performance running standard .NET way - it uses a linear serach over the resource assembly's
        // resources, whereas our fallback is O(1). The dictionary is used to ensure we don't make the
        // same C1 user suffer without exceptions thrown
        static Dictionary<System.Reflection.Assembly, bool> _regularMethodFailed = new Dictionary<System.Reflection.Assembly, bool>();

        internal static String GetSavedLicenseKey(LicenseContext context, Type type, System.Reflection.Assembly resAsm)
        {
            // first thing to do is to do a lookup in _savedLicenseKeys because we use lazy binding for
            // the loading of the old license context file, given it is not always needed
            String key = _savedLicenseKeys[type.AssemblyQualifiedName] as String;
            if (key != null)
            {
                return key;
            }

            // if we know that no exceptions are thrown for the resource assembly and the resource name,
            // we take the standard route because of the performance issue
            bool exceptionsThrown;
            if ((resAsm == null) || (!_regularMethodFailed.TryGetValue(resAsm, out exceptionsThrown)))
            {
                try
                {
                    key = context.GetSavedLicenseKey(type, resAsm);

                    // On success the value is saved for performance only
                    if (!string.IsNullOrEmpty(key))
                    {
                        _savedLicenseKeys[type.AssemblyQualifiedName] = key;
                        return key;
                    }
                }
                catch (Exception)
                {
                    // in case of failure us that fallback solution
                    if (resAsm != null)
                    {
                        _regularMethodFailed[resAsm] = true;
                    }
                }
            }


            // fallback
            try
            {
                key = GetSavedLicenseKeySafer(context, type, resAsm);

                // On success the value is saved for performance only
                if (!string.IsNullOrEmpty(key))
                {
                    _savedLicenseKeys[type.AssemblyQualifiedName] = key;
                    return key;
                }
            }
            catch (Exception)
            {
                // In 99.99% the case, no license key exist, why we swallow this exception
            }

            // no luck - no key found
            return null;
        }

        static String GetSavedLicenseKeySafer(LicenseContext context, Type type, System.Reflection.Assembly resAsm)
        {
            // duplicated from Microsoft's implementation that throws AccessExceptions

            // locals
            Uri licenseUri = null;

            // if no assembly passed in, try getting the license file
            // regardless, we need all assemblies to invalidate all cached typeNames (Ndp Whidbey bug 17660)
            if (resAsm == null)
            {
                AppDomainSetup setupInfo = AppDomain.CurrentDomain.SetupInformation;
                String licenseFile = setupInfo.LicenseFile;
                String baseDir = setupInfo.ApplicationBase;
                if (licenseFile != null && baseDir != null)
                {
                    // combine URI for base directory and relative path to license file
                    licenseUri = new Uri(new Uri(baseDir), licenseFile);
                }
            }

            if (licenseUri == null)
            {
                // no assembly or no license file;
                // we default to our entry assembly or we search all loaded assemblies
                if (resAsm == null)
                {
                    resAsm = Assembly.GetEntryAssembly();
                }

                // no entry assembly - loop through all assemblies
                if (resAsm == null)
                {
                    // search all assemblies backwards (live ones first)
                    Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();
                    Array.Reverse(asms);

                    foreach (Assembly asm in asms)
                    {
                        if (!ProviderInfo.IsDynamicAssembly(asm))
                        {
                            // get assembly's name
                            try
                            {
                                String assemblyFileName = GetLocalPath(asm.EscapedCodeBase);
                                assemblyFileName = (new FileInfo(assemblyFileName)).Name;
                                // get resource stream with name "[assembly].licenses"
                                // for example, self-hosted control will have [control].dll.licenses
                                Stream resourceStream = CaseInsensitiveManifestResourceStreamLookup(asm, assemblyFileName + ".licenses");
                                if (resourceStream != null)
                                {
                                    Deserialize(resourceStream, assemblyFileName);
                                    break;
                                }
                            }
                            catch { }
                        }
                    }
                }
                else
                {
                    // get resource stream with name "[module].licenses"
                    // wrapped control should have [control].dll.licenses
                    // control EXE will have [control].exe.licenses
                    if (!ProviderInfo.IsDynamicAssembly(resAsm))
                    {
                        Stream resourceStream = null;
                        String moduleName = resAsm.ManifestModule.Name;
                        String resName = moduleName + ".licenses";
                        resourceStream = CaseInsensitiveManifestResourceStreamLookup(resAsm, resName);
                        if (resourceStream != null)
                        {
                            Deserialize(resourceStream, moduleName);
                        }
                    }
                }
            }
            else
            {
                // try to open the license file
                // File.Open cannot be used here because licenseUri will not be a local file if this
                // is being run from a ClickOnce deployment.
                Stream licenseFileStream = OpenRead(licenseUri);
                if (licenseFileStream != null)
                {
                    // parse it and cache it
                    string[] uriSegments = licenseUri.Segments;
                    string licenseFileName = uriSegments[uriSegments.Length - 1];

                    // trim ".licenses" off
                    String licFileNameNoExt = licenseFileName.Substring(0, licenseFileName.LastIndexOf("."));
                    Deserialize(licenseFileStream, licFileNameNoExt);
                }
            }


            // done - check _savedLicenseKeys again
            return (string)_savedLicenseKeys[type.AssemblyQualifiedName];
        }

        // helper methods

        static String GetLocalPath(String fileName)
        {
            Uri uri = new Uri(fileName);
            return uri.LocalPath + uri.Fragment;
        }
        static Stream CaseInsensitiveManifestResourceStreamLookup(Assembly satellite, string name)
        {
            string asmName = satellite.FullName.Split(',')[0];
            string[] names = satellite.GetManifestResourceNames();
            foreach (string asmResourceName in names)
            {
                if (string.Compare(asmResourceName, name, StringComparison.OrdinalIgnoreCase) == 0 ||
                    string.Compare(asmResourceName, asmName + ".exe.licenses", StringComparison.OrdinalIgnoreCase) == 0 ||
                    string.Compare(asmResourceName, asmName + ".dll.licenses", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    name = asmResourceName;
                    break;
                }
            }
            return satellite.GetManifestResourceStream(name);
        }
        static void Deserialize(Stream stream, string key)
        {
            var rdr = new LicensesFileReader(stream);
            if (rdr != null && rdr.IsValid)
            {
                // get hashtable of saved license keys...
                var lics = rdr.GetHashtable();
                foreach (string k in lics.Keys)
                {
                    _savedLicenseKeys[k] = lics[k];
                }
            }
        }
        static Stream OpenRead(Uri resourceUri)
        {
            var wc = new WebClient();
            wc.Credentials = CredentialCache.DefaultCredentials;
            return wc.OpenRead(resourceUri.ToString());
        }

		// IMPLEMENTATION AS A LicensesFileReader takes us closer to residing fully in managed code
		// 2 parts changed in code:
		//
		// - invocation from user code direct (using the type keyword in C# or C++) is not allowed
		// - using a .NET API is not allowed
		//
		// What license context is doing in managed code is creating a key from the type specified and
		// searching the resource assembly describing resources using that specified key
		//
		// Hence this class is currently doing merely parsing the underlying byte stream.
		// We made some effort to make it readable while still knowing the file format learned by reverse engineering
        class LicensesFileReader
        {
            string[] _controlNames;
            string[] _licenseKeys;
            string _assemblyName;
            byte[] _buffer;
            int _bufferLength;
            int _position;
            bool _isValid = true;
            Dictionary<int, Object> _loadedObjects = new Dictionary<int, Object>();

            public LicensesFileReader(Stream stream)
            {
                int lenght = (int)stream.Length;
                _buffer = new byte[lenght];

                _bufferLength = stream.Read(_buffer, 0, this._buffer.Length);

                ParseLicenses();

                _buffer = null;
            }
            public bool IsValid
            {
                get
                {
                    return this._isValid;
                }
            }
            public Hashtable GetHashtable()
            {
                Hashtable outputHashtable = null;
                if (this._isValid)
                {
                    outputHashtable = new Hashtable();
                    for (int i = 0; i < this._controlNames.Length; i++)
                    {
                        outputHashtable.Add(this._controlNames[i], this._licenseKeys[i]);
                    }
                }
                return outputHashtable;
            }
            void Expect(string hexdump)
            {
                string dump = hexdump.Replace(" ", string.Empty);
                for (int i = 0; i < (dump.Length / 2); i++)
                {
                    string s = dump.Substring(i * 2, 2);
                    if (s != "??")
                    {
                        byte ub = byte.Parse(s, NumberStyles.HexNumber);
                        byte ubf = this._buffer[this._position + i];
                    }
                }
                this._position += dump.Length / 2;
            }
            int ReadVariableLengthInteger()
            {
                int num;
                int num2 = this.ReadByte();
                if (num2 <= 127)
                {
                    return num2;
                }
                num = this.ReadByte();
                num2 |= num << 7;
                if (num <= 127)
                {
                    return num2;
                }
                num = this.ReadByte();
                return (num2 | (num << 14));
            }
            byte ReadByte()
            {
                byte b = this._buffer[this._position];
                this._position++;
                return b;
            }
            int ReadInt()
            {
                int num = (((this._buffer[this._position] | (this._buffer[this._position + 1] << 8)) | (this._buffer[this._position + 2] << 0x10)) | (this._buffer[this._position + 3] << 0x18));
                this._position += 4;
                return num;
            }
            void RegisterLoadedObject(int objectid, object obj)
            {
                this._loadedObjects[objectid] = obj;
            }
            object GetObjectReference(int objectid)
            {
                object obj2 = this._loadedObjects[objectid];
                return obj2;
            }
            string ReadString()
            {
                int num = this.ReadByte();
                int key = this.ReadInt();
                if (num == 9)
                {
                    string str2 = (string)this.GetObjectReference(key);
                    return str2;
                }
                if (num != 6)
                {
                    throw new Exception("invalid file");
                }
                int num2 = this.ReadVariableLengthInteger();
                char[] chars = Encoding.UTF8.GetChars(this._buffer, this._position, num2);
                string s = new string(chars);
                this._position += num2;
                this.RegisterLoadedObject(key, s);
                return s;
            }
            string[] ReadStringArray()
            {
                this.Expect("10");
                int objectid = this.ReadInt();
                int num2 = this.ReadInt();
                List<string> list = new List<string>();
                for (int i = 0; i < num2; i++)
                {
                    string item = this.ReadString();
                    list.Add(item);
                }
                string[] arr = list.ToArray();
                this.RegisterLoadedObject(objectid, arr);
                return arr;
            }
            void ParseLicenses()
            {
                this.Expect("00010000 00ffffff ff010000 00000000");
                this.Expect("00100100 00000200 0000             ");
                this._assemblyName = this.ReadString();
                this.Expect("           090300 00000403 0000001c");
                this.Expect("53797374 656d2e43 6f6c6c65 6374696f");
                this.Expect("6e732e48 61736874 61626c65 07000000");
                this.Expect("0a4c6f61 64466163 746f7207 56657273");
                this.Expect("696f6e08 436f6d70 61726572 10486173");
                this.Expect("68436f64 6550726f 76696465 72084861");
                this.Expect("73685369 7a65044b 65797306 56616c75");
                this.Expect("65730000 03030005 050b081c 53797374");
                this.Expect("656d2e43 6f6c6c65 6374696f 6e732e49");
                this.Expect("436f6d70 61726572 24537973 74656d2e");
                this.Expect("436f6c6c 65637469 6f6e732e 49486173");
                this.Expect("68436f64 6550726f 76696465 7208ec51");
                this.Expect("383f??00 00000a0a ??000000 09040000");
                this.Expect("00090500 0000");
                this._controlNames = this.ReadStringArray();
                this._licenseKeys = this.ReadStringArray();
                this.Expect("0b");
                if (this._position != this._bufferLength)
                {
                    throw new Exception("LicenseFileReader5");
                }
            }
        }
    }
}
