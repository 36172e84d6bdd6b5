/*
 * A FileException for a file that cannot be accessed, passing computer name, message and path
 * straight through.
 */
namespace QuabeNix.Runner
{
    public class CannotAccessFileException : FileException
    {
        public CannotAccessFileException(string computerName, string message, string path)
            : base(computerName, message, path)
        {
        }
    }
}
