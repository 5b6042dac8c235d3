using Caltetix.Protocol.Response;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Sets the memory wrap format.
    /// 
    /// Use this in a method call that returns a LoggerCommand.
    /// </summary>
    public class SetMemoryWrapFormatCmd : LoggerCommand
    {

        #region member variables
        /// <summary>
        /// The chosen value is always set by the constructor.
        /// </summary>
        bool _isMemoryWrapEnabled = true;
        #endregion member variables

        #region constructor
        public SetMemoryWrapFormatCmd(bool isMemoryWrapEnabled) : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.SET_WRAP_FORMAT)){
            _isMemoryWrapEnabled = isMemoryWrapEnabled;
        }
        #endregion comstructor

        #region required methods
        /// <summary>
        /// Returns the constructed string that represents the message to be sent to 
        /// or received from the datalogger.
        /// </summary>
        public override string toString()
        {
            // Enabled sends a trailing 1, disabled a trailing 0.
            return GetId() + (_isMemoryWrapEnabled ? 1 : 0);
        }

        /// <summary>
        /// The logger replies with its wrap sentence, which is parsed the same way as the query
        /// reply.
        /// </summary>
        public GetMemoryWrapFormatResponse getParsedResponse()
        {
            return new GetMemoryWrapFormatResponse(GetResponse());
        }
        #endregion required methods

    }
}
