/*
 * Reports a missing installer file by passing the computer name, a fixed message and the file name
 * to FileException.
 */
namespace QuabeNix.QuaneVik
{
    using QuabeNix.Foundation;
    using QuabeNix.Runner;

    public class MsiFileNotFoundException : FileException
    {
        public MsiFileNotFoundException(string computerName, string fileName)
            : base(computerName, "Installer file could not be found", fileName)
        {
        }
    }
}
