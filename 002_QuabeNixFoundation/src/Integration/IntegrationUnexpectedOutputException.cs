/*
 * Exception whose message ends with the output that was received, placed directly after a fixed
 * prefix.
 */
using System;

namespace QuabeNix.Foundation.Integration {
    [Serializable]
    public class IntegrationUnexpectedOutputException : Exception {
        public IntegrationUnexpectedOutputException(string output)
            : base("Integration API Server returned unexpected output " + output) { }
    }
}
