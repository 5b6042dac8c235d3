using System;
using System.Linq;

namespace Caltetix.Protocol.Response
{
    /// <summary>
    /// The reply to the software version command, e.g. "5.2.1" (major.minor.iotype).
    /// </summary>
    public class GetSystemVersionResponse : LoggerCommand
    {
        #region member variables
        private String value;
        #endregion member variables

        #region constructors
        /// <summary>
        /// Keeps the text after the last colon, or the whole reply when it has none, so both
        /// "5.2.1" and "Software version: 5.2.1" give "5.2.1". A null reply gives an empty string.
        /// </summary>
        public GetSystemVersionResponse(String response) : base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_SOFTWARE_VER))
        {
            if (response != null)
            {
                value = response.Substring(response.LastIndexOf(':') + 1).Trim();
            }
            else
            {
                value = "";
            }
        }
        #endregion constructors

        #region methods
        /// <summary>
        /// Returns the version text for SoftwareVersion to parse.
        /// </summary>
        public String getSystemVersion()
        {
            return value;
        }

        /// <summary>
        /// Returns the response (the software version) from the logger.
        /// </summary>
        /// <returns></returns>
        public override String toString()
        {
            return value;
        }
        #endregion methods
    }
}
