/*
 * Parses the logger's date format reply: the text after the fixed prefix is kept for toString and
 * is also converted to a DateFormat type.
 */
using System;
using System.Linq;

namespace Caltetix.Protocol.Response
{
    public class GetDateFormatResponse : LoggerCommand
    {
        #region member variables
        private String value;
        private static String PREFIX = "Date format is ";
        private static int INDEX_OF_VALUE = PREFIX.Length;
        /// <summary>
        /// INVALID when the reply lacks the prefix; otherwise whatever DateFormat.fromString
        /// returns for the trimmed text.
        /// </summary>
        JallaNix.Workspace.Conversions.DateFormat.Type _dateFormatValue;
        #endregion member variables

        #region constructors
        public GetDateFormatResponse() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.DATE_FORMAT)) { }

        public GetDateFormatResponse(String response)
            : this()
        {
            // A null reply, or any reply that does not start with the exact, case-sensitive
            // prefix, takes the else branch.
            if (response != null && response.StartsWith(PREFIX))
            {
                value = response.Substring(INDEX_OF_VALUE);
                // Example: "Date format is X.\r\n" keeps "X"; periods are trimmed only from either
                // end, not from the middle.
                value = value.Trim(new char[] { ' ', '\r', '\n', '.' });//strip the spaces and CR/NL out.

                _dateFormatValue = JallaNix.Workspace.Conversions.DateFormat.fromString(value);
            }
            else
            {
                value = "";
                _dateFormatValue = JallaNix.Workspace.Conversions.DateFormat.Type.INVALID;
            }
        }
        #endregion constructors

        #region methods
        /// <summary>
        /// Returns the response (the date format) from the logger.
        /// </summary>
        /// <returns></returns>
        public override String toString()
        {
            // Returns the parsed format text, not the command id that most responses here return.
            return value;
        }

        public JallaNix.Workspace.Conversions.DateFormat.Type DateFormatType
        {
            get { return _dateFormatValue; }
        }
        #endregion methods
    }
}
