using System;
using Caltetix.Comm.Serial;
using Caltetix.Comm.Net;
using Caltetix.Model;
using System.Resources;
using JallaNix.Workspace;
using Configuration = JallaNix.Workspace.Configuration;

namespace Caltetix.Comm
{
    /// <summary>
    /// Factory used to build connections.
    /// </summary>
    public class ConnectionFactory
    {
        /// <summary>
        /// Create a connection given a connection configuration set.
        /// </summary>
        /// <param name="config">Defines the connection to be created (serial port, modem, network, etc.)</param>
        /// <returns>The configured connection.</returns>
        /// <exception cref="ConnectionException">Thrown if the connection could not be made, an unsupported
        /// connection or an error occurred creating the connection.</exception>
        public static Connection createConnection(ConnectionConfig config)
        {
            // A null config is rejected with ConnectionException, the type callers already catch,
            // not a NullReferenceException.
            if (config == null)
            {
                throw new ConnectionException("Connection configuration is null");
            }

            Connection conn = null;
            switch (config.getConnectionType())
            {
                case Configuration.ConnectionType.SERIAL:
                    // The cast assumes the concrete config type matches its reported type. A
                    // mismatch throws InvalidCastException.
                    conn = new SerialPortConnection((SerialConnectionConfig)config);
                    break;
                case Configuration.ConnectionType.MODEM:
                    // Modem is accepted, but null is returned and nothing is thrown, so callers
                    // must check the result.
                    conn = null;
                    break;
                case Configuration.ConnectionType.NETWORK:
                    conn = new EthernetConnection((NetworkConnectionConfig)config);
                    break;
                default:

                    // The error is logged before throwing so the bad type is recorded even when a
                    // caller swallows the exception.
                    Program.Log.Error("Received request for unsupported connection type: "
                        + config.getConnectionType().ToString());
                    throw new ConnectionException("Unsupported connection type: " 
                        + config.getConnectionType().ToString());
            }

            return conn;
        }

        /// <summary>
        /// Create a connection given a data logger configuration set.
        /// </summary>
        /// <param name="config">Defines the connection to be created (serial port, modem, network, etc.)</param>
        /// <returns>The configured connection.</returns>
        /// <exception cref="ConnectionException">Thrown if the connection could not be made, an unsupported
        /// connection or an error occurred creating the connection.</exception>
        public static Connection createConnection(Configuration.DataLoggerConfig config)
        {
            Connection conn = null;
            switch (config.ConnType)
            {
                case Configuration.ConnectionType.SERIAL:
                        // This overload builds the serial config from the logger configuration's
                        // port and baud settings.
                        SerialConnectionConfig sconfig = new SerialConnectionConfig(config.ConnDirectPort);
                        sconfig.BaudRate = config.ConnDirectBaudRate;
                        try
                        {
                            return new SerialPortConnection(sconfig);

                        }
                        catch (Exception e)    
                        {

                            // Construction failures are logged here and leave no connection,
                            // which is reported below as ConnectionException.
                            Program.Log.Error(String.Format("Error creating connection: {0}", e.Message));
              
                    }
                    break;
                case Configuration.ConnectionType.MODEM:
                    Program.Log.Debug("creating modem connection");
                    break;
                case Configuration.ConnectionType.NETWORK:
                    Program.Log.Debug("creating network connection");
                    // 4000 is passed as the third NetworkConnectionConfig argument.
                    NetworkConnectionConfig nconfig = new NetworkConnectionConfig(config.ConnNetworkIp, config.ConnNetworkPort,
                        4000);

                    conn = new EthernetConnection(nconfig);
                    break;
                default:

                    // An unknown type is logged here; its ConnectionException is thrown below.
                    Program.Log.Error("Unknown connection type requested.");
                                  
                            break;
                  
            }

            Program.Log.Debug("createConnection exit");
            // No connection (a failed construction, a modem or an unknown type) is reported as
            // documented, so callers never go on with a null connection.
            if (conn == null)
                throw new ConnectionException("No connection created for type: " + config.ConnType);
            return conn;
        }
    }
}
