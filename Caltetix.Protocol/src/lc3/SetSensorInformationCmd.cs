using Caltetix.Protocol;

namespace Caltetix.Protocol.lc3 {
    /// <summary>
    /// The LC-3 takes the sensor information of a channel in the same form as the multiplexer
    /// loggers.
    /// </summary>
    public class SetSensorInformationCmd : lc2x4.SetSensorInformationCmd {
        public SetSensorInformationCmd(int channel, bool isLinear, int sensorCode, double zeroReading, double gageFactor, double offset)
            : base(channel, isLinear, sensorCode, zeroReading, gageFactor, offset) {
        }
    }
}
