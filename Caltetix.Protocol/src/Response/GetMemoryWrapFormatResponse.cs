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
        public GetMemoryWrapFormatResponse() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.SET_WRAP_FORMAT)) { }

        public GetMemoryWrapFormatResponse(String response)
            : this()
        {
            try
            {
                // The enabled sentence follows the "Memory wrap ENABLED:" label; other replies mean
                // disabled.
                if (response != null && response.Contains(MEMORY_WRAP_ENABLED)){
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
