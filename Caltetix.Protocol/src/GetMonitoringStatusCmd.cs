using System.Linq;
using Caltetix.Protocol.Response;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Retreives the monitoring status from the logger.
    /// </summary>
    public class GetMonitoringStatusCmd : LoggerCommand
    {
        #region constructor
        /// <summary>
        /// The constructor for GetMonitoringStatusCmd.
        /// </summary>
        public GetMonitoringStatusCmd() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_MONITOR_STATUS)){}
        #endregion constructor

        #region required methods
        /// <summary>
        /// Returns the constructed string that represents the message to be sent to 
        /// or received from the datalogger.
        /// </summary>
        public override string toString()
        {
            return GetId();
        }

        /// <summary>
        /// Parses the stored reply; trailing whitespace or line endings make the status read as
        /// disabled.
        /// </summary>
        public GetMonitorStatusResponse GetParsedResponse()
        {
            return new GetMonitorStatusResponse(GetResponse());
        }
        #endregion required methods

    }
}
