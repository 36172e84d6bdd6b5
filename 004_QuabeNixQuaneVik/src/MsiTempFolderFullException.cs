/*
 * Reports a full temp folder, passing the computer name, a fixed message and the file name to
 * FileException.
 */
namespace QuabeNix.QuaneVik
{
    using QuabeNix.Foundation;
    using QuabeNix.Runner;

    public class MsiTempFolderFullException : FileException
    {
        public MsiTempFolderFullException(string computerName, string fileName)
            : base(computerName, "Temp folder full", fileName)
        {
        }
    }
}
