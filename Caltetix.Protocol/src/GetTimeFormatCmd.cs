using Caltetix.Protocol.Response;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Retreives the current time format from the logger.
    /// </summary>
    public class GetTimeFormatCmd : LoggerCommand
    {
        /// <summary>
        /// Shares its code with SetTimeFormatCmd; the bare code queries the current format.
        /// </summary>
        public GetTimeFormatCmd() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_SET_TIME_FORMAT)){}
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
        /// Parses the last stored reply into a time format.
        /// </summary>
        public GetTimeFormatResponse getParsedResponse()
        {
            return new GetTimeFormatResponse(GetResponse());
        }
    }
}
