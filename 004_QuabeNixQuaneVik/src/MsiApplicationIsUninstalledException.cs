/*
 * Reports that the application is uninstalled, passing the computer name, a fixed message and the
 * file name to FileException.
 */
namespace QuabeNix.QuaneVik
{
    using QuabeNix.Foundation;
    using QuabeNix.Runner;

    public class MsiApplicationIsUninstalledException : FileException
    {
        public MsiApplicationIsUninstalledException(string computerName, string fileName)
            : base(computerName, "Application is uninstalled", fileName)
        {
        }
    }
}
