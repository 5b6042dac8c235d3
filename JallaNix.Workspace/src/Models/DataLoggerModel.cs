using System;

namespace JallaNix.Workspace.Models {
    /// <summary>
    /// The data logger models. The configuration stores the member name as text.
    /// </summary>
    public class DataLoggerModel {
        /// <summary>
        /// TX is the LC2 single channel logger and TXCD the LC3; LC4 and LC16 are the LC2x4 loggers
        /// with the 4 and 16 channel multiplexer. NONE is a logger whose model is not known, DIRECT
        /// the model of a status not yet read.
        /// </summary>
        public enum DataLoggerModels { NONE, DIRECT, LC1, TX, TXCD, LC4, LC16, LC2x4 };

        /// <summary>
        /// The match ignores case. Empty or unknown text gives NONE.
        /// </summary>
        public static DataLoggerModels fromString( String value ) {
            DataLoggerModels model = DataLoggerModels.NONE;
            if( !String.IsNullOrEmpty( value ) ) {
                try {
                    model = (DataLoggerModels)Enum.Parse( typeof( DataLoggerModels ), value.Trim(), true );
                } catch( ArgumentException ) {
                    model = DataLoggerModels.NONE;
                }
            }

            return model;
        }
    }
}
