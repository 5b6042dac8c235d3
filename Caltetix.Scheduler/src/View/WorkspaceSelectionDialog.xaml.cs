/*
 * Lets the user pick a workspace in two stages and makes it the workspace manager's current one.
 * In the name stage, Select either switches to a registered workspace or, for an unknown name,
 * turns the dialog into the folder stage. In the folder stage, Select opens a configuration found
 * in the folder or creates a new one there, registers it and closes with a true result. The
 * _selectingName flag decides which stage the shared Select handler serves, and _currentWrkSpc
 * carries the chosen name from the first stage into the second. Failures either keep the dialog
 * open with a message or close it with false.
 */
using Caltetix.Scheduler.Utils;
using Caltetix.Scheduler.Work;
using BelveLio.Dialogs;
using Ookii.Dialogs.Wpf;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SWC = JallaNix.Workspace.Configuration;
using SWM = JallaNix.Workspace.Manager;

namespace Caltetix.Scheduler.View {
    /// <summary>
    /// Interaction logic for WorkspaceSelectionDialog.xaml
    /// </summary>
    public partial class WorkspaceSelectionDialog : WindowEx, INotifyPropertyChanged {
        private bool _firstCall;

        /// <summary>
        /// Chooses select_Click's branch: true in the name stage, false after InitFolderDisplay,
        /// and true again after InitNameSelection.
        /// </summary>
        private bool _selectingName = true;
        private string _appName = "";
        private string _bannerText = "Select the workspace to switch to from the list of names below (or enter a new name):";
        private string _currentWrkSpc = "";
        private string _thisTitle = "Select Workspace Name";

        private SWM.WorkspaceManager _myWorkSpaceMgr;

        private System.Collections.Generic.List<string> _workspaceNameList;

        public event PropertyChangedEventHandler PropertyChanged;

        public WorkspaceSelectionDialog(string appName, bool firstTime) {
            _firstCall = firstTime;
            _myWorkSpaceMgr = SWM.WorkspaceManager.Instance;
            _appName = appName;
            InitializeComponent();

            // Locate runs after InitializeComponent so the window's size is known when it is
            // positioned.
            Locate();
            InitControls();

            // Set last, so bindings first read the banner and name list that InitControls
            // prepared; WorkspaceList raises no change notice and is not re-read later.
            this.DataContext = this;
        }

        public WorkspaceSelectionDialog(string appName) : this(appName, false) { }

        public string BannerText {
            get { return _bannerText; }
            set { _bannerText = value; OnPropertyChanged("BannerText"); }
        }

        public string CurrentWorkspace {
            get { return _currentWrkSpc; }
        }

        public System.Collections.Generic.List<string> WorkspaceList {
            get { return _workspaceNameList; }
        }

        public string ThisTitle {
            get { return _thisTitle; }
            set { _thisTitle = value; OnPropertyChanged("ThisTitle"); }
        }

        /// <summary>
        /// A name the manager finds becomes current and closes the dialog with true; a null lookup
        /// returns false so select_Click can report it and go back to the name stage.
        /// </summary>
        private bool ChangeWorkspace() {
            bool isGood = false;
            SWC.WorkspaceConfig myWrkSpc = _myWorkSpaceMgr.getWorkspace(_currentWrkSpc);

            if (myWrkSpc != null) {
                _myWorkSpaceMgr.CurrentWorkspace = myWrkSpc;

                this.DialogResult = true;
                this.Close();

                isGood = true;
            }

            return isGood;
        }

        /// <summary>
        /// Acts on the folder text. A configuration read from the folder whose name the manager
        /// already knows is swapped for the manager's instance. An unknown one is registered, with
        /// a choice offered if its name differs from the typed one. When nothing is read from the
        /// folder, a new configuration is saved there and registered. Every path that succeeds ends
        /// by making the workspace current and closing with true.
        /// </summary>
        private void CreateNewOpenOldWrkspc() {
            string absolutePath = folder.Text;

            SWC.WorkspaceConfig wrkSpcCfg = null;

            wrkSpcCfg = SWC.WorkspaceConfig.createFromConfiguration(absolutePath);
            if (wrkSpcCfg != null) {
                if (_myWorkSpaceMgr.getWorkspace(wrkSpcCfg.Name) == null) {
                    // Only a stored name that differs from the typed one asks the user. If the
                    // options dialog does not return true, no choice applies and the add below
                    // proceeds under the detected name.
                    if (_currentWrkSpc != wrkSpcCfg.Name) {
                        string[] buttons = { "Import", "Rename", "Try Again", "Cancel" };
                        string message = String.Format(Constants.WRKSPC_DTECTD_IN_FOLDER, _appName, wrkSpcCfg.Name, absolutePath);
                        ShowOptionsDialog myDial = new ShowOptionsDialog(
                            String.Format(
                            "{0}\n\n{1}\n{2}\n{3}",
                            message,
                            Constants.SHO_OPTS_LAB1,
                            Constants.SHO_OPTS_LAB2,
                            Constants.SHO_OPTS_LAB3
                        ),
                            Constants.WORKSPACE_EXISTS, buttons, 0, MessageBoxImage.Asterisk);

                        if (myDial.ShowDialog() == true) {
                            switch (myDial.Result) {
                                // Import keeps the detected name and goes on to the add below.
                                case Constants.IMPORT:
                                    break;
                                case Constants.RENAME:
                                    try {
                                        // Rename saves the folder's workspace under the typed name
                                        // before it is added; a failed save shows an error and
                                        // leaves the dialog in the folder stage.
                                        this.Cursor = Cursors.Wait;
                                        wrkSpcCfg.Name = _currentWrkSpc;
                                        wrkSpcCfg.save();
                                    } catch (SWC.CaltetixConfigurationException) {
                                        this.Cursor = Cursors.Arrow;
                                        MessageBox.Show(String.Format(Constants.PROB_SAVN_WRKSPC, _currentWrkSpc),
                                            Constants.PROBLEM_WORKSPACE, MessageBoxButton.OK, MessageBoxImage.Error);
                                        return;
                                    }
                                    break;
                                // Try Again keeps the dialog open in the folder stage so another
                                // folder can be entered.
                                case Constants.TRY_AGAIN:
                                    return;
                                // Cancel, like any unexpected result, closes with false and
                                // registers nothing.
                                case Constants.CANCEL:
                                    this.Cursor = Cursors.Arrow;
                                    this.DialogResult = false;
                                    this.Close();
                                    return;
                                default:
                                    this.Cursor = Cursors.Arrow;
                                    this.DialogResult = false;
                                    this.Close();
                                    return;
                            }
                        }
                    }

                    try {
                        // An unnamed configuration takes the typed name, or "temp" when that is
                        // empty too.
                        if (wrkSpcCfg.Name.Equals("")) {
                            if (_currentWrkSpc == "") {
                                wrkSpcCfg.Name = "temp";
                            } else {
                                wrkSpcCfg.Name = _currentWrkSpc;
                            }
                        }

                        _myWorkSpaceMgr.AddWorkspace(wrkSpcCfg);

                    } catch (Exception ex) {
                        _logger.Error(ex, String.Format(Constants.ERROR_ADDN_WRKSPC, _currentWrkSpc));
                        this.Cursor = Cursors.Arrow;
                        this.DialogResult = false;
                        this.Close();
                        return;
                    }
                } else {
                    // Already registered: the manager's own instance becomes current rather than
                    // the copy just read.
                    wrkSpcCfg = _myWorkSpaceMgr.getWorkspace(wrkSpcCfg.Name);
                }

            } else {
                // Nothing was read here, so a configuration is built from the typed name and this
                // path, saved into the folder and registered; if either step throws, the dialog
                // stays open after the error message.
                wrkSpcCfg = new SWC.WorkspaceConfig("", _currentWrkSpc, "", absolutePath, true);
                try {
                    wrkSpcCfg.saveAsNewConfiguration(absolutePath);
                    _myWorkSpaceMgr.AddWorkspace(wrkSpcCfg);
                } catch (Exception) {
                    MessageBox.Show(String.Format(Constants.PROB_SAVN_WRKSPC, _currentWrkSpc),
                        Constants.PROBLEM_WORKSPACE, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }

            _myWorkSpaceMgr.CurrentWorkspace = wrkSpcCfg;

            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Prefills the typed name from the manager's current workspace, if any, and prepares the
        /// name stage. The first call shows setup guidance and leaves the name list null, while
        /// later calls load the registered names. The folder controls start hidden.
        /// </summary>
        private void InitControls() {
            SWC.WorkspaceConfig myWrkSpc = _myWorkSpaceMgr.CurrentWorkspace;
            if (myWrkSpc != null) {
                _currentWrkSpc = myWrkSpc.Name;
            }

            if (_firstCall) {
                BannerText = String.Format("{0} {1}",
                    "Enter a unique, descriptive, name for the initial workspace.",
                    "After pressing \"Select\", you'll be asked to specify a location for your new (or existing) workspace.");
                wrkSpcNameLab.Tag = Constants.WORKSPACE_NAME;
            } else {
                _workspaceNameList = _myWorkSpaceMgr.WorkspaceNames.ToList();
            }

            this.browse.Visibility = this.folder.Visibility = Visibility.Hidden;
        }

        private void InitFolderDisplay() {
            char slashIT = System.IO.Path.DirectorySeparatorChar;

            // A name of "Lab" gives C:\Users\Public\Documents\Caltetix\LogView\Workspaces\Lab. An
            // empty name leaves a trailing separator.
            folder.Text = String.Format("C:{0}Users{0}Public{0}Documents{0}Caltetix{0}LogView{0}Workspaces{0}{1}", slashIT, _currentWrkSpc);

            wrkSpcNameLab.Tag = Constants.WORKSPACE_FOLDER;
            myWorkspaces.Visibility = Visibility.Hidden;
            browse.Visibility = folder.Visibility = Visibility.Visible;

            ThisTitle = "Select Workspace Folder";
            BannerText = "Enter a workspace folder or use the Browse button [...] to navigate to or create a new folder.";
            bannerTxt.Visibility = Visibility.Visible;
            _selectingName = false;

            InvalidateVisual();
        }

        private void InitNameSelection() {
            myWorkspaces.Visibility = Visibility.Visible;
            browse.Visibility = folder.Visibility = Visibility.Hidden;

            ThisTitle = "Select Workspace Name";
            BannerText = "Select the workspace to switch to from the list of names below (or enter a new name):";
            _selectingName = true;

            InvalidateVisual();
        }

        /// <summary>
        /// Only a confirmed choice replaces the folder text; cancelling the picker keeps it.
        /// </summary>
        private void browse_Click(Object sender, RoutedEventArgs e) {

            VistaFolderBrowserDialog myFolderDlg = new VistaFolderBrowserDialog();

            bool? result = myFolderDlg.ShowDialog();

            if (result == true) {
                folder.Text = myFolderDlg.SelectedPath;
            }
        }

        /// <summary>
        /// Closing without setting DialogResult makes ShowDialog return false.
        /// </summary>
        private void cancel_Click(Object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// The local copy keeps a handler removed between the check and the call from causing a
        /// null invocation.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName) {
            PropertyChangedEventHandler temp = this.PropertyChanged;
            if (temp != null) {
                temp(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// In the name stage, a registered name switches at once, and any other name moves on to
        /// the folder stage; on the first call no list exists, so every name does. In the folder
        /// stage, the folder text is acted on.
        /// </summary>
        private void select_Click(Object sender, RoutedEventArgs e) {
            if (_selectingName) {
                _currentWrkSpc = myWorkspaces.Text;

                if (_workspaceNameList != null && _workspaceNameList.Contains(_currentWrkSpc)) {
                    if (!ChangeWorkspace()) {
                        MessageBox.Show(String.Format(Constants.PROBLEM_WRKSPC_SELECT_NEW, _currentWrkSpc),
                            Constants.CORRUPT_WORKSPACE,
                            MessageBoxButton.OK, MessageBoxImage.Error);
                        InitNameSelection();
                    }
                } else {
                    InitFolderDisplay();
                }
            } else {
                CreateNewOpenOldWrkspc();
            }
        }
    }
}
