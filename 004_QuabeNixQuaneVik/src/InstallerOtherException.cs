/*
 * Reports a nonzero installer return code by appending the code to a fixed message and passing it
 * to RunnerException.
 */
namespace QuabeNix.QuaneVik
{
    using QuabeNix.Foundation;
    using QuabeNix.Runner;

    public class InstallerOtherException : RunnerException
    {
        public InstallerOtherException(string computerName, int returnCode)
            : base(computerName, "Installer returned error code " + returnCode)
        {
        }
    }
}
