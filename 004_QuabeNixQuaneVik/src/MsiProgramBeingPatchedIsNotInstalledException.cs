/*
 * Reports that the program being patched is not installed, passing the computer name, a fixed
 * message and the file name to FileException.
 */
namespace QuabeNix.QuaneVik
{
    using QuabeNix.Foundation;
    using QuabeNix.Runner;

    public class MsiProgramBeingPatchedIsNotInstalledException : FileException
    {
        public MsiProgramBeingPatchedIsNotInstalledException(string computerName, string fileName)
            : base(computerName, "Program being patched is not installed", fileName)
        {
        }
    }
}
