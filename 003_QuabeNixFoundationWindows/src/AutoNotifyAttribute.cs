using System;

namespace QuabeNix.Foundation.Windows {
    /// <summary>
    ///     Performing automatic notify when changing property
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    [Obsolete]
    public class AutoNotifyAttribute : Attribute {
    }
}
