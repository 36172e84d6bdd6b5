/*
 * Root of the runner's exceptions: every type derived from it records the computer name as a
 * property and under the "Computer Name" key of Data.
 */
using System;

namespace QuabeNix.Runner
{
    [Serializable]
    public class RunnerException : Exception
    {
        /// <summary>
        /// Delegates with a null inner exception, so both constructors set ComputerName and Data
        /// the same way.
        /// </summary>
        public RunnerException(string computerName, string message)
            : this(computerName, message, null)
        {
        }

        public RunnerException(string computerName, string message, Exception inner)
            : base(message, inner)
        {
            ComputerName = computerName;
            Data["Computer Name"] = computerName;
        }

        public string ComputerName { get; private set; }
    }
}
