using System.Globalization;
using System.Text;
using Caltetix.Protocol;

namespace Caltetix.Protocol.lc2x4 {
    /// <summary>
    /// Sends the sensor information of one channel of a multi-channel logger: the channel, the
    /// conversion (1 linear, 0 polynomial), the sensor code, then zero reading, gage factor and
    /// offset for a linear conversion or the coefficients A, B and C for a polynomial one. The
    /// logger answers with two lines.
    /// </summary>
    public class SetSensorInformationCmd : ComplexLoggerCommand {
        private static string SLASH = "/";

        private int _channel = 0;
        private bool _isLinear = true;
        private int _sensorCode = 0;
        private double _zeroReading = 0;
        private double _gageFactor = 0;
        private double _offset = 0;

        public SetSensorInformationCmd(int channel, bool isLinear, int sensorCode, double zeroReading, double gageFactor, double offset)
            : base(MessageProtocol.GetId(MessageProtocol.Cmds.SET_SENSOR_INFO)) {
            _channel = channel;
            _isLinear = isLinear;
            _sensorCode = sensorCode;
            _zeroReading = zeroReading;
            _gageFactor = gageFactor;
            _offset = offset;
        }

        public override string toString() {
            // For example channel 2, linear, code 1, zero 0, factor 0.5, offset 0 gives the code
            // followed by "2/1/1/0/0.5/0". Numbers always use '.' as the decimal mark.
            StringBuilder sb = new StringBuilder(GetId());
            sb.Append(_channel).Append(SLASH);
            sb.Append(_isLinear ? 1 : 0).Append(SLASH);
            sb.Append(_sensorCode).Append(SLASH);
            sb.Append(_zeroReading.ToString(CultureInfo.InvariantCulture)).Append(SLASH);
            sb.Append(_gageFactor.ToString(CultureInfo.InvariantCulture)).Append(SLASH);
            sb.Append(_offset.ToString(CultureInfo.InvariantCulture));
            return sb.ToString();
        }
    }
}
