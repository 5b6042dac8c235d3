using System;
using System.Linq;

namespace Caltetix.Protocol.Response
{
    /// <summary>
    /// The reply to the readings total commands. The reply is kept as received and read back
    /// through GetResponse.
    /// </summary>
    public class GetReadingsTotalResponse : LoggerCommand
    {
        #region constructor
        public GetReadingsTotalResponse(String response) : base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_READINGS_TOTAL))
        {
            SetResponse(response);
        }
        #endregion constructor

        #region required methods

        /// <summary>
        /// Returns the command id.
        /// </summary>
        /// <returns></returns>
        public override String toString()
        {
            return GetId();
        }
        #endregion required methods

    }
}
