using System.Linq;
using Caltetix.Protocol.Response;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Query the logger to see where its pointers are currently in memory
    /// </summary>
    public class GetArrayPointersCmd : LoggerCommand
    {
        /// <summary>
        /// The reply is plain text holding three labelled numbers, parsed by
        /// GetArrayPointersResponse.
        /// </summary>
        public GetArrayPointersCmd() :
            base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_ARRAY_POINTER)){}

        /// <summary>
        /// Returns the constructed string that represents the message to be sent to 
        /// or received from the datalogger.
        /// </summary>
        /// <returns></returns>
        public override string toString()
        {
            return GetId();
        }
        /// <summary>
        /// Parses the last reply; call only after SetResponse has stored the logger's answer.
        /// </summary>
        public GetArrayPointersResponse getParsedResponse()
        {
            return new GetArrayPointersResponse(GetResponse());
        }
    }
}
