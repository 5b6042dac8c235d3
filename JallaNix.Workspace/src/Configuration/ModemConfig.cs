using System;
using JallaNix.XMLConfiguration;

namespace JallaNix.Workspace.Configuration {
    /// <summary>
    /// A modem of a project. It lives in its own folder (project FullPath + id) in a .modem file.
    /// </summary>
    public class ModemConfig : ProjectChildConfig {
        private const string MODEM_CONFIG_FILE = ".modem";

        //--- Not to be stored in the modem configuration
        private Xmlconfig _modemConfiguration = null;

        /// <summary>
        /// Create an empty ModemConfig; used for creating new configurations.
        /// </summary>
        public ModemConfig( String id )
            : base( id, ConfigurationType.MODEM ) {
        }

        private ModemConfig( Xmlconfig modemConfiguration )
            : base( modemConfiguration.Settings[ CFG_ID ].Value, ConfigurationType.MODEM ) {

            _modemConfiguration = modemConfiguration;

            FullPath = modemConfiguration.GetPath();
            Name = modemConfiguration.Settings[ CFG_NAME ].Value;
            Description = modemConfiguration.Settings[ CFG_DESCRIPTION ].Value;
            DateCreated = modemConfiguration.Settings[ CFG_CREATION_DATE ].Value;
            OrdinalPosition = modemConfiguration.Settings[ CFG_ORDINAL_POSITION ].ValueToInt( 0 );
        }

        private void SetProperties( Xmlconfig modemConfiguration ) {
            modemConfiguration.Settings[ CFG_ID ].Value = Id;
            modemConfiguration.Settings[ CFG_NAME ].Value = Name;
            modemConfiguration.Settings[ CFG_DESCRIPTION ].Value = Description;
            modemConfiguration.Settings[ CFG_CREATION_DATE ].Value = DateCreated;
            modemConfiguration.Settings[ CFG_ORDINAL_POSITION ].IntValue = OrdinalPosition;
        }

        /// <summary>
        /// Returns null when the file cannot be read or has no id.
        /// </summary>
        public static ModemConfig createFromConfiguration( String modemConfigPath ) {
            ModemConfig modem = null;

            Xmlconfig modemConfiguration = ConfigUtils.getConfiguration( modemConfigPath, MODEM_CONFIG_FILE );
            if( null != modemConfiguration ) {
                modem = new ModemConfig( modemConfiguration );
                if( modem.Id == "" ) return null;
            }

            return modem;
        }

        /// <summary>
        /// A modem has no children.
        /// </summary>
        public override bool delete( BaseConfigObject childObject ) {
            return false;
        }

        public override String GetLabel() {
            return "MODEM: " + Name;
        }

        public override void save() {
            if( null == _modemConfiguration ) {
                throw new CaltetixConfigurationException( "Invalid save operation.  Configuration does not exist for this Modem." );
            }

            _modemConfiguration.Clean();
            SetProperties( _modemConfiguration );

            try {
                _modemConfiguration.Save( _modemConfiguration.GetPath() + _modemConfiguration.GetFile() );
            } catch( CaltetixConfigurationException e ) {
                Log.Error( "Error saving existing Modem configuration: " + e );
            }
        }

        /// <summary>
        /// Save the current configuration as a new configuration in the supplied location.
        /// </summary>
        public void saveAsNewConfiguration( String modemConfigPath ) {
            // A new configuration is made even when one is loaded, so the file is written at the
            // supplied location and the old one is left as it is.
            _modemConfiguration = ConfigUtils.createNewConfiguration( modemConfigPath, MODEM_CONFIG_FILE, "configuration" );

            DateCreated = getCurrentDate();

            SetProperties( _modemConfiguration );
            FullPath = _modemConfiguration.GetPath();

            //--- Save this new configuration immediately.
            try {
                _modemConfiguration.Save( _modemConfiguration.GetPath() + _modemConfiguration.GetFile() );
            } catch( Exception e ) {
                Log.Error( "Error saving new Modem configuration: " + e );
            }
        }
    }
}
