using System.Linq;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Retreives the datalogger status from the logger.
    /// </summary>
    public class GetSystemStatusCmd : LoggerCommand
    {
        #region constructor
        /// <summary>
        /// The constructor for GetSystemStatusCmd.
        /// </summary>
        public GetSystemStatusCmd() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_DATALOGGER_STATUS)){}
        #endregion constructor

        #region required methods
        /// <summary>
        /// Returns the constructed string that represents the message to be sent to 
        /// or received from the datalogger.
        /// </summary>
        public override string toString()
        {
            return GetId();
        }
        #endregion required methods

    }
}
