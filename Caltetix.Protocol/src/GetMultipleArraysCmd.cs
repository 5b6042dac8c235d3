using System.Linq;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Sends a getDataMsg message
    /// </summary>
    public class GetMultipleArraysCmd : ComplexLoggerCommand
    {
        /// <summary>
        /// Appended to the code; with the parameterless constructor the request ends in 0.
        /// </summary>
        private int _numberOfArrays = 0;

        public GetMultipleArraysCmd() :
            base(MessageProtocol.GetId(MessageProtocol.Cmds.DISPLAY_DATA_ARRAYS)){}

        public GetMultipleArraysCmd(int numberOfArrays): this()
        {
            _numberOfArrays = numberOfArrays;
        }

        /// <summary>
        /// Returns the constructed string that represents the message to be sent to 
        /// or received from the datalogger.
        /// </summary>
        /// <returns></returns>
        public override string toString()
        {
            // For example 3 arrays gives the code followed by "3"; no separator is inserted.
            return GetId() + _numberOfArrays.ToString();
        }
    }
}
