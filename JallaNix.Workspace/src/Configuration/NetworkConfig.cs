using System;
using System.Collections.Generic;

namespace JallaNix.Workspace.Configuration {
    /// <summary>
    /// A network of a project, grouping the data loggers reached through it. Projects neither
    /// load nor create networks, so a network is never backed by a file.
    /// </summary>
    public class NetworkConfig : ProjectChildConfig {

        private List<DataLoggerConfig> _dataLoggers = new List<DataLoggerConfig>();

        public NetworkConfig( String id )
            : base( id, ConfigurationType.NETWORK ) {
        }

        /// <summary>
        /// The logger with the given id, or null when the network holds none.
        /// </summary>
        public DataLoggerConfig findDataLogger( String loggerID ) {
            foreach( DataLoggerConfig logger in _dataLoggers )
                if( logger.Id == loggerID )
                    return logger;

            return null;
        }

        public override bool delete( BaseConfigObject childObject ) {
            return _dataLoggers.Remove( childObject as DataLoggerConfig );
        }

        public override String GetLabel() {
            return "NET: " + Name;
        }

        public override void save() {
            throw new CaltetixConfigurationException( "Invalid save operation.  Configuration does not exist for this Network." );
        }
    }
}
