using Caltetix.Protocol.Response;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Retrieves the logging status.
    /// </summary>
    public class GetLoggingStatusCmd : LoggerCommand
    {
        /// <summary>
        /// The constructor for GetLoggingStatusCmd.
        /// </summary>
        public GetLoggingStatusCmd():
            base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_NEXT_READ_TIME)){}

        public override string toString()
        {
            return GetId();
        }
        /// <summary>
        /// Throws if no response was stored, because the parser calls Contains on the reply.
        /// </summary>
        public GetLoggingStatusResponse getParsedResponse()
        {
            return new GetLoggingStatusResponse(GetResponse());
        }
    }
}
