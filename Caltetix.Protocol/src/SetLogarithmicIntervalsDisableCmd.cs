using System.Linq;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Sends only the log intervals disable code.
    /// </summary>
    public class SetLogarithmicIntervalsDisableCmd : LoggerCommand
    {
        public SetLogarithmicIntervalsDisableCmd() :
            base(MessageProtocol.GetId(MessageProtocol.Cmds.SET_LOG_INTERVALS_DISABLE)){}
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
