/*
 * IntegrationServer wraps this in an Error when a line names a command it does not know.
 */
using System;

namespace QuabeNix.Foundation.Integration {
    [Serializable]
    public class IntegrationUnknownCommandException : Exception {
        public IntegrationUnknownCommandException(string commandName)
            : base("Unknown Integration API command " + commandName) { }
    }
}
