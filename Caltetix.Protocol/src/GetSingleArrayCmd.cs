using Caltetix.Protocol.Response;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Sends a getDataMsg message
    /// </summary>
    public class GetSingleArrayCmd : ComplexLoggerCommand
    {
        /// <summary>
        /// Uses the same code as GetMultipleArraysCmd with the count fixed at 1, and collects a
        /// multiline reply.
        /// </summary>
        public GetSingleArrayCmd() :
            base(MessageProtocol.GetId(MessageProtocol.Cmds.DISPLAY_DATA_ARRAYS)){}

        /// <summary>
        /// Returns the constructed string that represents the message to be sent to 
        /// or received from the datalogger.
        /// </summary>
        /// <returns></returns>
        public override string toString()
        {
            // Same string GetMultipleArraysCmd(1) would produce.
            return GetId() + "1";
        }

        /// <summary>
        /// The parser receives the live Responses list, so calling ClearResponses afterwards clears
        /// it as well.
        /// </summary>
        public GetSingleArrayResponse getParsedResponse()
        {
            return new GetSingleArrayResponse(this.Responses);
        }
    }
}
