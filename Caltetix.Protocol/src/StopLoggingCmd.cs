using System.Linq;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Stops logging on the datalogger.
    /// 
    /// Use this in a method call that returns a LoggerCommand.
    /// </summary>
    public class StopLoggingCmd : LoggingCmd
    {
        /// <summary>
        /// Without a time this sends only the stop logging code.
        /// </summary>
        public StopLoggingCmd() :
            base(MessageProtocol.GetId(MessageProtocol.Cmds.STOP_LOGGING)){}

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
