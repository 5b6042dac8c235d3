using System;

namespace JallaNix.Workspace.Configuration {
    /// <summary>
    /// How a data logger is reached. SERIAL is the direct serial link (COM port and baud rate),
    /// NETWORK the Ethernet link (IP address and port).
    /// </summary>
    public enum ConnectionType {
        SERIAL,
        MODEM,
        NETWORK,
        RS422
    }
}
