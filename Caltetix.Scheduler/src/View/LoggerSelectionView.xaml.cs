using Caltetix.Scheduler.Utils;
using Caltetix.Scheduler.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using SWC = JallaNix.Workspace.Configuration;
using SWM = JallaNix.Workspace.Manager;

namespace Caltetix.Scheduler.View {
    /// <summary>
    /// Interaction logic for LoggerSelectionView.xaml. Lists the loggers of the current workspace;
    /// the user marks which to schedule and edits each one's schedule and export properties.
    /// </summary>
    public partial class LoggerSelectionView : WindowEx, INotifyPropertyChanged {
        /// <summary>
        /// One logger of the workspace with the editable copy of its schedule and export settings.
        /// </summary>
        public class LoggerItem {
            private SWC.DataLoggerConfig _config;
            private SchedulePropertiesVM _properties;

            public LoggerItem(SWC.DataLoggerConfig dlc) {
                _config = dlc;
                _properties = new SchedulePropertiesVM(dlc);
            }

            public string Name { get { return _config.Name; } }
            public SWC.DataLoggerConfig Config { get { return _config; } }
            public SchedulePropertiesVM Properties { get { return _properties; } }
        }

        private const string APP_NAME = "Caltetix Scheduler";

        private bool _workspaceLoaded;
        private string _bannerText = "";
        private List<LoggerItem> _loggers = new List<LoggerItem>();
        private List<SWC.DataLoggerConfig> _selectedLoggers;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reads the current workspace only (used by -s to start scheduling); never shown.
        /// </summary>
        public LoggerSelectionView() {
            ReadWorkspace();
        }

        /// <summary>
        /// Dialog that fills the given list with the loggers marked for scheduling when OK is pressed.
        /// </summary>
        public LoggerSelectionView(List<SWC.DataLoggerConfig> selectedLoggers) {
            _selectedLoggers = selectedLoggers;
            InitializeComponent();

            Locate();
            ReadWorkspace();

            this.DataContext = this;
        }

        public string BannerText {
            get { return _bannerText; }
            set { _bannerText = value; OnPropertyChanged("BannerText"); }
        }

        public string ChangeWorkspaceText {
            get { return Constants.CHANGE_WORKSPACE; }
        }

        public List<LoggerItem> Loggers {
            get { return _loggers; }
        }

        /// <summary>
        /// The loggers of the workspace's projects that are marked ScheduleAdded.
        /// </summary>
        public List<SWC.DataLoggerConfig> ScheduledLoggers {
            get { return _loggers.Where(l => l.Config.ScheduleAdded).Select(l => l.Config).ToList(); }
        }

        public bool WorkspaceLoaded {
            get { return _workspaceLoaded; }
        }

        /// <summary>
        /// Collects the loggers of every project of the current workspace and sets the banner.
        /// </summary>
        private void ReadWorkspace() {
            SWC.WorkspaceConfig myWrkSpc = SWM.WorkspaceManager.Instance.CurrentWorkspace;

            _loggers = new List<LoggerItem>();
            _workspaceLoaded = myWrkSpc != null;

            if (_workspaceLoaded) {
                foreach (SWC.ProjectConfig proj in myWrkSpc.getProjects()) {
                    foreach (SWC.DataLoggerConfig dlc in proj.getDataLoggers()) {
                        _loggers.Add(new LoggerItem(dlc));
                    }
                }

                if (_loggers.Count > 0) {
                    BannerText = String.Format("{0} {1}", Constants.WORKSPACE_NAME, myWrkSpc.Name);
                } else {
                    BannerText = String.Format("{0} ({1}): {2}", Constants.WORKSPACE_NOT_POPULATED, myWrkSpc.Name, Constants.CREATE_VALID_WORKSPACE);
                }
            } else {
                BannerText = String.Format("{0}. {1}.", Constants.WORKSPACE_NOT_LOADED, Constants.SELECT_DIFFERENT_WRKSPC);
            }

            OnPropertyChanged("Loggers");
        }

        private void changeWorkspace_Click(Object sender, RoutedEventArgs e) {
            // firstTime when there is no workspace yet, so the dialog asks for a new one.
            WorkspaceSelectionDialog myDial = new WorkspaceSelectionDialog(APP_NAME, SWM.WorkspaceManager.Instance.CurrentWorkspace == null);

            if (myDial.ShowDialog() == true) {
                ReadWorkspace();
            }
        }

        /// <summary>
        /// Saves each logger's properties, then fills the passed list with the scheduled loggers.
        /// </summary>
        private void ok_Click(Object sender, RoutedEventArgs e) {
            foreach (LoggerItem item in _loggers) {
                try {
                    item.Properties.SetProperties();
                } catch (Exception ex) {
                    _logger.Error(ex, String.Format("Unable to save the schedule of {0}", item.Name));
                    MessageBox.Show(String.Format("Unable to save the schedule of {0}: {1}", item.Name, ex.Message),
                        APP_NAME, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }

            _selectedLoggers.Clear();
            _selectedLoggers.AddRange(ScheduledLoggers);

            this.DialogResult = true;
        }

        protected virtual void OnPropertyChanged(string propertyName) {
            PropertyChangedEventHandler temp = this.PropertyChanged;
            if (temp != null) {
                temp(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
