/*
 * Serves the logger model that the factory maps from TX, as a single-channel logger that also
 * supports single reads. It sets a data-collection tolerance of 10, judges the battery from the
 * voltage field of the latest data array, and verifies the model by sending a memory-status
 * command and checking that its reply parses as valid.
 */
using System;

namespace Caltetix.Model
{

    public class DataLoggerLC2 : DataLoggerSingleChannel
    {

        /// <summary>
        /// Returned unchanged by getDataCollectionResponseTolerance.
        /// </summary>
        private static int MAX_DATA_COLLECTION_INTERVAL_TOLERANCE = 10;

        public DataLoggerLC2(JallaNix.Workspace.Configuration.DataLoggerConfig config)
            : base(config)
        {
        }

        public override int getDataCollectionResponseTolerance()
        {
            return MAX_DATA_COLLECTION_INTERVAL_TOLERANCE;
        }

        public override bool isBatteryVoltageLow()
        {
            bool isLowBatteryVoltage = false;

            // Null means no data array is available yet; that case is logged and the method
            // reports false.
            Array.DataArray dataArray = getLatestDataArray();
            if (dataArray != null)
            {
                string batteryVoltage = dataArray.getValueAt(Array.DataArray.getArrayIndexForBatteryVoltage());

                if (Program.Log.IsDebugEnabled) { Program.Log.Debug("Battery voltage measured as: " + batteryVoltage); }

                // A value that does not parse is logged and treated as not low, so a missing
                // reading never blocks work.
                try
                {
                    // InvariantCulture makes a reading such as "1.65" parse with a period decimal
                    // point whatever the machine's locale.
                    double batteryVoltageMeasured = Double.Parse(batteryVoltage, System.Globalization.CultureInfo.InvariantCulture);

                    // The threshold is 1.7 V. For example, 1.65 counts as low and 1.70 does not.
                    if (batteryVoltageMeasured < 1.7)
                        isLowBatteryVoltage = true;
                }
                catch (Exception newException)
                {
                    Program.Log.Error(string.Format("Battery voltage not available in latest data array: {0}", newException.Message));
                }
            }
            else
            {
                Program.Log.Error("Battery voltage not available - no data arrays found");
            }

            return isLowBatteryVoltage;
        }

        public override bool isSingleReadSupported()
        {
            return true;
        }

        public override bool verifyModel()
        {
            Protocol.lc2.GetMemoryStatusCmd cmd = new Protocol.lc2.GetMemoryStatusCmd();
            // Uses twice the usual command tolerance and expects 3 responses.
            sendMessageAndWait(cmd, getCommandResponseTolerance() * 2, 3);

            // The reply is parsed only after sendMessageAndWait returns, so it reflects whatever
            // responses arrived within the doubled tolerance.
            Protocol.lc2.Response.GetMemoryStatusResponse response = cmd.getParsedResponse();

            return response.IsValidResponse;
        }
    }
}
