/*
 * Loads application preferences from the "preferences" section of an XML configuration and writes
 * them back. Seven known names fill typed fields, entries named "invalid" are skipped, and every
 * other name goes into a generic string map that callers read through defaulting getters. Save
 * clears the section, then writes the typed fields first and the generic entries after them,
 * committing after each entry. The configuration passed to the constructor is kept so that the
 * parameterless Save writes back to it.
 */
using System;
using System.Collections.Generic;
using NLog;

using JallaNix.XMLConfiguration;

namespace JallaNix.Workspace.AppPrefs {
    public class Preferences {
        /// <summary>
        /// Every instance shares one logger, fetched under the name "*".
        /// </summary>
        private static Logger Log = LogManager.GetLogger("*");

        public bool AutoIncEnabled {
            get { return _autoIncEnabled; }
            set { _autoIncEnabled = value; }
        }

        public string LastComPort {
            get { return _lastComPort; }
            set { _lastComPort = value; }
        }

        public string LastHoleId {
            get { return _lastHoleId; }
            set { _lastHoleId = value; }
        }

        public string LastProbeId {
            get { return _lastProbeId; }
            set { _lastProbeId = value; }
        }

        public string LastProject {
            get { return _lastProject; }
            set { _lastProject = value; }
        }

        public string LastSensorId {
            get { return _lastSensorId; }
            set { _lastSensorId = value; }
        }

        public bool ShowTemperatureGage {
            get { return _showTemperatureGage; }
            set { _showTemperatureGage = value; }
        }

        /// <summary>
        /// A stored entry is a "preference" child of "preferences" that carries "name" and "value"
        /// attributes.
        /// </summary>
        private static String CFG_PREFERENCES = "preferences";
        private static String CFG_PREF = "preference";
        private static String CFG_NAME = "name";
        private static String CFG_VALUE = "value";

        private bool _showTemperatureGage = false;
        private bool _autoIncEnabled = false;
        /// <summary>
        /// This default is kept when the configuration has no "lastComPort" entry.
        /// </summary>
        private string _lastComPort = "COM5";
        private string _lastHoleId = "";
        private string _lastProbeId = "";
        private string _lastProject = "";
        private string _lastSensorId = "";

        private Xmlconfig _myXmlConfig = null;
        /// <summary>
        /// Holds only entries whose names are not among the typed ones. Repeated names in the file
        /// make Dictionary.Add throw ArgumentException out of the constructor.
        /// </summary>
        private Dictionary<string, string> _genericPrefs = new Dictionary<string, string>();

        public Preferences( Xmlconfig configuration ) {
            string prefName = "";

            _myXmlConfig = configuration;

            // The children are handled in file order, so a repeated typed name leaves the last
            // value read.
            IList<ConfigSetting> prefsList = configuration.Settings[CFG_PREFERENCES].GetNamedChildren( CFG_PREF );

            foreach( ConfigSetting pref in prefsList ) {
                try {
                    prefName = pref.GetAttributeValue( CFG_NAME );
                } catch( ApplicationException e ) {
                    throw new ApplicationException( e.Message );
                }

                switch( prefName ) {
                    case "lastComPort": {
                            // The port name is upper-cased, so "com3" is stored as "COM3".
                            _lastComPort = pref.GetAttributeValue( CFG_VALUE ).ToUpper();
                        }
                        break;

                    case "autoIncEnabled": {
                            // bool.TrueString is "True", so "TRUE" and "true" both give true, and
                            // any other text such as "yes" or "1" gives false.
                            _autoIncEnabled = ( pref.GetAttributeValue( CFG_VALUE ).ToLower() == bool.TrueString.ToLower() );
                        }
                        break;

                    case "showTemperatureGage": {
                            _showTemperatureGage = ( pref.GetAttributeValue( CFG_VALUE ).ToLower() == bool.TrueString.ToLower() );
                        }
                        break;

                    case "lastHoleId": {
                            _lastHoleId = pref.GetAttributeValue( CFG_VALUE );
                        }
                        break;

                    case "lastProject": {
                            _lastProject = pref.GetAttributeValue( CFG_VALUE );
                        }
                        break;

                    case "lastProbeId": {
                            _lastProbeId = pref.GetAttributeValue( CFG_VALUE );
                        }
                        break;

                    case "lastSensorId": {
                            _lastSensorId = pref.GetAttributeValue( CFG_VALUE );
                        }
                        break;

                    case "invalid":
                        break;

                    default: {
                            _genericPrefs.Add( prefName, pref.GetAttributeValue( CFG_VALUE ) );
                        }
                        break;
                }
            }
            
        }

        /// <summary>
        /// Reads only the generic map. "  42 " trims to 42, while "4.2" raises FormatException and
        /// "99999999999" raises OverflowException; in both cases deFault is returned.
        /// </summary>
        public int GetIntPreference( string name, int deFault ) {
            if( !_genericPrefs.ContainsKey( name ) )
                return deFault;

            string val = _genericPrefs[ name ].Trim();
            try {
                return int.Parse( val );
            } catch(FormatException) {
                return deFault;
            } catch(OverflowException) {
                return deFault;
            }
        }

        /// <summary>
        /// Typed names read from the file never reach this map, so asking for "lastComPort" returns
        /// deFault unless SetPreference stored it here.
        /// </summary>
        public string GetPreference( string name, string deFault ) {
            if( !_genericPrefs.ContainsKey( name ) )
                return deFault;

            return _genericPrefs[ name ].Trim();
        }

        /// <summary>
        /// Save the configuration to the already-associated configuration.
        /// </summary>
        public void Save() {
            if( _myXmlConfig != null ) {
                Save( _myXmlConfig );
            }
        }

        public void Save( Xmlconfig configuration ) { 
            // Clearing first stops each Save from appending a second copy of entries that are
            // already stored.
            configuration.Settings[ CFG_PREFERENCES ].RemoveChildren();

            SetPreference( configuration, "lastComPort", _lastComPort );
            SetPreference( configuration, "autoIncEnabled", _autoIncEnabled.ToString() );
            SetPreference( configuration, "showTemperatureGage", _showTemperatureGage.ToString() );
            SetPreference( configuration, "lastHoleId", _lastHoleId );
            SetPreference( configuration, "lastProject", _lastProject );
            SetPreference( configuration, "lastProbeId", _lastProbeId );
            SetPreference( configuration, "lastSensorId", _lastSensorId );

            // Generic entries are written after the typed ones, in the dictionary's enumeration
            // order.
            foreach( KeyValuePair<string, string> pref in _genericPrefs ) {
                SetPreference( configuration, pref.Key, pref.Value );
            }
        }

        /// <summary>
        /// Changes only the in-memory map; nothing reaches the file until Save runs.
        /// </summary>
        public void SetPreference( string name, string value ) {
            if( _genericPrefs.ContainsKey( name ) )
                _genericPrefs[ name ] = value;
            else
                _genericPrefs.Add( name, value );
        }


        /// <summary>
        /// The "##" suffix makes the configuration add a new "preference" child instead of reusing
        /// an existing one. Each call commits on its own, and a failed commit is logged and thrown.
        /// </summary>
        private void SetPreference( Xmlconfig configuration, string name, string value ) {
            ConfigSetting setting = configuration.Settings[ CFG_PREFERENCES + "/" + CFG_PREF + "##" ];
            setting.SetAttributeValue( CFG_NAME, name );
            setting.SetAttributeValue( CFG_VALUE, value );

            try {
                configuration.Commit();
            } catch( Exception e ) {
                // throw; rethrows the original exception, so Save stops at this entry and later
                // entries are not written.
                Log.Error( "ERROR saving new child (" + name + ") in preference configuration: ", e );
                throw;
            }
        }

    }
}
