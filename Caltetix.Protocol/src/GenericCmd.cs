using Caltetix.Protocol.Response;

namespace Caltetix.Protocol
{
    /// <summary>
    /// A generic command that can easily be used for the debug window commands.
    /// </summary>
    public class GenericCmd : LoggerCommand
    {
        /// <summary>
        /// The given text is sent exactly as typed, with no code lookup or validation.
        /// </summary>
        public GenericCmd(string myCmd):
            base(myCmd){}

        public override string toString()
        {
            return GetId();
        }
    }
}
