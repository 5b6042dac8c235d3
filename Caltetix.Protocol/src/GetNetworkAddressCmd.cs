/*
 * Sends the GET_NETWORK_ADDRESS code as is; once SetResponse has stored the logger's reply,
 * GetNetworkAddressResponse parses it.
 */
using Caltetix.Protocol.Response;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Retrieves the network address.
    /// </summary>
    public class GetNetworkAddressCmd : LoggerCommand
    {
        public GetNetworkAddressCmd() :
            base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_NETWORK_ADDRESS)){}

        public override string toString()
        {
            return GetId();
        }
        /// <summary>
        /// If ClearResponse has nulled the stored reply, the parsed address becomes UNKNOWN.
        /// </summary>
        public GetNetworkAddressResponse getParsedResponse()
        {
            return new GetNetworkAddressResponse(GetResponse());
        }


    }
}
