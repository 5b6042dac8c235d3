using System.Linq;

namespace Caltetix.Protocol
{
    /// <summary>
    /// The baud rate is sent as a decimal number directly after the code.
    /// </summary>
    public class SetLoggerBaudRateCmd : ComplexLoggerCommand
    {
        private int _baudRate = 0;
        public SetLoggerBaudRateCmd() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.SET_BAUD_RATE)){}
        public SetLoggerBaudRateCmd(int baud)
            : this()
        {
            _baudRate = baud;
        }
        #region required methods


        public int BaudRate
        {
            get { return _baudRate; }
            set { _baudRate = value; }
        }

        /// <summary>
        /// Returns the constructed string that represents the message to be sent to 
        /// or received from the datalogger.
        /// </summary>
        /// <returns></returns>
        public override string toString()
        {
            // For example 9600 gives the code followed by "9600"; the default 0 is sent as "0".
            return GetId() + _baudRate.ToString();
        }
        #endregion required methods

    }
}
