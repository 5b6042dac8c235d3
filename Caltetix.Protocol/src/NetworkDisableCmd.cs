namespace Caltetix.Protocol
{
    /// <summary>
    /// Disables network capabilities on the logger.
    /// </summary>
    public class NetworkDisableCmd : LoggerCommand
    {
        /// <summary>
        /// Sends only the network disable code.
        /// </summary>
        public NetworkDisableCmd() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.SET_NETWORK_DISABLE)){}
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
