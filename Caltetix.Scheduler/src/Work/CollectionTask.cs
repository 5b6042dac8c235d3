using System;
using System.Threading;

using BelveLio.utils;

using NLog;

using Caltetix;
using Caltetix.Model;
using Caltetix.Scheduler.Utils;

using JallaNix.Workspace.Conversions;
using JallaNix.Workspace.Configuration;
using System.Diagnostics;

namespace Caltetix.Scheduler.Work {
    /// <summary>
    /// Class used by timer to run scheduled collection
    /// </summary>
    class CollectionTask {
        #region Members
        /// <summary>
        /// Called by a System.Threading.Timer: collects from one logger, then optionally exports,
        /// setting status for the processor to poll.
        /// </summary>
        private static Logger _logMe = LogManager.GetLogger("*");
        // NLog logger assigned in configuration to 'collectStat'
        private static Logger _collectLog = LogManager.GetLogger("collectStat");
        private volatile ScheduleRecord _schedRec;
        private volatile ScheduleProcessor _schedPro;
        /// <summary>
        /// Cleared by SetStatuses, which every way out of Run calls, an exception included, so the
        /// next timer tick can run.
        /// </summary>
        private bool inRun = false;
        private int _arrays = 0;
        private long _startTime;

        /// <summary>
        /// Returns time (in Ticks) of when this task was invoked
        /// </summary>
        public long StartTime {
            get { return _startTime; }
        }
        #endregion

        public CollectionTask(ScheduleRecord logger) {
            _schedRec = logger;
        }

        /// <summary>
        /// Executable run by [System.Threading.Timer.Timer] to occur at specified time to do data collection
        /// </summary>
        /// <param name="caller">Should be [ScheduleProcessor] instance invoking the task</param>
        public void Run(Object caller) {
            #region Check for re-entry of new CollectionTask
            // Don't try to recollect if previous downloads have not completed...challenge because must actually kill
            // any pending operations (not only current one) by reconnecting and disconnecting
            if (inRun) {
                return;
            }
            inRun = true;
            #endregion
            // Recorded so ScheduleProcessor can shorten the next period by how long this run took.
            _startTime = DateTime.Now.Ticks;
            _logMe.Debug("Start task");

            string logName = _schedRec.LoggerCfg.Name;
            _collectLog.Info(String.Format("Starting data collection for {0}", logName));
            _schedPro = (ScheduleProcessor)caller;
            try {
                DataLogger currentLogger = _schedPro.Logger;

                if (!CollectData(currentLogger)) {
                    SetStatuses(DataLogger.CollectionStatii.error, "Error. See log.", String.Format("Data collection failed for {0}!", logName));
                    return;
                }
                _collectLog.Info(String.Format("Data collection complete for {0}!", logName));
                _schedPro.CurrentState = DataLogger.CollectionStatii.done;

                if (!_schedRec.LoggerCfg.ScheduledExport) {
                    // Short pause so the GUI poll (every 250 ms) sees the done state before it is
                    // replaced by finished.
                    Thread.Sleep(275);  //update some GUI stuff and update status
                    SetStatuses(DataLogger.CollectionStatii.finished, _schedRec.Status, String.Format("No export selected for {0}.", logName));
                    return;
                }

                // _arrays is set by CollectData; 0 means no arrays were collected, so there is
                // nothing to export.
                if (_arrays == 0) {
                    SetStatuses(DataLogger.CollectionStatii.exported, _schedRec.Status, String.Format("No arrays to export for {0}.", logName));
                    return;
                }

                _schedRec.Status = "Exporting...";
                _schedPro.LoggerState = DataLogger.statii.exporting;
                BelveLio.utils.Utils.Sleep(2000);
                // We arbitrarilty made it so any data collected from the logger is exported....
                if (ExportData(currentLogger)) {
                    SetStatuses(DataLogger.CollectionStatii.exported, _schedRec.Status, String.Format("Data export complete for {0}!", logName));
                }
                else {
                    SetStatuses(DataLogger.CollectionStatii.error, "Error. See log.", String.Format("Data export failed for {0}!", logName));
                    return;
                }
                _collectLog.Info(String.Format("Finished collecting/exporting data for {0}!", logName));
            }
            catch (Exception ex) {
                SetStatuses(DataLogger.CollectionStatii.error, "Error. See log.", String.Format("Data collection/export failed for {0}: {1}", logName, ex.Message));
            }
        }

        #region Private Helpers
        /// <summary>
        /// Establishes connection with logger, starts collection, and disconnects from logger
        /// </summary>
        /// <param name="logger">[Caltetix.Model.DataLogger] instance to be used to collect data</param>
        /// <returns>True if successful in collecting data from attached logger, false otherwise</returns>
        bool CollectData(DataLogger logger) {
            // Connects, starts collection, waits for the listener to report done or error, then
            // always disconnects once connected.
            bool currentStat = false;
            bool succeeded = true;
            string currLogger = logger.getName();
            _arrays = 0;      // initialize to 0
            // varibles for timeout handling
            int inc = 0;
            // 60 polls of 2 s each make a 120 s window in which progress must advance.
            int max = 60;
            int last = 0;
            int current = 0;
            DataLogger.CollectionStatii prevStat;

            _schedRec.Status = "Connecting...";

            _schedPro.LoggerState = DataLogger.statii.connecting;
            _schedPro.CurrentState = DataLogger.CollectionStatii.waiting;
            try {
                currentStat = logger.connect();
                if (currentStat)
                    _schedPro.LoggerState = DataLogger.statii.connected;
            }
            catch (BelveLio.Serial.ConnectionException cEx) {
                _collectLog.Error(cEx, string.Format("Unable to connect to {0}", currLogger));
                _schedPro.LoggerState = DataLogger.statii.error;
                return false;
            }
            if (!currentStat) {
                _collectLog.Info(string.Format("Failed connecting to {0}!", currLogger));
                _schedPro.LoggerState = DataLogger.statii.error;
                return false;
            }

            // initiate data collection request
            _schedRec.Status = "Collecting...";
            _schedPro.LoggerState = DataLogger.statii.busy;

            switch (_schedRec.LoggerCfg.DataCollectionType) {
                #region Collect All Data
                case DataCollection.Type.ALL:
                    try {
                        // do not allow collect all when logger data file mode is set to append
                        if (_schedRec.LoggerCfg.DataFileModeType == DataFileMode.Type.APPEND) {
                            _collectLog.Info(String.Format("Cannot perform 'Collect All' while {0} data file mode is set to 'APPEND.'", currLogger));
                            _schedPro.LoggerState = DataLogger.statii.error;
                            succeeded = false;
                        }
                        else
                            _arrays = logger.collectAllData();
                    }
                    catch (Exception ex) {
                        _collectLog.Error(ex, String.Format("Unable to start data collection from {0}!", currLogger));
                        _schedPro.LoggerState = DataLogger.statii.error;
                        succeeded = false;
                    }
                    break;
                #endregion
                #region Collect New Data
                case DataCollection.Type.NewData:
                    try {
                        _arrays = logger.collectNewData();
                        // A negative count means the request failed; it is retried once after 50
                        // ms and the second result is final.
                        if (_arrays < 0) {
                            _collectLog.Info(String.Format("Error starting new data collection from {0}. Trying once more.", currLogger));
                            BelveLio.utils.Utils.Sleep(50);
                            _arrays = logger.collectNewData();
                        }
                    }
                    catch (Exception ex) {
                        _collectLog.Error(ex, String.Format("Unable to start new data collection from {0}", currLogger));
                        _schedPro.LoggerState = DataLogger.statii.error;
                        succeeded = false;
                    }
                    break;
                #endregion
            }
            if (!succeeded || _arrays < 0) {
                // Only the error case reaches here, so the "No arrays collected" branch applies
                // when the failure happened before any count was taken.
                _collectLog.Info(_arrays == 0 ? string.Format("No arrays collected from {0}!", currLogger) : String.Format("Collection problem with {0}!", currLogger));
                succeeded = false;
                _schedPro.LoggerState = DataLogger.statii.error;
                return DisconnectLogger(succeeded, logger);
            }
            // No arrays...maybe cancel out?
            else if (_arrays == 0) {
                _collectLog.Info(_arrays == 0 ? string.Format("No arrays to collect from {0}.", currLogger) : String.Format("Collection done!", currLogger));
                succeeded = true;
                _schedPro.CurrentState = DataLogger.CollectionStatii.done;
                return DisconnectLogger(succeeded, logger);
            }

            // The listener must be attached before polling, since its status is the only signal
            // that collection ended.
            logger.addListener("Scheduler", _schedPro.LoggerListener);
            _collectLog.Info(String.Format("Collecting {0} arrays from {1}.", _arrays, currLogger));

            prevStat = ((CollectionListener)_schedPro.LoggerListener).Status;        // get the initial status

            while (prevStat != DataLogger.CollectionStatii.error && prevStat != DataLogger.CollectionStatii.done && succeeded) {
                BelveLio.utils.Utils.Sleep(2000);      // Approximately 5 readings every 10 seconds (for downloading from Megalogger)
                // After max time increments, check as to whether we're still making progress based on number of readings recorded
                // Check every 60*2 seconds (2 min)
                if (++inc > max) {
                    current = ((CollectionListener)_schedPro.LoggerListener).Progress;
                    if (current == last) {
                        _collectLog.Info(string.Format("{0} timed out after {1} seconds waiting for collection to finish.", currLogger, max * 2));
                        succeeded = false;
                        _schedPro.LoggerState = DataLogger.statii.error;
                        break;
                    }
                    else {
                        last = current;
                        inc = 0;
                    }
                }
                else if (!logger.isConnected()) {
                    _collectLog.Info(string.Format("{0} connection problem!", currLogger));
                    succeeded = false;
                    _schedPro.LoggerState = DataLogger.statii.error;
                    break;
                }
                prevStat = ((CollectionListener)_schedPro.LoggerListener).Status;
            }
            // Finished or error occured
            if (prevStat == DataLogger.CollectionStatii.error || !succeeded) {
                _collectLog.Info(String.Format("Error encountered (or was cancelled) while collecting data for {0}.", currLogger));
                _schedPro.LoggerState = DataLogger.statii.error;
                succeeded = false;
            }
            _schedPro.CurrentState = DataLogger.CollectionStatii.done;
            // finish by disconnecting from the logger
            succeeded = DisconnectLogger(succeeded, logger);
            return succeeded;
        }
        /// <summary>
        /// Private helper to disconnect from logger
        /// </summary>
        /// <param name="currentStat">Current state (bool) given for display in log, else returned</param>
        /// <param name="logger">Connection instance to disconnect</param>
        private bool DisconnectLogger(bool currentStat, DataLogger logger) {
            // Removes the listener before disconnecting so late messages no longer change the
            // shared status.
            int inc = 0;
            _schedRec.Status = "Disconnecting...";
            _schedPro.LoggerState = DataLogger.statii.disconnecting;
            logger.RemoveListener("Scheduler");         // remove from events

            if (logger.isConnected())
                logger.disconnect();

            while (logger.isConnected()) {
                BelveLio.utils.Utils.Sleep(10);
                // 30 sec (3000*10ms) timeout if problem disconnecting
                if (++inc > 3000) {
                    _collectLog.Info(String.Format("Timed out after 30 seconds while disconnecting from {0}.", logger.getName()));
                    currentStat = false;
                    _schedPro.CurrentState = DataLogger.CollectionStatii.cancelled;
                    break;
                }
            }
            // Disconnected is reported only if the link actually closed.
            if (!logger.isConnected())
                _schedPro.LoggerState = DataLogger.statii.disconnected;
            return currentStat;
        }
        /// <summary>
        /// Private helper to export data from given logger
        /// </summary>
        /// <param name="logger">[Caltetix.Model.DataLogger] instance to be used to export data</param>
        private bool ExportData(DataLogger logger) {
            bool hasHeaders = _schedRec.LoggerCfg.IsWriteFileHeadersEnabled;
            // The export name is the part of the data file name before ".dat", or the whole name
            // when it has no ".dat".
            int fileNameEndx = _schedRec.LoggerCfg.DataFileName.LastIndexOf(".dat");
            if (fileNameEndx < 0)
                fileNameEndx = _schedRec.LoggerCfg.DataFileName.Length;
            string header = null;

            string exportFileFormat = _schedRec.LoggerCfg.ExportFileFormat;
            string separatorChar = _schedRec.LoggerCfg.ExportSeparatorChar;

            string exportFile = _schedRec.LoggerCfg.DataFileName.Substring(0, fileNameEndx);
            string exportPath = _schedRec.LoggerCfg.DataPath + _schedRec.LoggerCfg.DataFileName;

            #region MetaData
            BelveLio.utils.MetaData meta = null;
            DateFormat.Type exportDate = DateFormat.Type.INVALID;
            DataExportUtility dataWorker = null;   // initialize new export

            // Metadata is never added to VDV output.
            if (_schedRec.LoggerCfg.ExportMetaData && exportFileFormat != "VDV")
                meta = DataExportUtility.GetMetaData(_schedRec.LoggerCfg);
            #endregion

            // VDV forces basic ISO dates, hhmmss time, comma separators and no in-file headers,
            // whatever the configuration says.
            if (exportFileFormat == "VDV") {
                exportDate = DateFormat.Type.GREGORIAN;  // yyyyMMdd format (for Soilvision)
                hasHeaders = false;
                separatorChar = "Comma";
                // Note: instantiating new DataExporUtility overwrites the Default instance!
                dataWorker = new DataExportUtility(logger, exportDate, TimeFormat.Type.HHMMSS, "\r\n", hasHeaders, null, true);
                header = logger.getHeaders(exportDate, TimeFormat.Type.HHMMSS, logger.GetSeparatorChar(separatorChar).ToString());
            }
            else {
                exportDate = _schedRec.LoggerCfg.IsExportDateOrdinal ? DateFormat.Type.ORDINAL : _schedRec.LoggerCfg.DateFormatType;
                dataWorker = new DataExportUtility(logger, exportDate, _schedRec.LoggerCfg.TimeFormatType, "\r\n", hasHeaders, meta);
                header = logger.getHeaders(exportDate, _schedRec.LoggerCfg.TimeFormatType, logger.GetSeparatorChar(separatorChar).ToString());
            }

            dataWorker.SetReportsLogFile("collectStat");

            // Export file is location + base name + format extension, e.g. "C:\out\" + "site1" +
            // extension.
            exportFile = String.Format("{0}{1}{2}", _schedRec.LoggerCfg.ExportLocation, exportFile, dataWorker.GetExtension(exportFileFormat));
            dataWorker.ExportDataFile(exportPath, exportFile, header, meta);     // Writes out file!
            // Any error counted by the export utility fails the export, and the VDV header file is
            // then not written.
            if (dataWorker.GetErrors() > 0) {
                _collectLog.Info(String.Format("Unknown error while exporting data from {0}!", logger.getName()));
                return false;
            }

            if (exportFileFormat == "VDV")
                dataWorker.writeVdvHeaderFile(exportFile, header);

            // "yyyyDDD HH:mm:ss", DDD the zero-padded day of the year, as LastCollectedDate.
            DateTime now = DateTime.Now;
            _schedRec.LoggerCfg.LastDataExportDate = String.Format("{0}{1} {2}", now.ToString("yyyy"), now.DayOfYear.ToString("00#"), now.ToString("HH:mm:ss"));
            return true;
        }
        /// <summary>
        /// Private helper to set collection status for logging, thread, NLog
        /// </summary>
        /// <param name="collectStat">Collection status to be set for the scheduler thread (higher order status computed than NLog status of same)</param>
        /// <param name="schedRecStat">Schedule record status</param>
        /// <param name="logInfo">Information to be logged by NLog</param>
        private void SetStatuses(DataLogger.CollectionStatii collectStat, string schedRecStat, string logInfo) {
            // Clears the re-entry flag so the next timer tick can run a collection.
            inRun = false;
            _schedPro.CurrentState = collectStat;
            _schedRec.Status = schedRecStat;
            _collectLog.Info(logInfo);
        }
        #endregion

    }
}
