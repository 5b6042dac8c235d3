using System.Linq;
using JallaNix.Workspace;
using Configuration = JallaNix.Workspace.Configuration;

namespace Caltetix.Comm
{
    /// <summary>
    /// Manage the connection (serial port) to the data logger (only one is allowed at one time, only one of these
    /// objects in the entire Data Retrieval Application).
    /// </summary>
    public class ConnectionManager
    {
        /// <summary>The data logger connection manager whose connection is being shared.</summary> 
        private static ConnectionManager connMgr = null;

        /// <summary>
        /// Private (no public constructors) 
        /// </summary>
       private ConnectionManager() 
        { 

        }

        /// <summary>
        /// Obtain the connection manager (only one allowed per application).
        /// </summary>
        /// <returns>The connection manager.</returns>
       public static ConnectionManager getConnectionManager()
        { 
            // Lazy creation with no lock. Two threads calling this at once could each create an
            // instance.
            if (connMgr == null) 
             { 
                 connMgr = new ConnectionManager(); 
            } 
             return connMgr; 
        }

       /// <summary>
       /// Obtain a connection defined by the given configuration.
       /// </summary>
       /// <param name="config">The configuration data defining the connection (connection type, port, baudrate, etc.).</param>
       /// <returns>The connection defined by the config.</returns>
       public Connection getConnection(ConnectionConfig config)
       {
           // Each call builds a new connection through the factory. This manager does not cache or
           // share connections.
           return ConnectionFactory.createConnection(config);
       }

       /// <summary>
       /// Get a connection replicating that defined by the specified data logger configuration.
       /// </summary>
       /// <param name="config">The data logger configuration defining the kind and type of communications expected
       /// from the data logger.</param>
       /// <returns>The connection.</returns>
       public Connection getConnection(Configuration.DataLoggerConfig config)
       {   
           return ConnectionFactory.createConnection(config);
       }
    }
}
