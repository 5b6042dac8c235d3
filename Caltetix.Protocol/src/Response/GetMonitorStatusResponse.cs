/*
 * Turns a monitor-status reply into a flag that is true only when the reply equals the enabled
 * sentence exactly.
 */
using System;

namespace Caltetix.Protocol.Response
{
    public class GetMonitorStatusResponse : LoggerCommand
    {
        #region member variables
        bool _isMonitoringEnabled = false;
        private static String MONITOR_ENABLED = "Monitor mode enabled.";
        #endregion member variables
        #region constructor
        public GetMonitorStatusResponse() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_MONITOR_STATUS)){}

        public GetMonitorStatusResponse(String response) : this()
        {
            // The equality check is ordinal and case-sensitive, so null, different letter case or
            // a trailing CR/LF all give false; anything but the exact sentence counts as disabled.
            _isMonitoringEnabled = MONITOR_ENABLED.Equals(response);
        }
        #endregion constructor

        public bool IsMonitoringEnabled
        {
            get { 
                return _isMonitoringEnabled;  
            }
        }

        #region required methods

        /// <summary>
        /// Returns the command id.
        /// </summary>
        /// <returns></returns>
        public override String toString()
        {
            // Returns the command id, not the parsed state.
            return GetId();
        }
        #endregion required methods

    }
}
