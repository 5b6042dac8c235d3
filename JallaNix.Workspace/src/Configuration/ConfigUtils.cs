using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NLog;
using JallaNix.XMLConfiguration;

namespace JallaNix.Workspace.Configuration {
    /// <summary>
    /// Helpers for opening and creating XML configuration files and for reading single-valued child
    /// settings.
    /// </summary>
    public class ConfigUtils {

        private static Logger Log = LogManager.GetLogger( "*" );

        /// <summary>
        /// A trailing backslash is added when missing. Load failures are logged and return null.
        /// </summary>
        public static Xmlconfig getConfiguration( String basePath, String fileName ) {
            Xmlconfig configuration = null;

            //--- Validate /End slash
            if( !basePath.EndsWith( "\\" ) )
                basePath += "\\";

            //--- Get config object
            try {
                configuration = new Xmlconfig( basePath + fileName, false );
            } catch( Exception e ) {
                Log.Error( "Error loading configuration from file: " + basePath + fileName + ": " + e.Message );
                configuration = null;
            }

            return configuration;
        }

        /// <summary>
        /// Creates the directory when needed. On failure this still returns an Xmlconfig object,
        /// but the file may not have been written.
        /// </summary>
        public static Xmlconfig createNewConfiguration( String basePath, String fileName, String rootElement ) {
            Xmlconfig configuration = null;

            //--- Validate /End slash
            if( !basePath.EndsWith( "\\" ) )
                basePath += "\\";

            try {
                configuration = new Xmlconfig();
                if( !System.IO.Directory.Exists( basePath ) ) {
                    System.IO.Directory.CreateDirectory( basePath );
                }

                configuration.NewXml( rootElement );
                configuration.Save( basePath + fileName );
            } catch( Exception e ) {
                Log.Error( "Error creating new configuration: " + e.Message );
            }

            return configuration;
        }

        /// <summary>
        /// Get a string configuration parameter from the supplied configuration element
        /// </summary>
        /// <param name="settings">Configuration element under which a child element exists that we would like to retrieve.</param>
        /// <param name="param">configuration parameter name</param>
        /// <returns>value associated with config parameter.</returns>
        public static String GetConfigString( ConfigSetting settings, String param ) {
            IList<ConfigSetting> setting = settings.GetNamedChildren( param );
            if( setting.Count > 1 )
                throw new ApplicationException( settings.Name + " Configuration Error: cannot have more than one " + param + " field per configuration!" );

            return setting[ 0 ].Value;
        }

        /// <summary>
        /// Get a double configuration parameter from the supplied configuration element
        /// </summary>
        /// <param name="settings">Configuration element under which a child element exists that we would like to retrieve.</param>
        /// <param name="param">configuration parameter name</param>
        /// <param name="defaultVal">Default value for this setting</param>
        /// <returns>value associated with config parameter, or defaultVal if it is absent or cannot be parsed.</returns>
        public static double GetConfigDouble( ConfigSetting settings, String param, double defaultVal ) {
            IList<ConfigSetting> setting = settings.GetNamedChildren( param );
            if( setting.Count > 1 )
                throw new ApplicationException( settings.Name + " Configuration Error: cannot have more than one " + param + " field per configuration!" );

            double val;
            if( setting.Count == 0 )
                return defaultVal;
            try {
                val = setting[ 0 ].DoubleValue;
            } catch( FormatException ) {
                val = defaultVal;
            }

            return val;
        }

        /// <summary>
        /// Get a int configuration parameter from the supplied configuration element
        /// </summary>
        /// <param name="settings">Configuration element under which a child element exists that we would like to retrieve.</param>
        /// <param name="defaultVal">Default value for this setting</param>
        public static int GetConfigInteger( ConfigSetting settings, String param, int defaultVal ) {
            IList<ConfigSetting> setting = settings.GetNamedChildren( param );
            if( setting.Count > 1 )
                throw new ApplicationException( settings.Name + " Configuration Error: cannot have more than one " + param + " field per configuration!" );

            int val;
            if( setting.Count == 0 )
                return defaultVal;
            try {
                val = setting[ 0 ].IntValue;
            } catch( FormatException ) {
                val = defaultVal;
            }

            return val;
        }

        /// <summary>
        /// Get a boolean configuration parameter from the supplied configuration element
        /// </summary>
        /// <param name="settings">Configuration element under which a child element exists that we would like to retrieve.</param>
        /// <param name="defaultVal">Default value for this setting</param>
        public static bool GetConfigBoolean( ConfigSetting settings, String param, bool defaultVal ) {
            IList<ConfigSetting> setting = settings.GetNamedChildren( param );
            if( setting.Count > 1 )
                throw new ApplicationException( settings.Name + " Configuration Error: cannot have more than one " + param + " field per configuration!" );

            bool val;
            if( setting.Count == 0 )
                return defaultVal;
            try {
                val = setting[ 0 ].BoolValue;
            } catch( FormatException ) {
                val = defaultVal;
            }

            return val;
        }

        /// <summary>
        /// Meant for enum types: it collects the constant (literal) fields in declaration order.
        /// </summary>
        public static List<T> getEnumValues<T>() where T : new() {
            Type type = typeof( T );
            List<T> list = new List<T>();
            IEnumerable<FieldInfo> fieldInfoEnum = type.GetFields().Where( field => field.IsLiteral );
            foreach( FieldInfo field in fieldInfoEnum ) {
                object fieldVal = field.GetValue( type );
                list.Add( (T)fieldVal );
            }

            return list;
        }

        /// <summary>
        /// An empty string returns true. Non-ASCII Unicode digits also count as digits.
        /// </summary>
        public static bool IsNumber( String val ) {
            foreach( char c in val )
                if( !Char.IsDigit( c ) )
                    return false;

            return true;
        }

        /// <summary>
        /// Checks characters only. For example, "1.2.3" and "," both pass.
        /// </summary>
        public static bool IsFloat( String val ) {
            foreach( char c in val )
                if( !Char.IsDigit( c ) && ( c != '.' && c != ',' ) )
                    return false;

            return true;
        }

        /// <summary>
        /// Spins with Thread.Sleep(0) until the wall clock has advanced delay milliseconds, so it
        /// keeps the CPU busy. It is also affected by system clock changes.
        /// </summary>
        public static void Sleep( int delay ) {
            long start = System.DateTime.Now.Ticks;

            long delay_ticks = delay * System.TimeSpan.TicksPerMillisecond;

            while( ( System.DateTime.Now.Ticks - start ) < delay_ticks ) {
                System.Threading.Thread.Sleep( 0 );
            }

        }
    }
}
