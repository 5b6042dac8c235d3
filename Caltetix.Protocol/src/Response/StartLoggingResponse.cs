using System;

namespace Caltetix.Protocol.Response
{
    /// <summary>
    /// Parses the reply to the start and stop logging commands. Only a reply holding the
    /// started sentence counts as logging on; any other reply, including null, reads as off.
    /// </summary>
    public class StartLoggingResponse : LoggerCommand
    {
        #region member variables
        bool _isLoggingEnabled = false;
        private static String LOGGING_STARTED = "Logging started";
        #endregion member variables
        #region constructor
        public StartLoggingResponse(String response) : base(MessageProtocol.GetId(MessageProtocol.Cmds.START_LOGGING))
        {
            _isLoggingEnabled = response != null && response.Contains(LOGGING_STARTED);
        }
        #endregion constructor

        public bool IsLoggingEnabled
        {
            get {
                return _isLoggingEnabled;
            }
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
