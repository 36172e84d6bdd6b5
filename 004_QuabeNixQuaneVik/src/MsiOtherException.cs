/*
 * Reports any other MSI failure, with the error code formatted by MakeString and appended to the
 * message passed to FileException.
 */
namespace QuabeNix.QuaneVik
{
    using QuabeNix.Foundation;
    using QuabeNix.Runner;

    public class MsiOtherException : FileException
    {
        public MsiOtherException(string computerName, int errorCode, string fileName)
            : base(computerName, "MSI failed with error code " + errorCode.MakeString(), fileName)
        {
        }
    }
}
