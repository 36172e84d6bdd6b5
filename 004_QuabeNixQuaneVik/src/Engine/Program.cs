/*
 * Holds the full path of a registry key under the local machine hive, exposed as a string
 * property.
 */
namespace QuabeNix.QuaneVik.Engine
{
    using QuabeNix.Foundation;
    using QuabeNix.QuaneVik;
    using QuabeNix.Runner;

    internal static class Program
    {
        public static string MachineRegistryKey => "HKEY_LOCAL_MACHINE\\SOFTWARE\\QuabeNix\\Deploy";
    }
}
