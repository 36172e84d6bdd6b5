/*
 * Reports that another installation is already running, passing the computer name, a fixed message
 * and the file name to FileException.
 */
namespace QuabeNix.QuaneVik
{
    using QuabeNix.Foundation;
    using QuabeNix.Runner;

    public class MsiInstallationAlreadyInProgressException : FileException
    {
        public MsiInstallationAlreadyInProgressException(string computerName, string fileName)
            : base(computerName, "Installation already in progress", fileName)
        {
        }
    }
}
