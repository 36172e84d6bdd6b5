/*
 * Reports an invalid service account on a computer, taking its message from the Win32 text for
 * ERROR_INVALID_SERVICE_ACCOUNT.
 */
using System;

using QuabeNix.Foundation;

namespace QuabeNix.Runner
{
	[Serializable]
	public class InvalidServiceAccountException : RunnerException
	{
		public InvalidServiceAccountException(string computerName)
			: base(computerName, Win32.GetWin32ErrorMessage(Win32ErrorCodes.ERROR_INVALID_SERVICE_ACCOUNT))
		{
		}
	}
}
