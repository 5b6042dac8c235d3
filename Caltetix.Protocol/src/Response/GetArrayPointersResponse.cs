using System;
using System.Linq;

namespace Caltetix.Protocol.Response
{
    /// <summary>
    /// Represents the response from a getArrayPointersCmd.
    /// </summary>
    public class GetArrayPointersResponse : LoggerCommand
    {
        private int _memoryStatus = 0;
        private int _outputPosition = 0;
        private int _userPosition = 0;

        public GetArrayPointersResponse() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_ARRAY_POINTER)){}

        /// <summary>
        /// Parses the response from the logger.  If any NumberFormatExceptions are
        /// encountered, the parsed values for the arrays will be defaulted to
        /// one. (1)  Poor practice, but I don't see a better way to parse out 
        /// this response.
        /// 
        /// Response:
        /// Memory status: <number>
        /// Output position: <number>
        /// User position: <number>
        /// </summary>
        /// <param name="response"></param>
        public GetArrayPointersResponse(String response) : this()
        {
            // Each call consumes one labelled value, so the order must match the reply: memory
            // status, then output position, then user position.
            try
            {
                _memoryStatus = ParseInteger(ref response);
                _outputPosition = ParseInteger(ref response);
                _userPosition = ParseInteger(ref response);
            }
            catch (FormatException)
            {
                //we did not enter in an integer value to the logger.
                _memoryStatus = _outputPosition = _userPosition = 1;
            }
        }

        /// <summary>
        /// Takes the number after the next colon and cuts the reply after it. It stops at a space,
        /// else CR, else LF, else the end. For "Memory status: 12 Output position: 40" the first
        /// call returns 12 and leaves "Output position: 40".
        /// </summary>
        private int ParseInteger(ref string response)
        {
            int pos = 0; 
            int stop = 0;
            string num = "";

            // If no colon is present, IndexOf gives -1 and parsing starts from the beginning of
            // the text.
            pos = response.IndexOf(':');
            response = response.Substring(pos+1).TrimStart();
            stop = response.IndexOf(' ');

            if(stop < 0)
                stop = response.IndexOf('\r');

            if(stop < 0)
                stop = response.IndexOf('\n');

            if (stop < 0)
                stop = response.Length;
                
            num = response.Substring(0, stop).Trim();
            response = response.Substring(stop).Trim();
            return Int32.Parse(num);
        }


        /// <summary>
        /// returns the String version of the GetArrayPointersResponse
        /// </summary>
        /// <returns></returns>
        public override String toString()
        {
            return GetId();
        }

        public int MemoryStatus
        {
            get { return _memoryStatus;}
        }

        public int OutputPosition
        {
            get { return _outputPosition; }
        }

        public int UserPosition
        {
            get { return _userPosition; }
        }
    }
}
