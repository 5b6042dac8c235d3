using System;

using Caltetix.Model;
using JallaNix.Workspace.Configuration;

namespace Caltetix.Scheduler.Work {
    /// <summary>
    /// Holds one logger's schedule: the first collection time of day, the repeat period in ms, and
    /// the run count.
    /// </summary>
    public class ScheduleRecord {
        #region Members
        private int _period;
        private int _timesRun;
        private DataLoggerConfig _loggerConfig;
        private DateTime _startTime;
        private long _collectionTime;
        #endregion
        // Accessors
        #region Properties
        public DataLoggerConfig LoggerCfg { get { return _loggerConfig; } }
        public int Period { get { return _period; } }
        public DateTime StartTime { get { return _startTime; } }
        public string Status { get; set; }
        public int TimesRun {
            get { return _timesRun; }
            set { this._timesRun = value; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor given [DataLoggerConfig] and future time
        /// </summary>
        /// <param name="inConfig">[DataLoggerConfig] configuration for data collection</param>
        /// <param name="start">General start time transcending possible multiple collections at scheduled times</param>
        public ScheduleRecord(DataLoggerConfig inConfig, DateTime start) {
            _startTime = start;
            Status = "Not Started Yet";
            _timesRun = 0;

            _loggerConfig = inConfig;
            DateTime refTime = DateTime.Today;
            refTime = refTime.AddHours(_loggerConfig.ScheduleHours);
            refTime = refTime.AddMinutes(_loggerConfig.ScheduleMinutes);

            _collectionTime = refTime.Ticks;
            // A time of day already past is moved to tomorrow; e.g. 06:00 when started at 09:00
            // becomes 06:00 the next day.
            if (_collectionTime < start.Ticks)
                _collectionTime += TimeSpan.TicksPerDay;

            // Interval in hours to ms; e.g. 1.5 h → 5,400,000. The int cast overflows past about
            // 596 hours.
            _period = (int)(_loggerConfig.ScheduleRepeatInterval * 1000 * 3600);        // ms
            _period = _loggerConfig.ScheduleRepeat ? _period : -1;
        }
        #endregion

        /// <summary>
        /// Compute time in ms until this task is to run
        /// </summary>
        /// <param name="current">Timestamp of 'now' using DateTime.Now.Ticks</param>
        /// <returns>Time (ms) to wait to until next collection period initiation</returns>
        public long GetTimeUntilTask(long current) {
            // Each call moves _collectionTime forward by TimesRun intervals and keeps the result,
            // so calls accumulate.
            if (_timesRun > 0) {
                _collectionTime += _timesRun * (long)(_loggerConfig.ScheduleRepeatInterval * TimeSpan.TicksPerHour);
            }
            // Ticks are 100 ns, so dividing by 10,000 gives milliseconds.
            return (_collectionTime - current) / TimeSpan.TicksPerMillisecond;      // return ms
        }
    }
}
