namespace Caltetix.Protocol
{
    /// <summary>
    /// Enabled logarithmic intervals.
    /// </summary>
    public class SetLogarithmicIntervalsEnableCmd : LoggerCommand
    {
        /// <summary>
        /// Sends only the log intervals enable code.
        /// </summary>
        public SetLogarithmicIntervalsEnableCmd() :
            base(MessageProtocol.GetId(MessageProtocol.Cmds.SET_LOG_INTERVALS_ENABLE)){}
        
        /// <summary>
        /// Returns the constructed string that represents the message to be sent to 
        /// or received from the datalogger.
        /// </summary>
        /// <returns></returns>
        public override string toString()
        {
            return GetId();
        }
    }
}
