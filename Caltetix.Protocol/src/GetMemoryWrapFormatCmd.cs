using Caltetix.Protocol.Response;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Retreives the current state of memory wrap from the logger.
    /// </summary>
    public class GetMemoryWrapFormatCmd : LoggerCommand
    {
        #region constructor
        /// <summary>
        /// The constructor for GetMemoryWrapFormatCmd.
        /// </summary>
        public GetMemoryWrapFormatCmd() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.SET_WRAP_FORMAT)){}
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


        /// <summary>
        /// Any reply without the enabled sentence is reported as wrap disabled, including an empty
        /// one.
        /// </summary>
        public GetMemoryWrapFormatResponse getParsedResponse(){
            return new GetMemoryWrapFormatResponse(GetResponse());
        }
        #endregion required methods

    }
}
