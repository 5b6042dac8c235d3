using System;

namespace Caltetix.Protocol.Response
{
    /// <summary>
    /// Represents the response of the getBufferFormatCmd response.
    /// 
    /// Response will be one of the following:
    /// 
    /// Memory wrap ENABLED: Logging will not stop when memory is full.
    /// Memory wrap DISABLED: Logging will stop when memory is full.
    /// 
    /// </summary>
    public class GetMemoryWrapFormatResponse : LoggerCommand
    {
        #region member variables
        private bool value = false;
        private static String MEMORY_WRAP_ENABLED = "Logging will not stop";
        #endregion member variables

        #region constructors
        /// <summary>
        /// The base is given the time format code, not the wrap format code, so GetId here returns
        /// the time format code.
        /// </summary>
        public GetMemoryWrapFormatResponse() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_SET_TIME_FORMAT)) { }

        public GetMemoryWrapFormatResponse(String response)
            : this()
        {
            try
            {
                // Only a prefix match is needed, so trailing text and line endings do not matter;
                // other replies mean disabled.
                if (response != null && response.StartsWith(MEMORY_WRAP_ENABLED)){
                    value = true;
                }else{
                    value = false;
                }
            }
            catch (Exception){
                value = false;
            }
        }
        #endregion constructors

        #region methods
        /// <summary>
        /// Determines if memory wrap is enabled.
        /// </summary>
        public override String toString() {
            return value ? Boolean.TrueString : Boolean.FalseString;
        }

        public bool IsMemoryWrapEnabled
        {
            get { return value; }
        }
        #endregion methods
    }
}
