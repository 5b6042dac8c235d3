/*
 * Drives a data logger over a connection using text commands and replies, and downloads its memory
 * into data files. Each command is posted as _currentRequest under _cmdMutex and sent on conn, and
 * the caller polls that request until a reply shows up or the timeout ends. ConnectionMonitor
 * queues each incoming message, and a QueueWatcher thread passes it first to finalizeRequest and
 * then to the registered listeners. A download runs in this order: saveCurrentState stops
 * monitoring, the logger status gives the array count, the pointer is set, a temporary file is
 * opened and streaming starts. writeData fills that file, finalizeDataCollection moves it into a
 * data file, and restoreSavedState turns monitoring back on. updateDataArrayFormat caches the
 * logger ID and the date and time formats before reads that parse arrays.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using System.IO.Ports;
using BelveLio.utils;
using NLog;

using JallaNix.Workspace.Configuration;
using JallaNix.Workspace.Conversions;
using JallaNix.Workspace.Models;

using Caltetix.Comm;
using Caltetix.Protocol;
using Caltetix.Protocol.Response;
using Caltetix.util;
using Caltetix.Model.Array;

using DataLoggerModels = JallaNix.Workspace.Models.DataLoggerModel.DataLoggerModels;

namespace Caltetix.Model
{
    /// <summary>
    /// Base class for model-specific loggers: subclasses supply parsing, tolerances and model
    /// checks through the abstract members, while this class owns the connection, the command
    /// exchange, the listener table and the download bookkeeping.
    /// </summary>
    [Serializable]
    public abstract class DataLogger : BaseModel
    {
        public enum statii
        {
            CMD_DONE,
            busy,
            connected,
            connecting,
            disconnected,
            disconnecting,
            exporting,
            EXPORTING_LOGGER,
            EXPORTING_PROJ,
            error,
            not_connected,
            ID_MISMATCH,
            IMPORTING_LOGGER,
            IMPORTING_PROJ,
            LOGGING,
            LOGGER_EXPORT_DONE,
            LOGGER_IMPORT_DONE,
            MONITORING,
            none,
            PROJECT_EXPORT_DONE,
            PROJECT_IMPORT_DONE,
            SHUTTING_DOWN,
            START_LOGGING,
            STOP_LOGGING,
            START_MONITORING,
            STOP_MONITORING,
            UPLOADING_SETTINGS,
            UPLOAD_DONE
        }
        public enum CollectionStatii {finished, cancelled, error, waiting, reading, RUNNING, saving, TIME_OUT, done, exported, none}

        /// <summary>
        /// Guards _currentRequest between the thread that sends a command and the QueueWatcher
        /// thread that stores its reply in finalizeRequest. A Mutex belongs to the thread that
        /// acquired it, so ReleaseMutex must come from that same thread; the send methods track
        /// this in holdsCmdMutex.
        /// </summary>
        private volatile Mutex _cmdMutex = new Mutex();
        /// <summary>
        /// Guards loggerListeners for addListener, RemoveListener, notifyListenersOnMessage and the
        /// ConnectionMonitor callbacks, which reach it through ListenerMutex.
        /// </summary>
        private volatile Mutex _listenerMutex = new Mutex();

        /// <summary>
        /// Set only while a download is in progress: openTemporaryDataCollectionFile creates it and
        /// finalizeDataCollection closes it and sets it back to null. writeData writes through it,
        /// so it must be open before any array is written.
        /// </summary>
        private DataFileHandler dataFileHandler = null;

        public const bool FOR_OUTPUT = true;

        /// <summary>
        /// Result codes of verifyLoggerMemoryWrap: RET_OK means no wrap was detected or there was
        /// nothing to check, RET_WRAP means the stored date differs, and RET_BAD means no usable
        /// reply.
        /// </summary>
        public const int RET_OK = 0;
        public const int RET_WRAP = 1;
        public const int RET_BAD = 2;

        /// <summary>
        /// While true, finalizeRequest stops storing replies in _currentRequest, so command waits
        /// during a download only end by timeout. addListener also leaves response checking alone
        /// while it is set.
        /// </summary>
        private bool _collectingData = false;
        /// <summary>
        /// Becomes true once getId returns a non-empty ID and is never cleared in this class. While
        /// true, writeData swaps the configured ID for the configured name in each record.
        /// </summary>
        private volatile bool _hasId = false;
        /// <summary>
        /// Replaced by the model's minimum scan interval in the constructor. It sets the retry
        /// limit ceiling(_minScan / 2) used by the retrying commands: for 3.0 the limit is 2, so a
        /// command is tried with the counter at 0, 1, 2 and 3, which is four attempts, before it
        /// gives up.
        /// </summary>
        private double _minScan = 3.0;

        protected DataLoggerConfig _configuration;
        /// <summary>
        /// Holds the monitoring and logging flags captured before an operation, so they can be
        /// turned back on afterwards; RestoreLoggingState can swap in a different instance.
        /// </summary>
        protected DataLoggerState savedState = new DataLoggerState();

        protected Dictionary<string, LoggerListener> loggerListeners = new Dictionary<string, LoggerListener>();
        /// <summary>
        /// Written by ConnectionMonitor.onMessageReceived and read by QueueWatcher. Both lock the
        /// queue object itself with Monitor, and any other code touching it must do the same.
        /// </summary>
        protected volatile Queue<string> _incomingMessageQueue = new Queue<string>();
        /// <summary>
        /// The one command waiting for a reply. Every send overwrites it, so the most recent
        /// command receives whatever message arrives next.
        /// </summary>
        protected LoggerCommand _currentRequest = null;
        protected Connection conn;

        /// <summary>
        /// NONE means not yet known: updateDataArrayFormat queries the logger only while a format
        /// is NONE, and getCurrentTimeFormat and getCurrentDateFormat overwrite these from the
        /// configuration.
        /// </summary>
        protected volatile TimeFormat.Type currentTimeFormat = TimeFormat.Type.NONE;
        protected volatile DateFormat.Type currentDateFormat = DateFormat.Type.NONE;
        protected DataArrayFactory dataArrayFactory = null;
        /// <summary>
        /// -1 means no array number is recorded; saveUserPosition writes a new UserPosition only
        /// when this is above -1.
        /// </summary>
        protected int lastArrayNumber = -1;
        protected Sensor sensor = null;
        
        protected int cmdRetryCount = 0;
        /// <summary>
        /// Holds the last timeout in milliseconds, set by the multi-response and wait-for-enter
        /// send methods.
        /// </summary>
        protected int _cmdResponseTime = 0;
        /// <summary>
        /// Copied into the configuration's LastCollectedDate by saveLastDateDownloaded.
        /// verifyLoggerMemoryWrap later compares that stored value against the logger's memory.
        /// </summary>
        protected string lastArrayDateDownloaded = null;

        protected DateSeparator.Type dateSeparatorType = DateSeparator.Type.PERIOD;

        /// <summary>
        /// Created and started on its own thread in MakeConnection, and stopped by disconnect,
        /// ClosePort, nukeConn or a failed connect.
        /// </summary>
        protected QueueWatcher queueWatcher;
        protected volatile object requestSemaphore = new Object();
        /// <summary>
        /// Shared by all recursive retry methods; the public Do... and Is... wrappers reset it to
        /// 0, so each call starts with a full set of retries.
        /// </summary>
        protected int commandRetryCounter = 0;
        /// <summary>
        /// Set by connect from getFirmwareVersion after a successful connection.
        /// AllowBaudRateChange reads it directly, so that check needs a connect first.
        /// </summary>
        protected volatile SoftwareVersion currentFirmwareVersion;

        /// <summary>
        /// The last record passed to writeData, after the ID-to-name swap.
        /// </summary>
        protected string lastCollectedArray = null;

        /// <summary>
        /// Leaves _configuration and dataArrayFactory null, so members that read the configuration
        /// need it supplied by other means first.
        /// </summary>
        protected DataLogger()
        {
        }

        /// <summary>
        /// The configuration must be non-null here, because its model is read straight away to set
        /// the minimum scan interval.
        /// </summary>
        protected DataLogger(DataLoggerConfig configuration, DataArrayFactory dataArrayFactory)
        {
            _configuration = configuration;
            this.dataArrayFactory = dataArrayFactory;
			_minScan = DataLoggerConfig.getMinimumScanInterval(_configuration.Model);
        }

        #region abstract methods

        public abstract string calibrateBaseReading(SensorConfig sensorConfig);

        public abstract List<string> calibrateBaseReadings(List<SensorConfig> sensorConfigList);

        public abstract int collectData(string message);

        public abstract List<DataArray> convertDataFileRecordToDataArray(string message);

        public abstract string convertDataFileRecordForExport(string message, DateFormat.Type dft, TimeFormat.Type tft);

        public abstract List<DataArray> convertMessageToDataArrayForOutput(string message);

        public abstract DataArray convertMessageToDataArrayForStorage(string message);

        public abstract int getChannelCount();

        /// <summary>
        /// Measured in seconds: every send method multiplies it by 1000, so a tolerance of 2 gives
        /// a 2000 ms wait.
        /// </summary>
        public abstract int getCommandResponseTolerance();

        public abstract Sensor getCurrentSensor();

        public abstract int getDataCollectionResponseTolerance();

        /// <summary>
        /// The download methods take a null result to mean the logger did not answer, and they
        /// abort before touching the pointer or any file.
        /// </summary>
        public abstract DataLoggerStatus getDataLoggerStatus();

        public abstract string getHeaders(DateFormat.Type dft, TimeFormat.Type tft);

        public abstract string getHeaders(DateFormat.Type dft, TimeFormat.Type tft, string separator);

        /// <summary>
        /// Serves as the base value in GetAdjustedGageFactor; its sign is flipped there for
        /// READ_1_HIGH.
        /// </summary>
        public abstract double getZeroReadFormat();

        public abstract bool isBatteryVoltageLow();

        public abstract bool isConversionToFahrenheitEnabled();

        public abstract bool isMultichannel();

        public abstract bool isSingleReadSupported();

        public abstract void uploadSettings();

        public abstract bool verifyModel();

        #endregion

        #region properties

        /// <summary>
        /// The setter changes the flag that finalizeRequest checks, so setting it from outside
        /// switches whether command replies get stored.
        /// </summary>
        public bool CollectingData
        {
            get { return _collectingData; }
            set { _collectingData = value; }
        }

        public DataLoggerConfig Configuration
        {
            get { return _configuration; }
        }

        public SoftwareVersion CurrentFirmwareVersion
        {
            get { return currentFirmwareVersion; }
        }

        public int DirectBaudRate
        {
            get
            {
                // A network link has no baud rate (-1), so the configured one stands.
                if (isConnected() && conn.GetCurrentBaudRate() > 0)
                    return conn.GetCurrentBaudRate();
                else
                    return _configuration.ConnDirectBaudRate;
            }
        }

        /// <summary>
        /// Exposed so ConnectionMonitor can enqueue incoming messages; any caller must hold Monitor
        /// on this queue, as the watcher does.
        /// </summary>
        public Queue<string> IncomingMessageQueue
        {
            get { return _incomingMessageQueue; }
        }

        /// <summary>
        /// Exposed so ConnectionMonitor can lock the listener table while calling every listener.
        /// </summary>
        public Mutex ListenerMutex
        {
            get { return _listenerMutex; }
        }

        public DataLoggerModels MyModel
        {
            get { return Configuration.Model; }
        }

        public int SensorCount
        {
            get { return Configuration.SensorList.Count; }
        }

        #endregion

        #region Data Collection/data file handling routines

        /// <summary>
        /// If the ID already maps to a listener, the old listener stays and the new one is ignored;
        /// the method returns true either way. Response checking is switched on after the mutex is
        /// released, not while it is held.
        /// </summary>
        public bool addListener(string listenerID, LoggerListener loggerListener)
        {
            this._listenerMutex.WaitOne();
            if (!this.loggerListeners.ContainsKey(listenerID) || this.loggerListeners[listenerID] == null)
            {
                this.loggerListeners.Add(listenerID, loggerListener);
            }
            this._listenerMutex.ReleaseMutex();
            // Response checking is switched on only when no collection is running and a connection
            // exists.
            if (!this._collectingData && this.conn != null)
            {
                this.conn.EnableResponseChecking();
            }
            return true;
        }

        /// <summary>
        /// Downloads the logger's whole memory instead of only the new arrays. It returns the
        /// number of arrays requested, 0 when memory is empty (monitoring restored, no file
        /// opened), or -1 on no status or a failed configuration save. The arrays arrive
        /// asynchronously after this returns.
        /// </summary>
        public int collectAllData()
        {
            int outputPosition = -1;
            int updatedUserPosition = _configuration.UserPosition;
            updateDataArrayFormat();

            saveCurrentState();

            DataLoggerStatus dlStatus = getDataLoggerStatus();
            // No status reply means no download: monitoring is restored and -1 is returned before
            // any file is opened.
            if (dlStatus == null)
            {
                restoreSavedState();
                return -1;
            }

            int memoryStatus = dlStatus.MemoryStatus;
            if (memoryStatus == 0)
            {
                // no data to download
                restoreSavedState();
                return memoryStatus;
            }

            // Opened before streaming starts so that writeData has a handler. An IOException from
            // here is not caught in this method and passes to the caller.
            this.openTemporaryDataCollectionFile();

            outputPosition = dlStatus.OutputPosition;
            // Chooses the array to start reading from. For example, with 100 arrays in memory and
            // an output position of 40, reading starts at 41; if the output position is 100 or
            // more, reading starts at 1.
            if (outputPosition < memoryStatus)
            {
                if (outputPosition < memoryStatus)
                {
                    updatedUserPosition = outputPosition + 1;
                }
                else
                {
                    updatedUserPosition = 1;
                }
            }
            else
            {
                updatedUserPosition = 1;
            }

            SetArrayPointerCmd setPointerCmd = new SetArrayPointerCmd(updatedUserPosition);
            sendMessageAndWait(setPointerCmd, getCommandResponseTolerance());

            GetMultipleArraysCmd getMultipleCmd = new GetMultipleArraysCmd(memoryStatus);
            // Streaming goes through EnableDataCollection instead of a waiting send. The replies
            // flow through the message queue while _collectingData is true, and finalizeRequest
            // does not store them as a command response in that mode.
            Utils.Sleep(50);
            conn.EnableDataCollection(getMultipleCmd.toString(), getCommandResponseTolerance());

            int totalReadingsAvailable = TotalReadings.ToInt(_configuration.TotalReadingsType);
            int newUserPosition = 0;

            // Moves the stored user position forward with wrap. With 8000 total readings, a start
            // of 41 and 100 arrays, the new position is 141. With a start of 7950, 7950 + 100
            // exceeds 8000, so it becomes 100 - (8000 - 7950) = 50.
            if (updatedUserPosition + memoryStatus > totalReadingsAvailable)
            {
                newUserPosition = memoryStatus - (totalReadingsAvailable - updatedUserPosition);
            }
            else
            {
                newUserPosition = updatedUserPosition + memoryStatus;
            }

            _configuration.UserPosition = newUserPosition;
            try
            {
                // If the save fails, the error is logged and -1 is returned before _collectingData
                // is set, even though streaming has already been enabled.
                _configuration.save();
            }
            catch (CaltetixConfigurationException ge)
            {
                Program.Log.Error(string.Format("{0}: ERROR saving user position at {1} - {2}", GetType(), updatedUserPosition, ge)); 
                return -1;
            }

            _collectingData = true;

            return memoryStatus;
        }

        /// <summary>
        /// Reads the most recent arrays without saving or restoring the monitoring state. It
        /// returns false on no status or an output position of 0, and true otherwise, whatever
        /// replies arrived.
        /// </summary>
        public bool collectLastArrays(int requestedArrayCount)
        {
            updateDataArrayFormat();

            DataLoggerStatus dlStatus = getDataLoggerStatus();
            if (dlStatus == null)
                return false;

            int memoryStatus = dlStatus.MemoryStatus;
            int outputPosition = dlStatus.OutputPosition;
            if (outputPosition == 0)
            {
                return false;
            }

            // For example, with 1000 arrays in memory, an output position of 500 and 10 requested,
            // the pointer is set to 490 and 10 arrays are read. If memory holds 10 or fewer,
            // reading starts at 1 and takes everything in memory.
            if (memoryStatus > requestedArrayCount)
            {
                outputPosition -= requestedArrayCount;
            }
            else
            {
                requestedArrayCount = memoryStatus;
                outputPosition = 1;
            }

            SetArrayPointerCmd setPointerCmd = new SetArrayPointerCmd(outputPosition);
            sendMessageAndWait(setPointerCmd, getCommandResponseTolerance());
            Thread.Sleep(100);

            GetMultipleArraysCmd getMultipleCmd = new GetMultipleArraysCmd(requestedArrayCount);
            // Uses the multi-response overload, which waits in slices until the command has
            // collected requestedArrayCount replies.
            sendMessageAndWait(getMultipleCmd, getCommandResponseTolerance(), requestedArrayCount);

            Program.Log.Debug(string.Format("{0}: Received GetMultipleArrays response: {1}", this.GetType(), getMultipleCmd.GetResponse()));
            return true;
        }

        /// <summary>
        /// Collects all available data from the datalogger's memory. One or more empty data file(s) 
        /// will be initialized to store the data based on the configured data file mode.
        /// </summary>
        /// <returns>The count of files initialized to store the new data (0 if no new data available to download) </returns>
        public int collectNewData()
        {
            int memoryStatus = -1;
            int outputPosition = -1;
            int tries = 0;
            int updatedUserPosition = _configuration.UserPosition;
            DataLoggerStatus dlStatus = null;
            
            updateDataArrayFormat();
            saveCurrentState();

            dlStatus = getDataLoggerStatus();
            if (dlStatus == null)
            {
                restoreSavedState();
                return -1;
            }

            memoryStatus = dlStatus.MemoryStatus;
            outputPosition = dlStatus.OutputPosition;
            // A stored user position beyond memory + 1 cannot match the current memory, so
            // counting restarts from the first array.
            if (updatedUserPosition > memoryStatus + 1)
            {
                // deal with static userPosition value if memory wrap occurs
                updatedUserPosition = 1;
            }

            // calculate the count of arrays available 
            int countOfNewArrays = outputPosition - updatedUserPosition;
            // For example, with 1000 arrays in memory and an output position of 500: a user
            // position of 200 gives 300 new arrays; 700 gives 1000 - 700 + 500 = 800; 499 or 500
            // gives 0. Once the output position reaches the memory count, only positions below it
            // count.
            if (outputPosition < memoryStatus)
            {
                if (updatedUserPosition < outputPosition - 1)
                {
                    countOfNewArrays = outputPosition - updatedUserPosition;
                }
                else if (updatedUserPosition > outputPosition)
                {
                    countOfNewArrays = memoryStatus - updatedUserPosition + outputPosition;
                }
                else
                {
                    countOfNewArrays = 0;
                }
            }
            else
            {
                if(updatedUserPosition < outputPosition)
                {
                    countOfNewArrays = outputPosition - updatedUserPosition;
                }
                else
                {
                    countOfNewArrays = 0;
                }
            }

            // No new arrays: monitoring is restored and the count (0 or less) is returned without
            // opening a file or sending any read command.
            if (countOfNewArrays <= 0)
            {
                Program.Log.Debug(string.Format("{0}. Arrays since last download: {1}", GetType(), countOfNewArrays));
                restoreSavedState();
                return countOfNewArrays;
            }

            try
            {
                openTemporaryDataCollectionFile();
            }
            catch (Exception ex)
            {
                Program.Log.Error(string.Format("Problem opening temporary file: {0}, {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : ""));
                // A failure to open the temporary file is logged, monitoring is restored and -1
                // reports the failed request.
                restoreSavedState();
                return -1;
            }

            // Sends the pointer command until the logger echoes back the same position. The reply
            // text after the last ':' is parsed as an integer; when there is no ':', LastIndexOf
            // gives -1 and the whole reply is used.
            while(true)
            {
                SetArrayPointerCmd setPointerCmd = new SetArrayPointerCmd(updatedUserPosition);
                sendMessageAndWait(setPointerCmd, getCommandResponseTolerance());
                Utils.Sleep(50);

                string msg = setPointerCmd.GetResponse();
                int msgStart = msg.LastIndexOf(":") + 1;
                msg = msg.Substring(msgStart).Trim();

                int intCheck = 0;
                if (int.TryParse(msg, out intCheck) && intCheck == updatedUserPosition)
                    break;

                if(tries>0)
                    Program.Log.Debug(string.Format("Trying again to set User Position to {0}", updatedUserPosition));

                // tries is tested before it is increased, so the loop sends the pointer at most
                // four times. After that the download goes ahead even if the echo never matched.
                if (tries++ > 2)
                    break;
            }

            GetMultipleArraysCmd getMultipleCmd = new GetMultipleArraysCmd(countOfNewArrays);
            Program.Log.Debug(string.Format("{0}: Sending GetMultipleArrays command: {1}", this.GetType(), countOfNewArrays));
            // Streaming starts here and the count is returned straight away. The arrays are
            // handled later by the message path while _collectingData stays true.
            conn.EnableDataCollection(getMultipleCmd.toString(),getCommandResponseTolerance());
            _collectingData = true;

            return countOfNewArrays;
        }

        /// <summary>
        /// Returns true only when the logger answered. For a serial connection that gets no answer,
        /// every other port name on the machine is tried in turn.
        /// </summary>
        public bool connect()
        {
            int connected = 0;
            DataLoggerConfig connectCfg = _configuration.copy("connecting");
            connected = MakeConnection(connectCfg);
            if (connected < 0)
                return false;

            // 0 means the connection opened but the logger gave no reply. -1 from MakeConnection,
            // which means the configured port or link could not be opened, skips the port scan and
            // fails.
            if (connected == 0)
            {
                if (conn != null)
                    disconnect();
                if (connectCfg.ConnType != ConnectionType.SERIAL)
                    return false;

                string configuredPort = connectCfg.ConnDirectPort;
                string[] portNames = SerialPort.GetPortNames();
                foreach (string portName in portNames)
                {
                    if (portName == configuredPort)
                    {
                        continue;
                    }
                    if (conn != null)
                        disconnect();
                    connectCfg.ConnDirectPort = portName;
                    // Any nonzero result ends the scan. 1 means a reply; -1 from a port that fails
                    // to open also stops the scan and leads to the failure path below, because
                    // only 1 counts as connected.
                    if ((connected = MakeConnection(connectCfg)) != 0)
                    {
                        break;
                    }
                    if (conn != null)
                        conn.close();
                }
            }

            // After a successful connect, monitoring is stopped and the firmware version is read.
            // AllowBaudRateChange depends on that version.
            if (connected == 1)
            {
                stopMonitoring();
                currentFirmwareVersion = getFirmwareVersion();
                return true;
            }
            else
            {
                Program.Log.Info(this.GetType().ToString() + ": No response from Datalogger - connection attempt failed...");
                if (conn != null)
                {
                    conn.close();
                    conn = null;
                }
                if (queueWatcher != null)
                    queueWatcher.stop();
                return false;
            }
        }

        /// <summary>
        /// Returns true after a normal close and false when an exception is caught. In that case
        /// conn is nulled and the watcher is stopped, but queueWatcher is not nulled.
        /// </summary>
        public bool disconnect()
        {
            try
            {
                if (isConnected())
                {
                    DisconnectCmd disconnectCmd = new DisconnectCmd();
                    sendMessageAndWaitForEnter(disconnectCmd, getCommandResponseTolerance());
                }
                // A fixed one-second pause comes after the disconnect command, whether or not the
                // command was sent.
                Thread.Sleep(1000);
                if (conn != null && !conn.isClosed())
                {
                    conn.close();
                    conn = null;
                }
                if (queueWatcher != null)
                {
                    queueWatcher.stop();
                    queueWatcher = null;
                }
                return true;
            }
            catch (Exception ex)
            {
                Program.Log.Error(string.Format("{0}: Error disconnecting Datalogger: {1}", GetType(), ex.Message));
                conn = null;
                if (queueWatcher != null)
                {
                    queueWatcher.stop();
                }
                return false;
            }
        }

        /// <summary>
        /// The temporary file is deleted and closed and collection is marked finished, whether or
        /// not the download was cancelled. Data is copied out and the file history updated only
        /// when it was not cancelled; an error while copying passes to the caller and leaves the
        /// temporary file in place. An unknown file mode is logged, yet the result is still true.
        /// </summary>
        public bool finalizeDataCollection(bool isDataCollectionCancelled)
        {
            bool doneOk = false;

            // With no open handler, meaning no download was started, nothing changes and false is
            // returned.
            if (dataFileHandler != null)
            {
                if(!isDataCollectionCancelled)
                {
                    switch (_configuration.DataFileModeType)
                    {
                        case DataFileMode.Type.APPEND:
                            writeToExistingDataFile();
                            break;
                        case DataFileMode.Type.NEW:
                            writeToNewDataFile();
                            break;
                        case DataFileMode.Type.NEW_THEN_APPEND:
                            writeToNewFileThenAppend();
                            break;
                        default:
                            Program.Log.Error(this.GetType().ToString()
                                    + ": INVALID data file mode detected in logger configuration: "
                                    + _configuration.DataFileModeType.ToString());
                            break;
                    }

                    doneOk = true;
                    UpdateFileHistory();
                }

                dataFileHandler.deleteFile();
                dataFileHandler.close();
                Program.Log.Debug("Nulling \"dataFileHandler\" in finalizeDataCollection.");
                this.dataFileHandler = null;
                _collectingData = false;
            }

            return doneOk;
        }

        /// <summary>
        /// Runs on the QueueWatcher thread for every incoming message. Any exception, including one
        /// from a null message, is logged and swallowed so the watcher loop keeps going.
        /// </summary>
        public void finalizeRequest(string message)
        {
            try
            {
                // Messages starting with "Hello" are never stored as a command response, though
                // QueueWatcher still passes them to the listeners.
                if (message.StartsWith("Hello"))
                {
                    return;
                }

                if (_currentRequest != null)
                {
                    // During a download the streamed records are not stored as the command
                    // response, so a waiting send sees no reply.
                    if (!_collectingData)
                    {
                        _cmdMutex.WaitOne();
                        _currentRequest.SetResponse(message);
                        _cmdMutex.ReleaseMutex();
                        Thread.Sleep(1);
                    }
                }
                else
                {
                    Program.Log.Error(this.GetType().ToString() + ": Unhandled case of finalize request... ");
                }
            }
            catch (Exception e)
            {
                Program.Log.Error(String.Format(":{0} finalizeRequest error: {1}", this.GetType(), e.Message));
            }
        }

        /// <summary>
        /// Disabled sensors return the zero-read format unchanged, NONE returns -999999 and
        /// WIRE_MATH returns the zero-read format. Other types scale the gage factor: with a gage
        /// factor of 0.5 and a zero-read format of 2.0, READ_1_HIGH gives -1.0 and READ_0_HIGH
        /// gives 1.0.
        /// </summary>
        public double GetAdjustedGageFactor(SensorConfig sc, bool saveSensor)
        {
            double zeroReadFormat = getZeroReadFormat();

            if (!sc.IsSensorEnabled)
            {
                return zeroReadFormat;
            }

            // Calculation types not listed here fall through to the multiplication with the sign
            // unchanged.
            switch (sc.OutputCalcType)
            {
                case OutputCalculation.Type.NONE:
                    return -999999;
                case OutputCalculation.Type.READ_1_HIGH:
                    zeroReadFormat = zeroReadFormat * -1.0;
                    break;
                case OutputCalculation.Type.READ_0_HIGH:
                    break;
                case OutputCalculation.Type.WIRE_MATH:
                    return zeroReadFormat;
            }
            double gageFactor = sc.GageFactor * zeroReadFormat;
            return gageFactor;
        }

        public Dictionary<string, string> getAllSettings()
        {
            Dictionary<string, string> results = new Dictionary<string, string>();
            return results;
        }

        public DataLoggerConfig getConfiguration()
        {
            return _configuration;
        }

        public string getConnNetworkAddress()
        {
            GetNetworkAddressCmd networkCmd = new GetNetworkAddressCmd();
            sendMessageAndWait(networkCmd, getCommandResponseTolerance());
            return networkCmd.getParsedResponse().NetworkAddress;
        }

		/// <summary>
		/// Reads the configuration, not the logger, and writes the result into the cache that
		/// updateDataArrayFormat checks. A non-NONE configured format therefore stops that method
		/// from querying the logger.
		/// </summary>
		public TimeFormat.Type getCurrentTimeFormat()
        {
            currentTimeFormat = _configuration.TimeFormatType;
            return currentTimeFormat;
        }

        public DateFormat.Type getCurrentDateFormat()
        {
            currentDateFormat = _configuration.DateFormatType;
            return currentDateFormat;
        }

        public DataCollection.Type getDataCollectionMode()
        {
            return _configuration.DataCollectionType;
        }

        /// <summary>
        /// Returns the date format configured in the DataLogger. Note that often times it will be necessary to 
        /// include a sleep(100) into calling code (if the datalogger doesn't respond quick enough...)
        /// </summary>
        /// <returns>Date Format of the datalogger configuration</returns>
        public DateFormat.Type getDateFormat()
        {
            GetDateFormatCmd dtfCmd = new GetDateFormatCmd();
            sendMessageAndWait(dtfCmd, getCommandResponseTolerance());
            if (dtfCmd != null)
            {
                if (Program.Log.IsDebugEnabled)
                {
                    Program.Log.Debug(this.GetType().ToString() + ": getDateFormat response: " + dtfCmd.GetResponse());
                }
            }
            DateFormat.Type df = DateFormat.Type.NONE;
            // An empty reply falls back to the configured format. A parsed reply is written into
            // the configuration and saved, and a failed save is only logged.
            if (dtfCmd.GetResponse() == null || dtfCmd.GetResponse().Length == 0)
            {
                df = _configuration.DateFormatType;
            }
            else
            {
                df = dtfCmd.GetParsedResponse().DateFormatType;
                _configuration.DateFormatType = df;
                try
                {
                    _configuration.save();
                }
                catch (CaltetixConfigurationException ge)
                {
                    Program.Log.Error(this.GetType().ToString() + ": ERROR saving configuration on getTimeFormat" + ge);
                }
            }

            return df;
        }

        /// <summary>
        /// Returns null when the reply cannot be parsed. The local variable hides the field of the
        /// same name, so the field changes only when connect assigns this result.
        /// </summary>
        public SoftwareVersion getFirmwareVersion()
        {
            GetSystemVersionCmd versionCmd = new GetSystemVersionCmd();
            sendMessageAndWait(versionCmd, getCommandResponseTolerance());
            Thread.Sleep(50);
            GetSystemVersionResponse versionResponse = versionCmd.getParsedResponse();
            SoftwareVersion currentFirmwareVersion = null;
            if (versionResponse != null)
            {
                Program.Log.Debug(versionResponse.toString());
                string systemVersionString = versionResponse.getSystemVersion();
                currentFirmwareVersion = new SoftwareVersion(systemVersionString);
            }
            return currentFirmwareVersion;
        }

        /// <summary>
        /// Returns the currently configured id of the attached datalogger
        /// Note that often times it will be necessary to include a sleep(100)
        /// into calling code (if the datalogger doesn't respond quick enough...)
        /// </summary>
        /// <returns>The Id of the attached datalogger</returns>
        public string getId()
        {
            // updateDataArrayFormat treats a non-empty result as a logger that has an ID.
            GetDataLoggerIdCmd dliCmd = new GetDataLoggerIdCmd();
            sendMessageAndWait(dliCmd, getCommandResponseTolerance());
            if (dliCmd != null)
            {
                if (Program.Log.IsDebugEnabled)
                    Program.Log.Debug(this.GetType().ToString() + ": Response to getId: " + dliCmd.GetResponse());
            }
            
            string id = dliCmd.getParsedResponse().toString();
            
            return id;
        }

        public DataLoggerModels getModel()
        {
            return _configuration.Model;
        }

        public string getName()
        {
            return _configuration.Name;
        }

        /// <summary>
        /// Returns a fixed string per model, with "8000" for NONE and for models not listed. TX
        /// returns "16000" only when the configured readings type is SIXTEEN_THOUSAND.
        /// </summary>
        public string getReadingsTotal()
        {
            string ret = "8000";
            switch (this.getModel())
            {
                case DataLoggerModels.NONE:
                    break;
                case DataLoggerModels.TX:
                    if (Configuration.TotalReadingsType == TotalReadings.Type.SIXTEEN_THOUSAND) ret = "16000";
                    break;
                case DataLoggerModels.TXCD:
                    ret = "21000";
                    break;
                case DataLoggerModels.LC4:
                    ret = "10666";
                    break;
                case DataLoggerModels.LC16:
                    ret = "3255";
                    break;
            }
            return ret;
        }

        public DataLoggerState getSavedState()
        {
            return savedState;
        }

        public int getSensorCount()
        {
            return _configuration.getSensorList().Count;
        }

        /// <summary>
        /// Returns the current time format configured in the DataLogger. Note that often times it will be necessary to 
        /// include a sleep(100) into calling code (if the datalogger doesn't respond quick enough...)
        /// </summary>
        /// <returns>Time Format of the datalogger configuration</returns>
        public TimeFormat.Type getTimeFormat()
        {
            GetTimeFormatCmd tfCmd = new GetTimeFormatCmd();
            sendMessageAndWait(tfCmd, getCommandResponseTolerance());
            if (tfCmd != null)
            {
                if (Program.Log.IsDebugEnabled)
                    Program.Log.Debug(this.GetType().ToString() + ": Response to getTimeFormat: " + tfCmd.GetResponse());
            }
            else
            {
                Program.Log.Debug(this.GetType().ToString() + ": Response to getTimeFormat was null");
            }
            TimeFormat.Type tf = TimeFormat.Type.NONE;
            if (tfCmd.GetResponse() == null || tfCmd.GetResponse().Length == 0)
            {
                tf = _configuration.TimeFormatType;
            }
            else
            {
                tf = tfCmd.getParsedResponse().TimeFormatType;
                _configuration.TimeFormatType = tf;
                try
                {
                    _configuration.save();
                }
                catch (CaltetixConfigurationException ge)
                {
                    Program.Log.Debug(this.GetType().ToString() + ": Error saving configuration on getTimeFormat" + ge);
                }
            }

            return tf;
        }

        /// <summary>
        /// Examples: no ID yet and disconnected returns true; no ID yet and connected returns
        /// false; an ID already seen returns true. The logger is never queried here.
        /// </summary>
        public bool hasId()
        {
            // this logic gets around the issue of previously worked with datalogger with ID's now not having IDs
            if (!_hasId)
            {
                if (this.isConnected() == false)
                {
                    return true;
                }
            }
            return _hasId;
        }

        public void initializeDataOutput()
        {
            dataArrayFactory.setDateSeparator(_configuration.OutputDateSeparator);
        }

        public bool isConnected()
        {
            if (conn == null || conn.isClosed()) 
                return false;
            return true;
        }
		
		
        public bool IsLoggingEnabled()
        {
            commandRetryCounter = 0;
            return isLoggingEnabled();
        }
		
		
		/// <summary>
		/// Retries through recursion on invalid replies, up to the _minScan limit. Once the retries
		/// run out it returns false, which looks the same to the caller as logging being disabled.
		/// </summary>
		protected bool isLoggingEnabled()
        {
            GetLoggingStatusCmd loggingCmd = new GetLoggingStatusCmd();
            sendMessageAndWait(loggingCmd, getCommandResponseTolerance());

            GetLoggingStatusResponse response = loggingCmd.getParsedResponse();
            if (response.IsResponseValid)
            {
                commandRetryCounter = 0;
                return response.IsLoggingEnabled;
            }
            else
            {
                // For a minimum scan interval of 3.0 the limit is 2, so the status is queried four
                // times before giving up.
                if (commandRetryCounter > (int)System.Math.Ceiling(this._minScan / 2) )
                {
                    commandRetryCounter = 0;
                    Program.Log.Debug("Invalid reading in: isLoggingEnabled()");
                    return false;
                }
                else
                {
                    commandRetryCounter += 1;
                    return isLoggingEnabled();
                }
            }
        }

        public bool isIdMatchingConfiguration()
        {
            bool matched = false;
            string id = this.getId();
            if (id != null)
            {
                if (id.Equals(_configuration.Id))
                {
                    matched = true;
                }
            }
            return matched;
        }

		public bool isModelMatchingConfiguration()
		{
			return this.verifyModel();
		}

        public bool isMonitoringEnabled()
        {
            GetMonitoringStatusCmd mstsCmd = new GetMonitoringStatusCmd();
            sendMessageAndWait(mstsCmd, getCommandResponseTolerance());
            return mstsCmd.GetParsedResponse().IsMonitoringEnabled;
        }
		
		
		public bool isMemoryWrappingEnabled()
		{
			GetMemoryWrapFormatCmd memoryWrapCmd = new GetMemoryWrapFormatCmd();
			sendMessageAndWait(memoryWrapCmd, getCommandResponseTolerance());
			return memoryWrapCmd.getParsedResponse().IsMemoryWrapEnabled;
		}


        public bool isNetworkEnabled()
        {
            GetNetworkStatusCmd netComm = new GetNetworkStatusCmd();
            sendMessageAndWait(netComm, getCommandResponseTolerance());
            return netComm.getParsedResponse().IsNetworkEnabled;
        }

		
        public string DoSingleRead()
        {
            commandRetryCounter = 0;
            return ReadSingleArray();
        }
		
		
        /// <summary>
        /// Retries on an empty reply up to the _minScan limit and then returns an empty string. A
        /// caller cannot tell that apart from an empty read other than by its length.
        /// </summary>
        protected string ReadSingleArray()
        {
            string response = "";
            ReadSingleArrayCmd saCmd = new ReadSingleArrayCmd();

            updateDataArrayFormat();
            sendMessageAndWait(saCmd, this.getCommandResponseTolerance());
            Utils.Sleep(25);

            response = saCmd.GetResponse();
            if (response.Length == 0)
            {
                if (commandRetryCounter > (int)System.Math.Ceiling(this._minScan / 2))
                {
                    commandRetryCounter = 0;
                    Program.Log.Debug("Single array read error!");
                    return "";
                }
                else
                {
                    commandRetryCounter += 1;
                    return ReadSingleArray();
                }
            }
            else
            {
                commandRetryCounter = 0;
                return response;
            }
        }


        /// <summary>
        /// Always returns true. The reply is not read back here; it reaches callers only through
        /// the listeners, which QueueWatcher notifies of every message.
        /// </summary>
        public bool readSingleArray()
        {
            ReadSingleArrayCmd singleArrCmd = new ReadSingleArrayCmd();
            updateDataArrayFormat();

            this.sendMessageAndWait(singleArrCmd, this.getCommandResponseTolerance());
            return true;
        }

        /// <summary>
        /// Response checking is turned off before the table changes and turned back on only if
        /// listeners remain. When conn is null, the NullReferenceException from either call is
        /// swallowed.
        /// </summary>
        public void RemoveListener(string listenerID)
        {
            int listenerCount = 0;
            try
            {
                this.conn.DisableResponseChecking();
            }
            catch (NullReferenceException)
            { }
            this._listenerMutex.WaitOne();
            if (this.loggerListeners.ContainsKey(listenerID))
                this.loggerListeners.Remove(listenerID);
            listenerCount = this.loggerListeners.Count;
            this._listenerMutex.ReleaseMutex();
            try
            {
                if (listenerCount > 0)
                    this.conn.EnableResponseChecking();
            }
            catch (NullReferenceException)
            { }
        }
		
		
        /// <summary>
        /// Two steps: the reset command must draw a reply containing "Are you sure", and the
        /// confirmation, sent with wakeMe false, must draw one containing "Memory cleared". Any
        /// other reply returns false.
        /// </summary>
        public bool resetMemory()
        {
            bool done = false;
            string response = "";

            ResetMemoryCmd resCmd = new ResetMemoryCmd();
            this.sendMessageAndWait(resCmd, this.getCommandResponseTolerance());
            Utils.Sleep(25);
            response = resCmd.GetResponse();
            if (response.Contains("Are you sure"))
            {
                SendYesResponseCmd yesCmd = new SendYesResponseCmd();
                this.sendMessageAndWait(yesCmd, this.getCommandResponseTolerance(), false);
                Utils.Sleep(25);
                response = yesCmd.GetResponse();
                if (response.Contains("Memory cleared"))
                    done = true;
            }
            return done;
        }

        /// <summary>
        /// Stores the position after the last array. For example, a last array number of 41 saves a
        /// UserPosition of 42; a failed save is only logged.
        /// </summary>
        public void saveUserPosition()
        {
            if (this.lastArrayNumber > -1)
            {
                try
                {
                    _configuration.UserPosition = this.lastArrayNumber + 1;
                    _configuration.save();
                }
                catch (CaltetixConfigurationException ge)
                {
                    Program.Log.Error(String.Format("ERROR saving user position - {0}", ge.Message));
                }
            }
        }

		
        /// <summary>
        /// Sends without setting _currentRequest or waiting, so any reply reaches only the
        /// listeners. It returns false when there is no connection or the send throws.
        /// </summary>
        public bool sendMessage(string command)
        {
            bool isMessageSent = false;
            try
            {
                if (this.conn != null)
                {
                    isMessageSent = this.conn.Send(command);
                }

            }
            catch (Exception ex)
            {
                Program.Log.Error(this.GetType().ToString()
                        + ": Error sending text command, " + command
                        + " to datalogger. " + ex.Message);
                return false;
            }
            finally
            {
            }
            return isMessageSent;
        }

        /// <summary>
        /// Sets the logger clock from this machine's local time and returns the command's time
        /// text, or null when no reply was recorded.
        /// </summary>
        public string setTime()
        {
            SetClockCmd setClk = new SetClockCmd(DateTime.Now);
            sendMessageAndWait(setClk, getCommandResponseTolerance());

            if (setClk.GetResponse() == null)
            {
                return null;
            }
            else
            {
                return setClk.getTime();
            }
        }

        public bool DoStartLogging()
        {
            commandRetryCounter = 0;
            return startLogging();
        }
		
		
		public bool DoStartMonitoring()
        {
            commandRetryCounter = 0;
            return startMonitoring();
        }

		
        public bool DoStopLogging()
        {
            commandRetryCounter = 0;
            return stopLogging();
        }
		
		
		public bool DoStopMonitoring()
        {
            commandRetryCounter = 0;
            return this.stopMonitoring();
        }


        public char GetSeparatorChar()
        {
            return GetSeparatorChar(_configuration.ExportSeparatorChar);
        }

        /// <summary>
        /// Matching is exact and case-sensitive, and any other name, including null, gives a comma.
        /// </summary>
        public char GetSeparatorChar(string separator)
        {
            switch (separator)
            {
                case "Comma":
                    return ',';
                case "Semicolon":
                    return ';';
                case "Tab":
                    return '\t';
                default:
                    return ',';
            }
        }

        /// <summary>
        /// Checks whether the logger's memory was overwritten since the last download by comparing
        /// the last collected array's date and time with the stored value. With no stored date
        /// there is nothing to compare, so RET_OK is returned.
        /// </summary>
        public int verifyLoggerMemoryWrap()
        {
            int arrayNumber = 1;

            this.updateDataArrayFormat();

            string expectedLastCollectedDate = _configuration.LastCollectedDate;
            if (expectedLastCollectedDate == null || expectedLastCollectedDate.Length == 0)
            {
                return RET_OK;
            }

            // UserPosition points just past the last collected array, so one less reads that array
            // back. For example, 42 reads array 41; a position of 1 or less reads array 1.
            arrayNumber = _configuration.UserPosition - 1;
            if (arrayNumber < 1) arrayNumber = 1;
            SetArrayPointerCmd setPointerCmd = new SetArrayPointerCmd(arrayNumber);
            this.sendMessageAndWait(setPointerCmd, getCommandResponseTolerance());
            GetSingleArrayCmd getArrayCmd = new GetSingleArrayCmd();
            this.sendMessageAndWait(getArrayCmd, getCommandResponseTolerance() * 2);
            if (getArrayCmd.getParsedResponse() != null)
            {
                string response = getArrayCmd.getParsedResponse().DataArray;
                if (response != null)
                {
                    DataArray arr = this.convertMessageToDataArrayForStorage(response);
                    if (arr != null)
                    {
                        string testDate = arr.getValueAt(DataArray.getArrayIndexForDate()) + " " + arr.getValueAt(DataArray.getArrayIndexForTime());
                        // The date and time fields are joined with one space to match the stored
                        // LastCollectedDate format. Any difference is taken as a wrapped and reset
                        // memory.
                        if (testDate != expectedLastCollectedDate)
                            // the data logger circular memory has wrapped & datalogger has been reset
                            return RET_WRAP;
                    }
                    else
                    {
                        Program.Log.Error(this.GetType().ToString() + ": ERROR verifying last downloaded date when verifying memory wrap - conversion of response to data arrays returned null");
                        return RET_BAD;
                    }
                }
                else
                {
                    Program.Log.Error(this.GetType().ToString() + ": ERROR verifying last downloaded date when verifying memory wrap - no response received to single array request");
                    return RET_BAD;
                }
            }
            else
            {
                Program.Log.Error(this.GetType().ToString() + ": ERROR verifying last downloaded date when verifying memory wrap - no response received to single array request");
                return RET_BAD;
            }

            return RET_OK;
        }

        /// <summary>
        /// Needs an open handler from a started download. When the logger has an ID, each
        /// occurrence of the ID in the record is replaced by the configured name before writing.
        /// </summary>
        public void writeData(string data)
        {
            if (_hasId)
            {
                data = data.Replace(_configuration.Id, _configuration.Name);
            }
            this.lastCollectedArray = data;
            this.dataFileHandler.writeLine(data);
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Tests the logger current firmware version against the required minimum to use
        /// direct baud rate changes
        /// </summary>
        /// <returns></returns>
        protected bool AllowBaudRateChange()
        {
            // Reads the firmware version captured at connect. Each model needs a minimum major
            // revision: for example, a TX at major 5 or higher is allowed and one at major 4 is
            // not; NONE and unlisted models are never allowed.
            int currentMajorRevision = currentFirmwareVersion.MajorRevision;
            int currentMinorRevision = currentFirmwareVersion.MinorRevision;
            switch (this.getModel())
            {
                case DataLoggerModels.NONE:
                    {
                        return false;
                    }
                case DataLoggerModels.TX:
                    {
                        return (currentMajorRevision >= 5 && currentMinorRevision >= 0);
                    }
                case DataLoggerModels.TXCD:
                    {
                        return currentMajorRevision >= 1 && currentMinorRevision >= 0;
                    }
                case DataLoggerModels.LC4:
                case DataLoggerModels.LC16:
                    {
                        return currentMajorRevision >= 3 && currentMinorRevision >= 0;
                    }
				default:
					return false;
            }
        }

        /// <summary>
        /// Effect a baud rate change, check that the change  took effect and adapt the connection
        /// </summary>
        /// <returns></returns>
        protected bool ChangeBaudRate()
        {
            bool isDone = false;
            {
                // The rate is sent in thousands using integer division, so 115200 becomes 115 and
                // 9600 becomes 9.
                SetLoggerBaudRateCmd setBaudCmd = new SetLoggerBaudRateCmd(this._configuration.ConnDirectBaudRate / 1000);
                // this has to be done after the port is opened

                if (this._configuration.Model == DataLoggerModels.TXCD)
                {
                    // TXCD expects two replies and then a yes confirmation. Other models get a
                    // single send with a one-second wait.
                    this.sendMessageAndWait(setBaudCmd, getCommandResponseTolerance(), 2);
                    Utils.Sleep(5);
                    SendYesResponseCmd yesResponse = new SendYesResponseCmd();
                    this.sendMessageAndWait(yesResponse, getCommandResponseTolerance(), false);
                }
                else
                    this.sendMessageAndWait(setBaudCmd, 1);
                Utils.Sleep(5);
                try
                {
                    // The local port is reopened at the new rate. A ConnectionException is logged
                    // and false is returned, leaving the port in whatever state the failed open
                    // left it.
                    isDone = this.conn.Open(_configuration.ConnDirectBaudRate);
                    Utils.Sleep(500); // give the port some time to re-open...
                }
                catch (ConnectionException ce)
                {
                    Program.Log.Debug("Unable to re-open serial connection after baud rate change: " + ce.Message);
                }
            }
            return isDone;
        }

        

        /// <summary>
        /// Returns the newest array from logger memory, or null when the pointers cannot be parsed,
        /// the output position is 0 or less, or the logger reports no arrays.
        /// </summary>
        protected DataArray getLatestDataArray()
        {
            DataArray array = null;
            // The ID and formats must be known before the array is parsed, as for every other read.
            updateDataArrayFormat();
            int connectionTimeout = this.getCommandResponseTolerance() * 2;

            GetArrayPointersCmd pointersCmd = new GetArrayPointersCmd();
            sendMessageAndWait(pointersCmd, connectionTimeout);
            if (pointersCmd != null)
            {
                Program.Log.Debug("getLatestDataArray response: " + pointersCmd.GetResponse());
            }
            else
            {
                Program.Log.Debug("No response to getPointersCmd...");
            }
            GetArrayPointersResponse response = pointersCmd.getParsedResponse();
            if (response == null)
            {
                return null;
            }
            int memoryStatus = response.MemoryStatus;
            int outputPosition = response.OutputPosition;
            Program.Log.Debug("Output position: " + outputPosition);
            // The output position points past the newest array. For example, 57 reads array 56, an
            // output position of 1 reads array 1, and 0 gives -1, which returns null.
            int arrayToGet = outputPosition - 1;
            if (outputPosition == 1)
            {
                arrayToGet = 1;
            }

            if (arrayToGet < 1)
            {
                return null;
            }

            SetArrayPointerCmd setPointerCmd = new SetArrayPointerCmd(arrayToGet);
            Program.Log.Debug("Sending set pointer command " + setPointerCmd.toString());

            sendMessageAndWait(setPointerCmd, connectionTimeout);
            GetSingleArrayCmd singleCmd = new GetSingleArrayCmd();
            sendMessageAndWait(singleCmd, this.getCommandResponseTolerance() * 3);
            List<Sensor> list = new List<Sensor>();
            list.Add(this.getCurrentSensor());
            if (singleCmd.getParsedResponse() != null)
            {
                string saResponse = singleCmd.getParsedResponse().DataArray;
                if (!saResponse.StartsWith("There are no arrays"))
                {
                    array = dataArrayFactory.createDataArrayFromDataLoggerMessage(saResponse, getDateFormat(), getTimeFormat(),
                                                                                    hasId(), list, getChannelCount());
                }
            }

            return array;
        }

        /// <summary>
        /// Closes (and effectively disconnect) the underlying communication connection (and related components):
        /// - set the connection to null
        /// - stop the QueueWatcher
        /// </summary>
        protected void nukeConn()
        {
            // Acts only on an open connection; if conn is already closed, both conn and the
            // watcher field are left as they are. Any exception still nulls conn and stops the
            // watcher.
            try
            {
                if (this.conn != null && !this.conn.isClosed())
                {
                    this.conn.close();

                    if (this.queueWatcher != null)
                    {
                        this.queueWatcher.stop();
                        this.queueWatcher = null;
                    }
                    this.conn = null;
                }
            }
            catch (Exception)
            {
                this.conn = null;

                if (this.queueWatcher != null)
                {
                    this.queueWatcher.stop();
                }
            }
        }

        /// <summary>
        /// Creates the data directory if needed and opens a fresh temporary file. Any earlier file
        /// is deleted, so each download starts empty. An IOException is logged and rethrown:
        /// collectNewData catches it, collectAllData does not.
        /// </summary>
        protected void openTemporaryDataCollectionFile()
        {
            try
            {
                string temporaryFile = _configuration.getDataPath();
                if (!Directory.Exists(temporaryFile))
                {
                    Directory.CreateDirectory(temporaryFile);
                }
                // The file name is added by plain concatenation, so getDataPath must already end
                // with a directory separator.
                temporaryFile += "tempDataCollection.dat";
                if (File.Exists(temporaryFile))
                {
                    File.Delete(temporaryFile);
                }
                Program.Log.Error("datafileHandler pointing to temporary file");
                this.dataFileHandler = new DataFileHandler(temporaryFile, true);
            }
            catch (IOException ioe)
            {
                Program.Log.Error(this.GetType().ToString() + ": Error opening temporary data collection file for write", ioe);
                throw;
            }
        }

        /// <summary>
        /// Converts the logger's user position to the last read array. For example, 42 becomes 41,
        /// while 0 or a negative value is returned unchanged.
        /// </summary>
        protected int parseUserPosition(string message)
        {
            int userPos = 0;
            GetArrayPointersResponse arrayPointers = new GetArrayPointersResponse(message);
            userPos = arrayPointers.UserPosition;
            if (userPos > 0)
            {
                userPos -= 1;
            }

            return userPos;

        }

        /// <summary>
        /// Restores only monitoring; use restoreSavedStateWithLogging when logging was also saved.
        /// </summary>
        protected void restoreSavedState()
        {
            if (savedState.IsMonitoringEnabled)
            {
                DoStartMonitoring();
            }
        }

		/// <summary>
		/// Replaces savedState with the caller's object before restoring, so later saves write into
		/// that object.
		/// </summary>
		public void RestoreLoggingState(DataLoggerState stateToRestore)
		{
			this.savedState = stateToRestore;
			this.restoreSavedStateWithLogging();
		}

		/// <summary>
		/// Monitoring is restarted before logging; each restart goes through a wrapper that resets
		/// the retry counter.
		/// </summary>
		protected void restoreSavedStateWithLogging()
		{
			if (savedState.IsMonitoringEnabled)
			{
				DoStartMonitoring();
			}
			if (savedState.IsLoggingEnabled)
			{
				DoStartLogging();
			}
		}

        /// <summary>
        /// Queries the logger, stops monitoring if it is running, and records the flag for
        /// restoreSavedState. The logging flag in savedState is left unchanged.
        /// </summary>
        protected void saveCurrentState()
        {
            bool isMonitoringEnabled = this.isMonitoringEnabled();
			if (isMonitoringEnabled)
            {
                stopMonitoring();
            }
            
            savedState.IsMonitoringEnabled = isMonitoringEnabled;
        }

		/// <summary>
		/// Has a side effect: monitoring and logging are both stopped. It returns a clone, so the
		/// caller's copy does not change when later saves rewrite savedState.
		/// </summary>
		public DataLoggerState GetCurrentLoggingState()
		{
			return this.saveCurrentStateWithLogging().Clone();
		}

		/// <summary>
		/// Logging is queried after monitoring has been stopped. Both flags are written only after
		/// both stop steps have run.
		/// </summary>
		protected DataLoggerState saveCurrentStateWithLogging()
		{
			bool isMonitoringEnabled = this.isMonitoringEnabled();
			if (isMonitoringEnabled)
			{
				stopMonitoring();
			}

			bool isLoggingEnabled = IsLoggingEnabled();
			if (isLoggingEnabled)
			{
				stopLogging();
			}
			
			savedState.IsMonitoringEnabled = isMonitoringEnabled;
			savedState.IsLoggingEnabled = isLoggingEnabled;
			return savedState;
		}

        /// <summary>
        /// Null or empty dates are skipped, leaving the stored value in place; a failed save is
        /// only logged.
        /// </summary>
        protected void saveLastDateDownloaded()
        {
            if (lastArrayDateDownloaded != null && lastArrayDateDownloaded.Length > 0)
            {
                _configuration.LastCollectedDate = lastArrayDateDownloaded;
                try
                {
                    _configuration.save();
                }
                catch (CaltetixConfigurationException ge)
                {
                    Program.Log.Error(this.GetType().ToString() + ": ERROR saving logger configuration with updated last date collected.", ge);
                }
            }

        }

        /// <summary>
        /// Defaults wakeMe to true.
        /// </summary>
        protected void sendMessageAndWait(LoggerCommand command, int timeoutInSeconds)
        {
            sendMessageAndWait(command, timeoutInSeconds, true);
        }
        
        /// <summary>
        /// Returns nothing: the caller reads the reply from the command, which finalizeRequest
        /// fills on the watcher thread. With no connection, nothing is sent and the method returns
        /// at once.
        /// </summary>
        protected void sendMessageAndWait(LoggerCommand command, int timeoutInSeconds, bool wakeMe)
        {
            long startTime = 0;
            long ticksToWait = 0;
            string response = "";
            bool holdsCmdMutex = false;
            try
            {
                if (this.conn != null)
                {
                    Program.Log.Debug(string.Format("{0}: sendMessageAndWait: setting request - {1}", GetType(), command.toString()));
                    try
                    {
                        this._cmdMutex.WaitOne();
                        // holdsCmdMutex is true only while _cmdMutex is held (between WaitOne and
                        // ReleaseMutex). The catch below uses it to release the mutex only when
                        // this thread still owns it.
                        holdsCmdMutex = !holdsCmdMutex;
                        this._currentRequest = command;
                        this._cmdMutex.ReleaseMutex();
                        holdsCmdMutex = !holdsCmdMutex;
                        int timeoutInMillis = timeoutInSeconds * 1000;
                        // DateTime ticks are 100 ns each, so a 2 s timeout is 2000 ms, which is
                        // 20,000,000 ticks. The loop below compares against DateTime.Now.Ticks,
                        // so both sides are in the same unit.
                        ticksToWait = timeoutInMillis * TimeSpan.TicksPerMillisecond;
                        startTime = DateTime.Now.Ticks;
                        // The reply is checked every 5 ms until the timeout. Because
                        // _currentRequest is re-read each time, a command posted by another thread
                        // meanwhile would be the one checked.
                        this.conn.Send(command.toString(), timeoutInMillis, wakeMe);
                        while (((DateTime.Now.Ticks - startTime) < (ticksToWait)))
                        {
                            try
                            {
                                this._cmdMutex.WaitOne();
                                holdsCmdMutex = !holdsCmdMutex;
                                response = this._currentRequest.GetResponse();
                                this._cmdMutex.ReleaseMutex();
                                holdsCmdMutex = !holdsCmdMutex;
                                // A null reply also ends the wait, since null does not equal the
                                // empty string.
                                if (response != "")
                                {
                                    break;
                                }
                            }
                            finally
                            {
                            }
                            Thread.Sleep(5);
                        }
                    }
                    catch (Exception ie)
                    {
                       Program.Log.Error(String.Format("{0}: Event waiting for response has been interrupted",this.GetType()), ie.Message);
					   if (holdsCmdMutex)
						   if (_cmdMutex != null) this._cmdMutex.ReleaseMutex();
                    }
                }
            }
            finally
            {
            }
        }

        /// <summary>
        /// Waits in equal slices for a ComplexLoggerCommand to collect its replies. A command of
        /// another type throws InvalidCastException, and 0 responses throws DivideByZeroException;
        /// both are caught and logged.
        /// </summary>
        protected void sendMessageAndWait(LoggerCommand command, int timeoutInSeconds, int numberOfResponses)
        {
            bool holdsCmdMutex = false;
            try
            {

                this._cmdResponseTime = timeoutInSeconds * 1000;
                // For example, 2 seconds and 2 responses give 1000 ms slices. Up to
                // numberOfResponses + 1 slices are slept, here 3 seconds, ending early once the
                // count matches.
                int responseTime = this._cmdResponseTime / numberOfResponses;

                if (this.conn != null)
                {
                    this._cmdMutex.WaitOne();
                    this._currentRequest = command;
                    this._cmdMutex.ReleaseMutex();
                    Program.Log.Debug(this.GetType().ToString() + ": Sending Command: " + command.toString());
                    this.conn.Send(command.toString(), this._cmdResponseTime, numberOfResponses);
                    int counter = 0;
                    int respCount = 0;
                    // The reply count must equal numberOfResponses exactly; a count that
                    // overshoots keeps waiting until the slices run out.
                    while (++counter <= (numberOfResponses+1))
                    {
                        Thread.Sleep(responseTime);
                        this._cmdMutex.WaitOne();
                        holdsCmdMutex = !holdsCmdMutex;
                        respCount = ((ComplexLoggerCommand)this._currentRequest).Responses.Count;
                        this._cmdMutex.ReleaseMutex();
                        holdsCmdMutex = !holdsCmdMutex;
                        if (respCount == numberOfResponses)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ie)
            {
                Program.Log.Error(String.Format("{0}: Event waiting for response has been interrupted {1}", this.GetType(), ie.Message));
                if (holdsCmdMutex)
                    this._cmdMutex.ReleaseMutex();
            }
            finally
            {
            }
        }

        /// <summary>
        /// Wraps raw text in a GenericCmd for the exchange. That command is local, so its reply is
        /// not handed back; listeners still see the message.
        /// </summary>
        protected void sendMessageAndWait(string command, int timeoutInSeconds)
        {
            long startTime = 0;
            long ticksToWait = 0;
            string response = "";
            bool holdsCmdMutex = false;
            try
            {

                LoggerCommand request = new GenericCmd(command);
                if (this.conn != null)
                {
                    Program.Log.Debug(string.Format("{0}: sendMessageAndWait: setting request - {1}", this.GetType(), command));
                    this._cmdMutex.WaitOne();
                    this._currentRequest = request;
                    this._cmdMutex.ReleaseMutex();
                    int timeoutInMillis = timeoutInSeconds * 1000;
                    ticksToWait = timeoutInMillis * TimeSpan.TicksPerMillisecond;
                    startTime = DateTime.Now.Ticks;
                    this.conn.Send(request.toString(), timeoutInMillis);
                    while (((DateTime.Now.Ticks - startTime) < (ticksToWait)))
                    {
                        try
                        {
                            this._cmdMutex.WaitOne();
                            holdsCmdMutex = !holdsCmdMutex;
                            response = this._currentRequest.GetResponse();
                            this._cmdMutex.ReleaseMutex();
                            holdsCmdMutex = !holdsCmdMutex;
                            if (response != "")
                            {
                                break;
                            }
                        }
                        finally
                        {
                        }
                        Thread.Sleep(5);
                    }
                }
            }
            catch (Exception ie)
            {
                Program.Log.Error(String.Format("{0}: Event waiting for response has been interrupted", this.GetType()), ie.Message);
                if (holdsCmdMutex)
                    this._cmdMutex.ReleaseMutex();
            }
            finally
            {
            }
        }

        /// <summary>
        /// Posts the command as _currentRequest first, so the string overload polls the right
        /// request.
        /// </summary>
        protected void sendMessageAndWaitForEnter(LoggerCommand command, int timeoutInSeconds)
        {
            this._cmdMutex.WaitOne();
            this._currentRequest = command;
            this._cmdMutex.ReleaseMutex();
            sendMessageAndWaitForEnter(command.toString(), timeoutInSeconds);
        }

        /// <summary>
        /// Does not set _currentRequest itself; called directly, it waits on whichever request is
        /// current. Send is called without the wakeMe argument.
        /// </summary>
        protected void sendMessageAndWaitForEnter(string command, int timeoutInSeconds)
        {
            long startTime = 0;
            long ticksToWait = 0;
            string response = "";
            bool holdsCmdMutex = false;
            try
            {
                Program.Log.Debug(string.Format("{0}: sendMessageAndWaitForEnter: {1}", this.GetType(), command));
                this._cmdResponseTime = timeoutInSeconds * 1000;
                if (this.conn != null)
                {
                    int timeoutInMillis = timeoutInSeconds * 1000;
                    ticksToWait = timeoutInMillis * TimeSpan.TicksPerMillisecond;
                    startTime = DateTime.Now.Ticks;
                    this.conn.Send(command, this._cmdResponseTime);
                    while (((DateTime.Now.Ticks - startTime) < (ticksToWait)))
                    {
                        try
                        {
                            this._cmdMutex.WaitOne();
                            holdsCmdMutex = !holdsCmdMutex;
                            response = this._currentRequest.GetResponse();
                            this._cmdMutex.ReleaseMutex();
                            holdsCmdMutex = !holdsCmdMutex;
                            if (response != "")
                            {
                                break;
                            }
                        }
                        finally
                        {
                        }
                        Thread.Sleep(5);
                    }
                }
            }
            catch (Exception ie)
            {
                Program.Log.Error(String.Format("{0}: Event waiting for response has been interrupted: {1}",this.GetType(), ie.Message));
                if (holdsCmdMutex)
                    this._cmdMutex.ReleaseMutex();
            }
            finally
            {
            }
        }

        /// <summary>
        /// The interval is passed unchanged to the command; no range is checked here.
        /// </summary>
        protected void setScanInterval(int interval)
        {
            SetScanIntervalCmd siCmd = new SetScanIntervalCmd();
            siCmd.LogInterval = interval;
            sendMessageAndWait(siCmd, getCommandResponseTolerance());
        }

        /// <summary>
        /// Intervals are numbered from 1 in list order, one command each; an empty list sends
        /// nothing.
        /// </summary>
        protected void setLogarithmicScanIntervals(List<LogarithmicInterval> intervals)
        {
            SetLogarithmicIntervalsCmd setLog = null;

            int intervalNum = 1;
            foreach (LogarithmicInterval li in intervals)
            {
                setLog = new SetLogarithmicIntervalsCmd(intervalNum++, li.Length, li.Iterations);
                sendMessageAndWait(setLog, getCommandResponseTolerance());
            }
        }

		
        /// <summary>
        /// Uses a fixed 2-second wait. Success needs a non-empty reply that parses with logging
        /// enabled; otherwise it retries up to the _minScan limit.
        /// </summary>
        protected bool startLogging()
        {
            StartLoggingCmd logCmd = new StartLoggingCmd();
            sendMessageAndWait(logCmd, 2);
            
            Utils.Sleep(25);
            if (logCmd.GetResponse().Length == 0 || logCmd.getParsedResponse().IsLoggingEnabled == false)
            {
                if (commandRetryCounter > (int)System.Math.Ceiling(this._minScan / 2))
                {
                    commandRetryCounter = 0;
                    Program.Log.Debug("Logging failed to start");
				    return false;
                }
                else
                {
                    commandRetryCounter += 1;
                    return startLogging();
                }
            }
            
            commandRetryCounter = 0;
            return true;
        }
		
		/// <summary>
		/// Success is judged from the reply text alone: either the enabled or the already-enabled
		/// phrase counts.
		/// </summary>
		protected bool startMonitoring()
		{
            StartMonitoringCmd monCmd = new StartMonitoringCmd();
            sendMessageAndWait(monCmd, 2);

            Utils.Sleep(25);

            string response = monCmd.GetResponse();

            if (response != null && response.Length != 0 &&
                	(response.Contains("Monitor mode enabled") || response.Contains("Monitor mode already enabled")))
            {
                commandRetryCounter = 0;
                return true;
            }
            else
            {
                if (commandRetryCounter > (int)System.Math.Ceiling(this._minScan / 2))
                {
                    commandRetryCounter = 0;
					Program.Log.Debug("Monitoring start function failed");
					return false;
                }
                else
                {
                    commandRetryCounter += 1;
                    return this.startMonitoring();
                }
            }
			
		}
		
        /// <summary>
        /// An empty reply or a bare "*" counts as failure and is retried up to the _minScan limit.
        /// </summary>
        protected bool stopLogging()
        {
            StopLoggingCmd stopCmd = new StopLoggingCmd();
            this.sendMessageAndWaitForEnter(stopCmd, 2);
            Utils.Sleep(25);
            string response = stopCmd.GetResponse();
            if (response.Length == 0 || response == "*")
            {
                if (commandRetryCounter > (int)System.Math.Ceiling(this._minScan / 2))
                {
                    commandRetryCounter = 0;
					Program.Log.Debug("Logging stop function failed");
					return false;
                }
                else
                {
                    commandRetryCounter += 1;
                    return stopLogging();
                }
                
            }
			
            commandRetryCounter = 0;
            return true;
        }

		/// <summary>
		/// Success needs a parsed reply with monitoring disabled. The counter is not reset on
		/// entry, so callers other than DoStopMonitoring use whatever retries remain.
		/// </summary>
		protected bool stopMonitoring()
		{
            Program.Log.Debug(string.Format("stopMonitoring {0}", commandRetryCounter));
            StopMonitoringCmd monCmd = new StopMonitoringCmd();
			this.sendMessageAndWait(monCmd, 2);

            StopMonitoringResponse mr = monCmd.getParsedResponse();
            
            if (mr != null && mr.IsMonitoringDisabled)
            {
                commandRetryCounter = 0;
                return true;
            }
			else 
            {
                if (commandRetryCounter > (int)System.Math.Ceiling(this._minScan / 2))
                {
                    commandRetryCounter=0;
					Program.Log.Debug("Monitoring stop function failed");
					return false;
                }
                else
                {
                    commandRetryCounter += 1;
                    return stopMonitoring();                    
                }
            }
		}

        /// <summary>
        /// Each query is preceded or followed by a 250 ms pause. The ID is cached only once
        /// non-empty, and a format that comes back NONE is queried again on the next call.
        /// </summary>
        protected void updateDataArrayFormat()
        {
            if (!this._hasId)
            {
                string id = this.getId();
                this._hasId = id.Length>0;
                System.Threading.Thread.Sleep(250);
            }
            if (this.currentTimeFormat == TimeFormat.Type.NONE)
            {
                System.Threading.Thread.Sleep(250);
                this.currentTimeFormat = this.getTimeFormat();
            }
            if (this.currentDateFormat == DateFormat.Type.NONE)
            {
                System.Threading.Thread.Sleep(250);
                this.currentDateFormat = this.getDateFormat();
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Behaves the same as nukeConn: it closes and clears only an open connection.
        /// </summary>
        private void ClosePort()
        {
            try
            {
                if (conn != null && !conn.isClosed())
                {
                    conn.close();

                    if (queueWatcher != null)
                    {
                        queueWatcher.stop();
                        queueWatcher = null;
                    }
                    conn = null;
                }
            }
            catch (Exception)
            {
                conn = null;

                if (queueWatcher != null)
                {
                    queueWatcher.stop();
                }
            }
        }

        /// <summary>
        /// Gives the year followed by the day of the year padded to three digits, for example day 5
        /// as "005" and day 200 as "200", plus " HH:mm:ss" when withTime is set.
        /// </summary>
        private string GetDate_yyyyDDD(DateTime dateTime, bool withTime)
        {
            string date = string.Format("{0}{1}", dateTime.ToString("yyyy"), dateTime.DayOfYear.ToString("00#"));
            if (withTime)
            {
                date = string.Format("{0} {1}", date, dateTime.ToString("HH:mm:ss"));
            }

            return date;
        }

        /// <summary>
        /// Returns -1 when the connection cannot be opened, 1 when the connect command draws any
        /// reply, and 0 when two attempts one second apart both get none. The watcher is started
        /// only after a successful open.
        /// </summary>
        private int MakeConnection(DataLoggerConfig connectCfg)
        {
            int connected = 0;
            int timeout = 0;

            ConnectionManager connManager = ConnectionManager.getConnectionManager(); 
            try
			{
    			conn = connManager.getConnection(connectCfg);
	    		// On failure conn is closed and nulled, so callers see isConnected false.
	    		if (!conn.open())
				{
					conn.close();
					conn = null;
					return -1;
				}
            }
        	catch (ConnectionException ce)
			{
				if (conn != null)
					conn.close();
				conn = null;
				Program.Log.Debug(ce.Message);
				return -1;
			}
            ConnectCmd connCmd = new ConnectCmd();
            
            // The watcher thread starts before the connection listener is attached, so it is
            // already draining the queue when the first message arrives.
            queueWatcher = new QueueWatcher(_incomingMessageQueue,this);
            Thread t = new Thread(new ThreadStart(queueWatcher.run));
            t.Start();

            // The connect command waits three tolerances on a network link and four on a direct
            // link.
            if (_configuration.IsNetworkAddressEnabled)
                timeout = getCommandResponseTolerance() * 3;
            else
                timeout = getCommandResponseTolerance() * 4;
            
            try
            {
                conn.addListener(new ConnectionMonitor(this));
            }
            catch (Exception ex)
            {
                Program.Log.Error(string.Format("{0}: Creating connection failed: {1}", GetType(), ex.Message));
                queueWatcher.stop();
                throw;
            }
            sendMessageAndWaitForEnter(connCmd, timeout);

            string response = connCmd.GetResponse();

            if (response != null && response.Length>0)
            {
                connected = 1;
            }
            else
            {
                // A single second attempt after one second; a reply to either attempt counts as
                // connected.
                System.Threading.Thread.Sleep(1000);

                sendMessageAndWaitForEnter(connCmd, timeout);

                response = connCmd.GetResponse();
                if (response!=null && response.Length>0)
                {
                    connected = 1;
                }
            }

            return connected;
        }

        /// <summary>
        /// An exception from one listener is logged, and the remaining listeners are still called.
        /// </summary>
        private void notifyListenersOnMessage(string message)
        {
            this._listenerMutex.WaitOne();

            foreach (LoggerListener li in this.loggerListeners.Values)
            {
                try
                {
                    li.onMessageReceived(message);
                }
                catch (Exception ex)
                {
                    Program.Log.Error(string.Format("{0}: Error processing message in LoggerListener: {1}", GetType(), ex.Message));
                }
            }
            this._listenerMutex.ReleaseMutex();
        }
		
		/// <summary>
		/// Records the current data file in history.xml under the data path, with the file's last
		/// write time in year and day-of-year form. If the file is already listed its collect date
		/// is updated; otherwise a new entry with an empty export date is added.
		/// </summary>
		private void UpdateFileHistory()
		{
            bool found = false;
            string fileName = this._configuration.DataFileName;
            string path = this._configuration.DataPath;
            JallaNix.XMLConfiguration.Xmlconfig configuration = null;
            DateTime configCd;
            if (File.Exists(path + "history.xml"))
            {
                configuration = Utils.getConfiguration(path, "history.xml");
                configCd = System.IO.File.GetLastWriteTime(path + fileName);

                // Entries are matched by exact, case-sensitive file name, and only the first match
                // is updated.
                List<JallaNix.XMLConfiguration.ConfigSetting> ccs = configuration.Settings["Files"].GetNamedChildren("File") as List<JallaNix.XMLConfiguration.ConfigSetting>;
                foreach (JallaNix.XMLConfiguration.ConfigSetting cS in ccs)
                {
                    string tempFileName = cS["FileName"].Value;
                    if (fileName.Equals(tempFileName))
                    {
                        found = true;
                        cS["CollectDate"].Value = this.GetDate_yyyyDDD(configCd, true);
                        break;
                    }
                }
                if (!found)
                {
                    // The "##" path adds a new child entry. Commit is called only in the paths
                    // that add an entry, while Save below runs in all paths.
                    JallaNix.XMLConfiguration.ConfigSetting newCS = configuration.Settings["Files/File##"];
                    newCS["FileName"].Value = fileName;
                    newCS["CollectDate"].Value = this.GetDate_yyyyDDD(configCd, true);
                    newCS["ExportDate"].Value = "";
                    try
                    {
                        configuration.Commit();
                    }
                    catch (Exception ge)
                    {
                        Program.Log.Error(string.Format("{0}: ERROR saving new file in file history configuration: {1} ", this.GetType(), ge.Message));
                    }
                }
            }
            else
            {
                configuration = Utils.createNewConfiguration(path, "history.xml", "configuration");
                configCd = System.IO.File.GetLastWriteTime(path + fileName);

                JallaNix.XMLConfiguration.ConfigSetting newCS = configuration.Settings["Files/File##"];
                newCS["FileName"].Value = fileName;
                newCS["CollectDate"].Value = this.GetDate_yyyyDDD(configCd, true);
                newCS["ExportDate"].Value = "";
                try
                {
                    configuration.Commit();
                }
                catch (Exception ge)
                {
                    Program.Log.Error(string.Format("{0}, ERROR saving new file in file history configuration: {1}", this.GetType(), ge.Message));
                }
            }
            // A failed save is logged at debug level and the history stays unsaved on disk.
            try
            {
                configuration.Save(configuration.GetPath() + configuration.GetFile());
            }
            catch (CaltetixConfigurationException ce)
            {
                Program.Log.Debug(string.Format("{0}: Failed saving configuration to \"History.xml\": {1}", GetType(), ce.Message));
            }
		}

        /// <summary>
        /// Builds a new data file named after the logger and the current local time, saves that
        /// name in the configuration, and copies the temporary file into it. Copy errors are logged
        /// and rethrown, and the target file is closed in every case.
        /// </summary>
        private void writeToNewDataFile()
        {
            DataFileHandler tempDfHandler = null;
            DateTime currentTime = DateTime.Now;
            string dataPath = _configuration.getDataPath();

            if (!Directory.Exists(dataPath))
                Directory.CreateDirectory(dataPath);

            StringBuilder fileSb = new StringBuilder();
            // The name takes the form name_yyyyMMdd_HHmmss.dat, so two finalizations within the
            // same second produce the same name.
            fileSb.Append(_configuration.Name).Append("_")
                        .Append(currentTime.ToString("yyyyMMdd")).Append("_")
                        .Append(currentTime.ToString("HHmmss")).Append(".dat");
            _configuration.DataFileName = fileSb.ToString();
            try
            {
                _configuration.save();
            }
            catch (CaltetixConfigurationException)
            {
                Program.Log.Error(string.Format("{0}: ERROR saving new data file name in the logger configuration", GetType()));
            }
            Program.Log.Debug(string.Format("Opening file {0} for output", fileSb.ToString()));
            try
            {
                tempDfHandler = new DataFileHandler(string.Format("{0}{1}", _configuration.getDataPath(), fileSb.ToString()), true);

                FileCopyUtility fcUtil = new FileCopyUtility();
                // The temporary file is closed and reopened with false before copying, so the copy
                // reads from a handler different from the one used for writing.
                string tmpDataFilePath = dataFileHandler.FileName;
                dataFileHandler.close();
                dataFileHandler = null;

                Program.Log.Debug("Creating new dataFileHandler in writeToNewDataFile()");
                dataFileHandler = new DataFileHandler(tmpDataFilePath, false);
                fcUtil.copyDataFile(this.dataFileHandler, tempDfHandler);
            }
            catch (Exception ex)
            {
                Program.Log.Error(string.Format("Error finishing up collection: {0}", ex.Message));
                throw;
            }
            finally
            {
                if (tempDfHandler != null) tempDfHandler.close();
                tempDfHandler = null;
            }
        }

        /// <summary>
        /// An empty stored file name falls back to creating a new file. Otherwise the temporary
        /// file is copied into the existing one, which is opened with true as in
        /// writeToNewDataFile.
        /// </summary>
        private void writeToExistingDataFile()
        {
            if ("" == _configuration.DataFileName || _configuration.DataFileName.Length == 0)
            {
                writeToNewDataFile();
            }
            else
            {
                // The target handler is closed only after a successful copy; an exception leaves
                // it open and passes to the caller.
                DataFileHandler existingDatafileHandler = new DataFileHandler(_configuration.getDataPath() + _configuration.DataFileName, true);

                FileCopyUtility fcUtil = new FileCopyUtility();
                Program.Log.Debug("Closing then creating new dataFileHandler in writeToExistingDataFile()");
                this.dataFileHandler.close();
                this.dataFileHandler = new DataFileHandler(this.dataFileHandler.FileName, false);
                fcUtil.copyDataFile(this.dataFileHandler, existingDatafileHandler);
                existingDatafileHandler.close();
            }
        }

        /// <summary>
        /// Changes the stored mode to APPEND after the first new file, so later finalizations
        /// append to it. A collection type of NONE is set to ALL in the same save, and a failed
        /// save is only logged.
        /// </summary>
        private void writeToNewFileThenAppend()
        {
            writeToNewDataFile();

            // now set it to the Append mode so that any subsequent data file saves from this collection will be appended to this one
            _configuration.DataFileModeType = DataFileMode.Type.APPEND;
            if (_configuration.DataCollectionType == DataCollection.Type.NONE)
            {
                _configuration.DataCollectionType = DataCollection.Type.ALL;
            }

            try
            {
                _configuration.save();
            }
            catch (CaltetixConfigurationException ge)
            {
                Program.Log.Error(string.Format("{0}, WriteToNewFileThenAppend failed when updating Datalogger configuration. Unable to change data file mode to APPEND. : {1}", this.GetType(), ge.Message));
            }

        }


        #endregion

        #region auxiliary classes

        #region Connection Monitor

        /// <summary>
        /// Connects connection events to the logger: open and close events go to every listener
        /// under ListenerMutex, and a close also calls disconnect.
        /// </summary>
        private class ConnectionMonitor : IConnectionListener
        {
            DataLogger _myDataLogger = null;

            public ConnectionMonitor(DataLogger dataLogger)
            {
                _myDataLogger = dataLogger;
            }

            public void onConnectionOpen(string connectionId)
            {
                _myDataLogger.ListenerMutex.WaitOne();
                foreach (LoggerListener li in _myDataLogger.loggerListeners.Values)
                {
                    li.onConnectionOpen(connectionId);
                }
                _myDataLogger.ListenerMutex.ReleaseMutex();
            }

            /// <summary>
            /// Listeners are told about the close before disconnect runs, and the mutex is released
            /// first, so listener code that touches the table does not block the disconnect.
            /// </summary>
            public void onConnectionClosed(string connectionId)
            {
                _myDataLogger.ListenerMutex.WaitOne();
                foreach (LoggerListener li in _myDataLogger.loggerListeners.Values)
                {
                    li.onConnectionClosed(connectionId);
                }
                _myDataLogger.ListenerMutex.ReleaseMutex();
                _myDataLogger.disconnect();
            }

            /// <summary>
            /// Only enqueues. finalizeRequest and the listeners run later on the QueueWatcher
            /// thread, not on the connection's thread.
            /// </summary>
            public void onMessageReceived(string message)
            {
                Monitor.Enter(_myDataLogger.IncomingMessageQueue);
                _myDataLogger.IncomingMessageQueue.Enqueue(message);
                Monitor.Exit(_myDataLogger.IncomingMessageQueue);
            }
        }

        #endregion

        #region CountdownLatch

        /// <summary>Counts down, and calls the action when it reaches zero.</summary>
        protected class CountdownLatch<T>
        {
            private Int32 remain;
            private Action<T> action;
            private T state;

            /// <summary>
            /// The count must be at least 1 and the action non-null; the state is passed to the
            /// action unchanged.
            /// </summary>
            public CountdownLatch(Int32 count, T state, Action<T> action) {
                if (count < 1) throw new ArgumentOutOfRangeException("count");
                if (action == null) throw new ArgumentNullException("action");
                this.remain = count;
                this.action = action;
                this.state = state;
            }

            /// <summary>
            /// Interlocked.Decrement keeps concurrent signals from losing counts. The action runs
            /// once, on the signal that reaches exactly zero: with a count of 3, the third Signal
            /// calls it, and later signals go negative without calling it again.
            /// </summary>
            public void Signal() {
                if (Interlocked.Decrement(ref remain) == 0) action(state);
            }

            public Int32 Remaining { get { return remain; } }
        }

        #endregion
        #region Data File Output

        private class DataFileConsumer
        {
            private bool isFirstRecord = true;
            private bool isSecondRecord = true;

            /**
             * The data consumer implements a test for header record and a test for metadata records.
             **/
            public void consumeData(string message)
            {
                if (isFirstRecord)
                {
                    isFirstRecord = false;
                    if (DataArray.isHeaderRecord(message))
                    {
                        return;
                    }
                    else if (message.StartsWith("METADATA"))
                    {
                        return;
                    }
                }
                else if (isSecondRecord)
                {
                    isSecondRecord = false;
                    if (message.StartsWith("METADATA"))
                    {
                        return;
                    }
                }
            }
        }

        #endregion
        #region QueueWatcher

        /// <summary>
        /// Polls the shared queue on its own thread and hands each message to finalizeRequest and
        /// then to the listeners, in that order. A waiting command therefore sees its reply before
        /// the listeners are notified.
        /// </summary>
        protected class QueueWatcher
        {
            private Queue<string> watchedQueue = null;
            private bool isClosing = false;

            DataLogger _myDataLogger = null;

            string incomingMessage = "";

            public QueueWatcher(Queue<string> watchedQueue, DataLogger myDl)
            {
                this.watchedQueue = watchedQueue;
                _myDataLogger = myDl;
            }

            /// <summary>
            /// Sets the stop flag and discards queued messages, so messages not yet handled are
            /// dropped; a message already dequeued is still processed.
            /// </summary>
            public void stop()
            {
                isClosing = true;
                Monitor.Enter(this.watchedQueue);
                this.watchedQueue.Clear();
                Monitor.Exit(this.watchedQueue);
            }

            /// <summary>
            /// The count and the dequeue take separate locks; the queue has this single consumer,
            /// so a nonzero count still has a message when it is dequeued. Exceptions are logged
            /// and the loop continues until stop is called.
            /// </summary>
            public void run()
            {
                int queueSize = 0;
                while (!isClosing)
                {
                    try
                    {
                        Monitor.Enter(this.watchedQueue);
                        queueSize = this.watchedQueue.Count;
                        Monitor.Exit(this.watchedQueue);
                        if (queueSize > 0)
                        {
                            Monitor.Enter(this.watchedQueue);
                            incomingMessage = this.watchedQueue.Dequeue();
                            Monitor.Exit(this.watchedQueue);
                            if (incomingMessage != null)
                            {
                                try
                                {
                                    // A NullReferenceException escaping finalizeRequest is logged
                                    // here, and the listeners are still notified afterwards.
                                    this._myDataLogger.finalizeRequest(incomingMessage);
                                }
                                catch (NullReferenceException er)
                                {
                                    Program.Log.Error(string.Format("{0}, GOT NPE in finalizeRequest: {1}", GetType(), er.Message));
                                }

                                this._myDataLogger.notifyListenersOnMessage(incomingMessage);
                                Thread.Sleep(1);
                            }
                            else
                            {
                                Thread.Sleep(10);
                            }
                        }
                        else
                            Thread.Sleep(1);

                    }
                    catch (Exception e)
                    {
                        Program.Log.Error(string.Format("{0}: error processing event: {1} {2}", GetType(),e,e.StackTrace));
                    }
                }
            }
        }

        #endregion
        #endregion

    }
}
