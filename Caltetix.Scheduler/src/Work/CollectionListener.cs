/*
 * Follows the progress of one data collection from text messages sent over a connection.
 * onMessageReceived updates a progress count and a collection status under a mutex. Status and
 * Progress read those values under the same mutex, so another thread can poll them. Data messages
 * are handed to the DataLogger given at construction. A finishing message, or a nonzero result
 * from that logger, finalizes the collection and sets the final status.
 */
using System;
using System.Linq;
using System.Threading;
using Caltetix.Comm;
using Caltetix.Model;

namespace Caltetix.Scheduler.Work {
    class CollectionListener : LoggerListener, IConnectionListener {
        #region Members
        /// <summary>
        /// Held around reads of Progress and Status and around the status changes in
        /// onMessageReceived.
        /// </summary>
        private Mutex _mutex = new Mutex();
        private DataLogger.CollectionStatii _status = DataLogger.CollectionStatii.waiting;
        private DataLogger _myLogger;
        private bool _collectingData;
        private int _progress;
        #endregion

        #region Accessors
        /// <summary>
        /// Acts as a gate: while it is false, onMessageReceived drops every message.
        /// </summary>
        public bool Collecting {
            get { return _collectingData; }
            set { _collectingData = value; }
        }
        public int Progress {
            get {
                _mutex.WaitOne();
                int progress = _progress;
                _mutex.ReleaseMutex();
                return progress;
            }
        }
        public DataLogger.CollectionStatii Status {
            get {
                _mutex.WaitOne();
                DataLogger.CollectionStatii status = _status;
                _mutex.ReleaseMutex();
                return status;
            }
        }
        #endregion

        public CollectionListener(DataLogger logger, bool collecting) {
            this._myLogger = logger;
            this._collectingData = collecting;
        }

        #region IConnectionListener Members

        public void onConnectionOpen(string connectionId) {
        }

        public void onConnectionClosed(string connectionId) {
        }

        public void onMessageReceived(string message) {

            if (!_collectingData)
                return;

            switch (message) {
                case "READING_DATA":
                    _mutex.WaitOne();
                    _progress++;
                    // Only every fifth reading is logged, for example when progress reaches 5, 10
                    // or 15.
                    if (_progress % 5 == 0)
                        Model.Program.Log.Debug("COLLECTING_DATA: " + message);
                    _status = DataLogger.CollectionStatii.reading;
                    _mutex.ReleaseMutex();
                    break;
                case "PARSING_DATA":
                    Model.Program.Log.Debug("COLLECTING_DATA: " + message);
                    _mutex.WaitOne();
                    // Progress restarts at zero when parsing begins, so after this point it counts
                    // from the start of the parsing phase.
                    _progress = 0;
                    _status = DataLogger.CollectionStatii.saving;
                    _mutex.ReleaseMutex();
                    break;
                case "COLLECTING_DONE":
                    // Finalization runs before the status becomes done, so a poller that sees done
                    // does not see it before finalization has finished.
                    FinalizeCollection();
                    Program.Log.Debug(string.Format("Finalizing Collection, Data: {0}", message));
                    _mutex.WaitOne();
                    _status = DataLogger.CollectionStatii.done;
                    _mutex.ReleaseMutex();
                    break;

                // A "*" message is dropped without logging or counting.
                case "*":
                    break;

                default:
                    // Without a logger, unrecognised messages are dropped unlogged.
                    if (_myLogger != null) {
                        Model.Program.Log.Debug("COLLECTING_DATA: " + message);
                        // Only messages that contain a comma or "MS:" go to collectData; any other
                        // message is only logged.
                        if (message.Contains(",") || message.Contains("MS:")) {
                            int result = _myLogger.collectData(message);
                            // A result of zero lets the collection go on. A negative result
                            // finalizes and marks error, and a positive result finalizes and marks
                            // done.
                            if (result != 0) {      // Somehow finalizeDataCollection() gets skipped
                                if (result < 0) {
                                    Program.Log.Debug(string.Format("onMessageReceived, FinalCollection, result = {0}", result));
                                    Model.Program.Log.Debug("Problem in 'collectData()'");
                                    FinalizeCollection();
                                    _mutex.WaitOne();
                                    _status = DataLogger.CollectionStatii.error;
                                    _mutex.ReleaseMutex();
                                }
                                else {
                                    Program.Log.Debug(string.Format("onMessageReceived, FinalCollection, result = {0}", result));
                                    FinalizeCollection();
                                    _mutex.WaitOne();
                                    _status = DataLogger.CollectionStatii.done;
                                    _mutex.ReleaseMutex();
                                }
                            }
                            // Counts every message passed to collectData, whatever its result.
                            _progress++;
                        }
                    }
                    break;
            }
        }
        #endregion

        /// <summary>
        /// The user position is saved only when finalizeDataCollection(false) returns true.
        /// </summary>
        private void FinalizeCollection() {
            if (_myLogger.finalizeDataCollection(false)) {
                _myLogger.saveUserPosition();
            }
        }
    }
}
