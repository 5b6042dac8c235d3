using System;
using Caltetix.Protocol;

namespace Caltetix.Protocol.lc3.Response {
    /// <summary>
    /// Retreives the status of an LC-3; the reply spans six lines, or seven with the logging
    /// start and stop times.
    /// </summary>
    public class GetDataLoggerStatusCmd : ComplexLoggerCommand {
        public GetDataLoggerStatusCmd()
            : base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_DATALOGGER_STATUS)) {
        }

        public override string toString() {
            return GetId();
        }

        /// <summary>
        /// Returns null when the reply cannot be parsed or holds no pointer line.
        /// </summary>
        public GetDataLoggerStatusResponse getParsedResponse() {
            try {
                GetDataLoggerStatusResponse response = new GetDataLoggerStatusResponse(this.Responses);
                return response.MemoryLocationsResponse != null ? response : null;
            }
            catch (Exception e) {
                Program.Log.Error("Error parsing LC3 status: " + e.Message);
                return null;
            }
        }
    }
}
