using System;

namespace JallaNix.Workspace.Models {
    /// <summary>
    /// The sensor families: vibrating wire, electrolytic (ES) and MSI sensors.
    /// </summary>
    public enum SensorType {
        Unknown,
        VW,
        ES,
        MSI
    }
}
