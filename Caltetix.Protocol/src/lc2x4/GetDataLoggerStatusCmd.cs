using Caltetix.Protocol;

namespace Caltetix.Protocol.lc2x4 {
    /// <summary>
    /// Retreives the status of a multiplexer logger; the reply spans six lines.
    /// </summary>
    public class GetDataLoggerStatusCmd : ComplexLoggerCommand {
        public GetDataLoggerStatusCmd()
            : base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_DATALOGGER_STATUS)) {
        }

        public override string toString() {
            return GetId();
        }

        /// <summary>
        /// Parses the lines collected so far; a line that cannot be read throws from the parser.
        /// </summary>
        public Response.GetDataLoggerStatusResponse getParsedResponse() {
            return new Response.GetDataLoggerStatusResponse(this.Responses);
        }
    }
}
