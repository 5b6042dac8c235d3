/*
 * Holds one addressable string configuration stored in a ".string" file. The file keeps the
 * string's id, name, description, creation date, ordinal position, data-file name and mode, and a
 * comma-separated list of thermistor numbers. Sensors are kept only as id references, and each
 * sensor's own configuration lives under FullPath plus its id. createFromConfiguration loads an
 * existing file through the private constructor, and saveAsNewConfiguration creates a fresh file
 * with its sensors under it. save rewrites the file that is already open. AddSensor and delete
 * persist at once, so they rely on _addrStringConfiguration, which only the private constructor
 * and saveAsNewConfiguration set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using JallaNix.XMLConfiguration;

namespace JallaNix.Workspace.Configuration {
    public class AddressableStringConfig : ProjectChildConfig {
        /// <summary>
        /// A loaded sensor list is cut down to this many entries.
        /// </summary>
        private const int CHANNEL_COUNT = 256;

        private const string CFG_DATA_FILE_MODE = "dataFileMode";
        private const string CFG_DATA_FILE_NAME = "dataFileName";
        private const string CFG_THERM_STRING = "thermString";

        /// <summary>
        /// This value is also used when the stored mode cannot be parsed.
        /// </summary>
        private Conversions.DataFileMode.Type _dataFileMode = Conversions.DataFileMode.Type.APPEND;
        private List<SensorConfig> _sensorList = new List<SensorConfig>();
        /// <summary>
        /// Stays null until a non-empty thermistor string is parsed or AddThermistor runs, so
        /// ThermList can return null.
        /// </summary>
        private List<UInt16> _thermList = null;
        private String _dataFileName = null;

        //--- Not to be stored in the string configuration
        private Xmlconfig _addrStringConfiguration = null;

        /// <summary>
        /// Create an empty AddressableStringConfig; used for creating 
        /// new configurations. It is expected that the attribute
        /// values will be filled in before the object is saved.
        /// </summary>
        /// <param name="id">unique identifier that will be composite of datalogger id and port</param>
        public AddressableStringConfig( String id )
            : base( id, ConfigurationType.ADDR_STRING ) {
        }

        private AddressableStringConfig( Xmlconfig addrStringConfiguration )
            : this( addrStringConfiguration.Settings[ CFG_ID ].Value ) {

            _addrStringConfiguration = addrStringConfiguration;

            // FullPath is joined directly with sensor ids below, so sensor folders are looked up
            // relative to this configuration's folder.
            FullPath = addrStringConfiguration.GetPath();
            
            //---------------------

            Name = addrStringConfiguration.Settings[ CFG_NAME ].Value;
            Description = addrStringConfiguration.Settings[ CFG_DESCRIPTION ].Value;
            DateCreated = addrStringConfiguration.Settings[ CFG_CREATION_DATE ].Value;
            OrdinalPosition = addrStringConfiguration.Settings[ CFG_ORDINAL_POSITION ].ValueToInt( 0 );

            IList<ConfigSetting> sensors = addrStringConfiguration.Settings[ CFG_SENSOR ].GetNamedChildren( "sensor" );

            foreach( ConfigSetting t in sensors ) {
                // GetConfigString throws ApplicationException when a sensor element has more than
                // one "id" child.
                string id = ConfigUtils.GetConfigString( t, "id" );
                SensorConfig sensor = SensorConfig.createFromConfiguration( FullPath + id );

                // Sensors whose configuration fails to load come back as null and are left out of
                // the list.
                if( sensor != null )
                    _sensorList.Add( sensor );
            }

            ParseThermList( addrStringConfiguration.Settings[ CFG_THERM_STRING ].Value );

            _dataFileName = addrStringConfiguration.Settings[ CFG_DATA_FILE_NAME ].Value;

            string mode;
            try {
                mode = addrStringConfiguration.Settings[ CFG_DATA_FILE_MODE ].Value;
                // The parse ignores case, so "append" also matches APPEND. A missing or unknown
                // name falls through to the catch.
                _dataFileMode = (Conversions.DataFileMode.Type)Enum.Parse( typeof( Conversions.DataFileMode.Type ), mode, true );
            } catch( Exception ) {
                _dataFileMode = Conversions.DataFileMode.Type.APPEND;
            }

            if( _sensorList.Count > CHANNEL_COUNT ) {
                // With 300 sensors this calls RemoveRange(256, 44) and keeps the first 256. Only
                // the in-memory list shrinks until save runs.
                _sensorList.RemoveRange( CHANNEL_COUNT, _sensorList.Count - CHANNEL_COUNT );
            }
        }

        /// <summary>
        /// "3, 7,x,70000" gives [3, 7]. UInt16.Parse accepts surrounding spaces, while text that is
        /// not a number or lies outside 0..65535 is skipped without notice. When every item fails,
        /// the list ends up empty, not null.
        /// </summary>
        private void ParseThermList( string therms ) {
            if( string.IsNullOrEmpty( therms ) )
                return;

            String[] vals = therms.Split( ',' );
            if( vals == null || vals.Length == 0 )
                return;

            _thermList = new List<UInt16>();
            foreach( string v in vals ) {
                try {
                    _thermList.Add( UInt16.Parse( v ) );
                } catch( Exception ) {
                }
            }
        }

        private void SetProperties( Xmlconfig addrStringConfiguration ) {
            try {
                addrStringConfiguration.Settings[ CFG_ID ].Value = Id;
                addrStringConfiguration.Settings[ CFG_NAME ].Value = Name;
                addrStringConfiguration.Settings[ CFG_DESCRIPTION ].Value = Description;
                addrStringConfiguration.Settings[ CFG_CREATION_DATE ].Value = DateCreated;

                // An empty or null list leaves the stored thermistor string unwritten.
                if( _thermList != null && _thermList.Count > 0 ) {
                    StringBuilder therms = new StringBuilder();
                    foreach( ushort v in _thermList )
                        therms.Append( ',' ).Append( v );

                    // Each value is written with a leading comma and the first one is cut off, so
                    // [3, 7, 12] becomes ",3,7,12" and then "3,7,12".
                    addrStringConfiguration.Settings[ CFG_THERM_STRING ].Value = therms.ToString().Substring( 1 );
                }

                addrStringConfiguration.Settings[ CFG_DATA_FILE_MODE ].Value = _dataFileMode.ToString();
                addrStringConfiguration.Settings[ CFG_DATA_FILE_NAME ].Value = _dataFileName;

                addrStringConfiguration.Settings[ CFG_ORDINAL_POSITION ].IntValue = OrdinalPosition;
            } catch( Exception e ) {
                // Errors are only logged, so save still goes on to write the sensor ids.
                Log.Error( "Error saving string properties: ", e );
            }
        }

        // ----------------------------

        public String DataPath {
            get {
                // A FullPath of "C:\proj\s1\" gives "C:\proj\s1\data\" on Windows.
                return FullPath + "data" + System.IO.Path.DirectorySeparatorChar;
            }
        }

        public Conversions.DataFileMode.Type DataFileModeType {
            get { return _dataFileMode; }
            set { _dataFileMode = value; }
        }

        public String DataFileName {
            get { return _dataFileName; }
            set { _dataFileName = value; }
        }

        public int MaxChannelCount { get { return CHANNEL_COUNT; } }

        public List<SensorConfig> SensorList {
            get { return _sensorList; }
            set { _sensorList = value; }
        }

        public List<UInt16> ThermList {
            get { return _thermList; }
        }

        //-------------------------------

        public void AddSensor( SensorConfig sensor, bool resetList ) {
            if( resetList ) {
                _sensorList.Clear();
                // Only the id references in this file are cleared; the sensors' own configuration
                // folders are left as they are.
                _addrStringConfiguration.Settings[ "sensors" ].RemoveChildren();
            }

            AddSensor( sensor );
        }

        public void AddSensor( SensorConfig sensor ) {
            // A null or empty Id is rejected before anything is written.
            if( sensor.Id == null || sensor.Id.Length == 0 ) {
                throw new Exception( "Invalid sensor ID: " + sensor.Id );
            }

            // The sensor's own configuration is created before the reference is added. A failed
            // commit below is only logged, so the sensor stays in memory and on disk without a
            // committed reference.
            sensor.saveAsNewConfiguration( FullPath + sensor.Id );
            _sensorList.Add( sensor );

            //--- Persist the sensor Ids in the main string config file
            ConfigSetting setting = _addrStringConfiguration.Settings[ "sensors/sensor##" ];
            setting[ "id" ].Value = sensor.Id;

            try {
                _addrStringConfiguration.Commit();
            } catch( Exception e ) {
                Log.Error( "ERROR saving new Probe in Datalogger configuration: ", e );
            }
        }

        public void AddSensor( String id, SensorConfig sensor ) {
            // Adds to the in-memory list only; nothing is written.
            _sensorList.Add( sensor );
        }

        public void AddThermistor( ushort sensor, bool resetList ) {
            if( _thermList == null )
                _thermList = new List<ushort>();

            // With resetList set, AddThermistor(5, true) leaves the list as [5].
            if( resetList )
                _thermList.Clear();

            _thermList.Add( sensor );
        }

        public AddressableStringConfig Copy( String newId ) {
            // Only the new id, the description, the creation date and the data-file mode carry
            // over. The copy has no sensors, thermistors, name, path or open configuration, so
            // save throws on it until saveAsNewConfiguration has run.
            AddressableStringConfig aScf = new AddressableStringConfig( newId );

            //--- Transfer other properties
            aScf.Description = Description;
            aScf.DateCreated = DateCreated;
            aScf._dataFileMode = _dataFileMode;

            return aScf;
        }

        public static AddressableStringConfig createFromConfiguration( String ipiStringConfigPath ) {
            AddressableStringConfig ipiString = null;

            // getConfiguration logs and returns null when the file cannot be loaded, and this
            // method then returns null too.
            Xmlconfig ipiStringConfiguration = ConfigUtils.getConfiguration( ipiStringConfigPath, ADDR_STRING_CONFIG_FILE );
            if( null != ipiStringConfiguration ) {
                ipiString = new AddressableStringConfig( ipiStringConfiguration );
                // A configuration whose id is empty is rejected with null.
                if( ipiString.Id == "" ) return null;
            }

            return ipiString;
        }
        public override bool delete( BaseConfigObject childObject ) {
            bool retVal = true;

            // The check succeeds when the object's runtime type is SensorConfig or derives from it.
            if( typeof( SensorConfig ).IsAssignableFrom( childObject.GetType() ) ) {
                //--- Gage
                try {
                    SensorConfig sensor = (SensorConfig)childObject;
                    // The sensor is removed from the list, and save then rewrites the references.
                    // The sensor's own folder is not removed.
                    _sensorList.Remove( sensor );
                    save();
                } catch( CaltetixConfigurationException e ) {
                    Log.Error( "Sensor delete failed: " + e.Message );
                    retVal = false;
                }
            } else {
                Log.Error( "Sensor delete did not take place: wrong object type: " + childObject.GetType().Name );
                retVal = false;
            }

            return retVal;
        }

        public static String generateNewId() {
            // The id is built from month, day, hour, minute and second, two digits each, so calls
            // within the same second return the same id.
            return "ADDR" + DateTime.Now.ToString( "MMddHHmmss" );
        }

        public override String GetLabel() {
            return "STR: " + Name;
        }

        public SensorConfig GetSensorByName( String name ) {
            if( name == null || name == "" )
                return null;

            // Returns the first sensor with a matching name, or null for a null or empty name or
            // when none matches.
            foreach( SensorConfig s in _sensorList)
                if( s.Name == name )
                    return s;

            return null;
        }

        public SensorConfig GetSensorById( String id ) {
            if( id == null || id == "" )
                return null;

            foreach( SensorConfig s in _sensorList )
                if( s.Id== id )
                    return s;

            return null;
        }

        public override void save() {
            if( null == _addrStringConfiguration ) {
                throw new CaltetixConfigurationException( "Invalid save operation.  Configuration does not exist for this String." );
            }

            // The open configuration is cleaned before the properties and sensor references are
            // written again.
            _addrStringConfiguration.Clean();

            //--- Properties/Attributes
            SetProperties( _addrStringConfiguration );

            //--- Sensor Ids
            _addrStringConfiguration.Settings[ "sensors" ].RemoveChildren();
            // Null entries are skipped. When a reference fails to commit, that sensor's own save
            // is skipped and the loop moves on.
            foreach( SensorConfig sensor in _sensorList ) {
                if( sensor != null ) {
                    ConfigSetting setting = _addrStringConfiguration.Settings[ "sensors/sensor##" ];
                    setting[ "id" ].Value = sensor.Id;

                    try {
                        _addrStringConfiguration.Commit();
                    } catch( Exception e ) {
                        Log.Error( "ERROR saving new child in String configuration: ", e );
                        continue;
                    }

                    //--- Save them
                    sensor.save();
                }
            }

            //--- And update the main configuration
            try {
                // The file is written to the folder and file name it was loaded from. A failure
                // here is only logged.
                _addrStringConfiguration.Save( _addrStringConfiguration.GetPath() + _addrStringConfiguration.GetFile() );
            } catch( CaltetixConfigurationException e ) {
                Log.Error( "Error saving existing IpiString configuration: " + e );
            }
        }

        /// <summary>
        /// Save the current configuration as a new configuration in the supplied location.
        /// </summary>
        /// <param name="ipiStringConfigPath">base location for the configuration.  Base configuration file is created here.</param>
        public void saveAsNewConfiguration( String ipiStringConfigPath ) {
            // A new configuration is made even when one is loaded, so the file is written at the
            // supplied location and the old one is left as it is.
            _addrStringConfiguration = ConfigUtils.createNewConfiguration( ipiStringConfigPath, ADDR_STRING_CONFIG_FILE, "configuration" );

            // The creation date is reset, because this is stored as a new configuration.
            DateCreated = getCurrentDate();

            SetProperties( _addrStringConfiguration );
            // FullPath has to move to the new location before the sensors are saved under it.
            FullPath = _addrStringConfiguration.GetPath();

            //--- Save this new configuration immediately, its sensors anew below it.
            try {
                foreach( SensorConfig sensor in _sensorList ) {
                    // Each sensor is written as a new configuration under the new folder, and an
                    // id reference is appended. Any exception is logged and not thrown.
                    sensor.saveAsNewConfiguration( FullPath + sensor.Id );
                    _addrStringConfiguration.Settings[ "sensors/sensor##" ][ "id" ].Value = sensor.Id;
                }
                _addrStringConfiguration.Save( _addrStringConfiguration.GetPath() + _addrStringConfiguration.GetFile() );
            } catch( Exception e ) {
                Log.Error( "Error saving new IpiString configuration: " + e );
            }
        }

        public override String ToString() {
            return Id;
        }
    }
}
