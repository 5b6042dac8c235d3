/*
 * Holds the host, port and timeout fixed at construction and marks the connection type as network;
 * EthernetConnection reads all three through these getters when it is constructed.
 */
using JallaNix.Workspace;
using JallaNix.Workspace.Configuration;

namespace Caltetix.Comm.Net {
    public class NetworkConnectionConfig : ConnectionConfig {
        private int port;
        private string host;
        private int timeout;

        /// <summary>
        /// Values are stored as given, with no checks on range or null.
        /// </summary>
        public NetworkConnectionConfig( string host, int port, int timeout ) {
            connectionType = ConnectionType.NETWORK;
            this.port = port;
            this.host = host;
            this.timeout = timeout;
        }///constructor

        public int getPort() {
            return port;
        }///get port
        public string getHost() {
            return host;
        }//get host
        public int getTimeout() {
            return timeout;
        }//get timeout
    }
}
