/*
 * Builds the log-intervals setting message from three integers joined by slashes after the
 * GET_SET_LOG_INTERVALS code.
 */
using System.Text;

namespace Caltetix.Protocol
{
    public class SetLogarithmicIntervalsCmd : LoggerCommand
    {
        private static string SLASH = "/";

        private int intervalIndex = 0;
        private int length = 0;
        private int iterations = 0;

        /// <summary>
        /// Private, so every instance is created through the public constructor with all three
        /// values.
        /// </summary>
        private SetLogarithmicIntervalsCmd() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_SET_LOG_INTERVALS)){}

        public SetLogarithmicIntervalsCmd(int intervalIndex, int length,
            int iterations) : this()
        {
            this.intervalIndex = intervalIndex;
            this.length = length;
            this.iterations = iterations;
        }

        #region required methods
        /// <summary>
        /// Returns the constructed string that represents the message to be sent to 
        /// or received from the datalogger.
        /// </summary>
        /// <returns></returns>
        public override string toString()
        {
            // Example: the values 2, 10 and 5 give "L2/10/5"; the numbers are appended unchecked,
            // so a negative one keeps its minus sign.
            StringBuilder sb = new StringBuilder(GetId());
            sb.Append(intervalIndex).Append(SLASH);
            sb.Append(length).Append(SLASH);
            sb.Append(iterations);
            return sb.ToString();
        }
        #endregion required methods

    }
}
