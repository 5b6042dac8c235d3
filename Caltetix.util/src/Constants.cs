using System;
using System.Linq;

namespace Caltetix.util
{
    /// <summary>
    /// Holds the app's settings indexes, recorder revision thresholds, file names and user-facing
    /// strings; every member is a compile-time constant except VERBOTEN_CHARS.
    /// </summary>
    public static class Constants
    {
        // general data type objects used as indexes
        public const int BAUD = 0;
        /// <summary>
        /// BAUD, DBITS, CHAR_DLY and LINE_DLY are positions 0 to 3 in a settings array, so they
        /// must stay distinct and contiguous.
        /// </summary>
        public const int DBITS = 1;
        public const int CHAR_DLY = 2;
        public const int LINE_DLY = 3;

        // this is a version-specific location (thanks to endianness)
        // this means that for other locations, we must check the version
        // to determine where the info is stored
        public const int LC2_BAUD_CHNG_MAJ_REV = 5;
        /// <summary>
        /// Each MAJ_REV/MIN_REV pair is a major.minor threshold, for example 5.0 here, and both
        /// values have to be compared together.
        /// </summary>
        public const int LC2_BAUD_CHNG_MIN_REV = 0;

        public const int LC2XN_BAUD_CHNG_MAJ_REV = 3;
        public const int LC2XN_BAUD_CHNG_MIN_REV = 0;

        public const int LC3_MAJOR_REV = 1;
        public const int LC3_MINOR_REV = 0;

        /// <summary>
        /// This threshold (5.2) is higher than the baud change threshold (5.0), so a 5.1 recorder
        /// has the baud change but not this one.
        /// </summary>
        public const int LC2_R1_MINUS_R0_CHNG_MAJ_REV = 5;
        public const int LC2_R1_MINUS_R0_CHNG_MIN_REV = 2;

        public const int LC2XN_R1_MINUS_R0_CHNG_MAJ_REV = 3;
        public const int LC2XN_R1_MINUS_R0_CHNG_MIN_REV = 1;

        /// <summary>
        /// This 1.5 cutoff sits below the LC2XN baud change threshold of 3.0, so LC2XN recorders
        /// older than 3.0 can still be on either side of it.
        /// </summary>
        public const int LC2XN_57K_CUTOFF_MAJOR_REV = 1;
        public const int LC2XN_57K_CUTOFF_MINOR_REV = 5;

        /// <summary>
        /// 24 * 60 * 60 * 1000 = 86,400,000, which fits in an int; multiplying by whole days can
        /// overflow once the count reaches 25.
        /// </summary>
        public const int MILLISECS_PER_DAY = 24 * 60 * 60 * 1000;
        /// <summary>
        /// The product is worked out in int and then widened to double, which gives 3,600,000.0.
        /// </summary>
        public const double MILLISECS_PER_HOUR = 60 * 60 * 1000;

        // Lithium battery cutoff for 3.5.5.7 loggers
        // non-mobile mode is default; Lo-volt (3.2V) is always passed through
        public const double LITHIUM_MAX_VOLTS = 3.2; // lo-volt: power restart allowed; data collection allowed; 
        /// <summary>
        /// The three voltages must stay in descending order (3.2 &gt; 2.8 &gt; 2.5) because
        /// together they mark out the bands described on these lines.
        /// </summary>
        public const double LITHIUM_MIDBAND_HI_VOLTS = 2.8; //hi-volt (start mobile lithium pwr mode): power restart not allowed; data collection allowed; 
        public const double LITHIUM_MIDBAND_LOW_VOLTS = 2.5; //lo-volt (cut-off mobile lithium pwr mode): power restart allowed; data collection not allowed; 

        // Configuration Files
        public const String LOGVIEW_CONFIG_FILE = "logViewConfig.xml";
        public const String LOGVIEW_CONVERSIONS_FILE = "logViewConversions.xml";
        public const String TEMP_DATA_COLLECTION_FILE = "tempDataCollection.dat";

        // Application messages
        public const String APPLICATION_TITLE = "Caltetix LogView";

        public const string JULIAN_DATE = "julian";
        public const string GREGORIAN_DATE = "gregorian";

        public const string CHAR_DASH = "-";
        /// <summary>
        /// This is a char rather than a string because it is passed to Split and IndexOf as a
        /// single delimiter.
        /// </summary>
        public const char CHAR_COMMA = ',';
        public const string CHAR_SEMI_COLON = ";";
        public const string CHAR_TAB = "\t";
        public const string DASHES = "---";

        /// <summary>
        /// This is a static array and not a const, so its contents can be changed at runtime by any
        /// caller.
        /// </summary>
        public static char[] VERBOTEN_CHARS = { '@', '#', '$', '%', '^', '&', '*', ':',
            ';', '\'', '|', '[', ']', '{', '}', ',', '.', '<', '>', '/', '?', '\\', '"' };

        // Export Delimiter options
        public const string MSG_COMMA = "Comma";

        // Workspace selection messages
        public const String MSG_WRKSPC_TITLE_FOLDER = "Select Workspace Folder";
        public const String MSG_WRKSPC_TITLE_NAME = "Select Workspace Name";
        public const String MSG_WRKSPC_LINE1_FOLDER = "LogView stores your projects in a folder called a workspace.";
        public const String MSG_WRKSPC_LINE2_FOLDER = "Choose a workspace folder for this session.";
        public const String MSG_NO_WORKSPACES_LINE1 = "An initial folder called a workspace must be created to store projects and data in.";
        public const String MSG_NO_WORKSPACES_LINE2 = "Enter a workspace folder or use the Browse button [...] to navigate to or create a new folder.";
        public const String MSG_WORKSPACES_INIT_LINE1 = "Enter a unique, descriptive, name for the initial workspace.";
        public const String MSG_WORKSPACES_INIT_LINE2 = "After pressing \"Select\", you'll be asked to specify a location for your new workspace.";
        public const String MSG_WRKSPC_LINE2_NAME = "Select the workspace to switch to from the list of names below (or enter a new name):";

        // Project select messages
        public const String MSG_SELECT_PROJECT_NAME = "Select the project (or enter a new name) where the new datalogger will be imported to:";
        public const String MSG_SELECT_PROJECT_EXPORT = "Select the project to be exported:";
        public const String MSG_WRKSPC_LINE2_NEW_NAME = "Choose a name for this new workspace.";

        // Event messages
        public const string MSG_WARN_MEMORY_RESET = "Memory reset will result in the loss of all stored data.\nDo you want to continue?\n ";
        public const string MSG_MEM_RST_WARN_DLG_TITLE = "Memory reset warning";

        // Messages visible to user
        public const String MSG_STATUS_LOGGING_STARTED = "Logging started";
        public const String MSG_STATUS_LOGGING_STOPPED = "Logging stopped";
        /// <summary>
        /// Empty on purpose, so that an unknown logging state shows no status text.
        /// </summary>
        public const String MSG_STATUS_LOGGING_UNKNOWN = "";
        public const String MSG_STATUS_MONITORING_STARTED = "Monitoring started";
        public const String MSG_STATUS_MONITORING_STOPPED = "Monitoring stopped";
        public const String MSG_STATUS_UPLOADING = "Uploading settings...";
        public const String MSG_STATUS_CONNECTING = "Connecting...";
        public const String MSG_STATUS_CONNECTED = "Connected";
        public const String MSG_STATUS_DISCONNECTING = "Disconnecting...";
        public const String MSG_STATUS_DISCONNECTED = "Disconnected";
        public const String MSG_STATUS_COLLECTING = "Collecting...";
        public const String MSG_STATUS_NOT_YET = "Not Started Yet";
        public const String MSG_STATUS_WAITING = "Waiting to Start";
        public const String MSG_STATUS_ERROR = "Error. See log.";
        public const String MSG_STATUS_EXPORTING = "Exporting...";
        public const String MSG_STATUS_FINISHED = "Finished";

        /// <summary>
        /// {0} takes the name of the collection or export that failed, through String.Format.
        /// </summary>
        public const String MSG_FORMAT_COLLECTION_ERROR = "Collection/export {0} failed";

        // value for data columns accumulated that exceed the buffer length (stored as part of arrayIndex)
        public const String NAN_VALUE = "nan";

        // header data for export
        public const String META_DATA_HDR = "METADATA";
        public const String WORKSPACE = "Workspace";
        public const String PROJECT = "Project";
        public const String NETWORK = "Network";
        public const String DATALOGGER = "Datalogger";
        public const String SENSOR = "Sensor";

        /// <summary>
        /// These strings are configuration task names, so each value has to be unique within its
        /// struct.
        /// </summary>
        public struct LoggerTypes {
            // Datalogger Configuration Tasks
            public const String General = "General Info";
            public const String MemFormat = "Memory Format";
            public const String Intervals = "Intervals";
            public const String Connection = "Connection";
            public const String DataCollect = "Data Collection";
        }

        //types of sensors for configuration UI
        //each requires different UI handling
        public struct SensorTypes {
            // NOTE: General Info is used for "almost all" sensors
            public const String General = "General Info";
            public const String UnitConvert = "Unit Conversion";
            public const String TempCorrect = "Temperature Correction";
        }

        public enum Orient
        {
            Portrait, Landscape
        }

        //strings
        public const String STR_SelectFile2View = "Select File to View:";
        public const String STR_File_corruption = "File corruption";
    }
}
