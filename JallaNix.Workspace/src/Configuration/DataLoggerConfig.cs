/*
 * Holds one data logger's settings in fields with defaults, fills them from a .logger XML
 * configuration when constructed, and writes them back through save or saveAsNewConfiguration.
 * GetProperties reads each setting, most of them through ConfigValues or ValueToInt with the
 * field's current value as fallback, and then loads each listed sensor from its own sub folder.
 * SetProperties is the mirror image: it writes every field back under the same keys and rebuilds
 * the interval list. save and saveAsNewConfiguration both call SetProperties and then SaveSensors
 * before writing the file; save does this under a per-instance lock and throws on failure, while
 * saveAsNewConfiguration first switches to a new configuration and folder and only logs failures.
 */
using System;
using System.Collections.Generic;
using JallaNix.XMLConfiguration;
using JallaNix.Workspace.Conversions;
using JallaNix.Workspace.Models;

namespace JallaNix.Workspace.Configuration {
    /// <summary>
    /// One data logger of a project. It lives in its own folder (project FullPath + id, the
    /// logger's hardware id) in a .logger file; its sensors live in sub folders named by their ids,
    /// and the logger file keeps only their ids. The data files go to the data folder below it.
    /// </summary>
    public class DataLoggerConfig : ProjectChildConfig {
        /// <summary>
        /// Setting names in the .logger file, shared by GetProperties and SetProperties; renaming
        /// one means existing files no longer supply that value and the field keeps its default.
        /// </summary>
        private const string CFG_CONNECTION_TYPE = "connectionType";
        private const string CFG_CONN_DIRECT_PORT = "connDirectPort";
        private const string CFG_CONN_DIRECT_BAUD_RATE = "connDirectBaudRate";
        private const string CFG_CONN_NETWORK_IP = "connNetworkIp";
        private const string CFG_CONN_NETWORK_PORT = "connNetworkPort";
        private const string CFG_CONN_NETWORK_ADDRESS = "connNetworkAddress";
        private const string CFG_NETWORK_ADDRESS_ENABLED = "networkAddressEnabled";
        private const string CFG_NETWORK_ADDRESS_ENABLED_SET = "networkAddressEnabledSet";
        private const string CFG_SINGLE_INTERVAL_ENABLED = "singleIntervalEnabled";
        private const string CFG_INTERVAL_LENGTH = "intervalLength";
        private const string CFG_LOG_INTERVALS = "logIntervals";
        private const string CFG_MEMORY_WRAPPING_ENABLED = "memoryWrappingEnabled";
        private const string CFG_TOTAL_READINGS = "totalReadings";
        private const string CFG_START_TIME_ENABLED = "startTimeEnabled";
        private const string CFG_START_TIME = "startTime";
        private const string CFG_STOP_TIME_ENABLED = "stopTimeEnabled";
        private const string CFG_STOP_TIME = "stopTime";
        private const string CFG_DATE_FORMAT = "dateFormat";
        private const string CFG_TIME_FORMAT = "timeFormat";
        private const string CFG_OUTPUT_DATE_SEPARATOR = "outputDateSeparator";
        private const string CFG_DATA_FILE_MODE = "dataFileMode";
        private const string CFG_DATA_FILE_NAME = "dataFileName";
        private const string CFG_DATA_COLLECTION_MODE = "dataCollectionMode";
        private const string CFG_USER_POSITION = "userPosition";
        private const string CFG_LAST_COLLECTED_DATE = "lastCollectedDate";
        private const string CFG_LAST_DATA_EXPORT_DATE = "lastDataExportDate";
        private const string CFG_SCHEDULE_ADDED = "scheduleAdded";
        private const string CFG_SCHEDULE_HOURS = "scheduleHours";
        private const string CFG_SCHEDULE_MINUTES = "scheduleMinutes";
        private const string CFG_SCHEDULE_REPEAT = "scheduleRepeat";
        private const string CFG_SCHEDULE_REPEAT_INTERVAL = "scheduleRepeatInterval";
        private const string CFG_SCHEDULED_EXPORT = "scheduledExport";
        private const string CFG_EXPORT_FILE_FORMAT = "exportFileFormat";
        private const string CFG_EXPORT_LOCATION = "exportLocation";
        private const string CFG_EXPORT_SEPARATOR_CHAR = "exportSeparatorChar";
        private const string CFG_EXPORT_META_DATA = "exportMetaData";
        private const string CFG_EXPORT_DATE_ORDINAL = "exportDateOrdinal";
        private const string CFG_WRITE_FILE_HEADERS_ENABLED = "writeFileHeadersEnabled";

        /// <summary>
        /// The scan interval a model needs at least, in seconds.
        /// </summary>
        private const double DEFAULT_MIN_SCAN_INTERVAL = 3.0;

        /// <summary>
        /// Stays NONE when no file is loaded; otherwise it is replaced by
        /// DataLoggerModel.fromString of the stored name, and SetProperties writes it back with
        /// ToString.
        /// </summary>
        private DataLoggerModel.DataLoggerModels _model = DataLoggerModel.DataLoggerModels.NONE;
        /// <summary>
        /// The live list that SensorList and getSensorList hand out, so sensors a caller adds or
        /// removes are exactly what SaveSensors writes. On load it holds only sensors whose file
        /// could be read.
        /// </summary>
        private List<SensorConfig> _sensorList = new List<SensorConfig>();

        //--- Connection
        private ConnectionType _connType = ConnectionType.SERIAL;
        /// <summary>
        /// These connection defaults apply to a new logger or to a file that lacks the setting;
        /// GetProperties passes each one back as its own fallback.
        /// </summary>
        private String _connDirectPort = "COM1";
        private int _connDirectBaudRate = 9600;
        private String _connNetworkIp = "";
        private int _connNetworkPort = 0;
        private int _connNetworkAddress = 0;
        /// <summary>
        /// _isNetworkAddressEnabledSet has only a setter, but both flags are read from and written
        /// to the file.
        /// </summary>
        private bool _isNetworkAddressEnabled = false;
        private bool _isNetworkAddressEnabledSet = false;

        //--- Logger settings
        private bool _isSingleIntervalEnabled = true;
        /// <summary>
        /// Seconds; kept when the stored value is missing, because ValueToInt gets the field as
        /// fallback.
        /// </summary>
        private int _intervalLength = 60;
        /// <summary>
        /// Rebuilt on load from the logInterval children. A child without length or iterations
        /// gives 0 for that part.
        /// </summary>
        private List<LogarithmicInterval> _logarithmicIntervals = new List<LogarithmicInterval>();
        private bool _isMemoryWrappingEnabled = true;
        /// <summary>
        /// The enum name is stored; a name that is not a defined member falls back to this default
        /// on load.
        /// </summary>
        private TotalReadings.Type _totalReadingsType = TotalReadings.Type.TWO_THOUSAND_FORTY_EIGHT;
        private bool _isStartTimeEnabled = false;
        /// <summary>
        /// Unlike most fields, start and stop times are read from the raw setting Value with no
        /// fallback, so the loaded value replaces the empty default whatever it holds.
        /// </summary>
        private String _startTime = "";
        private bool _isStopTimeEnabled = false;
        private String _stopTime = "";
        // NONE until the logger has been asked for its formats.
        private DateFormat.Type _dateFormatType = DateFormat.Type.NONE;
        /// <summary>
        /// Stays NONE unless the file holds a defined TimeFormat.Type name.
        /// </summary>
        private TimeFormat.Type _timeFormatType = TimeFormat.Type.NONE;
        private DateSeparator.Type _outputDateSeparator = DateSeparator.Type.PERIOD;

        //--- Data file and collection
        private DataFileMode.Type _dataFileMode = DataFileMode.Type.APPEND;
        /// <summary>
        /// Read from the raw setting Value on load, like the date strings below it.
        /// </summary>
        private String _dataFileName = "";
        private DataCollection.Type _dataCollectionType = DataCollection.Type.NONE;
        /// <summary>
        /// Starts at 1 for a logger with no stored position.
        /// </summary>
        private int _userPosition = 1;
        private String _lastCollectedDate = "";
        private String _lastDataExportDate = "";

        //--- Schedule and export
        private bool _scheduleAdded = false;
        private int _scheduleHours = 0;
        private int _scheduleMinutes = 0;
        private bool _scheduleRepeat = false;
        /// <summary>
        /// Hours. Stored with the round-trip format so the double reads back unchanged.
        /// </summary>
        private double _scheduleRepeatInterval = 24;
        private bool _scheduledExport = false;
        private String _exportFileFormat = "CSV";
        private String _exportLocation = "";
        private String _exportSeparatorChar = "Comma";
        private bool _exportMetaData = false;
        private bool _isExportDateOrdinal = false;
        private bool _isWriteFileHeadersEnabled = true;

        //--- Not to be stored in the logger configuration
        private Xmlconfig _loggerConfiguration = null;
        /// <summary>
        /// Per-instance lock taken by save, so saves of this object from different threads run one
        /// after another.
        /// </summary>
        private readonly object _saveLock = new object();

        /// <summary>
        /// Loads the whole logger, sensors included, from the .logger file in the given folder.
        /// When that file cannot be read the defaults stay and the object has no backing
        /// configuration, so save() throws.
        /// </summary>
        /// <param name="id">the logger's hardware id; also the name of its folder</param>
        /// <param name="path">the logger's folder</param>
        public DataLoggerConfig( String id, String path )
            : base( id, ConfigurationType.DATA_LOGGER ) {
            // A trailing backslash is added because sensor folders are built as FullPath + id and
            // DataPath as FullPath + "data". For example "C:\\proj\\L1" becomes "C:\\proj\\L1\\",
            // so sensor S3 is looked for in "C:\\proj\\L1\\S3".
            FullPath = path.EndsWith( "\\" ) ? path : path + "\\";

            // The file is looked for in the path exactly as passed; FullPath only affects the
            // child paths built later.
            Xmlconfig loggerConfiguration = ConfigUtils.getConfiguration( path, DATA_LOGGER_CONFIG_FILE );
            if( null != loggerConfiguration ) {
                _loggerConfiguration = loggerConfiguration;
                // This has to run after FullPath is set, since loading the sensors builds their
                // folders from FullPath.
                GetProperties( loggerConfiguration );
            }
        }

        /// <summary>
        /// Called only from the constructor, while the interval and sensor lists are still empty;
        /// the loops below append to them, so a second call would add each entry twice.
        /// </summary>
        private void GetProperties( Xmlconfig loggerConfiguration ) {
            ConfigSetting s = loggerConfiguration.Settings;

            Name = s[ CFG_NAME ].Value;
            Description = s[ CFG_DESCRIPTION ].Value;
            DateCreated = s[ CFG_CREATION_DATE ].Value;
            // A missing or unreadable ordinal position gives 0.
            OrdinalPosition = s[ CFG_ORDINAL_POSITION ].ValueToInt( 0 );
            _model = DataLoggerModel.fromString( s[ CFG_MODEL ].Value );

            // GetEnum parses case-insensitively and also requires a defined member. "network"
            // loads as NETWORK, but "7" parses as a number, fails IsDefined because ConnectionType
            // has values 0 to 3, and so keeps SERIAL.
            _connType = ConfigValues.GetEnum( s[ CFG_CONNECTION_TYPE ], _connType );
            _connDirectPort = ConfigValues.GetString( s[ CFG_CONN_DIRECT_PORT ], _connDirectPort );
            _connDirectBaudRate = s[ CFG_CONN_DIRECT_BAUD_RATE ].ValueToInt( _connDirectBaudRate );
            // Raw Value, no fallback: a stored IP replaces the empty default as is.
            _connNetworkIp = s[ CFG_CONN_NETWORK_IP ].Value;
            _connNetworkPort = s[ CFG_CONN_NETWORK_PORT ].ValueToInt( _connNetworkPort );
            _connNetworkAddress = s[ CFG_CONN_NETWORK_ADDRESS ].ValueToInt( _connNetworkAddress );
            _isNetworkAddressEnabled = ConfigValues.GetBool( s[ CFG_NETWORK_ADDRESS_ENABLED ], _isNetworkAddressEnabled );
            _isNetworkAddressEnabledSet = ConfigValues.GetBool( s[ CFG_NETWORK_ADDRESS_ENABLED_SET ], _isNetworkAddressEnabledSet );

            _isSingleIntervalEnabled = ConfigValues.GetBool( s[ CFG_SINGLE_INTERVAL_ENABLED ], _isSingleIntervalEnabled );
            _intervalLength = s[ CFG_INTERVAL_LENGTH ].ValueToInt( _intervalLength );
            // Children are read in file order, which is the order SetProperties wrote them, so the
            // list order is kept across a save and load.
            foreach( ConfigSetting interval in s[ CFG_LOG_INTERVALS ].GetNamedChildren( "logInterval" ) ) {
                _logarithmicIntervals.Add( new LogarithmicInterval( interval[ "length" ].ValueToInt( 0 ),
                                                                    interval[ "iterations" ].ValueToInt( 0 ) ) );
            }
            _isMemoryWrappingEnabled = ConfigValues.GetBool( s[ CFG_MEMORY_WRAPPING_ENABLED ], _isMemoryWrappingEnabled );
            // Stored names that are not TotalReadings.Type members keep TWO_THOUSAND_FORTY_EIGHT.
            _totalReadingsType = ConfigValues.GetEnum( s[ CFG_TOTAL_READINGS ], _totalReadingsType );
            _isStartTimeEnabled = ConfigValues.GetBool( s[ CFG_START_TIME_ENABLED ], _isStartTimeEnabled );
            _startTime = s[ CFG_START_TIME ].Value;
            _isStopTimeEnabled = ConfigValues.GetBool( s[ CFG_STOP_TIME_ENABLED ], _isStopTimeEnabled );
            _stopTime = s[ CFG_STOP_TIME ].Value;
            // Date and time formats stay NONE unless the file holds a defined member name.
            _dateFormatType = ConfigValues.GetEnum( s[ CFG_DATE_FORMAT ], _dateFormatType );
            _timeFormatType = ConfigValues.GetEnum( s[ CFG_TIME_FORMAT ], _timeFormatType );
            _outputDateSeparator = ConfigValues.GetEnum( s[ CFG_OUTPUT_DATE_SEPARATOR ], _outputDateSeparator );

            _dataFileMode = ConfigValues.GetEnum( s[ CFG_DATA_FILE_MODE ], _dataFileMode );
            _dataFileName = s[ CFG_DATA_FILE_NAME ].Value;
            // Collection mode falls back to NONE for a missing or unknown name.
            _dataCollectionType = ConfigValues.GetEnum( s[ CFG_DATA_COLLECTION_MODE ], _dataCollectionType );
            _userPosition = s[ CFG_USER_POSITION ].ValueToInt( _userPosition );
            _lastCollectedDate = s[ CFG_LAST_COLLECTED_DATE ].Value;
            _lastDataExportDate = s[ CFG_LAST_DATA_EXPORT_DATE ].Value;

            _scheduleAdded = ConfigValues.GetBool( s[ CFG_SCHEDULE_ADDED ], _scheduleAdded );
            _scheduleHours = s[ CFG_SCHEDULE_HOURS ].ValueToInt( _scheduleHours );
            _scheduleMinutes = s[ CFG_SCHEDULE_MINUTES ].ValueToInt( _scheduleMinutes );
            _scheduleRepeat = ConfigValues.GetBool( s[ CFG_SCHEDULE_REPEAT ], _scheduleRepeat );
            // GetDouble uses the invariant culture, so "1.5" loads as 1.5. "1,5" does not parse
            // under NumberStyles.Float, so the interval stays 24.
            _scheduleRepeatInterval = ConfigValues.GetDouble( s[ CFG_SCHEDULE_REPEAT_INTERVAL ], _scheduleRepeatInterval );
            _scheduledExport = ConfigValues.GetBool( s[ CFG_SCHEDULED_EXPORT ], _scheduledExport );
            _exportFileFormat = ConfigValues.GetString( s[ CFG_EXPORT_FILE_FORMAT ], _exportFileFormat );
            _exportLocation = s[ CFG_EXPORT_LOCATION ].Value;
            _exportSeparatorChar = ConfigValues.GetString( s[ CFG_EXPORT_SEPARATOR_CHAR ], _exportSeparatorChar );
            _exportMetaData = ConfigValues.GetBool( s[ CFG_EXPORT_META_DATA ], _exportMetaData );
            _isExportDateOrdinal = ConfigValues.GetBool( s[ CFG_EXPORT_DATE_ORDINAL ], _isExportDateOrdinal );
            // GetBool accepts "True" or "False" in any case, with spaces trimmed; anything else
            // keeps the current value.
            _isWriteFileHeadersEnabled = ConfigValues.GetBool( s[ CFG_WRITE_FILE_HEADERS_ENABLED ], _isWriteFileHeadersEnabled );

            // Sensors whose file cannot be loaded are skipped, so the list holds no nulls.
            foreach( ConfigSetting t in s[ CFG_SENSOR ].GetNamedChildren( "sensor" ) ) {
                // Only the id is kept in the logger file; everything else about the sensor comes
                // from its own folder.
                string id = t[ CFG_ID ].Value;
                // FullPath already ends with a backslash here, so this is the sensor's folder
                // directly below the logger.
                SensorConfig sensor = SensorConfig.createFromConfiguration( FullPath + id );

                if( sensor != null )
                    _sensorList.Add( sensor );
            }
        }

        /// <summary>
        /// Writes every property; the sensor and interval lists are rewritten by the callers.
        /// </summary>
        private void SetProperties( Xmlconfig loggerConfiguration ) {
            // Called from save after Clean and from saveAsNewConfiguration on a fresh
            // configuration, in both cases before the sensor ids are written.
            ConfigSetting s = loggerConfiguration.Settings;

            // The id is written for completeness; GetProperties does not read it back, because the
            // constructor takes the id as an argument.
            s[ CFG_ID ].Value = Id;
            s[ CFG_NAME ].Value = Name;
            s[ CFG_DESCRIPTION ].Value = Description;
            s[ CFG_CREATION_DATE ].Value = DateCreated;
            s[ CFG_ORDINAL_POSITION ].IntValue = OrdinalPosition;
            // Written as the enum name, which DataLoggerModel.fromString turns back into the model
            // on load.
            s[ CFG_MODEL ].Value = _model.ToString();

            // Enums are stored by name, and GetEnum reads those names back case-insensitively.
            s[ CFG_CONNECTION_TYPE ].Value = _connType.ToString();
            s[ CFG_CONN_DIRECT_PORT ].Value = _connDirectPort;
            s[ CFG_CONN_DIRECT_BAUD_RATE ].IntValue = _connDirectBaudRate;
            s[ CFG_CONN_NETWORK_IP ].Value = _connNetworkIp;
            s[ CFG_CONN_NETWORK_PORT ].IntValue = _connNetworkPort;
            s[ CFG_CONN_NETWORK_ADDRESS ].IntValue = _connNetworkAddress;
            // bool.ToString gives "True" or "False", which bool.TryParse in GetBool accepts on
            // load.
            ConfigValues.Set( s[ CFG_NETWORK_ADDRESS_ENABLED ], _isNetworkAddressEnabled );
            ConfigValues.Set( s[ CFG_NETWORK_ADDRESS_ENABLED_SET ], _isNetworkAddressEnabledSet );

            ConfigValues.Set( s[ CFG_SINGLE_INTERVAL_ENABLED ], _isSingleIntervalEnabled );
            s[ CFG_INTERVAL_LENGTH ].IntValue = _intervalLength;
            ConfigValues.Set( s[ CFG_MEMORY_WRAPPING_ENABLED ], _isMemoryWrappingEnabled );
            s[ CFG_TOTAL_READINGS ].Value = _totalReadingsType.ToString();
            ConfigValues.Set( s[ CFG_START_TIME_ENABLED ], _isStartTimeEnabled );
            s[ CFG_START_TIME ].Value = _startTime;
            ConfigValues.Set( s[ CFG_STOP_TIME_ENABLED ], _isStopTimeEnabled );
            s[ CFG_STOP_TIME ].Value = _stopTime;
            s[ CFG_DATE_FORMAT ].Value = _dateFormatType.ToString();
            s[ CFG_TIME_FORMAT ].Value = _timeFormatType.ToString();
            s[ CFG_OUTPUT_DATE_SEPARATOR ].Value = _outputDateSeparator.ToString();

            s[ CFG_DATA_FILE_MODE ].Value = _dataFileMode.ToString();
            s[ CFG_DATA_FILE_NAME ].Value = _dataFileName;
            s[ CFG_DATA_COLLECTION_MODE ].Value = _dataCollectionType.ToString();
            s[ CFG_USER_POSITION ].IntValue = _userPosition;
            s[ CFG_LAST_COLLECTED_DATE ].Value = _lastCollectedDate;
            s[ CFG_LAST_DATA_EXPORT_DATE ].Value = _lastDataExportDate;

            ConfigValues.Set( s[ CFG_SCHEDULE_ADDED ], _scheduleAdded );
            s[ CFG_SCHEDULE_HOURS ].IntValue = _scheduleHours;
            s[ CFG_SCHEDULE_MINUTES ].IntValue = _scheduleMinutes;
            ConfigValues.Set( s[ CFG_SCHEDULE_REPEAT ], _scheduleRepeat );
            // ConfigValues.Set uses "R" with the invariant culture, so a value such as 0.1 or 1.5
            // is written with a period and reads back exactly.
            ConfigValues.Set( s[ CFG_SCHEDULE_REPEAT_INTERVAL ], _scheduleRepeatInterval );
            ConfigValues.Set( s[ CFG_SCHEDULED_EXPORT ], _scheduledExport );
            s[ CFG_EXPORT_FILE_FORMAT ].Value = _exportFileFormat;
            s[ CFG_EXPORT_LOCATION ].Value = _exportLocation;
            s[ CFG_EXPORT_SEPARATOR_CHAR ].Value = _exportSeparatorChar;
            ConfigValues.Set( s[ CFG_EXPORT_META_DATA ], _exportMetaData );
            ConfigValues.Set( s[ CFG_EXPORT_DATE_ORDINAL ], _isExportDateOrdinal );
            ConfigValues.Set( s[ CFG_WRITE_FILE_HEADERS_ENABLED ], _isWriteFileHeadersEnabled );

            // The old interval children are removed first, so intervals taken out of the list do
            // not linger in the file and the order on disk follows the list.
            s[ CFG_LOG_INTERVALS ].RemoveChildren();
            foreach( LogarithmicInterval interval in _logarithmicIntervals ) {
                // The "##" path is requested once per interval to get the child that holds that
                // interval's length and iterations; GetProperties reads them back as logInterval
                // children.
                ConfigSetting setting = s[ CFG_LOG_INTERVALS + "/logInterval##" ];
                setting[ "length" ].IntValue = interval.Length;
                setting[ "iterations" ].IntValue = interval.Iterations;
            }
        }

        // ----------------------------

        public DataLoggerModel.DataLoggerModels Model {
            get { return _model; }
            set { _model = value; }
        }

        /// <summary>
        /// In channel order. The same list getSensorList() returns.
        /// </summary>
        public List<SensorConfig> SensorList {
            // Returns the field itself, not a copy, so callers edit the list that save writes.
            get { return _sensorList; }
        }

        public List<SensorConfig> getSensorList() {
            return _sensorList;
        }

        /// <summary>
        /// Always below the logger's folder. On Windows, FullPath "C:\\proj\\L1\\" gives
        /// "C:\\proj\\L1\\data\\"; moving the logger with saveAsNewConfiguration moves this path
        /// with it.
        /// </summary>
        public String DataPath {
            get {
                return FullPath + "data" + System.IO.Path.DirectorySeparatorChar;
            }
        }

        public String getDataPath() {
            return DataPath;
        }

        #region Connection

        /// <summary>
        /// Read-only here; it changes only through the value loaded from the file.
        /// </summary>
        public ConnectionType ConnType {
            get { return _connType; }
        }

        public String ConnDirectPort {
            get { return _connDirectPort; }
            set { _connDirectPort = value; }
        }

        public int ConnDirectBaudRate {
            get { return _connDirectBaudRate; }
            set { _connDirectBaudRate = value; }
        }

        public String ConnNetworkIp {
            get { return _connNetworkIp; }
        }

        public int ConnNetworkPort {
            get { return _connNetworkPort; }
        }

        public int ConnNetworkAddress {
            get { return _connNetworkAddress; }
        }

        public bool IsNetworkAddressEnabled {
            get { return _isNetworkAddressEnabled; }
        }

        /// <summary>
        /// Records that network addressing has been enabled on the logger.
        /// </summary>
        public bool IsNetworkAddressEnabledSet {
            set { _isNetworkAddressEnabledSet = value; }
        }

        #endregion

        #region Logger settings

        public bool IsSingleIntervalEnabled {
            get { return _isSingleIntervalEnabled; }
        }

        /// <summary>
        /// Scan interval in seconds.
        /// </summary>
        public int IntervalLength {
            get { return _intervalLength; }
        }

        /// <summary>
        /// Sent to the logger in list order.
        /// </summary>
        public List<LogarithmicInterval> LogarithmicIntervals {
            // The live list; changes to it are written by the next SetProperties.
            get { return _logarithmicIntervals; }
        }

        public bool IsMemoryWrappingEnabled {
            get { return _isMemoryWrappingEnabled; }
        }

        public TotalReadings.Type TotalReadingsType {
            get { return _totalReadingsType; }
        }

        public bool IsStartTimeEnabled {
            get { return _isStartTimeEnabled; }
        }

        /// <summary>
        /// HH:mm
        /// </summary>
        public String StartTime {
            get { return _startTime; }
        }

        public bool IsStopTimeEnabled {
            get { return _isStopTimeEnabled; }
        }

        /// <summary>
        /// HH:mm
        /// </summary>
        public String StopTime {
            get { return _stopTime; }
        }

        public DateFormat.Type DateFormatType {
            get { return _dateFormatType; }
            set { _dateFormatType = value; }
        }

        public TimeFormat.Type TimeFormatType {
            get { return _timeFormatType; }
            set { _timeFormatType = value; }
        }

        public DateSeparator.Type OutputDateSeparator {
            get { return _outputDateSeparator; }
        }

        #endregion

        #region Data file and collection

        public DataFileMode.Type DataFileModeType {
            get { return _dataFileMode; }
            set { _dataFileMode = value; }
        }

        /// <summary>
        /// The current data file, in DataPath.
        /// </summary>
        public String DataFileName {
            get { return _dataFileName; }
            set { _dataFileName = value; }
        }

        public DataCollection.Type DataCollectionType {
            get { return _dataCollectionType; }
            set { _dataCollectionType = value; }
        }

        /// <summary>
        /// The next array to read from the logger.
        /// </summary>
        public int UserPosition {
            // Read and written like any other field; it reaches the file only when save runs.
            get { return _userPosition; }
            set { _userPosition = value; }
        }

        /// <summary>
        /// Date and time of the last array collected, "yyyyDDD HH:mm:ss".
        /// </summary>
        public String LastCollectedDate {
            get { return _lastCollectedDate; }
            set { _lastCollectedDate = value; }
        }

        /// <summary>
        /// Set-only; the value is used only when SetProperties writes it to the file.
        /// </summary>
        public String LastDataExportDate {
            set { _lastDataExportDate = value; }
        }

        #endregion

        #region Schedule and export

        public bool ScheduleAdded {
            get { return _scheduleAdded; }
        }

        /// <summary>
        /// Time of day of the first collection.
        /// </summary>
        public int ScheduleHours {
            get { return _scheduleHours; }
        }

        public int ScheduleMinutes {
            get { return _scheduleMinutes; }
        }

        public bool ScheduleRepeat {
            get { return _scheduleRepeat; }
        }

        /// <summary>
        /// Hours between collections.
        /// </summary>
        public double ScheduleRepeatInterval {
            get { return _scheduleRepeatInterval; }
        }

        public bool ScheduledExport {
            get { return _scheduledExport; }
            set { _scheduledExport = value; }
        }

        /// <summary>
        /// CSV, DAT, TXT or VDV.
        /// </summary>
        public String ExportFileFormat {
            get { return _exportFileFormat; }
            set { _exportFileFormat = value; }
        }

        /// <summary>
        /// The export folder, ending with a backslash.
        /// </summary>
        public String ExportLocation {
            get { return _exportLocation; }
            set { _exportLocation = value; }
        }

        /// <summary>
        /// Comma, Semicolon or Tab.
        /// </summary>
        public String ExportSeparatorChar {
            get { return _exportSeparatorChar; }
            set { _exportSeparatorChar = value; }
        }

        public bool ExportMetaData {
            get { return _exportMetaData; }
            set { _exportMetaData = value; }
        }

        public bool IsExportDateOrdinal {
            get { return _isExportDateOrdinal; }
            set { _isExportDateOrdinal = value; }
        }

        public bool IsWriteFileHeadersEnabled {
            get { return _isWriteFileHeadersEnabled; }
            set { _isWriteFileHeadersEnabled = value; }
        }

        /// <summary>
        /// Sets the time of day of the first collection, the hours between collections, whether
        /// collections repeat and whether the logger takes part in scheduling.
        /// </summary>
        public void SetSchedule( int hours, int minutes, double repeatInterval, bool repeat, bool added ) {
            // Values are stored as given, with no range checks, and reach the file only on the
            // next save.
            _scheduleHours = hours;
            _scheduleMinutes = minutes;
            _scheduleRepeatInterval = repeatInterval;
            _scheduleRepeat = repeat;
            _scheduleAdded = added;
        }

        #endregion

        //-------------------------------

        /// <summary>
        /// Minimum scan interval in seconds of the given model.
        /// </summary>
        public static double getMinimumScanInterval( DataLoggerModel.DataLoggerModels model ) {
            return DEFAULT_MIN_SCAN_INTERVAL;
        }

        /// <summary>
        /// A detached copy with every property and the same sensors but no backing configuration,
        /// so changes to it do not reach this logger and it cannot be saved.
        /// </summary>
        public DataLoggerConfig copy( String newId ) {
            // MemberwiseClone copies every field, including FullPath and the lock object. The
            // fields below are then replaced so that the copy can diverge.
            DataLoggerConfig copy = (DataLoggerConfig)MemberwiseClone();
            // Only the Id changes; FullPath still points at this logger's folder until
            // saveAsNewConfiguration gives the copy its own.
            copy.Id = newId;
            // With no configuration the copy's save throws, while saveAsNewConfiguration can still
            // give it one of its own.
            copy._loggerConfiguration = null;
            // The lists are new, so adding or removing entries in the copy leaves this logger's
            // lists alone, but the SensorConfig objects in them are the same instances.
            copy._sensorList = new List<SensorConfig>( _sensorList );
            copy._logarithmicIntervals = new List<LogarithmicInterval>( _logarithmicIntervals );
            return copy;
        }

        /// <summary>
        /// Removing a sensor the list does not hold changes nothing, yet save still runs and the
        /// result is true. Any failure from save, wrapped or not, shows up as a
        /// CaltetixConfigurationException and gives false.
        /// </summary>
        public override bool delete( BaseConfigObject childObject ) {
            bool retVal = true;

            if( childObject is SensorConfig ) {
                //--- Gage
                try {
                    // The sensor is removed from the list before the save, so the list no longer
                    // holds it even if the save then fails.
                    _sensorList.Remove( (SensorConfig)childObject );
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

        public override String GetLabel() {
            return "DL: " + Name;
        }

        /// <summary>
        /// Saving with no backing configuration throws, as does any failure to write; callers on
        /// the collection and scheduler threads save the same logger, so saves run one at a time.
        /// </summary>
        public override void save() {
            // Checked before taking the lock. This is the case of a logger whose file could not be
            // read, or of a copy.
            if( null == _loggerConfiguration ) {
                throw new CaltetixConfigurationException( "Invalid save operation.  Configuration does not exist for this Datalogger." );
            }

            // Keeps the clean, the rewrite and the file write of one save together, apart from
            // other saves of this instance.
            lock( _saveLock ) {
                try {
                    // The order matters: clean, write all fields, save the sensors and rewrite
                    // their ids, and write the file last. A failure in any earlier step leaves the
                    // logger file on disk as it was.
                    _loggerConfiguration.Clean();

                    //--- Properties/Attributes
                    SetProperties( _loggerConfiguration );

                    //--- Sensor Ids
                    SaveSensors( false );

                    //--- And update the main configuration
                    _loggerConfiguration.Save( _loggerConfiguration.GetPath() + _loggerConfiguration.GetFile() );
                } catch( CaltetixConfigurationException ) {
                    // A configuration exception, such as one from a sensor's save, is passed on as
                    // is and not wrapped a second time.
                    throw;
                } catch( Exception e ) {
                    // Every other failure is wrapped with the logger id and kept as the inner
                    // exception, so callers need to catch only one type.
                    throw new CaltetixConfigurationException( "Error saving Datalogger configuration " + Id + ": " + e.Message, e );
                }
            }
        }

        /// <summary>
        /// Rewrites the sensor id list, and saves each sensor: a new configuration of its own in
        /// its folder below this logger when asNew is set.
        /// </summary>
        private void SaveSensors( bool asNew ) {
            // The sensor id children are removed and then re-added in list order. Each sensor is
            // saved before its id is written, so if a sensor save throws, the ids after it are not
            // written.
            _loggerConfiguration.Settings[ CFG_SENSOR ].RemoveChildren();
            foreach( SensorConfig sensor in _sensorList ) {
                // With asNew set, each sensor gets its own new configuration under FullPath; the
                // caller sets FullPath to the new location first.
                if( asNew )
                    sensor.saveAsNewConfiguration( FullPath + sensor.Id );
                else
                    sensor.save();

                // A new sensor child per sensor, holding only its id, which GetProperties later
                // uses to find the sensor's folder.
                ConfigSetting setting = _loggerConfiguration.Settings[ CFG_SENSOR + "/sensor##" ];
                setting[ CFG_ID ].Value = sensor.Id;
            }
        }

        /// <summary>
        /// Save the current configuration, sensors included, as a new configuration in the
        /// supplied location.
        /// </summary>
        /// <param name="loggerConfigPath">the logger's folder. The logger file is created here.</param>
        public void saveAsNewConfiguration( String loggerConfigPath ) {
            // A new configuration is made even when one is loaded, so the file is written at the
            // supplied location and the old one is left as it is.
            _loggerConfiguration = ConfigUtils.createNewConfiguration( loggerConfigPath, DATA_LOGGER_CONFIG_FILE, "configuration" );

            // A new configuration counts as created now, so the creation date of the source is
            // replaced.
            DateCreated = getCurrentDate();

            // Every field, including the current Id, goes into the new configuration before the
            // sensors are written.
            SetProperties( _loggerConfiguration );
            // FullPath follows the new configuration. This must happen before SaveSensors so that
            // the sensors are saved below the new folder, and it also moves DataPath.
            FullPath = _loggerConfiguration.GetPath();

            //--- Save this new configuration immediately.
            try {
                // Unlike save, failures here are only logged and not thrown. The object keeps the
                // new configuration either way, so a later save writes to the new location.
                SaveSensors( true );
                _loggerConfiguration.Save( _loggerConfiguration.GetPath() + _loggerConfiguration.GetFile() );
            } catch( Exception e ) {
                Log.Error( "Error saving new Datalogger configuration: " + e );
            }
        }
    }
}
