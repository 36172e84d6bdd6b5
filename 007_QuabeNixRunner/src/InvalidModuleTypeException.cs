/*
 * Reports that the program on the named computer is not a valid Win32 application, with a fixed
 * message.
 */
using System;

namespace QuabeNix.Runner
{
    [Serializable]
    public class InvalidModuleTypeException : RunnerException
    {
        public InvalidModuleTypeException(string computerName)
			: base(computerName, "Program is not a valid Win32 application")
        {
        }
    }
}
