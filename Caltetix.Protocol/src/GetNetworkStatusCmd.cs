using Caltetix.Protocol.Response;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Retrieves the network status.
    /// </summary>
    public class GetNetworkStatusCmd : LoggerCommand
    {
        /// <summary>
        /// Sends the network status query; only the exact enabled sentence counts as enabled.
        /// </summary>
        public GetNetworkStatusCmd() :
            base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_NETWORK_STATUS)){}
        #region required methods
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
        /// The comparison ignores case but not trailing CR/LF, so an untrimmed reply reads as
        /// disabled.
        /// </summary>
        public GetNetworkStatusResponse getParsedResponse()
        {
            return new GetNetworkStatusResponse(GetResponse());
        }
        #endregion required methods
    }
}
