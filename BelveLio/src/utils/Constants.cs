/*
 * Holds shared values used across the program: characters to reject in names, file names,
 * String.Format templates for data file header lines, one-character device command codes, revision
 * thresholds, preference labels and dialog message text. All members are constants, except the
 * character array, which is a static field.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace BelveLio.utils
{
    /// <summary>
    /// Utilities, constants, so on.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// A set of characters to exclude; string.IndexOfAny with this array returns the first
        /// position of any of them, or -1 when a name has none.
        /// </summary>
        static public char[] VERBOTEN_CHARS = new char[] {'@', '#', '$', '%', '^', '&', '*',
  ':', ';', '\'', '|', '[', ']', '{', '}', ',', '.', '<', '>',
  '/', '?', '\\', '"' };

        public const string CONFIG_FILE = "Config.xml";
        public const string CONVERSIONS_FILE = "Conversions.xml";

        /// <summary>
        /// Takes three format arguments; String.Format with fewer than three throws
        /// FormatException.
        /// </summary>
        public const string FILE_HEADER = "SELSAVIO 604{0}(v{1},{2});2.0;FORMAT II";
        /// <summary>
        /// Each label is padded to ten characters ending in a colon, so values line up from column
        /// 11; "HOLE NO. :" and "#READINGS:" are also ten.
        /// </summary>
        public const string PROJ_NAME = "PROJECT  :{0}";
        public const string HOLE_NUM = "HOLE NO. :{0}";
        public const string LOC_NAME = "LOCATION :{0}";
        public const string SURVEY_DATE = "DATE     :{0}";
        public const string SURVEY_TIME = "TIME     :{0}";
        public const string PROBE_NUM = "PROBE NO.:{0}";
        public const string FILENAME = "FILE NAME:{0}";
        public const string NUM_READS = "#READINGS:{0}";
        public const string READ_UNITS = "UNITS    :{0}";
        /// <summary>
        /// Column headings for the data rows; the padding lines them up with fixed-width numeric
        /// columns.
        /// </summary>
        public const string DATA_HEADER = "FLEVEL,    A+,    A-,    B+,    B-";
        public const string DATA_HDR_COMPASS = "FLEVEL,    HEADING";
        public const string DATA_HEADER_TM = "    A+,    A-,    Date/Time";
        public const string DATA_HEADER_DIGI_TM = "    A+,      A-,      B+,      B-,      Date/Time";

        public const string FOUR_CHANNEL_MULTIPLEXER = "4 Channel Multiplexer";
        public const string SIXTEEN_CHANNEL_MULTIPLEXER = "16 Channel Multiplexer";
        public const string LOGGING_STOPPED = "Logging Stopped.";
        public const string LOGGING_STARTED = "Logging started.";
        public const string LOG_INTERVALS_DISABLED = "Log intervals disabled.";
        public const string MONITOR_MODE_ENABLED = "Monitor mode enabled.";
        public const string LOG_INTERVALS = "Log intervals disabled";
        
        /// <summary>
        /// One-character command codes: digits 0 to 4 for readings and version queries, letters and
        /// "#" for the rest, with Y and N as yes and no replies.
        /// </summary>
        public const string CMD_TAKE_VA_READING        = "0";
        public const string CMD_TAKE_VB_READING        = "1";
        public const string CMD_TAKE_BATTERY_READING   = "2";
        public const string CMD_TAKE_NEG_12V_READING   = "3";
        public const string CMD_GET_FIRMWARE_VERSION   = "4";
        public const string CMD_CALIBRATE_COMPASS      = "C";
        public const string CMD_ENTER_OR_GET_GAGE_PARAMS = "G";
        public const string CMD_GET_PROBE_SERIAL_NUMBER = "#";
        public const string CMD_GET_PROBE_TEMPERATURE  = "T";
        public const string CMD_GET_DIGI_REEL_VERSION  = "V";
        public const string CMD_ACK_YES                = "Y";
        public const string CMD_ACK_NO                 = "N";

        /// <summary>
        /// Held as a short; 32 is the ASCII code of the space character.
        /// </summary>
        public const short CMD_END_LOOP = 32; // ^Space key

        /// <summary>
        /// Each pair gives a major and a minor revision, 2 and 5 for both the probe and the reel.
        /// </summary>
        public const Int32 DIGI_PRB_COMPASS_MAJ_REV = 2;
        public const Int32 DIGI_PRB_COMPASS_MIN_REV = 5;

        public const Int32 DIGI_REEL_COMPASS_MAJ_REV = 2;
        public const Int32 DIGI_REEL_COMPASS_MIN_REV = 5;

        public const Int32 PROBE_TIMEOUT = 60;

        /// <summary>
        /// Choices for what to write in place of missing values; NAN_VALUE is the lowercase text
        /// written for a NaN.
        /// </summary>
        public const string PREFS_NOTHING = "Nothing";
        public const string PREFS_BLANKS = "Blanks";
        public const string PREFS_NANS = "NaN(s)";
        public const string NAN_VALUE = "nan";

        public const string MSG_Enable = "Enable";
        public const string MSG_Disable = "Disable";
        public const string MSG_Created_on = "Created on:";

        public const string WORKSPACE  = "Workspace";
        public const string PROJECT    = "Project";
        public const string ADDR_STRING = "String";
        public const string DATALOGGER = "DataLogger";
        public const string SENSOR = "Sensor";

        // Workspace dialog message strings
        public const string MSG_WRKSPC_TITLE_FOLDER = "Select Workspace Folder";
        public const string MSG_WRKSPC_TITLE_NAME = "Select Workspace Name";
        public const string MSG_WRKSPC_LINE1_FOLDER = "LogView stores your projects in a folder called a workspace.";
        public const string MSG_WRKSPC_LINE2_FOLDER = "Choose a workspace folder for this session.";
        public const string MSG_NO_WORKSPACES_LINE1 = "An initial folder called a workspace must be created to store projects and data in.";
        public const string MSG_NO_WORKSPACES_LINE2 = "Enter a workspace folder or use the Browse button [...] to navigate to or create a new folder.";
        public const string MSG_WORKSPACES_INIT_LINE1 = "Enter a unique, descriptive, name for the initial workspace.";
        public const string MSG_WORKSPACES_INIT_LINE2 = "After pressing \"Select\", you'll be asked to specify a location for your new (or existing) workspace.";
        public const string MSG_WRKSPC_LINE2_NAME = "Select the workspace to switch to from the list of names below (or enter a new name):";

        /// <summary>
        /// {0} takes the number of files and {1} a suffix such as STR_Confirm_Yes_No.
        /// </summary>
        public const string STR_ConfirmDataFileDelete = "Are you REALLY sure you want to delete {0} data files?{1}";
        public const string STR_Confirm_Yes_No = "\n\nTap \"Yes\" to confirm or \"No\" to cancel the delete operation.";
        public const string STR_SaveSurveyData = "Would you like to save survey data?";
        public const string STR_SaveCompassData = "Save compass survey data?";
        public const string STR_SaveTiltmeterData = "Save tiltmeter data?";
        public const string STR_UnsavedData = "Unsaved data";
        public const string STR_SaveUsingAutoInc = "Save using auto-increment suffix?";
        public const string STR_SavedUsing = "Saved using...";
        public const string STR_Disconnecting = "Disconnecting...";
        public const string STR_Compass = "Compass";
        public const string STR_Tiltmeter = "Tiltmeter";
        public const string STR_feet = "feet";
        public const string STR_meters = "meters";

        /// <summary>
        /// {0} is the directory separator repeated between segments and {1} the workspace name;
        /// formatting with a backslash gives an absolute path on drive C.
        /// </summary>
        public const String STR_LOGVIEW_WRKSPC_BASE_FOLDER = "C:{0}Users{0}Public{0}Documents{0}Caltetix{0}LogView{0}Workspaces{0}{1}";

        /// <summary>
        /// Labels for the ways new data can be written to a data file.
        /// </summary>
        public const String DATA_FILE_APPEND = "Append data to existing file";
        public const String DATA_FILE_WRITE_NEW = "Write data to new file";
        public const String DATA_FILE_CREATE_NEW_THEN_APPEND = "Create new file then append data";
        public const String DATA_FILE_NA = "No data file was found";
    };
}
