/*
 * Serializable exception type that only forwards a computer name and message to RunnerException.
 */
using System;

namespace QuabeNix.Runner
{
    [Serializable]
    public class ProcessTimeoutException : RunnerException
    {
        public ProcessTimeoutException(string computerName, string message) : base(computerName, message)
        {
        }
    }
}
