using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

using Caltetix.Model;
using NLog;

using JallaNix.Workspace.Configuration;
using System.Diagnostics;

namespace Caltetix.Scheduler.Work {
    /// <summary>
    /// Schedule processor responsible for invoking [CollectionTask] by [Timer]
    /// </summary>
    public class ScheduleProcessor : BackgroundWorker {
        #region Members
        /// <summary>
        /// BackgroundWorker that owns one logger's timer and polls the task's states to report
        /// changes to the GUI.
        /// </summary>
        private static Logger _logMe = LogManager.GetLogger("*");

        private ScheduleRecord _schedRecord;
        private CollectionTask _collectionTask = null;
        Dictionary<int, string> _statusMessages = new Dictionary<int, string>();
        private Dictionary<int, string> _collectMessages = new Dictionary<int, string>();
        private DataLogger.CollectionStatii _currentState = DataLogger.CollectionStatii.none;
        private DataLogger.CollectionStatii _prevCollectState = DataLogger.CollectionStatii.none;
        private DataLogger.statii _loggerState = DataLogger.statii.none;
        private DataLogger.statii _prevLogState = DataLogger.statii.none;
        private LoggerListener _loggerListener;
        private DataLogger _logger;
        private System.Threading.Timer _timer;
        #endregion
        // Accessors
        #region Properties
        public LoggerListener LoggerListener { get { return _loggerListener; } }
        public DataLogger Logger { get { return _logger; } }
        public DataLogger.statii LoggerState {
            get { return _loggerState; }
            // Each set remembers the previous value so the poll loop can detect a change and show
            // old and new text.
            set { _prevLogState = _loggerState; _loggerState = value; }
        }
        public DataLogger.CollectionStatii CurrentState {
            get { return _currentState; }
            set { _prevCollectState = _currentState; _currentState = value; }
        }
        public ScheduleRecord ScheduledRecord { get { return _schedRecord; } }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor given [DataLogger] and [ScheduleRecord]
        /// </summary>
        /// <param name="logger">[DataLogger] configuration to be used in [CollectionTask]</param>
        /// <param name="schedRec">[ScheduleRecord] instance in charge of schedule, data collection, logger configuration, export, etc.</param>
        public ScheduleProcessor(DataLoggerConfig logger, ScheduleRecord schedRec) {
            _logger = DataLoggerFactory.createDataLogger(logger);
            _schedRecord = schedRec;
            // For updating logger status (e.g. 'Connecting...','Downloading...', etc.)
            _statusMessages.Add((int)DataLogger.statii.connecting, "Connecting...");
            _statusMessages.Add((int)DataLogger.statii.connected, "Connected");
            _statusMessages.Add((int)DataLogger.statii.busy, "Collecting...");
            _statusMessages.Add((int)DataLogger.statii.disconnecting, "Disconnecting...");
            _statusMessages.Add((int)DataLogger.statii.disconnected, "Disconnected");
            _statusMessages.Add((int)DataLogger.statii.exporting, "Exporting...");
            _statusMessages.Add((int)DataLogger.statii.error, "Error. See log.");
            _statusMessages.Add((int)DataLogger.statii.not_connected, "Waiting to Start");
            _statusMessages.Add((int)DataLogger.statii.none, " ");
            //For updating collection status (e.g. Error, Waiting to Start, Collection done, etc.)
            _collectMessages.Add((int)DataLogger.CollectionStatii.error, "Error. See log.");
            _collectMessages.Add((int)DataLogger.CollectionStatii.cancelled, "Error. See log.");
            _collectMessages.Add((int)DataLogger.CollectionStatii.waiting, "Waiting to Start");
            // "{0}" is filled with TimesRun when the state is done or exported.
            _collectMessages.Add((int)DataLogger.CollectionStatii.done, "Collection Done ({0})");
            _collectMessages.Add((int)DataLogger.CollectionStatii.exported, "Export Done ({0})");
            _collectMessages.Add((int)DataLogger.CollectionStatii.finished, "Finished");
            _collectMessages.Add((int)DataLogger.CollectionStatii.none, " ");

            InitSchedules();            // Initialize schedule, collection and listener used
        }
        #endregion
        #region Initializations
        /// <summary>
        /// Initializes [ScheduleRecord], [CollectionTask] and [CollectionListener]
        /// </summary>
        private void InitSchedules() {
            // A null record is replaced by one starting now from the logger's own configuration.
            _schedRecord = _schedRecord == null ? _schedRecord = new ScheduleRecord(_logger.Configuration, DateTime.Now) : _schedRecord;
            _collectionTask = new CollectionTask(_schedRecord);
            _loggerListener = new CollectionListener(_logger, true);           // General logger listener for status updates for combo boxes
        }
        #endregion
        #region Private Helpers
        /// <summary>
        /// Updates combo box showing logger status
        /// </summary>
        private void UpdateLoggerStatus() {
            ReportProgress(0, new CollectionStatus(_schedRecord.LoggerCfg.Name, _statusMessages[(int)_loggerState], _statusMessages[(int)_prevLogState], DateTime.Now));
            _prevLogState = _loggerState;
        }
        /// <summary>
        /// Usdates combo box showing collection status
        /// </summary>
        private void UpdateCollectionProgress() {
            // Collection status messages, display number of times run if we're finished
            string message = _collectMessages[(int)_currentState];
            string prevMessage = _collectMessages[(int)_prevCollectState];
            if (_currentState == DataLogger.CollectionStatii.exported || _currentState == DataLogger.CollectionStatii.done)
                message = String.Format(message, _schedRecord.TimesRun);
            if (_prevCollectState == DataLogger.CollectionStatii.exported || _prevCollectState == DataLogger.CollectionStatii.done)
                prevMessage = String.Format(prevMessage, _schedRecord.TimesRun);
            ReportProgress(0, new CollectionStatus(_schedRecord.LoggerCfg.Name, message, prevMessage, DateTime.Now));
            _prevCollectState = _currentState;
        }
        #endregion
        /// <summary>
        /// Invokes [CollectionTask] timer for scheduled collection
        /// </summary>
        /// <param name="sender">? unused at this time</param>
        /// <param name="e">? unused at this time</param>
        public void Start(object sender, DoWorkEventArgs e) {
            // The delay runs until the configured time of day, and the period is -1 (no repeat)
            // when repeating is off.
            TimerCallback tcb = _collectionTask.Run;
            long timeUntilTask = _schedRecord.GetTimeUntilTask(DateTime.Now.Ticks);
            _logMe.Debug(String.Format("Delay Time: {0} ms, Period: {1} ms", timeUntilTask, _schedRecord.Period));
            _timer = new System.Threading.Timer(tcb, this, timeUntilTask, _schedRecord.Period);
            WaitLoop(_schedRecord.LoggerCfg.ScheduleRepeat);      // wait for either cancel or callback to end
            _timer.Dispose();       // stopping the scheduler also stops the timer's further collections
            CurrentState = DataLogger.CollectionStatii.finished;
            UpdateCollectionProgress();
        }
        /// <summary>
        /// Invokes [CollectionTask] timer (no period) for immediate collection
        /// </summary>
        /// <param name="sender">? unused at this time</param>
        /// <param name="e">? unused at this time</param>
        public void StartImediate(object sender, DoWorkEventArgs e) {
            TimerCallback tcb = _collectionTask.Run;
            // Due time 0 and period 0 fire the task once immediately and never again.
            _timer = new System.Threading.Timer(tcb, this, 0, 0);
            WaitLoop(false);
            _timer.Dispose();
            CurrentState = DataLogger.CollectionStatii.finished;
        }
        /// <summary>
        /// Checks schedule status and updates worker 'Cancellation Pending' for repeat logic and status for GUI combo box
        /// </summary>
        /// <param name="scheduledRepeat"></param>
        private void WaitLoop(bool scheduledRepeat) {
            long currentTime = 0;       // for status poll time
            while (true) {
                // Each cycle starts in the waiting and not_connected states, so the previous run's
                // end state does not end the wait at once.
                _loggerState = _prevLogState = DataLogger.statii.not_connected;
                _currentState = DataLogger.CollectionStatii.waiting;
                currentTime = DateTime.Now.Ticks;
                UpdateCollectionProgress();     // helper to update status to GUI

                // Counted up front and undone below if the run ends in error or cancellation.
                _schedRecord.TimesRun++;
                // check for any status indicating finished/error for exit
                while (CurrentState != DataLogger.CollectionStatii.error && LoggerState != DataLogger.statii.error &&
                    CurrentState != DataLogger.CollectionStatii.exported && CurrentState != DataLogger.CollectionStatii.cancelled &&
                    CurrentState != DataLogger.CollectionStatii.finished && !CancellationPending) {
                    // poll status
                    if ((DateTime.Now.Ticks - currentTime) > 0x002625a0) {   // check up to 4 times a second  (avoid system overhead)
                        if (_loggerState != _prevLogState)
                            UpdateLoggerStatus();        // helper to update status to GUI
                        if (_currentState != _prevCollectState)
                            UpdateCollectionProgress();
                        currentTime = DateTime.Now.Ticks;
                    }
                    Thread.Sleep(10);
                }
                if (_currentState == DataLogger.CollectionStatii.finished && _prevCollectState == DataLogger.CollectionStatii.done && _loggerState != _prevLogState)
                    UpdateLoggerStatus();
                //get last status update on exit
                if (CurrentState == DataLogger.CollectionStatii.error || LoggerState == DataLogger.statii.error || CurrentState == DataLogger.CollectionStatii.cancelled) {
                    // An error seen while still waiting is reported as a collection error.
                    if (_currentState == DataLogger.CollectionStatii.waiting)
                        _currentState = DataLogger.CollectionStatii.error;
                    _schedRecord.TimesRun--;
                    Thread.Sleep(100);             // make sure GUI update is updated
                }
                if (_currentState != _prevCollectState)
                    UpdateCollectionProgress();
                // exit on schedule option or repeat==false
                if (CancellationPending || !scheduledRepeat)
                    break;
                // fresh logger
                _logger = null;
                // Each repeat gets a new logger and listener so the previous run's progress and
                // status do not carry over.
                _logger = DataLoggerFactory.createDataLogger(_schedRecord.LoggerCfg);
                _loggerListener = new CollectionListener(_logger, true);
                // adjust period for system overhead
                long now = DateTime.Now.Ticks;
                long startTime = _collectionTask.StartTime;
                _logMe.Debug(String.Format("Time now: {0}, Time at Start: {1}", new DateTime(now).ToString("HH:mm:ss.fff"), new DateTime(startTime).ToString("HH:mm:ss.fff")));
                // Next delay = period − elapsed ms since the task started; e.g. 3,600,000 − 95,000
                // = 3,505,000 ms. A negative result leaves the timer unchanged.
                long adjustPeriod = _schedRecord.Period - ((now - startTime) / TimeSpan.TicksPerMillisecond);
                if (adjustPeriod >= 0)
                    _timer.Change(adjustPeriod, _schedRecord.Period);
            }
        }
    }
}
