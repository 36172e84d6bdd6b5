/*
 * Reports a failure to reach the security manager, wrapping the Win32 error code and storing it
 * under "Error Code".
 */
using System;
using System.ComponentModel;

namespace QuabeNix.Runner
{
	[Serializable]
	public class SecurityManagerException : RunnerException
	{
		public SecurityManagerException(string computerName, int errorCode)
			: base(computerName, "Failed to connect to the security manager", new Win32Exception(errorCode))
		{
			Data["Error Code"] = errorCode;
		}
	}
}
