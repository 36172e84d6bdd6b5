/*
 * Service control manager failures for a computer: the base wraps a Win32 error code in a
 * Win32Exception inner exception, and two subclasses fix the message.
 */
using System;
using System.ComponentModel;

using QuabeNix.Foundation;

namespace QuabeNix.Runner
{
    [Serializable]
    public class ServiceManagerException : RunnerException
    {
        public ServiceManagerException(string computerName, string message, int errorCode)
            : base(computerName, message, new Win32Exception(errorCode))
        {
        }
    }

	/// <summary>
	/// Always uses ERROR_ACCESS_DENIED as its code, so callers supply only the computer name.
	/// </summary>
	[Serializable]
	public class ServiceManagerAccessDeniedException : ServiceManagerException
	{
		public ServiceManagerAccessDeniedException(string computerName)
			: base(computerName, "Access denied to computer's service manager",
			       Win32ErrorCodes.ERROR_ACCESS_DENIED)
		{
		}
	}

	/// <summary>
	/// Keeps the caller's error code and pairs it with a fixed logon-failure message.
	/// </summary>
	[Serializable]
	public class ServiceManagerLogonException : ServiceManagerException
	{
		public ServiceManagerLogonException(string computerName, int errorCode)
			: base(computerName, "Service manager logon failure", errorCode)
		{
		}
	}
}
