/*
 * Reports an update that does not apply, passing the computer name, a fixed message and the file
 * name to FileException.
 */
namespace QuabeNix.QuaneVik
{
    using QuabeNix.Foundation;
    using QuabeNix.Runner;

    public class MsuUpdateDoesNotApplyException : FileException
    {
        public MsuUpdateDoesNotApplyException(string computerName, string fileName)
        : base(computerName, "Update does not apply", fileName)
        {
        }
    }
}
