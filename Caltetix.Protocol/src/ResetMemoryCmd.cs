using System.Linq;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Sends a delete memory command
    /// </summary>
    public class ResetMemoryCmd : LoggerCommand
    {
        /// <summary>
        /// Sends the reset memory code, which clears the logger's stored readings.
        /// </summary>
        public ResetMemoryCmd() :
            base(MessageProtocol.GetId(MessageProtocol.Cmds.RESET_MEMORY)){}

        /// <summary>
        /// Returns the constructed string that represents the message to be sent to 
        /// or received from the datalogger.
        /// </summary>
        /// <returns></returns>
        public override string toString()
        {
            return GetId();
        }
    }
}
