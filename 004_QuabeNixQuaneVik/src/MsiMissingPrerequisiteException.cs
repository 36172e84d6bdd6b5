/*
 * Reports a missing prerequisite for the installer, passing the computer name, a fixed message and
 * the file name to FileException.
 */
namespace QuabeNix.QuaneVik
{
    using QuabeNix.Foundation;
    using QuabeNix.Runner;

    public class MsiMissingPrerequisiteException : FileException
    {
        public MsiMissingPrerequisiteException(string computerName, string fileName)
            : base(computerName, "Prerequisite missing for this installer", fileName)
        {
        }
    }
}
