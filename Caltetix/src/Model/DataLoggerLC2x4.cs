/*
 * Serves the LC4 logger model as a four-channel logger. Each conversion asks the shared
 * multi-channel factory for one combined array. For data-file records and output, it then splits
 * that array into four single-channel arrays ordered by channel index, while storage keeps the
 * combined array with a Julian date and converted time. The battery check reads the latest data
 * array against a 1.7 V threshold, and model verification compares the model named in the logger's
 * reported status with LC4.
 */
using System;
using System.Collections.Generic;

namespace Caltetix.Model
{

    public class DataLoggerLC2x4 : DataLoggerMultiChannel
    {

        /// <summary>
        /// Same value as the LC2 model, and returned as it is by
        /// getDataCollectionResponseTolerance.
        /// </summary>
        private static int MAX_DATA_COLLECTION_INTERVAL_TOLERANCE = 10;

        /// <summary>
        /// The factory passed to the base class is what the conversion methods below reach as
        /// dataArrayFactory.
        /// </summary>
        public DataLoggerLC2x4(JallaNix.Workspace.Configuration.DataLoggerConfig config)
            : base(config, new Array.MultiChannelDataArrayFactory())
        {
        }

        /// <summary>
        /// Data-file records are parsed with a fixed YYYYMMM_DD date and ZERO_x_FLAG time,
        /// independent of the logger's current formats.
        /// </summary>
        public override List<Array.DataArray> convertDataFileRecordToDataArray(string message)
        {
            // One output array per channel, so the capacity matches the 4 channels.
            List<Array.DataArray> resultDataArray = new List<Caltetix.Model.Array.DataArray>(4);

            // The "as" cast gives null if the factory returns anything other than a 4-channel
            // array, and the loop below then throws.
            Array.DataArray4Channel mcdArray = (dataArrayFactory.createDataArrayFromDataFileRecord(message, JallaNix.Workspace.Conversions.DateFormat.Type.YYYYMMM_DD, JallaNix.Workspace.Conversions.TimeFormat.Type.ZERO_x_FLAG, getChannelCount())
                                                                        as Array.DataArray4Channel);
            int channel = 0;
            Array.DataArray da = null;

            // The fixed 4 must stay equal to getChannelCount().
            for (channel = 0; channel < 4; channel++)
            {
                // Each extracted array holds one channel's values, and the list index equals the
                // channel, so resultDataArray[2] is channel 2.
                da = mcdArray.extractSingleChannelDataArray(channel, getChannelCount());
                resultDataArray.Add(da);
            }

            return resultDataArray;
        }

        public override Array.DataArray convertMessageToDataArrayForStorage(string message)
        {
            // Storage keeps one combined array for all channels, with date and time converted to
            // the stored formats.
            return dataArrayFactory.createDataArrayFromDataLoggerMessage(message,
                getCurrentDateFormat(),
                getCurrentTimeFormat(),
                JallaNix.Workspace.Conversions.DateFormat.Type.JULIAN,
                JallaNix.Workspace.Conversions.TimeFormat.Type.CONVERTED_TIME,
                hasId(),
                getSensors(),
                getChannelCount());
        }

        public override List<Array.DataArray> convertMessageToDataArrayForOutput(string message)
        {
            List<Array.DataArray> resultDataArray = new List<Array.DataArray>(4);

            // For output, only the date is converted to YYYY-MM-DD. The time keeps the logger's
            // current format.
            Array.DataArray4Channel mcdArray = (dataArrayFactory.createDataArrayFromDataLoggerMessage(message,
                                                    getCurrentDateFormat(),
                                                    getCurrentTimeFormat(),
                                                    JallaNix.Workspace.Conversions.DateFormat.Type.CONVERTED_YYYY_MM_DD,
                                                    getCurrentTimeFormat(),
                                                    hasId(),
                                                    getSensors(),
                                                    getChannelCount()) as Array.DataArray4Channel);

            Array.DataArray da = null;

            // The bound is again a fixed 4 rather than getChannelCount(), so both must change
            // together.
            for (int channel = 0; channel < 4; channel++)
            {
                da = mcdArray.extractSingleChannelDataArray(channel, getChannelCount());
                resultDataArray.Add(da);
            }

            return resultDataArray;
        }

        /// <summary>
        /// This count is passed to the factory and to every extraction call, so it decides how the
        /// combined array is split.
        /// </summary>
        public override int getChannelCount()
        {
            return 4;
        }

        public override int getDataCollectionResponseTolerance()
        {
            return MAX_DATA_COLLECTION_INTERVAL_TOLERANCE;
        }

        public override bool isBatteryVoltageLow()
        {
            bool isLowBatteryVoltage = false;

            // Null means no data array is available; that is logged and the method reports false.
            Array.DataArray dataArray = getLatestDataArray();
            if (dataArray != null)
            {
                string batteryVoltage = dataArray.getValueAt(Array.DataArray.getArrayIndexForBatteryVoltage());

                if (Program.Log.IsDebugEnabled) { Program.Log.Debug("Battery voltage measured as: " + batteryVoltage); }

                try
                {
                    // Parsing uses InvariantCulture, so a reading like "1.65" parses the same on
                    // any locale and, being under 1.7, counts as low.
                    double batteryVoltageMeasured = Double.Parse(batteryVoltage, System.Globalization.CultureInfo.InvariantCulture);

                    if (batteryVoltageMeasured < 1.7)
                        isLowBatteryVoltage = true;
                }
                catch (Exception newException)
                {
                    // Any parse failure, including a null or empty value, is logged here and
                    // leaves the result false.
                    Program.Log.Error(string.Format("Battery voltage not available in latest data array: {0}", newException.Message));
                }
            }
            else
            {
                Program.Log.Error("Battery voltage not available - no data arrays found");
            }

            return isLowBatteryVoltage;
        }

        public override bool verifyModel()
        {
            // This class does not override getDataLoggerStatus, so the status comes from the
            // base-class implementation.
            DataLoggerStatus dataLoggerStatus = getDataLoggerStatus();

            // A model check passes only when the status the logger reports names LC4.
            return (dataLoggerStatus.LoggerModel == JallaNix.Workspace.Models.DataLoggerModel.DataLoggerModels.LC4);
        }
    }
}
