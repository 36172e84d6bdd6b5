/*
 * File-related exception types that all derive from FileException, so each carries a computer name
 * and path; they differ mainly in name and in whether they take an inner exception.
 */
using System;

namespace QuabeNix.Runner
{
    [Serializable]
    public class FileAuthenticationException : FileException
    {
        public FileAuthenticationException(string computerName, string message, string path) : base(computerName, message, path)
        {
        }
    }

    [Serializable]
    public class AuthorizationException : FileException
    {
        /// <summary>
        /// The path comes before the inner exception here, the reverse of FileException's own
        /// parameter order.
        /// </summary>
        public AuthorizationException(string computerName, string message, string path, Exception ex) : base(computerName, message, ex, path)
        {
        }
    }

    /// <summary>
    /// Takes an inner exception, unlike FileAuthenticationException, PathNotFoundException and
    /// TargetDisappearedException.
    /// </summary>
    public class FileInUseException : FileException
    {
        public FileInUseException(string computerName, string message, Exception inner, string path) : base(computerName, message, inner, path)
        {
        }
    }

    [Serializable]
    public class PathNotFoundException : FileException
    {
        /// <summary>
        /// Prefixes the message, so "share missing" becomes "Not Found - share missing".
        /// </summary>
        public PathNotFoundException(string computerName, string message, string path) : base(computerName, "Not Found - " + message, path)
        {
        }
    }

    [Serializable]
    public class InsufficientResourcesException : FileException
    {
        public InsufficientResourcesException(string computerName, string message, Exception inner, string path)
            : base(computerName, message, inner, path)
        {
        }
    }

    public class TargetDisappearedException : FileException
    {
        public TargetDisappearedException(string computerName, string message, string path)
            : base(computerName, message, path)
        {
        }
    }
}
