namespace Caltetix.Protocol
{
    /// <summary>
    /// Always sends the code followed by "0"; no other value can be sent.
    /// </summary>
    public class SetArrayNumberDisplayCmd : LoggerCommand
    {
        private static string ENABLE_ARRAY_NUMBER_DISPLAY = "0";

        public SetArrayNumberDisplayCmd() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.SET_ARRAY_NUMBER_DISPLAY)){}
        #region required methods
        /// <summary>
        /// Returns the constructed string that represents the message to be sent to 
        /// or received from the datalogger.
        /// </summary>
        /// <returns></returns>
        public override string toString()
        {
            return GetId() + ENABLE_ARRAY_NUMBER_DISPLAY;
        }
        #endregion required methods
    }
}
