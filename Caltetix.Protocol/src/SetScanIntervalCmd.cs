namespace Caltetix.Protocol
{
    /// <summary>
    /// Sends the scan interval to the datalogger.
    /// 
    /// Use this in a method call that returns a LoggerCommand.
    /// </summary>
    public class SetScanIntervalCmd : LoggerCommand
    {
        /// <summary>
        /// The interval is sent as a decimal number directly after the code; left at 0, "0" is
        /// sent.
        /// </summary>
        private int _logInterval = 0;

        public SetScanIntervalCmd() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_SET_SCAN_INTERVAL)){}

        #region required methods

        public int LogInterval
        {
            get { return _logInterval; }
            set { _logInterval = value; }
        }

        /// <summary>
        /// Returns the constructed string that represents the message to be sent to 
        /// or received from the datalogger.
        /// </summary>
        /// <returns></returns>
        public override string toString()
        {
            return GetId() + _logInterval;
        }
        #endregion required methods

    }
}
