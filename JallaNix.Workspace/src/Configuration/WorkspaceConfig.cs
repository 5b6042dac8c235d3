using System;
using System.Collections.Generic;
using JallaNix.XMLConfiguration;

namespace JallaNix.Workspace.Configuration {
    /// <summary>
    /// A workspace: a folder with a .wkspc file that lists the ids of its projects. Each project
    /// lives in the folder FullPath + project id.
    /// </summary>
    public class WorkspaceConfig : BaseConfigObject {
        private const string CFG_PROJECTS = "projects";

        private List<ProjectConfig> _projectList = new List<ProjectConfig>();

        //--- Not to be stored in the workspace configuration
        private Xmlconfig _workspaceConfiguration = null;

        /// <summary>
        /// Create a workspace that is not saved yet; saveAsNewConfiguration writes it.
        /// </summary>
        /// <param name="id">an empty or null id is replaced by a new one</param>
        /// <param name="name">the workspace name</param>
        /// <param name="description">description</param>
        /// <param name="fullPath">the workspace folder</param>
        /// <param name="isNew">true for a workspace the user has just created</param>
        public WorkspaceConfig( String id, String name, String description, String fullPath, bool isNew )
            : base( String.IsNullOrEmpty( id ) ? generateNewId() : id, ConfigurationType.WORKSPACE ) {
            Name = name;
            Description = description;
            FullPath = fullPath.EndsWith( "\\" ) ? fullPath : fullPath + "\\";
        }

        /// <summary>
        /// Loads the workspace and its projects. A project that cannot be loaded is logged and left
        /// out.
        /// </summary>
        private WorkspaceConfig( Xmlconfig workspaceConfiguration )
            : base( workspaceConfiguration.Settings[ CFG_ID ].Value, ConfigurationType.WORKSPACE ) {

            _workspaceConfiguration = workspaceConfiguration;

            FullPath = workspaceConfiguration.GetPath();
            FullPath = FullPath.EndsWith( "\\" ) ? FullPath : FullPath + "\\";
            Name = workspaceConfiguration.Settings[ CFG_NAME ].Value;
            Description = workspaceConfiguration.Settings[ CFG_DESCRIPTION ].Value;
            DateCreated = workspaceConfiguration.Settings[ CFG_CREATION_DATE ].Value;
            OrdinalPosition = workspaceConfiguration.Settings[ CFG_ORDINAL_POSITION ].ValueToInt( 0 );

            foreach( ConfigSetting p in workspaceConfiguration.Settings[ CFG_PROJECTS ].GetNamedChildren( "project" ) ) {
                string id = p[ CFG_ID ].Value;
                try {
                    ProjectConfig project = ProjectConfig.createFromConfiguration( FullPath + id );
                    if( project != null )
                        _projectList.Add( project );
                } catch( Exception e ) {
                    Log.Error( "Error loading project " + id + " of workspace " + Name + ": " + e.Message );
                }
            }

            // ProjectConfig cannot be sorted by its own comparison, so order by ordinal here.
            _projectList.Sort( ( a, b ) => a.OrdinalPosition.CompareTo( b.OrdinalPosition ) );
        }

        private void SetProperties( Xmlconfig workspaceConfiguration ) {
            workspaceConfiguration.Settings[ CFG_ID ].Value = Id;
            workspaceConfiguration.Settings[ CFG_NAME ].Value = Name;
            workspaceConfiguration.Settings[ CFG_DESCRIPTION ].Value = Description;
            workspaceConfiguration.Settings[ CFG_CREATION_DATE ].Value = DateCreated;
            workspaceConfiguration.Settings[ CFG_ORDINAL_POSITION ].IntValue = OrdinalPosition;

            //--- Project Ids
            workspaceConfiguration.Settings[ CFG_PROJECTS ].RemoveChildren();
            foreach( ProjectConfig project in _projectList ) {
                ConfigSetting setting = workspaceConfiguration.Settings[ CFG_PROJECTS + "/project##" ];
                setting[ CFG_ID ].Value = project.Id;
            }
        }

        /// <summary>
        /// The loaded projects, in user order; the same instances on every call.
        /// </summary>
        public List<ProjectConfig> getProjects() {
            return _projectList;
        }

        /// <summary>
        /// Returns null when the folder holds no readable workspace file.
        /// </summary>
        public static WorkspaceConfig createFromConfiguration( String workspaceConfigPath ) {
            Xmlconfig workspaceConfiguration = ConfigUtils.getConfiguration( workspaceConfigPath, WKSPC_CONFIG_FILE );
            if( null == workspaceConfiguration ) {
                return null;
            }

            return new WorkspaceConfig( workspaceConfiguration );
        }

        /// <summary>
        /// Removes a project from the workspace file; its folder stays on disk.
        /// </summary>
        public override bool delete( BaseConfigObject childObject ) {
            ProjectConfig project = childObject as ProjectConfig;
            if( project == null || !_projectList.Remove( project ) ) {
                Log.Error( "Project delete did not take place: " + childObject.GetType().Name + " " + childObject.Id );
                return false;
            }

            try {
                save();
            } catch( CaltetixConfigurationException e ) {
                Log.Error( "Project delete failed: " + e.Message );
                return false;
            }

            return true;
        }

        public static String generateNewId() {
            return "wkspc_" + DateTime.Now.ToString( "yyyyMMdd_HHmmss" );
        }

        public override String GetLabel() {
            return Name;
        }

        /// <summary>
        /// Rewrites the workspace file (e.g. after a rename). The projects' own files are not
        /// touched.
        /// </summary>
        public override void save() {
            if( null == _workspaceConfiguration ) {
                throw new CaltetixConfigurationException( "Invalid save operation.  Configuration does not exist for this Workspace." );
            }

            _workspaceConfiguration.Clean();
            SetProperties( _workspaceConfiguration );
            _workspaceConfiguration.Save( _workspaceConfiguration.GetPath() + _workspaceConfiguration.GetFile() );
        }

        /// <summary>
        /// Save the current configuration as a new configuration in the supplied folder.
        /// </summary>
        public void saveAsNewConfiguration( String workspaceConfigPath ) {
            if( null == _workspaceConfiguration ) {
                _workspaceConfiguration = ConfigUtils.createNewConfiguration( workspaceConfigPath, WKSPC_CONFIG_FILE, "configuration" );
            } else {
                _workspaceConfiguration.Settings[ "configuration" ].RemoveChildren();
            }

            DateCreated = getCurrentDate();

            SetProperties( _workspaceConfiguration );
            FullPath = _workspaceConfiguration.GetPath();
            FullPath = FullPath.EndsWith( "\\" ) ? FullPath : FullPath + "\\";

            //--- Save this new configuration immediately.
            try {
                _workspaceConfiguration.Save( FullPath + _workspaceConfiguration.GetFile() );
            } catch( Exception e ) {
                Log.Error( "Error saving new Workspace configuration: " + e );
            }
        }
    }
}
