using Caltetix.Protocol;

namespace Caltetix.Protocol.lc2 {
    /// <summary>
    /// Retreives the memory status of a single channel logger; the reply spans three lines
    /// (memory status, output position, user position).
    /// </summary>
    public class GetMemoryStatusCmd : ComplexLoggerCommand {
        public GetMemoryStatusCmd()
            : base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_MEMORY_STATUS)) {
        }

        public override string toString() {
            return GetId();
        }

        public Response.GetMemoryStatusResponse getParsedResponse() {
            return new Response.GetMemoryStatusResponse(this.Responses);
        }
    }
}
