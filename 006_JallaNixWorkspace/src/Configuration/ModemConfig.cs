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

        private void SetProperties( Xmlconfig modemConfiguration ) {
            modemConfiguration.Settings[ CFG_ID ].Value = Id;
            modemConfiguration.Settings[ CFG_NAME ].Value = Name;
            modemConfiguration.Settings[ CFG_DESCRIPTION ].Value = Description;
            modemConfiguration.Settings[ CFG_CREATION_DATE ].Value = DateCreated;
            modemConfiguration.Settings[ CFG_ORDINAL_POSITION ].IntValue = OrdinalPosition;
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
            if( null == _modemConfiguration ) {
                _modemConfiguration = ConfigUtils.createNewConfiguration( modemConfigPath, MODEM_CONFIG_FILE, "configuration" );
            } else {
                _modemConfiguration.Settings[ "configuration" ].RemoveChildren();
            }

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
