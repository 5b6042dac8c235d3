/*
 * Drives a sixteen-channel logger through DataLoggerMultiChannel. It supplies the channel count, a
 * data collection tolerance, and the conversions from logger messages and data file records into
 * DataArray objects built by the MultiChannelDataArrayFactory. The record and output conversions
 * build one DataArray16Channel and split it into sixteen single-channel arrays, channel 0 first,
 * while the storage conversion keeps the combined array. Model verification reads the logger
 * status and compares the model it reports.
 */
using System.Collections.Generic;

namespace Caltetix.Model
{

    public class DataLoggerLCx16 : DataLoggerMultiChannel
    {

        private static int MAX_DATA_COLLECTION_INTERVAL_TOLERANCE = 16;

        public DataLoggerLCx16(JallaNix.Workspace.Configuration.DataLoggerConfig config)
            : base(config, new Array.MultiChannelDataArrayFactory())
        {
        }

        /// <param name="message">Format from logger:
        /// [Array#][DateTime][Battery][ 16 Channels's (Freq,Temp,Reading),Format:    dddd ddd.ddd ddddd][Logger Temp][Vibe Check Sum
        ///	               </param>
        public override List<Array.DataArray> convertDataFileRecordToDataArray(string message)
        {
            List<Array.DataArray> resultDataArray = new List<Array.DataArray>(16);

            // Data file records are always parsed with the YYYYMMM_DD date and ZERO_x_FLAG time
            // formats, not the logger's current ones.
            Array.DataArray16Channel mcdArray = (dataArrayFactory.createDataArrayFromDataFileRecord(message, JallaNix.Workspace.Conversions.DateFormat.Type.YYYYMMM_DD, JallaNix.Workspace.Conversions.TimeFormat.Type.ZERO_x_FLAG, getChannelCount())
                                                                        as Array.DataArray16Channel);
            int channel = 0;
            Array.DataArray da = null;


            // The literal 16 here and in the output loop must match getChannelCount(), which is
            // also passed to the factory and to each extraction.
            for (channel = 0; channel < 16; channel++)
            {
                da = mcdArray.extractSingleChannelDataArray(channel, getChannelCount());
                resultDataArray.Add(da);
            }

            return resultDataArray;
        }

        public override Array.DataArray convertMessageToDataArrayForStorage(string message)
        {
            // Storage converts dates to JULIAN and times to CONVERTED_TIME, and returns the array
            // without splitting it.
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
            List<Array.DataArray> resultDataArray = new List<Array.DataArray>(16);

            // Output takes the logger's current date and time formats as input, converts dates to
            // CONVERTED_YYYY_MM_DD and leaves the time format unchanged.
            Array.DataArray16Channel mcdArray = (dataArrayFactory.createDataArrayFromDataLoggerMessage(message,
                                                    getCurrentDateFormat(),
                                                    getCurrentTimeFormat(),
                                                    JallaNix.Workspace.Conversions.DateFormat.Type.CONVERTED_YYYY_MM_DD,
                                                    getCurrentTimeFormat(),
                                                    hasId(),
                                                    getSensors(),
                                                    getChannelCount()) as Array.DataArray16Channel);

            Array.DataArray da = null;

            for (int channel = 0; channel < 16; channel++)
            {
                da = mcdArray.extractSingleChannelDataArray(channel, getChannelCount());
                resultDataArray.Add(da);
            }

            return resultDataArray;
        }

        public override int getChannelCount()
        {
            return 16;
        }

        public override int getDataCollectionResponseTolerance()
        {
            return MAX_DATA_COLLECTION_INTERVAL_TOLERANCE;
        }

        public override bool isBatteryVoltageLow()
        {
            // Always reports the battery as not low; no voltage is read.
            bool isLowBatteryVoltage = false;

            return isLowBatteryVoltage;
        }

        public override bool verifyModel()
        {
            // Costs one full status query, and passes only when the reported model is LC16.
            DataLoggerStatus dataLoggerStatus = getDataLoggerStatus();

            return (dataLoggerStatus.LoggerModel == JallaNix.Workspace.Models.DataLoggerModel.DataLoggerModels.LC16);
        }
    }
}
