using System.Linq;
using Caltetix.Protocol.Response;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Queries for the Datalogger ID
    /// </summary>
    public class GetDataLoggerIdCmd : LoggerCommand
    {
        /// <summary>
        /// Shares its code with SetDataLoggerIdCmd; sent with no argument it reads the ID instead
        /// of setting it.
        /// </summary>
        public GetDataLoggerIdCmd() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_SET_ID)){}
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
        /// An empty or unprefixed reply yields an empty ID rather than an exception.
        /// </summary>
        public GetLoggerIdResponse getParsedResponse()
        {
            return new GetLoggerIdResponse(GetResponse());
        }


    }
}
