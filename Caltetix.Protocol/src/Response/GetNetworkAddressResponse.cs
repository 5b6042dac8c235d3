/*
 * Extracts the address text that follows the fixed prefix of a network-address reply and exposes
 * it as NetworkAddress; toString still returns the command id.
 */
using System;

namespace Caltetix.Protocol.Response
{
    public class GetNetworkAddressResponse : LoggerCommand
    {
        #region member variables
        String _networkAddress = "";
        private static String PREFIX="Network address: ";
        private static int INDEX_OF_VALUE = PREFIX.Length;
        #endregion member variables

        #region constructors
        public GetNetworkAddressResponse() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_NETWORK_ADDRESS)){}

        public GetNetworkAddressResponse(String response) : this()
        {
            // The prefix match is case-sensitive and includes its trailing space; a null reply or
            // any other reply sets UNKNOWN.
            if (response != null && response.StartsWith(PREFIX))
            {
                try
                {
                    // Example: "Network address: 12\r\n" gives "12"; the value stays as text and
                    // is not checked as a number.
                    _networkAddress = response.Substring(INDEX_OF_VALUE).Trim();                   
                }
                catch (Exception e)
                {
                    // On failure the error is only logged, and the address keeps its initial
                    // value.
                    Program.Log.Error("Error reading network address response: " + e);
                }
            }
            else
            {
                _networkAddress = "UNKNOWN";
            }
        }

        #endregion constructors
        #region methods
        /// <summary>
        /// Returns the command id.
        /// </summary>
        /// <returns></returns>
        public override String toString()
        {
            return GetId();
        }
        public String NetworkAddress
        {
            get { return _networkAddress; }
        }
        #endregion methods


    }
}
