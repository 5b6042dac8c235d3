#region

using System;
using System.Collections.Generic;
using Caltetix.Protocol;
using Caltetix.Protocol.Response;

#endregion

namespace Caltetix.Protocol.lc2.Response {
    /// <summary>
    /// The status reply of a single channel logger. Its six lines have the multiplexer logger's
    /// layout (0 memory pointers, 1 model, 2 scan interval, 3 logging, 4 log intervals, 5 monitor
    /// mode), so they are read by that parser; the model line is not used here.
    /// </summary>
    public class GetDataLoggerStatusResponse : LoggerCommand {
        private lc2x4.Response.GetDataLoggerStatusResponse _status;

        public GetDataLoggerStatusResponse()
            : base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_DATALOGGER_STATUS)) {
        }

        /// <summary>
        /// A scan interval line that cannot be read throws, as in the multiplexer parser.
        /// </summary>
        public GetDataLoggerStatusResponse(List<String> responses)
            : this() {
            _status = new lc2x4.Response.GetDataLoggerStatusResponse(responses);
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

        public int ScanInterval {
            get { return _status.ScanInterval; }
        }

        public override string toString() {
            return GetId();
        }
    }
}
