/*
 * Sorts a next-read-time reply into logging stopped, logging running or unrecognised, and exposes
 * the result through IsResponseValid and IsLoggingEnabled.
 */
using System;
using System.Linq;

namespace Caltetix.Protocol.Response
{
    public class GetLoggingStatusResponse : LoggerCommand
    {
        #region member variables
        private bool _isLoggingEnabled = false;
        private bool _isValidResponse = false;

        private static String LOGGING_DISABLED = "Logging stopped.";
        private static String LOGGING_ENABLED = "Next time to read:";
        #endregion member variables

        #region constructor
        public GetLoggingStatusResponse() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_NEXT_READ_TIME)){}

        public GetLoggingStatusResponse(String response) : this()
        {
            // The stopped text must match exactly, while the running marker may appear anywhere in
            // the reply. Callers must pass non-null text, since Contains is called whenever the
            // equality check fails.
            _isValidResponse = LOGGING_DISABLED.Equals(response) || response.Contains(LOGGING_ENABLED);
            if (_isValidResponse){
                // Example: "Next time to read: 10:15" is valid and enabled; "Logging stopped." is
                // valid and disabled; any other text leaves both flags false.
                _isLoggingEnabled = !LOGGING_DISABLED.Equals(response);
            }
        }
        #endregion constructor

        public bool IsLoggingEnabled
        {
            get 
            {
                return _isLoggingEnabled;
            }

        }

        public bool IsResponseValid
        {
            get{
                return _isValidResponse;
            }
        }

        #region required methods


        /// <summary>
        /// Returns the command id.
        /// </summary>
        /// <returns></returns>
        public override string toString()
        {
            return GetId();
        }

        #endregion required methods

    }
}
