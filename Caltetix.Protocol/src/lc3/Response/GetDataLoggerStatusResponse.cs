#region

using System;
using System.Collections.Generic;
using JallaNix.Workspace.Models;

#endregion

namespace Caltetix.Protocol.lc3.Response {
    /// <summary>
    /// The status reply of an LC-3. The first six lines have the multiplexer logger's layout and
    /// are read by that parser (the model line is not used: the model is always the LC-3, TXCD);
    /// an optional seventh line "Start time: t1 Stop time: t2" gives the logging start and stop
    /// times.
    /// </summary>
    public class GetDataLoggerStatusResponse : lc2x4.Response.GetDataLoggerStatusResponse {
        private static String START_TIME = "Start time:";
        private static String STOP_TIME = "Stop time:";
        private String _loggerStartTime = "";
        private String _loggerStopTime = "";

        /// <summary>
        /// A scan interval line that cannot be read throws, as in the multiplexer parser. Without
        /// a seventh line, or without both labels in it, the times stay empty.
        /// </summary>
        public GetDataLoggerStatusResponse(List<String> responses)
            : base(responses) {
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

        public new DataLoggerModel.DataLoggerModels LoggerModel {
            get { return DataLoggerModel.DataLoggerModels.TXCD; }
        }

        public String LoggerStartTime {
            get { return _loggerStartTime; }
        }

        public String LoggerStopTime {
            get { return _loggerStopTime; }
        }
    }
}
