/*
 * Abstract base for workspace configuration objects. It holds the shared id, type, name,
 * description, creation date, full path and ordinal position, along with the file-name and
 * element-name constants that subclasses use when reading and writing XML. Objects sort by ordinal
 * position, and subclasses supply the label, child delete and save.
 */
using System;
using System.Globalization;
using NLog;

using JallaNix.XMLConfiguration;

namespace JallaNix.Workspace.Configuration {
    public abstract class BaseConfigObject : IComparable {
        public static String WKSPC_CONFIG_FILE = ".wkspc";

        /// <summary>
        /// File names for each kind of configuration, which ConfigUtils joins to a folder path.
        /// </summary>
        protected static String PROJ_CONFIG_FILE = ".proj";
        protected static String ADDR_STRING_CONFIG_FILE = ".string";
        protected static String DATA_LOGGER_CONFIG_FILE = ".logger";
        protected static String SENSOR_CONFIG_FILE = ".gage";
        public static String PROBE_LIB_CONFIG_FILE = ".prblib";
        protected static String PROBE_CONFIG_FILE = ".probe";
        protected static String HOLE_CONFIG_FILE = ".hole";

        protected static String CFG_MODEL = "model";
        protected static String CFG_DESCRIPTION = "description";
        protected static String CFG_CREATION_DATE = "dateCreated";
        protected static String CFG_NAME = "name";
        protected static String CFG_ID = "id";
        protected static String CFG_ORDINAL_POSITION = "ordinalPosition";
        protected static String CFG_SENSOR = "sensors";

        protected static NLog.Logger Log = NLog.LogManager.GetLogger( "*" );
        
        private int _ordinalPosition = 0;


        private ConfigurationType configType;
        protected String _id;


        /// <summary>
        /// Only the id and type are set here; the other properties start as empty strings or 0
        /// until a subclass loads or assigns them.
        /// </summary>
        protected BaseConfigObject( String id, ConfigurationType configType ) {
            _id = id;
            this.configType = configType;
        }

        public ConfigurationType ConfigType {
            get { return configType; }
            protected set { configType = value; }
        }

        private String dateCreated = "";
        public String DateCreated {
            get { return dateCreated; }
            protected set { dateCreated = value; }
        }

        private String description = "";
        public String Description {
            get { return description; }
            set { description = value; }
        }

        public String Id {
            get { return _id; }
            protected set { _id = value; }
        }

        private String fullPath = "";
        public String FullPath {
            get { return fullPath; }
            protected set { fullPath = value; }
        }

        private String name = "";
        public String Name {
            get { return name; }
            set { name = value; }
        }

        public int OrdinalPosition {
            get { return _ordinalPosition; }
            protected set { _ordinalPosition = value; }
        }

        protected String getCurrentDate() {
            // Gives month/day/year with a 24-hour time, the same "MM/dd/yyyy HH:mm:ss" pattern
            // that CreationDateCompare parses.
            return DateTime.Now.ToString( "MM/dd/yyyy HH:mm:ss", CultureInfo.GetCultureInfo( "en-US" ) );
        }

        #region IComparable Members

        public int CompareTo( Object o ) {
            // The argument is cast to ProjectChildConfig, so any other type throws
            // InvalidCastException, and a null argument leads to NullReferenceException below.
            ProjectChildConfig config = (ProjectChildConfig)o;

            int returnVal = 0;
            // Compares only ordinal positions: 2 against 5 gives -1, and equal positions give 0,
            // so lower ordinals sort first.
            if( OrdinalPosition > config.OrdinalPosition ) {
                returnVal = 1;
            } else if( OrdinalPosition < config.OrdinalPosition ) {
                returnVal = -1;
            }

            return returnVal;
        }

        #endregion



        public abstract String GetLabel();
        public abstract bool delete( BaseConfigObject childObject );
        public abstract void save();
    }
}
