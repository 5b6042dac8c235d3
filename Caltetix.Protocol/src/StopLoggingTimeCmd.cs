using System;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Use this to TELL the logger to stop logging at a given time.
    /// </summary>
    public class StopLoggingTimeCmd : StopLoggingCmd
    {
        private String _stopTime;
        /// <summary>
        /// The time is sent as given, without the padding StartLoggingTimeCmd applies.
        /// </summary>
        public StopLoggingTimeCmd(String stopTime)
        {
            _stopTime = stopTime;
        }
        public override string toString()
        {
            return GetId() + _stopTime;
        }

        /// <summary>
        /// Validation is never applied automatically; call it before sending.
        /// </summary>
        public bool validateTimeEntry()
        {
            return validateTimeEntry(_stopTime);
        }
    }
}
