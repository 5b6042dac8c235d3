/*
 * Holds five logger run settings as plain properties, defaulting to off, zero and DIRECT. The
 * single-channel logger clones the saved state before changing settings, then assigns the clone
 * back to its saved state before restoring.
 */
using JallaNix.Workspace.Models;
using JallaNix.Workspace.Conversions;

namespace Caltetix.Model
{
    /// <summary>
    /// Snapshot of the run settings that calibration changes and later restores.
    /// </summary>
    public class DataLoggerState
    {
        private bool _isMonitoringEnabled = false;
        private bool _isLoggingEnabled = false;
        private bool _isLogIntervalsEnabled = false;
        private DataLoggerModel.DataLoggerModels _dataLoggerModel = DataLoggerModel.DataLoggerModels.DIRECT;
        private int _scanInterval = 0;

        public DataLoggerModel.DataLoggerModels LoggerModel { get { return _dataLoggerModel; } set { _dataLoggerModel = value; } }
        public bool IsMonitoringEnabled { get { return _isMonitoringEnabled; } set { _isMonitoringEnabled = value; } }
        public bool IsLoggingEnabled { get { return _isLoggingEnabled; } set { _isLoggingEnabled = value; } }
        public bool IsLogIntervalsEnabled { get { return _isLogIntervalsEnabled; } set { _isLogIntervalsEnabled = value; } }
        public int ScanInterval { get { return _scanInterval; } set { _scanInterval = value; } }

        public DataLoggerState Clone()
        {
            // Each field is copied into a new instance, so later calls that overwrite the saved
            // state leave the copy unchanged. A field added to this class must also be copied
            // here, or it falls back to its default after a restore.
            DataLoggerState newState = new DataLoggerState();
            newState.LoggerModel = this._dataLoggerModel;
            newState.IsLoggingEnabled = this._isLoggingEnabled;
            newState.IsMonitoringEnabled = this._isMonitoringEnabled;
            newState.ScanInterval = this._scanInterval;
            newState.IsLogIntervalsEnabled = this._isLogIntervalsEnabled;
            return newState;
        }
    }
}
