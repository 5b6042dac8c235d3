using System;
using System.Linq;

namespace Caltetix.Protocol.Response
{
    /// <summary>
    /// Parses a reply such as "Time format is X." into a time format type.
    /// </summary>
    public class GetTimeFormatResponse : LoggerCommand
    {
        #region member variables
        private String value;
        private static String PREFIX = "Time format is ";
        private static int INDEX_OF_VALUE = PREFIX.Length;
        JallaNix.Workspace.Conversions.TimeFormat.Type _timeFormatValue;
        #endregion member variables

        #region constructors
        public GetTimeFormatResponse(String response)
            : base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_SET_TIME_FORMAT))
        {
            if (response != null && response.StartsWith(PREFIX))
            {
                value = response.Substring(INDEX_OF_VALUE);
                // Drops the trailing period and line ending so fromString gets only the format
                // text, e.g. "hhmm" or "hh,mm".
                value = value.Trim(new char[] { ' ', '\r', '\n', '.' });

                _timeFormatValue = JallaNix.Workspace.Conversions.TimeFormat.fromString(value);
            }
            else
            {
                // Any unprefixed or null reply gives INVALID with an empty string value.
                value = "";
                _timeFormatValue = JallaNix.Workspace.Conversions.TimeFormat.Type.INVALID;
            }
        }
        #endregion constructors

        #region methods
        /// <summary>
        /// Returns the response (the time format) from the logger.
        /// </summary>
        /// <returns></returns>
        public override String toString()
        {
            return value;
        }

        public JallaNix.Workspace.Conversions.TimeFormat.Type TimeFormatType
        {
            get { return _timeFormatValue; }
        }
        #endregion methods
    }
}
