using Caltetix.Protocol;

namespace Caltetix.Protocol.lc3.Response {
    /// <summary>
    /// Retreives the sensor information of an LC-3; the reply has one line per channel.
    /// </summary>
    public class GetSensorInformationCmd : ComplexLoggerCommand {
        public GetSensorInformationCmd()
            : base(MessageProtocol.GetId(MessageProtocol.Cmds.SET_SENSOR_INFO)) {
        }

        public override string toString() {
            return GetId();
        }

        public Caltetix.Protocol.Response.GetSensorInformationCmdResponse getParsedResponse() {
            return new Caltetix.Protocol.Response.GetSensorInformationCmdResponse(this.Responses);
        }
    }
}
