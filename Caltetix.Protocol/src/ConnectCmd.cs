/*
 * Builds the connect request, whose wire text is exactly MessageProtocol's CONNECT code with
 * nothing appended.
 */
namespace Caltetix.Protocol
{
    /// <summary>
    /// Sends a connect command.
    /// </summary>
    public class ConnectCmd : LoggerCommand
    {
        public ConnectCmd() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.CONNECT)){}
        public override string toString()
        {
            return GetId();
        }
    }
}
