using System;

namespace QuabeNix.Foundation.Integration {
    [Serializable]
    public class IntegrationServerNotFoundException : Exception {
        public IntegrationServerNotFoundException(string fileName)
            : base("Integration API Server not found " + fileName) { }
    }
}
