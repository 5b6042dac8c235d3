using System.Linq;
using Caltetix.Protocol.Response;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Retreives the total readings setting from the logger.
    /// </summary>
    public class GetReadingsTotalCmd : LoggerCommand
    {
        #region constructor
        /// <summary>
        /// The constructor for GetReadingsTotalCmd.
        /// </summary>
        public GetReadingsTotalCmd() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_READINGS_TOTAL)){}
        #endregion constructor

        #region required methods
        /// <summary>
        /// Returns the constructed string that represents the message to be sent to 
        /// or received from the datalogger.
        /// </summary>
        public override string toString()
        {
            return GetId();
        }


        /// <summary>
        /// Parses the last stored reply into the total readings setting.
        /// </summary>
        public GetReadingsTotalResponse GetParsedResponse()
        {
            return new GetReadingsTotalResponse(GetResponse());
        }

        #endregion required methods

    }
}
