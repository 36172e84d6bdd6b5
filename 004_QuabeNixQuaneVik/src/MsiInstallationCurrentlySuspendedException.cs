/*
 * Reports that an installation is currently suspended, passing the computer name, a fixed message
 * and the file name to FileException; the class is marked serializable.
 */
namespace QuabeNix.QuaneVik
{
    using System;
    using QuabeNix.Foundation;
    using QuabeNix.Runner;

    [Serializable]
    public class MsiInstallationCurrentlySuspendedException : FileException
    {
        public MsiInstallationCurrentlySuspendedException(string computerName, string fileName)
            : base(computerName, "An installation is currently suspended", fileName)
        {
        }
    }
}
