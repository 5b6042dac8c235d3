/*
 * Holds the fixed text the scheduler shows in workspace dialogs and message boxes, along with
 * configuration file names and image URIs. Several strings are composite format patterns that are
 * filled in with String.Format. Four are the button captions of the workspace-exists choice, which
 * the selection dialog compares against the chosen result.
 */
namespace Caltetix.Scheduler.Utils {
    class Constants {
        public const string CREATE_VALID_WORKSPACE = "launch LogView to create a valid workspace with defined projects and dataloggers.";
        public const string WORKSPACE_NOT_LOADED = "Workspace not loaded";
        public const string WORKSPACE_NOT_POPULATED = "Workspace not populated";
        public const string SELECT_DIFFERENT_WRKSPC = "Please select a different workspace";
        public const string WORKSPACE_NAME = "Workspace name:";
        public const string WORKSPACE_FOLDER = "Workspace folder:";
        /// <summary>
        /// Formatted with one argument, the workspace name, when switching to a listed workspace
        /// fails.
        /// </summary>
        public const string PROBLEM_WRKSPC_SELECT_NEW = "Problem with workspace: {0}. Please select another.";
        public const string CHANGE_WORKSPACE = "Change workspace";
        public const string CORRUPT_WORKSPACE = "Corrupt workspace";
        public const string PROBLEM_WORKSPACE = "Workspace problem";
        public const string ERROR_ADDN_WRKSPC = "Error adding workspace: {0}";
        public const string PROB_SAVN_WRKSPC = "Problem saving workspace: {0}";
        public const string WORKSPACE_EXISTS = "Workspace exists!";
        /// <summary>
        /// Takes three arguments: the application name, the detected workspace's name and the
        /// folder path, which appears inside escaped quotes.
        /// </summary>
        public const string WRKSPC_DTECTD_IN_FOLDER = "{0} has detected a workspace ({1}) in the folder: \"{2}\".";
        public const string SHO_OPTS_LAB1 = "Press \"Import\" to add the existing workspace to the current config.";
        public const string SHO_OPTS_LAB2 = "Press \"Rename\" to rename the existing workspace then import it.";
        public const string SHO_OPTS_LAB3 = "Press \"Try Again\" to select another folder.";
        /// <summary>
        /// These four captions are matched by value in the selection dialog's switch on the options
        /// result, so the button texts passed to that dialog must equal them exactly.
        /// </summary>
        public const string IMPORT = "Import";
        public const string RENAME = "Rename";
        public const string TRY_AGAIN = "Try Again";
        public const string CANCEL = "Cancel";
        public const string LOGVIEW_CONFIG_FILE = "logViewConfig.xml";
        public const string LOGVIEW_CONVERSIONS_FILE = "logViewConversions.xml";
        /// <summary>
        /// WPF pack URIs that resolve the images from the application's own resources.
        /// </summary>
        public const string GREEN_CIRCLE = "pack://application:,,,/circle_green_16_n.gif";
        public const string RED_CIRCLE = "pack://application:,,,/circle_red_16_n.gif";
    }
}
