/*
 * A FileException for a lack of server memory, passing computer name, message and path through
 * unchanged.
 */
using System;

namespace QuabeNix.Runner
{
    [Serializable]
    public class NotEnoughServerMemoryException : FileException
    {
        public NotEnoughServerMemoryException(string computerName, string message, string path) 
			: base(computerName, message, path)
        {
        }
    }
}
