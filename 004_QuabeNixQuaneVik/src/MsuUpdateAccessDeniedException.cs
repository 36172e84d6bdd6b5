/*
 * Reports denied access during an update, passing the computer name, a fixed message and the file
 * name to FileException.
 */
namespace QuabeNix.QuaneVik
{
    using QuabeNix.Foundation;
    using QuabeNix.Runner;

    public class MsuUpdateAccessDeniedException : FileException
    {
        public MsuUpdateAccessDeniedException(string computerName, string fileName)
        : base(computerName, "Program being patched is not installed", fileName)
        {
        }
    }
}
