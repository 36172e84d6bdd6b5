/*
 * Reports an invalid command line option, passing the computer name, a fixed message and the file
 * name to FileException.
 */
namespace QuabeNix.QuaneVik
{
    using QuabeNix.Foundation;
    using QuabeNix.Runner;

    public class MsiInvalidCommandLineOptionException : FileException
    {
        public MsiInvalidCommandLineOptionException(string computerName, string fileName)
            : base(computerName, "Invalid command line option", fileName)
        {
        }
    }
}
