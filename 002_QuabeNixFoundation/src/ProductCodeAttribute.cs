using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

namespace QuabeNix.Foundation
{
    /// <summary>
    /// When attached to an assembly, provides a Product Code 
    /// that can be used to tag the application for versioning and licensing purposes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple =false)]
    public class ProductCodeAttribute : Attribute
    {
        public ProductCodeAttribute(string value)
        {
            this.Value = value;
        }
        public static string GetValue(Assembly assembly)
        {
            var output = assembly
                    .GetCustomAttributes(false)
                    .OfType<ProductCodeAttribute>()
                    .FirstOrDefault();
            return output?.Value ?? "";
        }
        public string Value { get; private set; }
    }
}
