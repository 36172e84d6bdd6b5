/*
 * Base for file-related runner errors, adding the affected path to what RunnerException records
 * for the computer.
 */
using System;

namespace QuabeNix.Runner
{
    [Serializable]
    public class FileException : RunnerException
    {
        public FileException(string computerName, string message, string path)
            : this(computerName, message, null, path)
        {
        }

        public FileException(string computerName, string message, Exception inner, string path)
            : base(computerName, message, inner)
        {
            FilePath = path;
            // Stored under the "File Path" key in Data, next to the "Computer Name" entry set by
            // the base.
            Data["File Path"] = path;
        }

        public string FilePath { get; private set; }
    }
}
