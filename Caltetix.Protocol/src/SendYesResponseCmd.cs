using System.Linq;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Just sends a YES back to the logger.  This command SHOULD never be called. 
    /// 
    /// Use this in a method call that returns a LoggerCommand.
    /// </summary>
    public class SendYesResponseCmd : LoggerCommand
    {
        /// <summary>
        /// Sent as the literal "Y", not taken from the command table, to answer the logger with
        /// yes.
        /// </summary>
        public SendYesResponseCmd() :
            base("Y"){}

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
