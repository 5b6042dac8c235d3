using System.Linq;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Send a command to the logger to capture and return the current 
    /// array of data.
    /// </summary>
    public class ReadSingleArrayCmd : LoggerCommand
    {
        /// <summary>
        /// Asks the logger to take one reading now and return it; the command sends no arguments.
        /// </summary>
        public ReadSingleArrayCmd() :
            base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_SINGLE_READ)){}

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
