using System;
using System.Collections.Generic;
using NLog;

using JallaNix.XMLConfiguration;
using JallaNix.Workspace.Configuration;

namespace JallaNix.Workspace.Manager {
    /// <summary>
    /// Keeps the known workspaces (name and folder) and the current one in logViewConfig.xml, in
    /// the program's own folder. Adding a workspace or changing the current one saves that file.
    /// </summary>
    public class WorkspaceManager {
        private static Logger Log = LogManager.GetLogger( "*" );

        //--- The file name both Constants classes give (LOGVIEW_CONFIG_FILE)
        private const String LOGVIEW_CONFIG_FILE = "logViewConfig.xml";

        private const String CFG_CURRENT = "currentWorkspace";
        private const String CFG_WORKSPACES = "workspaces";
        private const String CFG_WORKSPACE = "workspace";
        private const String CFG_NAME = "name";
        private const String CFG_PATH = "path";

        private static WorkspaceManager _instance = null;
        private static readonly Object _instanceLock = new Object();

        private readonly Object _lock = new Object();
        private Xmlconfig _registry = null;
        private List<String> _names = new List<String>();
        private Dictionary<String, String> _paths = new Dictionary<String, String>();
        private Dictionary<String, WorkspaceConfig> _workspaces = new Dictionary<String, WorkspaceConfig>();
        private String _currentName = "";
        private WorkspaceConfig _current = null;

        /// <summary>
        /// The one manager; it reads logViewConfig.xml on first use.
        /// </summary>
        public static WorkspaceManager Instance {
            get {
                lock( _instanceLock ) {
                    if( _instance == null )
                        _instance = new WorkspaceManager();

                    return _instance;
                }
            }
        }

        private WorkspaceManager() {
            _registry = ConfigUtils.getConfiguration( AppDomain.CurrentDomain.BaseDirectory, LOGVIEW_CONFIG_FILE );
            if( _registry == null )
                return;

            foreach( ConfigSetting ws in _registry.Settings[ CFG_WORKSPACES ].GetNamedChildren( CFG_WORKSPACE ) ) {
                String name = ws[ CFG_NAME ].Value;
                if( !_paths.ContainsKey( name ) )
                    _names.Add( name );
                _paths[ name ] = ws[ CFG_PATH ].Value;
            }
            _currentName = _registry.Settings[ CFG_CURRENT ].Value;
        }

        /// <summary>
        /// The workspace last made current; null when there is none or it cannot be loaded.
        /// </summary>
        public WorkspaceConfig CurrentWorkspace {
            get {
                lock( _lock ) {
                    if( _current == null && _currentName != "" )
                        _current = getWorkspace( _currentName );

                    return _current;
                }
            }
            set {
                lock( _lock ) {
                    _current = value;
                    _currentName = ( value == null ) ? "" : value.Name;
                    SaveRegistry();
                }
            }
        }

        /// <summary>
        /// Every registered name in registry order, including names whose folder cannot be loaded.
        /// </summary>
        public IEnumerable<String> WorkspaceNames {
            get {
                lock( _lock ) {
                    return new List<String>( _names );
                }
            }
        }

        /// <summary>
        /// The registered workspace of this name, loaded once from its folder; null when the name
        /// is unknown or its folder holds no readable workspace.
        /// </summary>
        public WorkspaceConfig getWorkspace( String name ) {
            lock( _lock ) {
                WorkspaceConfig ws = null;
                if( name == null || !_paths.ContainsKey( name ) )
                    return null;

                if( !_workspaces.TryGetValue( name, out ws ) ) {
                    ws = WorkspaceConfig.createFromConfiguration( _paths[ name ] );
                    if( ws != null )
                        _workspaces[ name ] = ws;
                }
                return ws;
            }
        }

        /// <summary>
        /// Registers the workspace under its name (replacing an entry of the same name) and saves
        /// the registry.
        /// </summary>
        public void AddWorkspace( WorkspaceConfig ws ) {
            lock( _lock ) {
                if( !_paths.ContainsKey( ws.Name ) )
                    _names.Add( ws.Name );
                _paths[ ws.Name ] = ws.FullPath;
                _workspaces[ ws.Name ] = ws;
                SaveRegistry();
            }
        }

        /// <summary>
        /// Rewrites the workspace list and the current name; other sections of the file stay.
        /// Failures are logged.
        /// </summary>
        private void SaveRegistry() {
            if( _registry == null )
                _registry = ConfigUtils.createNewConfiguration( AppDomain.CurrentDomain.BaseDirectory, LOGVIEW_CONFIG_FILE, "configuration" );

            _registry.Settings[ CFG_CURRENT ].Value = _currentName;
            _registry.Settings[ CFG_WORKSPACES ].RemoveChildren();
            foreach( String name in _names ) {
                ConfigSetting ws = _registry.Settings[ CFG_WORKSPACES + "/" + CFG_WORKSPACE + "##" ];
                ws[ CFG_NAME ].Value = name;
                ws[ CFG_PATH ].Value = _paths[ name ];
            }

            try {
                _registry.Commit();
            } catch( CaltetixConfigurationException e ) {
                Log.Error( "Error saving workspace registry " + LOGVIEW_CONFIG_FILE + ": " + e.Message );
            }
        }
    }
}
