/*
 * Declares attributes that tag an assembly or class with product data, each allowed several times
 * per target and none inherited by subclasses. C1ProductInfoAttribute stores a product code and a
 * GUID and returns them through two read-only getters. The two subclasses only forward their
 * arguments to its constructor. The subclasses and the support attribute are marked obsolete with
 * the error flag set, so any use of them fails to compile.
 */
using System;

namespace C1.Util.Licensing
{
    //Studio product key custom attribute
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    [System.Obsolete("Replace with a C1ProductInfoAttribute.", true)]
    internal class C1StudioKeyAttribute : C1ProductInfoAttribute
    {
        /// <summary>
        /// Passes null as the product code, so ProductCode reads null on every instance built this
        /// way.
        /// </summary>
        public C1StudioKeyAttribute(string studioGUID)
            : base(null, studioGUID)
        {
        }
    }

    //Custom Product information attribute
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    internal class C1ProductInfoAttribute : Attribute
    {
        private string _productCode;
        private string _productGUID;
        /// <summary>
        /// Both values are stored exactly as given, null included, with no validation.
        /// </summary>
        public C1ProductInfoAttribute(string productCode, string productGUID)
        {
            this._productCode = productCode;
            this._productGUID = productGUID;
        }

        public string ProductCode
        {
            get
            {
                return this._productCode;
            }
        }
        public string ProductGUID
        {
            get
            {
                return this._productGUID;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    [System.Obsolete("Replace with a C1ProductInfoAttribute.", true)]
    internal class C1ProductExtraCodeAttribute : C1ProductInfoAttribute
    {
        /// <summary>
        /// Forwards both arguments unchanged, so an instance carries the same data as its base
        /// attribute.
        /// </summary>
        public C1ProductExtraCodeAttribute(string code, string guid)
            : base(code, guid)
        {
        }
    }

    //Custom standalone esd product support attribute
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    [System.Obsolete("This is no longer used, just remove it.", true)]
    internal class C1ProductSupportAttribute : Attribute
    {
        //To display support hooks in About box
        internal readonly string SupportURL;
        internal readonly string NewsgroupURL;
        internal readonly string UpdatesURL;

        //Store in attributes in InitializeComponent code
        public C1ProductSupportAttribute(string supportURL, string newsgroupURL, string updatesURL)
        {
            // A null or empty argument becomes string.Empty, so none of the three fields is ever
            // null.
            this.SupportURL = string.IsNullOrEmpty(supportURL) ? string.Empty : supportURL;
            this.NewsgroupURL = string.IsNullOrEmpty(newsgroupURL) ? string.Empty : newsgroupURL;
            this.UpdatesURL = string.IsNullOrEmpty(updatesURL) ? string.Empty : updatesURL;
        }
    }
}
