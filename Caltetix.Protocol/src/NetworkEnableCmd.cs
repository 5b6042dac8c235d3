namespace Caltetix.Protocol
{
    /// <summary>
    /// Enables network capabilities on the logger.
    /// </summary>
    public class NetworkEnableCmd : LoggerCommand
    {
        /// <summary>
        /// Sends only the network enable code.
        /// </summary>
        public NetworkEnableCmd() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.SET_NETWORK_ENABLE)){}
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
        #endregion required methods

    }
}
