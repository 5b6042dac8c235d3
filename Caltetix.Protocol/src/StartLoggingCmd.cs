namespace Caltetix.Protocol
{
    /// <summary>
    /// Without a time this sends only the start logging code.
    /// </summary>
    public class StartLoggingCmd : LoggingCmd
    {
        public StartLoggingCmd() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.START_LOGGING)){}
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
