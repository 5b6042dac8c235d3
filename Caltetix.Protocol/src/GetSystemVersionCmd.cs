using System;
using System.Linq;
using Caltetix.Protocol.Response;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Queries for the version of the logger
    /// </summary>
    public class GetSystemVersionCmd : LoggerCommand
    {
        /// <summary>
        /// Sends only the software version code.
        /// </summary>
        public GetSystemVersionCmd() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_SOFTWARE_VER)){}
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
        /// The reply is trimmed before parsing, so a null response throws here.
        /// </summary>
        public GetSystemVersionResponse getParsedResponse()
        {
            return new GetSystemVersionResponse(GetResponse().Trim());
        }
    }
}
