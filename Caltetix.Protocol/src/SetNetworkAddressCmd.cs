using System.Linq;

namespace Caltetix.Protocol
{
    /// <summary>
    /// The address is sent as a decimal number directly after the code.
    /// </summary>
    public class SetNetworkAddressCmd : LoggerCommand
    {
        private int _networkAddress = 0;
        public SetNetworkAddressCmd() :
            base(MessageProtocol.GetId(MessageProtocol.Cmds.SET_NETWORK_ADDRESS)){}

        public void setNetworkAddress(int networkAddress)
        {
            _networkAddress = networkAddress;
        }
        /// <summary>
        /// Returns the constructed string that represents the message to be sent to 
        /// or received from the datalogger.
        /// </summary>
        /// <returns></returns>
        public override string toString()
        {
            // With no setNetworkAddress call this sends address 0.
            return GetId() + _networkAddress;
        }
    }
}
