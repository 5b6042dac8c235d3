namespace Caltetix.Protocol
{
    /// <summary>
    /// Sets the date format; the code for the chosen type is appended after the command code.
    /// </summary>
    public class SetDateFormatCmd : LoggerCommand
    {
        /// <summary>
        /// Left unset, this holds the enum's default value, which is then sent.
        /// </summary>
        JallaNix.Workspace.Conversions.DateFormat.Type _dateFormat;

        public SetDateFormatCmd() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.DATE_FORMAT)){}
        /// <summary>
        /// Returns the constructed string that represents the message to be sent to 
        /// or received from the datalogger.
        /// </summary>
        /// <returns></returns>
        public override string toString() {
            return GetId() + JallaNix.Workspace.Conversions.DateFormat.getCode(_dateFormat);
        }
        /// <summary>
        /// The logger's reply is parsed like the reply to the date format query.
        /// </summary>
        public Caltetix.Protocol.Response.GetDateFormatResponse getParsedResponse()
        {
            return new Caltetix.Protocol.Response.GetDateFormatResponse(GetResponse());
        }

        public JallaNix.Workspace.Conversions.DateFormat.Type DateFormatType
        {
            get { return _dateFormat; }
            set { _dateFormat = value; }
        }
    }
}
