namespace Caltetix.Protocol
{
    /// <summary>
    /// Sets the conversion on the datalogger to linear.
    /// </summary>
    public class SetConversionToLinearCmd : LoggerCommand
    {
        /// <summary>
        /// Sends only the linear conversion code.
        /// </summary>
        public SetConversionToLinearCmd() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.SET_LINEAR_CONVERSION)){}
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
