using Caltetix.Protocol.Response;
using JallaNix.Workspace.Conversions;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Sets the time format of the logger.
    /// </summary>
    public class SetTimeFormatCmd : LoggerCommand
    {
        /// <summary>
        /// Sets the time format; the code for the chosen type is appended after the command code.
        /// </summary>
        public SetTimeFormatCmd() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_SET_TIME_FORMAT)){}

        /// <summary>
        /// Left unset, this holds the enum's default value, which is then sent.
        /// </summary>
        JallaNix.Workspace.Conversions.TimeFormat.Type _timeFormat;
        /// <summary>
        /// Returns the constructed string that represents the message to be sent to 
        /// or received from the datalogger.
        /// </summary>
        /// <returns></returns>
        public override string toString() {
            return GetId() + JallaNix.Workspace.Conversions.TimeFormat.getCode(_timeFormat);
        }

        /// <summary>
        /// Returns the time format the logger replies with.
        /// </summary>
        public GetTimeFormatResponse getParsedResponse(){
            return new GetTimeFormatResponse(GetResponse());
        }

        public TimeFormat.Type TimeFormatType
        {
            get { return _timeFormat; }
            set { _timeFormat = value; }
        }
    }
}
