using System.Linq;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Sends only the disconnect code; the same code is also used for end comm.
    /// </summary>
    public class DisconnectCmd : LoggerCommand
    {

        public DisconnectCmd() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.DISCONNECT)){}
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
