using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace QuabeNix.Foundation
{
    /// <summary>Names, version and registry paths of an assembly, read from its attributes.</summary>
    public class AppInfo
    {
        private static AppInfo _entry;

        private readonly Assembly _assembly;

        private AppInfo(Assembly assembly)
        {
            _assembly = assembly;
        }

        /// <summary>Info of the entry assembly (the calling assembly where there is none, as under a test host).</summary>
        public static AppInfo Entry
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _entry ?? (_entry = new AppInfo(Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly())); }
        }

        /// <summary>Info of the assembly whose code reads this property.</summary>
        public static AppInfo Executing
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new AppInfo(Assembly.GetCallingAssembly()); }
        }

        private string AssemblyName { get { return _assembly.GetName().Name; } }

        public string AssemblyDirectory
        {
            get { return _assembly.Location.IsEmpty() ? AppDomain.CurrentDomain.BaseDirectory : Path.GetDirectoryName(_assembly.Location); }
        }

        public string CompanyName { get { return GetAttribute<AssemblyCompanyAttribute>()?.Company ?? ""; } }

        public string ProductName { get { return GetAttribute<AssemblyProductAttribute>()?.Product ?? AssemblyName; } }

        public string ProductCode { get { return ProductCodeAttribute.GetValue(_assembly); } }

        public Version Version { get { return _assembly.GetName().Version; } }

        public string VersionText { get { return GetVersionText(Version); } }

        /// <summary>HKCU-relative key of the product: Software\{Company}\{Product}.</summary>
        public string ProductRegistryPath { get { return @"Software\{0}\{1}".FormatWith(CompanyName, ProductName); } }

        /// <summary>HKCU-relative key of the assembly: Software\{Company}\{Assembly}.</summary>
        public string AssemblyRegistryPath { get { return @"Software\{0}\{1}".FormatWith(CompanyName, AssemblyName); } }

        /// <summary>Full key name of the product under HKLM, for Registry.GetValue.</summary>
        public string ProductRegistryPathLocalMachine { get { return @"HKEY_LOCAL_MACHINE\SOFTWARE\{0}\{1}".FormatWith(CompanyName, ProductName); } }

        /// <summary>Full key name of the product in the 32 bit view of HKLM.</summary>
        public string ProductRegistryPathWow6432LocalMachine { get { return @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\{0}\{1}".FormatWith(CompanyName, ProductName); } }

        /// <summary>Version as text, leaving out trailing zero build and revision numbers.</summary>
        public static string GetVersionText(Version version)
        {
            if (version == null)
                return "";
            return version.ToString(version.Revision > 0 ? 4 : version.Build > 0 ? 3 : 2);
        }

        private T GetAttribute<T>() where T : Attribute
        {
            return _assembly.GetCustomAttributes(typeof(T), false).OfType<T>().FirstOrDefault();
        }
    }
}
