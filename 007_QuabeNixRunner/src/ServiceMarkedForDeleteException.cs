/*
 * Reports that the service is marked for deletion, taking its message from the Win32 text for
 * ERROR_SERVICE_MARKED_FOR_DELETE.
 */
using System;

using QuabeNix.Foundation;

namespace QuabeNix.Runner
{
	[Serializable]
    public class ServiceMarkedForDeleteException : RunnerException
	{
        public ServiceMarkedForDeleteException(string computerName)
			: base(computerName, Win32.GetWin32ErrorMessage(Win32ErrorCodes.ERROR_SERVICE_MARKED_FOR_DELETE))
        {
        }
	}
}
