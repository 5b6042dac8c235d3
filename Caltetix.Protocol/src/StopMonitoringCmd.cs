using System.Linq;
using Caltetix.Protocol.Response;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Sends a command to stop the monitoring on a datalogger.
    /// </summary>
    public class StopMonitoringCmd : LoggerCommand
    {
        /// <summary>
        /// Sends only the monitor disable code.
        /// </summary>
        public StopMonitoringCmd() :
            base(MessageProtocol.GetId(MessageProtocol.Cmds.SET_MONITOR_DISABLE)){}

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
        /// <summary>
        /// Parses the last stored reply to this command.
        /// </summary>
        public StopMonitoringResponse getParsedResponse()
        {
            return new StopMonitoringResponse(GetResponse());
        }
        #endregion required methods

    }
}
