/*
 * Exception whose fixed message says the Integration API server terminated unexpectedly.
 */
using System;

namespace QuabeNix.Foundation.Integration {
    [Serializable]
    public class IntegrationTerminatedException : Exception {
        public IntegrationTerminatedException()
            : base("Integration API Server terminated unexpectedly") { }
    }
}
