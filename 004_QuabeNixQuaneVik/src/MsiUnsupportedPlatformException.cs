/*
 * Reports an unsupported platform, passing the computer name, a fixed message and the file name to
 * FileException.
 */
namespace QuabeNix.QuaneVik
{
    using QuabeNix.Foundation;
    using QuabeNix.Runner;

    public class MsiUnsupportedPlatformException : FileException
    {
        public MsiUnsupportedPlatformException(string computerName, string fileName)
            : base(computerName, "Unsupported platform", fileName)
        {
        }
    }
}
