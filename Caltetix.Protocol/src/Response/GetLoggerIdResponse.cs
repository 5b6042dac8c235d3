using System;
using System.Linq;

namespace Caltetix.Protocol.Response
{
    /// <summary>
    /// A response from the datalogger for the Get Logger ID command.
    /// </summary>
    public class GetLoggerIdResponse : LoggerCommand
    {
        #region member variables
        private String value;
        private static String PREFIX = "Datalogger ID:";
        private static int INDEX_OF_VALUE = PREFIX.Length;
        #endregion member variables
        #region constructors
        public GetLoggerIdResponse() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_SET_ID)){}

        /// <summary>
        /// A reply that is just the prefix, or lacks it, gives an empty ID; spaces after the colon
        /// are trimmed.
        /// </summary>
        public GetLoggerIdResponse(String response) : this()
        {
            if (response != null && response.StartsWith(PREFIX) && response.Length > PREFIX.Length)
            {
                value = response.Substring(INDEX_OF_VALUE).Trim();
            }else
            {
                value = "";
            }
        }
        #endregion constructors
        #region methods
        /// <summary>
        /// Returns the response (the Logger ID) from the logger.
        /// </summary>
        /// <returns></returns>
        public override String toString()
        {
            return value;
        }
        #endregion methods
    }
}
