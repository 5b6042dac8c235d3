using System;

namespace JallaNix.Workspace.Configuration {
    /// <summary>
    /// Raised for invalid configuration operations: a save without a backing configuration,
    /// duplicate or invalid child ids, and failures to write a configuration file.
    /// </summary>
    public class CaltetixConfigurationException : Exception {

        public CaltetixConfigurationException( String message )
            : base( message ) {
        }

        public CaltetixConfigurationException( String message, Exception inner )
            : base( message, inner ) {
        }
    }
}
