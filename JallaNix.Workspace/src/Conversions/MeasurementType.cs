using System;

namespace JallaNix.Workspace.Conversions {
    /// <summary>
    /// The quantity a UnitConversion converts. No caller names a member yet.
    /// </summary>
    public enum MeasurementType {
    }
}
