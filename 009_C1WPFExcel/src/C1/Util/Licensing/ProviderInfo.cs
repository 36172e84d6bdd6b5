using System;
using System.ComponentModel;
using System.Reflection;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Windows;

namespace C1.Util.Licensing
{
    // this class does all the work for licensing:
    // - detects runtime licenses
    // - shows nag screens
    // - generates "About" dialog
    // LicenseInfo provides access to all information
    internal class ProviderInfo : LicenseProvider
    {
        // set once the nag check has been done in this session
        static bool _nagged;    // already did this

        // LicenseProvider override is only used for design-time checks
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            return Validate(type, instance);
        }

        #region ** public interface

        // called from overridden GetLicense
        internal static LicenseInfo Validate(Type type, object instance)
        {
            return Validate(type, instance, true);
        }
        // called from constructors with "showNagDialog=false",
        // because they want to make sure the package is properly licensed
        internal static LicenseInfo Validate(Type type, object instance, bool showNagDialog)
        {
            // find out if we're at design-time
            LicenseContext context = LicenseManager.CurrentContext;
            bool designTime = IsDesignTime(context);

            // get valid license information
            LicenseInfo info = designTime
                ? ValidateDesigntime(type, context)
                : ValidateRuntime(type, context);

            // if license not valid...
            if (!info.IsValid)
            {
                // editing a locked UserControl and component?
                if (designTime)
                {
                    if ((context.UsageMode == LicenseUsageMode.Runtime))
                    {
                        _nagged = true;
                    }
                }
                else
                {
                    // allow running on localhost from ASP.NET
                    if (IsLocalHost(instance))
                    {
                        _nagged = true;
                        info.IsLocalHost = true;
                    }
                }

                // at runtime check that we've done a design-time license check this session
                if (!designTime && !_nagged)
                {
                    try
                    {
                        const string keyName = @"Software\VelteNor\RuntimeLicenseCheck";
                        using (var key = Registry.LocalMachine.OpenSubKey(keyName, false))
                        {
                            // key exists only after a successful design-time check
                            if (key != null)
                            {
                                // run design-time check again (to detect uninstalls, expiration, etc)
                                var test = ValidateDesigntime(type, context);
                                if (test.IsValid)
                                {
                                    _nagged = true;
                                }
                            }
                        }
                    }
                    catch { }
                }
            }

            // show nag dialog if necessary
            if (!info.IsValid && !_nagged)
            {
                // allow constructor to override nag dialog
                // (e.g. in case the application chooses to show its own nag dialog)
                if (showNagDialog)
                {
                    // try to show the nag dialog, but ignore errors
                    if (System.Environment.UserInteractive)
                    {
                        try
                        {
                            Nag(type, info, designTime);
                            _nagged = true;
                        }
                        catch { }
                    }
                }

                // mark the platform so we do not nag again
                // (force first-chance constructors to check for actual nag)
                if (!_nagged)
                {
                    info.ShouldNag = true;  // let the constructor nag...
                    _nagged = true;         // ...so we don't nag later
                }
            }

            // done
            return info;
        }

        // keeps track of previous nags so we don't pop up a new one each time a control is edited
        internal static void Nag(Type type, LicenseInfo li, bool designTime)
        {
            // show nag if needed            
            var tag = string.Format("nag_{0}", type.Assembly).GetHashCode();
            var k1 = tag.ToString();
            var k2 = DateTime.Today.ToShortDateString().GetHashCode().ToString();
            var k = k1 + k2;
            const string regKey = @"Software\VelteNor\UsageData";

            // in evaluation period, only nag once a day
            if (li.EvaluationDaysLeft > 0)
            {
                // check volatile, fast cache first
                if (String.IsInterned(k) != null)
                {
                    return;
                }

                // check registry next
                try
                {
                    var key = Registry.CurrentUser.OpenSubKey(regKey, false);
                    if (key != null)
                    {
                        var val = key.GetValue(k1) as string;
                        if (val == k2)
                        {
                            return;
                        }
                    }
                }
                catch { }
            }

            // show nag
            ShowAboutBox(type, li, designTime);

            // mark the platform so we do not nag again
            // (update volatile and persisted caches)
            if (designTime)
            {
                String.Intern(k);
                try
                {
                    var key = Registry.CurrentUser.CreateSubKey(regKey);
                    if (key != null)
                    {
                        key.SetValue(k1, k2);
                    }
                }
                catch { }
            }
        }

        // called by control constructors to find out if component is licensed
        internal static LicenseInfo Validate(Type type, object instance, Assembly callingAsm, string runtimeKey)
        {
            if (IsC1Assembly(callingAsm))
            {
                try
                {
                    //license from key
                    var license = new ProductLicense();
                    license.RuntimeKey = runtimeKey;
                    //check license type
                    var asm = type.Assembly;
                    foreach (C1ProductInfoAttribute nameAttr in asm.GetCustomAttributes(typeof(C1ProductInfoAttribute), true))
                    {
                        if (nameAttr.ProductCode == license.ProductCode)
                        {
                            return new LicenseInfo(type, LicenseStatus.Valid, license);
                        }
                    }
                }
                catch { }
                return new LicenseInfo(type, LicenseStatus.Unlicensed);
            }
            else
            {
                return new LicenseInfo(type, LicenseStatus.Unlicensed);
            }
        }
        // called by Validate to find out if a component is validly licensed at design-time
        internal static LicenseInfo ValidateDesigntime(Type type, LicenseContext context)
        {
            // get info from the C1LicenseManager
            var license = ProductLicense.GetInstalledLicense(type);
            if (license == null)
            {
                return new LicenseInfo(type, LicenseStatus.Unlicensed);
            }
            if (license.IsExpired)
            {
                return new LicenseInfo(type, LicenseStatus.Expired, license);
            }

            // if we have a design-time license, tell the development-time
            // LicenseManager to save the runtime license key for inclusion
            // in the application's .LICENSES file during compile/build
            if (context != null)
            {
                context.SetSavedLicenseKey(type, license.RuntimeKey);
            }

            // done: license validated
            return new LicenseInfo(type, LicenseStatus.Valid, license);
        }
        // called by Validate to find out if a component is validly licensed at runtime
        internal static LicenseInfo ValidateRuntime(Type type, LicenseContext context)
        {
            // get the license key
            Assembly asmEntry = Assembly.GetEntryAssembly();
            String key = SafeLicenseContext.GetSavedLicenseKey(context, type, asmEntry);
            if (key == null)
            {
                Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();
                System.Array.Reverse(asms);
                foreach (Assembly asm in asms)
                {
                    if (!IsDynamicAssembly(asm))
                    {
                        key = SafeLicenseContext.GetSavedLicenseKey(context, type, asm);
                        if (key != null) break;
                    }
                }
            }

            // no key? not fully licensed
            if (key == null)
            {
                return new LicenseInfo(type, LicenseStatus.Unlicensed);
            }

            // parse key, return license
            try
            {
                var l = new ProductLicense();
                l.RuntimeKey = key;
                return new LicenseInfo(type, LicenseStatus.Valid, l);
            }
            catch { }
            return new LicenseInfo(type, LicenseStatus.Unlicensed);
        }

        // called from AboutBox menu item
        internal static void ShowAboutBox(object instance)
        {
            var type = GetC1Type(instance);
            if (type != null)
            {
                ShowAboutBox(type, null);
            }
        }

        #endregion

        #region ** private workers

        static void ShowAboutBox(Type type, LicenseInfo licInfo)
        {
            using (var frm = new AboutForm(type, licInfo))
            {
                frm.ShowDialog();
            }
        }
        internal static void ShowAboutBox(Type type, LicenseInfo licInfo, bool designTime)
        {
            using (var frm = new AboutForm(type, licInfo, designTime))
            {
                frm.ShowDialog();
            }
        }

        // find the C1 class in the component's inheritance hierarchy
        // used when instance is a sub-class, because we need C1 type to look up 
        // licenses and products.
        internal static Type GetC1Type(object instance)
        {
            var type = instance.GetType();
            while (type != null && type != typeof(object))
            {
                if (IsC1Assembly(type.Assembly))
                {
                    return type;
                }
                type = type.BaseType;
            }
            return null;
        }
        // figures out if a given assembly belongs to one of our products
        static bool IsC1Assembly(Assembly asm)
        {
			// use late binding to avoid hard link to product-specific attribute
			var attribs = asm.GetCustomAttributes(false);
            foreach (var attr in attribs)
            {
                // test attribute type by name
                if (attr.GetType().Name == "C1ProductInfoAttribute")
                {
                    return true;
                }
            }

            // not one of ours
            return false;
        }
        // helper - test whether an object is running inside the HTML development server
        static bool IsLocalHost(object obj)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            try
            {
                // drill down to Context.Request.Url
                // if we find "localhost", we're licensed for LocalHost
                foreach (string name in "Context.Request.Url".Split('.'))
                {
                    if (obj != null)
                    {
                        var pi = obj.GetType().GetProperty(name, flags);
                        if (pi != null)
                        {
                            obj = pi.GetValue(obj, null);
                        }
                    }
                }
                if (obj != null)
                {
                    var url = obj.ToString();
                    return url.StartsWith("http://localhost", StringComparison.OrdinalIgnoreCase);
                }
            }
            catch { }
            return false;
        }

        // bulletproof design-time mode check
        static bool IsDesignTime(LicenseContext context)
        {
            // while context.UsageMode is the strongest test for design mode, we check the other things below 
            //  in order to catch cases in which WinForms team left the licenseUsageMode field as Runtime. 
            if (context.UsageMode == LicenseUsageMode.Designtime)
            {
                return true;
            }

            // that didn't work, look for alternatives
            try
            {
				return IsMsIdeDomainManager();
            }
            catch { }

            // all looks fine - design time is false
            return false;
        }
        // helper method - check for Visual Studio-based domain manager
        static bool IsMsIdeDomainManager()
        {
            if (Environment.Version.Major >= 2)
            {
				var dm = AppDomain.CurrentDomain.DomainManager;
                if (dm != null)
                {
					var dmName = dm.ToString();
					return dmName.StartsWith("Microsoft.VisualStudio.") && dmName.EndsWith(".VsAppDomainManager");
                }
            }
            return false;
        }
        // implementation of Assembly::IsDynamic
        internal static bool IsDynamicAssembly(Assembly asm)
        {
            if (asm is System.Reflection.Emit.AssemblyBuilder)
            {
                return true;
            }
            var name = asm.GetType().FullName;
            if (name == "System.Reflection.Emit.InternalAssemblyBuilder")
            {
                return true;
            }
            return false;
        }
	#endregion
    }
}
