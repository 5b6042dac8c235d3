using System.Linq;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Sends only the monitor enable code.
    /// </summary>
    public class StartMonitoringCmd : LoggerCommand
    {
        public StartMonitoringCmd() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.SET_MONITOR_ENABLE)){}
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
