/*
 * Reports a user-cancelled installation, passing the computer name, a fixed message and the file
 * name to FileException.
 */
namespace QuabeNix.QuaneVik
{
    using QuabeNix.Foundation;
    using QuabeNix.Runner;

    public class MsiUserCanceledException : FileException
    {
        public MsiUserCanceledException(string computerName, string fileName)
            : base(computerName, "User cancelled installation", fileName)
        {
        }
    }
}
