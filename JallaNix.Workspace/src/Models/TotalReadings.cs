using System;

namespace JallaNix.Workspace.Models {
    /// <summary>
    /// The readings capacity an LC2 logger is set to: its 2048 kB memory holds 8000 readings, or
    /// 16000 when it is set to sixteen thousand.
    /// </summary>
    public class TotalReadings {
        public enum Type { TWO_THOUSAND_FORTY_EIGHT, SIXTEEN_THOUSAND };

        private static string[] _settings = new string[] { "8000", "16000" };

        /// <summary>
        /// The setting as the logger shows it; the command sends the thousands only.
        /// </summary>
        public static string getLoggerSetting( Type type ) {
            return _settings[ (int)type ];
        }

        public static int ToInt( Type type ) {
            return int.Parse( _settings[ (int)type ] );
        }
    }
}
