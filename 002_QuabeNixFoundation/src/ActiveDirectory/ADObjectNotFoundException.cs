/*
 * Exception built from another exception's message and constructible only inside this assembly.
 */
using JetBrains.Annotations;
using System;

namespace QuabeNix.Foundation.ActiveDirectory
{
    [Serializable]
    public class ADObjectNotFoundException : Exception
    {
        internal ADObjectNotFoundException(Exception ex)
            : base(ex.Message) { }
    }
}
