/*
 * Backs the tray icon by exposing bindable commands and driving the ScheduleProcessor workers that
 * collect from data loggers. Scheduling starts one worker per logger at once, from StartScheduler
 * or after the logger selection window, and stops by cancelling them. Collecting now runs one
 * immediate worker per logger in sequence. The completion handler tells the two kinds apart by
 * membership in _workers, and progress reports feed the shared SchedulerStatusVM shown by the
 * status window. The _scheduling and _collecting flags, together with
 * Application.Current.MainWindow, decide which commands are enabled.
 */
using System;
using System.Drawing;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using JallaNix.Workspace.Configuration;
using Caltetix.Scheduler.Work;
using System.ComponentModel;
using System.Collections.Generic;

namespace Caltetix.Scheduler.ViewModel {
    public class NotifyIconViewModel {
        private bool _scheduling;
        private bool _collecting;

        /// <summary>
        /// The interval is 5 ms, and the Elapsed handler stops the timer, so each Start yields a
        /// single elapse.
        /// </summary>
        private Timer _timer = new Timer(5);
        private List<DataLoggerConfig> _loggerList = new List<DataLoggerConfig>();
        private int _loggerListIdx;
        private List<ScheduleProcessor> _workers = new List<ScheduleProcessor>();
        /// <summary>
        /// Holds the selection dialog's ShowDialog result. LaunchSelectWindow treats null as true,
        /// but StartCollecting treats it as false.
        /// </summary>
        private bool? _isScheduled = false;
        private SchedulerStatusVM _myStatusVM;

        #region Constructor
        public NotifyIconViewModel() {
            _myStatusVM = new SchedulerStatusVM();

            _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
        }

        void _timer_Elapsed(object sender, ElapsedEventArgs e) {
            if (Application.Current.MainWindow != null) {
                Application.Current.MainWindow.Visibility = Visibility.Visible;
            }

            _timer.Stop();
        }

        #endregion

        /// <summary>
        /// Each getter builds a new command, and WPF re-queries CanExecute through
        /// CommandManager.RequerySuggested, so enablement follows the flags and MainWindow.
        /// </summary>
        public ICommand AboutScheduler {
            get {
                return new DelegateCommand {
                    CanExecuteFunc = () => !_scheduling && Application.Current.MainWindow == null,
                    CommandAction = () => GetAbout()
                };
            }
        }

        public ICommand ExitApplicationCommand {
            get { return new DelegateCommand { CommandAction = () => Application.Current.Shutdown() }; }
        }

        public ICommand HideWindowCommand {
            get {
                return new DelegateCommand {
                    CommandAction = () => Application.Current.MainWindow.Close(),
                    CanExecuteFunc = () => Application.Current.MainWindow != null
                };
            }
        }

        public Icon MyIcon {
            get { return Properties.Resources.ICO_Scheduler; }
        }

        public ICommand SelectLoggers {
            get {
                return new DelegateCommand {
                    CanExecuteFunc = () => Application.Current.MainWindow == null && !_scheduling,
                    CommandAction = () => LaunchSelectWindow()
                };
            }
        }

        public ICommand StartCollecting {
            get {
                return new DelegateCommand {
                    CommandAction = () => StartCollection(),
                    CanExecuteFunc = () => (_isScheduled ?? false) && !_collecting && _loggerList.Count > 0
                };
            }
        }

        public ICommand StopScheduler {
            get {
                return new DelegateCommand {
                    CommandAction = () => StartStopScheduler(),
                    CanExecuteFunc = () => _scheduling
                };
            }
        }

        public ICommand SchedulerStatus {
            get {
                return new DelegateCommand {
                    CanExecuteFunc = () => _scheduling && Application.Current.MainWindow == null,
                    CommandAction = () => GetSchedulerStatus()
                };
            }
        }

        private void GetAbout() {
            // Setting MainWindow disables the commands that need it to be null.
            Application.Current.MainWindow = new View.AboutView();
            Application.Current.MainWindow.ShowDialog();
        }

        private void GetSchedulerStatus() {
            Application.Current.MainWindow = new View.SchedulerStatusView(_myStatusVM);
            Application.Current.MainWindow.ShowDialog();
        }

        private ScheduleProcessor LaunchScheduleProc(DataLoggerConfig dlc, ScheduleRecord schedRec, bool immediate) {
            ScheduleProcessor worker = new ScheduleProcessor(dlc, schedRec);

            // Handlers are attached before RunWorkerAsync so no progress or completion event is
            // missed; immediate picks StartImediate for collect-now runs and Start otherwise.
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            if (immediate) {
                worker.DoWork += new System.ComponentModel.DoWorkEventHandler(worker.StartImediate);
            } else {
                worker.DoWork += new System.ComponentModel.DoWorkEventHandler(worker.Start);
            }

            worker.RunWorkerAsync();

            return worker;
        }

        private void LaunchSelectWindow() {
            Application.Current.MainWindow = new View.LoggerSelectionView(this._loggerList);
            _isScheduled = Application.Current.MainWindow.ShowDialog();

            // True or null toggles scheduling. SelectLoggers is enabled only while not scheduling,
            // so the toggle here turns it on and starts a worker per selected logger.
            if (this._isScheduled ?? true) {
                StartStopScheduler();
            }
        }

        /// <summary>
        /// Collects from the loggers one at a time; the completion handler starts each next one.
        /// The command is enabled only while the list holds a logger.
        /// </summary>
        private void StartCollection() {
            _collecting = true;
            _loggerListIdx = 0;
            // This worker is not added to _workers, which is how the completion handler recognises
            // it as part of the collect-now run.
            LaunchScheduleProc(_loggerList[_loggerListIdx], null, true);
        }

        private void StartStopScheduler() {
            // The flag flips first. Turning on launches a worker per logger into _workers, while
            // turning off only requests cancellation, and the workers leave _workers as their
            // completions arrive.
            _scheduling = !_scheduling;

            if (_scheduling) {

                foreach (DataLoggerConfig dlc in _loggerList) {
                    _workers.Add(LaunchScheduleProc(dlc, null, false));
                }

            } else {
                foreach (ScheduleProcessor proc in _workers) {
                    proc.CancelAsync();
                }
            }
        }

        /// <summary>
        /// Builds a logger selection view only to read its scheduled loggers and workspace state,
        /// then closes it. Scheduling starts only if a workspace is loaded and at least one logger
        /// is scheduled, and the return value says whether it did. The view's list replaces
        /// _loggerList.
        /// </summary>
        public bool StartScheduler() {
            View.LoggerSelectionView _lsv = new View.LoggerSelectionView();
            this._loggerList = _lsv.ScheduledLoggers;

            this._scheduling = (_lsv.WorkspaceLoaded && this._loggerList.Count > 0);

            if (this._scheduling) {
                foreach (DataLoggerConfig dlc in _loggerList) {
                    _workers.Add(LaunchScheduleProc(dlc, null, false));
                }
            }

            _lsv.Close();

            return this._scheduling;
        }

        void worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
            // While collecting, each collect-now completion starts the next logger until the list
            // is exhausted; scheduled workers, held in _workers, are handled below.
            if (this._collecting && !_workers.Contains((ScheduleProcessor)sender)) {
                // Pre-increment: with three loggers, completions move the index to 1 and then 2,
                // launching each, and the third completion reaches 3 and ends collecting.
                if (++_loggerListIdx < _loggerList.Count) {
                    LaunchScheduleProc(_loggerList[_loggerListIdx], null, true);
                } else {
                    _collecting = false;
                }
            } else {
                // A finished scheduled worker is removed and disposed, and scheduling ends once
                // none remain.
                ScheduleProcessor worker = (ScheduleProcessor)sender;

                _workers.Remove(worker);
                worker.Dispose();

                if (_workers.Count == 0) {
                    _scheduling = false;
                }
            }
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
            // UserState is cast to CollectionStatus, so a ScheduleProcessor must report that type
            // as its progress state.
            _myStatusVM.Add((CollectionStatus)e.UserState);
        }

        public List<ScheduleProcessor> Workers {
            get { return _workers; }
        }
    }

    /// <summary>
    /// Adapts a pair of delegates to ICommand; with no CanExecuteFunc the command is always
    /// enabled, which ExitApplicationCommand relies on.
    /// </summary>
    public class DelegateCommand : ICommand {
        public Action CommandAction { get; set; }
        public Func<bool> CanExecuteFunc { get; set; }

        public void Execute(object parameter) {
            CommandAction();
        }

        public bool CanExecute(object parameter) {
            return CanExecuteFunc == null || CanExecuteFunc();
        }

        /// <summary>
        /// Routing through CommandManager.RequerySuggested lets WPF re-query CanExecute on its own
        /// input events, so the command never raises the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
