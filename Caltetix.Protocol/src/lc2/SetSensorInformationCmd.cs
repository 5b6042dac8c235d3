using System.Globalization;
using System.Text;
using Caltetix.Protocol;

namespace Caltetix.Protocol.lc2 {
    /// <summary>
    /// Sends the sensor code and the three conversion values of the single channel: zero
    /// reading, gage factor and offset for a linear conversion, or the coefficients A, B and C
    /// for a polynomial one. Which of the two applies is set beforehand with the linear or
    /// polynomial conversion command.
    /// </summary>
    public class SetSensorInformationCmd : LoggerCommand {
        private static string SLASH = "/";

        private int _sensorCode = 0;
        private double _zeroReading = 0;
        private double _gageFactor = 0;
        private double _offset = 0;

        public SetSensorInformationCmd(int sensorCode, double zeroReading, double gageFactor, double offset)
            : base(MessageProtocol.GetId(MessageProtocol.Cmds.SET_SENSOR_INFO)) {
            _sensorCode = sensorCode;
            _zeroReading = zeroReading;
            _gageFactor = gageFactor;
            _offset = offset;
        }

        public override string toString() {
            // For example code 1, zero 0, gage factor -1, offset 0 gives the code followed by
            // "1/0/-1/0". Numbers always use '.' as the decimal mark.
            StringBuilder sb = new StringBuilder(GetId());
            sb.Append(_sensorCode).Append(SLASH);
            sb.Append(_zeroReading.ToString(CultureInfo.InvariantCulture)).Append(SLASH);
            sb.Append(_gageFactor.ToString(CultureInfo.InvariantCulture)).Append(SLASH);
            sb.Append(_offset.ToString(CultureInfo.InvariantCulture));
            return sb.ToString();
        }
    }
}
