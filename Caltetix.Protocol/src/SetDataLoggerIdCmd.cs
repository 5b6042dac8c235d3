namespace Caltetix.Protocol
{
    /// <summary>
    /// Sets the Datalogger ID
    /// </summary>
    public class SetDataLoggerIdCmd : LoggerCommand
    {
        /// <summary>
        /// Appended after the code; left empty, the command sends just the code, which reads the ID
        /// instead of setting it.
        /// </summary>
        private string _dataLoggerID = "";
        public SetDataLoggerIdCmd() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_SET_ID)){}

        public string DataLoggerID
        {
            get
            {
                return _dataLoggerID;
            }
            set { _dataLoggerID = value; }
        }
        /// <summary>
        /// Returns the constructed string that represents the message to be sent to 
        /// or received from the datalogger.
        /// </summary>
        /// <returns></returns>
        public override string toString()
        {
            return GetId() + _dataLoggerID;
        }
    }
}
