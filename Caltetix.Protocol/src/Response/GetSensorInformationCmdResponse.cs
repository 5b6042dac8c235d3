using System;
using System.Collections.Generic;

namespace Caltetix.Protocol.Response
{
    /// <summary>
    /// Parses the sensor information reply: one line per channel, channel 1 first, made of
    /// space separated name:value tokens, e.g. "Channel:1 Gage:1 Zero:0 Factor:1 Offset:0".
    /// </summary>
    public class GetSensorInformationCmdResponse : LoggerCommand
    {
        #region member variables
        private static String GAGE = "Gage:";
        /// <summary>
        /// Gage type per channel; -1 marks a line whose gage type could not be read.
        /// </summary>
        private List<int> _gageTypes = new List<int>();
        #endregion member variables

        #region constructor
        public GetSensorInformationCmdResponse(List<String> responses) : base(MessageProtocol.GetId(MessageProtocol.Cmds.SET_SENSOR_INFO))
        {
            if (responses == null) return;
            foreach (String response in responses)
            {
                _gageTypes.Add(ParseGageType(response));
            }
        }
        #endregion constructor

        /// <summary>
        /// Takes the number after "Gage:". A line without it, or with non-numeric text, is logged
        /// and gives -1.
        /// </summary>
        private int ParseGageType(String response)
        {
            int gageType = -1;
            try
            {
                foreach (String token in response.Split(' '))
                {
                    if (token.StartsWith(GAGE))
                    {
                        gageType = Int32.Parse(token.Substring(GAGE.Length).Trim());
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Program.Log.Error("Error parsing sensor information: " + e.Message);
                gageType = -1;
            }
            return gageType;
        }

        #region methods
        /// <summary>
        /// The gage type (sensor code) of a channel, counted from 0; -1 when the logger sent no
        /// readable line for it.
        /// </summary>
        public int getGageType(int channel)
        {
            if (channel < 0 || channel >= _gageTypes.Count) return -1;
            return _gageTypes[channel];
        }

        /// <summary>
        /// A disabled channel is uploaded with sensor code 0, so a channel counts as enabled
        /// when it reports a gage type above 0.
        /// </summary>
        public bool isSensorEnabled(int channel)
        {
            return getGageType(channel) > 0;
        }

        /// <summary>
        /// Returns the command id.
        /// </summary>
        /// <returns></returns>
        public override String toString()
        {
            return GetId();
        }
        #endregion methods
    }
}
