using System;
using JallaNix.XMLConfiguration;

namespace JallaNix.Workspace.Configuration {
    /// <summary>
    /// A hole of a project. It lives in its own folder (project FullPath + id) in a .hole file.
    /// </summary>
    public class HoleConfig : ProjectChildConfig {

        //--- Not to be stored in the hole configuration
        private Xmlconfig _holeConfiguration = null;

        private HoleConfig( Xmlconfig holeConfiguration )
            : base( holeConfiguration.Settings[ CFG_ID ].Value, ConfigurationType.HOLE ) {

            _holeConfiguration = holeConfiguration;

            FullPath = holeConfiguration.GetPath();
            Name = holeConfiguration.Settings[ CFG_NAME ].Value;
            Description = holeConfiguration.Settings[ CFG_DESCRIPTION ].Value;
            DateCreated = holeConfiguration.Settings[ CFG_CREATION_DATE ].Value;
            OrdinalPosition = holeConfiguration.Settings[ CFG_ORDINAL_POSITION ].ValueToInt( 0 );
        }

        private void SetProperties( Xmlconfig holeConfiguration ) {
            holeConfiguration.Settings[ CFG_ID ].Value = Id;
            holeConfiguration.Settings[ CFG_NAME ].Value = Name;
            holeConfiguration.Settings[ CFG_DESCRIPTION ].Value = Description;
            holeConfiguration.Settings[ CFG_CREATION_DATE ].Value = DateCreated;
            holeConfiguration.Settings[ CFG_ORDINAL_POSITION ].IntValue = OrdinalPosition;
        }

        /// <summary>
        /// Returns null when the file cannot be read or has no id.
        /// </summary>
        public static HoleConfig createFromConfiguration( String holeConfigPath ) {
            HoleConfig hole = null;

            Xmlconfig holeConfiguration = ConfigUtils.getConfiguration( holeConfigPath, HOLE_CONFIG_FILE );
            if( null != holeConfiguration ) {
                hole = new HoleConfig( holeConfiguration );
                if( hole.Id == "" ) return null;
            }

            return hole;
        }

        /// <summary>
        /// A hole has no children.
        /// </summary>
        public override bool delete( BaseConfigObject childObject ) {
            return false;
        }

        public override String GetLabel() {
            return "HOLE: " + Name;
        }

        public override void save() {
            if( null == _holeConfiguration ) {
                throw new CaltetixConfigurationException( "Invalid save operation.  Configuration does not exist for this Hole." );
            }

            _holeConfiguration.Clean();
            SetProperties( _holeConfiguration );

            try {
                _holeConfiguration.Save( _holeConfiguration.GetPath() + _holeConfiguration.GetFile() );
            } catch( CaltetixConfigurationException e ) {
                Log.Error( "Error saving existing Hole configuration: " + e );
            }
        }

        /// <summary>
        /// Save the current configuration as a new configuration in the supplied location.
        /// </summary>
        public void saveAsNewConfiguration( String holeConfigPath ) {
            // A new configuration is made even when one is loaded, so the file is written at the
            // supplied location and the old one is left as it is.
            _holeConfiguration = ConfigUtils.createNewConfiguration( holeConfigPath, HOLE_CONFIG_FILE, "configuration" );

            DateCreated = getCurrentDate();

            SetProperties( _holeConfiguration );
            FullPath = _holeConfiguration.GetPath();

            //--- Save this new configuration immediately.
            try {
                _holeConfiguration.Save( _holeConfiguration.GetPath() + _holeConfiguration.GetFile() );
            } catch( Exception e ) {
                Log.Error( "Error saving new Hole configuration: " + e );
            }
        }
    }
}
