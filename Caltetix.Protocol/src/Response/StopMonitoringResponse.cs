using System;

namespace Caltetix.Protocol.Response
{
    /// <summary>
    /// Parses the reply to the stop monitoring command. Only a reply holding the disabled
    /// sentence counts as stopped; any other reply, including null, reads as still monitoring.
    /// </summary>
    public class StopMonitoringResponse : LoggerCommand
    {
        #region member variables
        bool _isMonitoringDisabled = false;
        private static String MONITOR_DISABLED = "Monitor mode disabled";
        #endregion member variables
        #region constructor
        public StopMonitoringResponse(String response) : base(MessageProtocol.GetId(MessageProtocol.Cmds.SET_MONITOR_DISABLE))
        {
            _isMonitoringDisabled = response != null && response.Contains(MONITOR_DISABLED);
        }
        #endregion constructor

        public bool IsMonitoringDisabled
        {
            get {
                return _isMonitoringDisabled;
            }
        }

        #region required methods

        /// <summary>
        /// Returns the command id.
        /// </summary>
        /// <returns></returns>
        public override String toString()
        {
            return GetId();
        }
        #endregion required methods

    }
}
