/*
 * Passes the computer name, a fixed unknown-error message and the file name to FileException.
 */
namespace QuabeNix.QuaneVik
{
    using QuabeNix.Foundation;
    using QuabeNix.Runner;

    public class MsiUnknownException : FileException
    {
        public MsiUnknownException(string computerName, string fileName)
            : base(computerName, "Unknown error 1603", fileName)
        {
        }
    }
}
