/*
 * Exception that carries the message of a caught AuthenticationException, for Active Directory
 * callers.
 */
using System;
using System.Security.Authentication;

namespace QuabeNix.Foundation.ActiveDirectory
{
    [Serializable]
    public class ADAuthenticationException : Exception
    {
        public ADAuthenticationException(AuthenticationException ex)
            : base(ex.Message) { }
    }
}
