using System;
using System.Globalization;
using System.Linq;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Sends the full clock to the datalogger.
    /// </summary>
    public class SetClockCmd : LoggerCommand
    {
        private DateTime time;

        /// <summary>
        /// Only the local date and time fields are sent; the time zone is not included.
        /// </summary>
        public SetClockCmd(DateTime time)
            : base(MessageProtocol.GetId(MessageProtocol.Cmds.SET_CLOCK))
        {
            this.time = time;
        }

        #region required methods
        /// <summary>
        /// Returns the constructed string that represents the message to be sent to 
        /// or received from the datalogger.
        /// </summary>
        /// <returns></returns>
        public override string toString()
        {
            // Invariant culture keeps the slashes literal, so a clock of 5 Mar 2024 14:07:09 sends
            // "03/05/24/14:07:09" after the code.
            return GetId() + time.ToString("MM/dd/yy/HH:mm:ss", CultureInfo.InvariantCulture);
        }
        #endregion required methods

        /// <summary>
        /// Display text only: it uses the current culture and a space before the time, unlike the
        /// command string.
        /// </summary>
        public String getTime()
        {
            return time.ToString("MM/dd/yy HH:mm:ss");
        }
    }
}
