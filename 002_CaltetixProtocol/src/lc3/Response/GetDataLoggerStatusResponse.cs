#region

using System;
using System.Collections.Generic;
using Caltetix.Protocol;
using Caltetix.Protocol.Response;
using JallaNix.Workspace.Models;

#endregion

namespace Caltetix.Protocol.lc3.Response {
    /// <summary>
    /// The status reply of an LC-3. The first six lines have the multiplexer logger's layout and
    /// are read by that parser (the model line is not used: the model is always the LC-3, TXCD);
    /// an optional seventh line "Start time: t1 Stop time: t2" gives the logging start and stop
    /// times.
    /// </summary>
    public class GetDataLoggerStatusResponse : LoggerCommand {
        private static String START_TIME = "Start time:";
        private static String STOP_TIME = "Stop time:";
        private lc2x4.Response.GetDataLoggerStatusResponse _status;
        private String _loggerStartTime = "";
        private String _loggerStopTime = "";

        public GetDataLoggerStatusResponse()
            : base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_DATALOGGER_STATUS)) {
        }

        /// <summary>
        /// A scan interval line that cannot be read throws, as in the multiplexer parser. Without
        /// a seventh line, or without both labels in it, the times stay empty.
        /// </summary>
        public GetDataLoggerStatusResponse(List<String> responses)
            : this() {
            _status = new lc2x4.Response.GetDataLoggerStatusResponse(responses);
            if (responses.Count > 6) {
                ParseLoggingTimes(responses[6]);
            }
        }

        private void ParseLoggingTimes(String loggingTimesDisplay) {
            int start = loggingTimesDisplay.IndexOf(START_TIME);
            int stop = loggingTimesDisplay.IndexOf(STOP_TIME);
            if (start < 0 || stop < start) return;
            start += START_TIME.Length;
            _loggerStartTime = loggingTimesDisplay.Substring(start, stop - start).Trim();
            _loggerStopTime = loggingTimesDisplay.Substring(stop + STOP_TIME.Length).Trim();
        }

        public GetArrayPointersResponse MemoryLocationsResponse {
            get { return _status.MemoryLocationsResponse; }
        }

        public bool AreLogIntervalsEnabled {
            get { return _status.AreLogIntervalsEnabled; }
        }

        public bool IsLoggingEnabled {
            get { return _status.IsLoggingEnabled; }
        }

        public bool IsMonitoringEnabled {
            get { return _status.IsMonitoringEnabled; }
        }

        public DataLoggerModel.DataLoggerModels LoggerModel {
            get { return DataLoggerModel.DataLoggerModels.TXCD; }
        }

        public String LoggerStartTime {
            get { return _loggerStartTime; }
        }

        public String LoggerStopTime {
            get { return _loggerStopTime; }
        }

        public int ScanInterval {
            get { return _status.ScanInterval; }
        }

        public override string toString() {
            return GetId();
        }
    }
}
