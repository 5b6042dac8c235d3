using System;

namespace JallaNix.Workspace.Configuration {
    /// <summary>
    /// The kind of a configuration object; mirrors the file constants of BaseConfigObject.
    /// </summary>
    public enum ConfigurationType {
        WORKSPACE,
        PROJECT,
        DATA_LOGGER,
        SENSOR,
        NETWORK,
        HOLE,
        MODEM,
        ADDR_STRING
    }
}
