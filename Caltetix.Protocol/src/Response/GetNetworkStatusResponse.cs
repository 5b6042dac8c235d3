/*
 * Reads a network-status reply into one flag, true only when the reply equals the enabled sentence
 * regardless of letter case.
 */
using System;

namespace Caltetix.Protocol.Response
{
    public class GetNetworkStatusResponse : LoggerCommand
    {
        #region member variables
        bool _isNetworkEnabled = false;
        private static String NETWORK_ENABLED = "Network recognition enabled.";
        #endregion member variables
        #region constructor
        public GetNetworkStatusResponse() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_NETWORK_STATUS)){}

        public GetNetworkStatusResponse(String response) : this()
        {
            // Example: "NETWORK RECOGNITION ENABLED." gives true; a null reply, or one with
            // trailing spaces or CR/LF, gives false.
            _isNetworkEnabled = NETWORK_ENABLED.Equals(response, StringComparison.OrdinalIgnoreCase);
        }
        #endregion constructor

        /// <summary>
        /// Stays false for instances built with the parameterless constructor.
        /// </summary>
        public bool IsNetworkEnabled
        {
            get
            {
                return _isNetworkEnabled;
            }
        }

        #region required methods


        /// <summary>
        /// Returns the command id.
        /// </summary>
        /// <returns></returns>
        public override string toString()
        {
            // Returns the command id, not the parsed flag.
            return GetId();
        }
        #endregion required methods

    }
}
