/*
 * Raised for a computer when the executable does not match its version of Windows; the message is
 * fixed.
 */
using System;

namespace QuabeNix.Runner
{
    [Serializable]
    public class ExeMachineTypeMismatchException : RunnerException
    {
        public ExeMachineTypeMismatchException(string computerName)
			: base(computerName, "The executable is not compatible with the version of Windows you're running")
        {
        }
    }
}
