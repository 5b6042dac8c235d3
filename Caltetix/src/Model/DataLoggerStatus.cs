/*
 * Holds one snapshot of logger status. Memory status, output position and user position can be set
 * only through the three-argument constructor or by clone. The flags, scan interval, interval
 * text, start and stop times and logger model are settable properties. getDataLoggerStatus fills
 * one of these from a status reply.
 */
using JallaNix.Workspace.Models;

namespace Caltetix.Model
{
    /// <summary>
    /// holds some basic data logger information for both LC2 and Micro.
    /// </summary>
    public class DataLoggerStatus
    {
        private bool _isMonitoringEnabled = false;
        private bool _isLoggingEnabled = false;
        private bool _isLogIntervalsEnabled = false;
        private int _memStatus = 0;
        private int _outputPos = 0;
        private int _userPos = 0;
        private string _logIntervals = "";
        private string _loggingStartTime = "";
        private string _loggingStopTime = "";
        /// <summary>
        /// The logger model stays DIRECT until it is set.
        /// </summary>
        private DataLoggerModel.DataLoggerModels _dataLoggerModel = DataLoggerModel.DataLoggerModels.DIRECT;
        private int _scanInterval = 0;

        public DataLoggerStatus()
        {
        }

        /// <summary>
        /// Once constructed, these three pointer values have no setters, so they cannot be changed
        /// from outside the class.
        /// </summary>
        public DataLoggerStatus(int memStat, int outPos, int userPos)
        {
            _memStatus = memStat;
            _outputPos = outPos;
            _userPos = userPos;
        }

        public bool AreLogIntervalsEnabled { get { return _isLogIntervalsEnabled; } set { _isLogIntervalsEnabled = value; } }
        public bool IsLoggingEnabled { get { return _isLoggingEnabled; } set { _isLoggingEnabled = value; } }
        public bool IsMonitoringEnabled { get { return _isMonitoringEnabled; } set { _isMonitoringEnabled = value; } }
        public string LogIntervals { get { return _logIntervals; } set { _logIntervals = value; } }
        public DataLoggerModel.DataLoggerModels LoggerModel { get { return _dataLoggerModel; } set { _dataLoggerModel = value; } }
        public string LoggingStartTime { get { return _loggingStartTime; } set { _loggingStartTime = value; } }
        public string LoggingStopTime { get { return _loggingStopTime; } set { _loggingStopTime = value; } }
        public int MemoryStatus { get { return _memStatus; } }
        public int OutputPosition { get { return _outputPos; } }
        public int ScanInterval { get { return _scanInterval; } set { _scanInterval = value; } }
        public int UserPosition { get { return _userPos; } }

        /// <summary>
        /// Copies every field except LogIntervals, LoggingStartTime and LoggingStopTime, which are
        /// empty strings in the copy. The pointer fields are written directly because they have no
        /// setters.
        /// </summary>
        public DataLoggerStatus clone()
        {
            DataLoggerStatus newStatus = new DataLoggerStatus();
            newStatus.IsLoggingEnabled = this._isLoggingEnabled;
            newStatus.IsMonitoringEnabled = this._isMonitoringEnabled;
            newStatus.ScanInterval = this._scanInterval;
            newStatus.AreLogIntervalsEnabled = this._isLogIntervalsEnabled;
            newStatus.LoggerModel = this._dataLoggerModel;
            newStatus._memStatus = this._memStatus;
            newStatus._outputPos = this._outputPos;
            newStatus._userPos = this._userPos;
            return newStatus;
        }
    }
}
