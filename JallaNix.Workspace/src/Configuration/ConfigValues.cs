using System;
using System.Globalization;
using JallaNix.XMLConfiguration;

namespace JallaNix.Workspace.Configuration {
    /// <summary>
    /// Reads and writes the typed values of the logger and sensor files. Numbers use the invariant
    /// culture; a missing or unreadable value gives the default.
    /// </summary>
    internal static class ConfigValues {

        public static String GetString( ConfigSetting setting, String defaultVal ) {
            String val = setting.Value;
            return String.IsNullOrEmpty( val ) ? defaultVal : val;
        }

        public static bool GetBool( ConfigSetting setting, bool defaultVal ) {
            bool val;
            return bool.TryParse( ( setting.Value ?? "" ).Trim(), out val ) ? val : defaultVal;
        }

        public static double GetDouble( ConfigSetting setting, double defaultVal ) {
            double val;
            return double.TryParse( ( setting.Value ?? "" ).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out val ) ? val : defaultVal;
        }

        /// <summary>
        /// The name is matched ignoring case.
        /// </summary>
        public static T GetEnum<T>( ConfigSetting setting, T defaultVal ) where T : struct {
            T val;
            return Enum.TryParse<T>( ( setting.Value ?? "" ).Trim(), true, out val ) && Enum.IsDefined( typeof( T ), val ) ? val : defaultVal;
        }

        public static void Set( ConfigSetting setting, bool val ) {
            setting.Value = val.ToString();
        }

        public static void Set( ConfigSetting setting, double val ) {
            setting.Value = val.ToString( "R", CultureInfo.InvariantCulture );
        }
    }
}
