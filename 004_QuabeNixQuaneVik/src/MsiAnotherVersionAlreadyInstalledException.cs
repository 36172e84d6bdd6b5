/*
 * Reports a conflict with an already installed version, passing the computer name, a fixed message
 * and the file name to FileException.
 */
namespace QuabeNix.QuaneVik
{
    using QuabeNix.Foundation;
    using QuabeNix.Runner;

    public class MsiAnotherVersionAlreadyInstalledException : FileException
    {
        public MsiAnotherVersionAlreadyInstalledException(string computerName, string fileName)
            : base(computerName, "Another version is already installed", fileName)
        {
        }
    }
}
