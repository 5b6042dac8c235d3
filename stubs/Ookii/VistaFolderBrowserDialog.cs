// Replacement (stand-in) for Ookii.Dialogs.Wpf.VistaFolderBrowserDialog: the Ookii.Dialogs.Wpf package is not
// served here. Only the members the Scheduler uses (ShowDialog() returning bool?, SelectedPath); it hands on to
// System.Windows.Forms.FolderBrowserDialog. Compiled into Caltetix.Scheduler through its csproj.
using System.Windows.Forms;

namespace Ookii.Dialogs.Wpf {
    /// <summary>
    /// Folder picker with the Ookii dialog's shape, shown through the framework's FolderBrowserDialog.
    /// </summary>
    public class VistaFolderBrowserDialog {
        private string _selectedPath = "";

        public string SelectedPath {
            get { return _selectedPath; }
        }

        /// <summary>
        /// True when the user picked a folder (OK), false otherwise.
        /// </summary>
        public bool? ShowDialog() {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog()) {
                if (dlg.ShowDialog() == DialogResult.OK) {
                    _selectedPath = dlg.SelectedPath;
                    return true;
                }
                return false;
            }
        }
    }
}
