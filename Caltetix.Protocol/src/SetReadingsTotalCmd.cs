using Caltetix.Protocol.Response;
using JallaNix.Workspace.Models;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Sends the total readings setting to the datalogger.
    /// 
    /// Use this in a method call that returns a LoggerCommand.
    /// </summary>
    public class SetReadingsTotalCmd : LoggerCommand
    {
        /// <summary>
        /// Starts at the 2048 setting, so it is sent unless setTotalReadings is called.
        /// </summary>
        private TotalReadings.Type _totalReadings = TotalReadings.Type.TWO_THOUSAND_FORTY_EIGHT;

        public SetReadingsTotalCmd() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_READINGS_TOTAL)){}

        public void setTotalReadings(TotalReadings.Type totalReadings)
        {
            _totalReadings = totalReadings;
        }
        /// <summary>
        /// Returns the constructed string that represents the message to be sent to 
        /// or received from the datalogger.
        /// </summary>
        /// <returns></returns>
        public override string toString()
        {
            // Only the part before the first "000" is sent. If the setting text has no "000",
            // IndexOf returns -1 and Substring throws.
            string totalReadings = TotalReadings.getLoggerSetting(_totalReadings);
            int index = totalReadings.IndexOf("000");
            totalReadings = totalReadings.Substring(0, index).Trim();

            return GetId().Trim() + totalReadings;
        }

        /// <summary>
        /// The reply is parsed like the reply to the readings total query.
        /// </summary>
        public GetReadingsTotalResponse getParsedResponse() { 
            return new GetReadingsTotalResponse(GetResponse()); 
        }
    }
}
