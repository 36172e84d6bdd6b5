/*
 * Sets the assembly version and defines an assembly-only attribute taking one string.
 */
using System;
using System.Reflection;

[assembly: AssemblyVersion("1.2.21.0")]

namespace QuabeNix.RemoteAdminRepair
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class AssemblyBuildDateAttribute : Attribute
    {
        /// <summary>
        /// No property stores the value; only the attribute's metadata keeps it.
        /// </summary>
        public AssemblyBuildDateAttribute(string value)
        {
        }
    }
}
