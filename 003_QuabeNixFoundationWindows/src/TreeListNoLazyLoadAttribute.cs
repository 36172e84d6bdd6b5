using System;

namespace QuabeNix.Foundation.Windows
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TreeListNoLazyLoadAttribute : Attribute { }
}
