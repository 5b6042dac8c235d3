using System;
using System.Linq;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Logging start time is required; otherwise a NullPointerException will 
    /// be encountered in the logger.
    /// 
    /// The time does not need to be in HH:mm format.  Entering "12:4" yielded
    /// a valid string on the test system.  You may also perform this operation with
    /// less than two digits before the colon.
    /// </summary>
    public class StartLoggingTimeCmd : StartLoggingCmd
    {
        private String _startTime;
        /// <summary>
        /// Pads a four-character time to five characters. "9:30" becomes "09:30" and "12:4" becomes
        /// "12:04". A single-digit hour with a short minute only gets the hour padded, and a time
        /// without a colon throws here.
        /// </summary>
        public StartLoggingTimeCmd(String startTime)
        {//HH:mm -- Just fill in the hours
            if (startTime.Length < 5){
                string[] times = startTime.Split(new char[] { ':' });
                if (times[0].Length == 1)
                {
                    startTime = "0" + startTime;
                }
                else
                {
                    times[1] = "0"+times[1];
                    startTime = String.Join(":", times);
                }
            }
            _startTime = startTime;
        }
        public override string toString()
        {
            return GetId() + _startTime;
        }

        /// <summary>
        /// Checks the padded time.
        /// </summary>
        public bool validateTimeEntry()
        {
            return validateTimeEntry(_startTime);
        }
    }
}
