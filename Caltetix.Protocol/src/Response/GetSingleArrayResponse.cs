using System;
using System.Collections.Generic;

namespace Caltetix.Protocol.Response
{
    /// <summary>
    /// The reply to the single array command: one data array line, or the logger's notice that
    /// its memory holds no arrays.
    /// </summary>
    public class GetSingleArrayResponse : LoggerCommand
    {
        #region member variables
        private String _dataArray = null;
        #endregion member variables

        #region constructor
        /// <summary>
        /// The first reply line is the array. With no lines (or a null list) DataArray stays null.
        /// </summary>
        public GetSingleArrayResponse(List<String> responses) : base(MessageProtocol.GetId(MessageProtocol.Cmds.DISPLAY_DATA_ARRAYS))
        {
            if (responses != null && responses.Count > 0)
            {
                _dataArray = responses[0];
            }
        }
        #endregion constructor

        public String DataArray
        {
            get { return _dataArray; }
        }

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
