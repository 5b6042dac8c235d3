using Caltetix.Protocol.Response;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Retreives the current date format from the logger.
    /// </summary>
    public class GetDateFormatCmd : LoggerCommand
    {
        /// <summary>
        /// Shares its code with SetDateFormatCmd; with nothing appended the logger reports its
        /// current format.
        /// </summary>
        public GetDateFormatCmd() :
            base(MessageProtocol.GetId(MessageProtocol.Cmds.DATE_FORMAT)){}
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
        /// A reply without the expected prefix parses to the INVALID date format.
        /// </summary>
        public GetDateFormatResponse GetParsedResponse()
        {
            return new GetDateFormatResponse(GetResponse());
        }
    }
}
