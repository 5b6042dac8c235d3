using System;

namespace JallaNix.Workspace.Models {
    /// <summary>
    /// Sensor models. A sensor configuration stores its model as the gage code text (e.g. "810"),
    /// which is what the loggers are sent.
    /// </summary>
    public class SensorModel {

        /// <summary>
        /// Text that is not a whole number gives 0, no gage.
        /// </summary>
        public static int getSensorCode( String model ) {
            int code;
            if( model == null || !int.TryParse( model.Trim(), out code ) )
                code = 0;

            return code;
        }

        /// <summary>
        /// A logger reports code 0 for a channel without a gage; every other code is a vibrating
        /// wire gage.
        /// </summary>
        public static SensorType GetTypeFromCode( int code ) {
            return code > 0 ? SensorType.VW : SensorType.Unknown;
        }
    }
}
