using System;

namespace JallaNix.Workspace.Models {
    /// <summary>
    /// How a sensor's output is calculated from its readings. NONE means not set.
    /// </summary>
    public class OutputCalculation {
        public enum Type {
            NONE,
            READ_0_HIGH,
            READ_1_HIGH,
            WIRE_MATH,
            CALC_USE_RAW_RESPONSE,
            LINEAR_MINUS_ZERO_MINUS_OFFSET,
            AUTO_RECORD_DATA
        };
    }
}
