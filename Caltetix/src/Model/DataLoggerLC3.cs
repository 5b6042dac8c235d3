/*
 * Drives a two-channel logger through DataLoggerMultiChannel's command helpers. It uploads
 * settings and per-sensor scaling, takes calibration readings, reads status, checks battery
 * voltage, and turns logger messages or data file records into DataArray objects through the
 * MultiChannelDataArrayFactory given to the base constructor. Most operations build a Protocol
 * command, pass it to sendMessageAndWait with a response tolerance and an expected response count,
 * then read its parsed response. uploadSettings feeds uploadSensorInformation, which
 * calibrateBaseReadings also reuses for polynomial sensors, and it records the date and time
 * formats it sends in currentDateFormat and currentTimeFormat. Calibration saves the logger state
 * first and restores it last, so the steps between run inside that pair.
 */
using System;
using System.Collections.Generic;
using JallaNix.Workspace.Models;
using JallaNix.Workspace.Conversions;
using JallaNix.Workspace.Configuration;
using Caltetix.Model.Array;

namespace Caltetix.Model
{

    public class DataLoggerLC3 : DataLoggerMultiChannel
    {

        /// <summary>
        /// Returned by getDataCollectionResponseTolerance. The command response tolerance is not
        /// overridden here and comes from the base class.
        /// </summary>
        private static int MAX_DATA_COLLECTION_INTERVAL_TOLERANCE = 10;
        /// <summary>
        /// Threshold for isBatteryVoltageLow: a parsed battery value strictly below this counts as
        /// low, so exactly 2.3 does not.
        /// </summary>
        private const double ALKALINE_MIDBAND_LOW_VOLTS = 2.3;
        private List<Sensor> currentSensorList = new List<Sensor>(2);


        public DataLoggerLC3(DataLoggerConfig config)
            : base(config, new MultiChannelDataArrayFactory())
        {
        }

        // For now, essentially an explicit implementation of the the base class method (presence of which in the base
        // class is an arbitrary choice).  Keep this method here even if all subclasses are to use it, so that it can
        // be easily over-ridden.
        public override List<string> calibrateBaseReadings(List<SensorConfig> sensorConfigList)
        {
            // Holds two strings for each channel array, the measurement followed by the sensor
            // temperature, so two channels give [reading0, temp0, reading1, temp1] and callers
            // must read it in pairs. If the logger sends no response the list stays empty, but the
            // sensors are still reprogrammed and the state restored.
            List<string> readings = new List<string>();

            // update data array format
            updateDataArrayFormat();

            // Save the current state (mode, etc.)
            saveCurrentStateWithLogging();

            // getZeroReadFormat returns 1 for this logger, and that value goes into the gage
            // factor slot of step 1 below.
            double zeroRead = getZeroReadFormat();

            // step 1: set sensor information
            foreach (SensorConfig sensor in sensorConfigList)
            {
                if (sensor.IsSensorEnabled)
                {
                    // Arguments follow the order used in step 3 (channel, enabled flag, sensor
                    // code, zero reading, gage factor, offset), so each enabled channel is set to
                    // zero reading 0, gage factor 1 and offset 0 before the read. Disabled sensors
                    // are left untouched.
                    Protocol.lc3.SetSensorInformationCmd sic = new Protocol.lc3.SetSensorInformationCmd(
                        sensor.ChannelNumber,
                        true,
                        SensorModel.getSensorCode(sensor.Model),
                        0,
                        zeroRead,
                        0);
                    // Waits for two responses with a fixed tolerance of 5 rather than the command
                    // response tolerance.
                    sendMessageAndWait(sic, 5, 2);
                }
            }

            // step 2: Collect data
            Protocol.ReadSingleArrayCmd cmd = new Protocol.ReadSingleArrayCmd();
            sendMessageAndWait(cmd, getCommandResponseTolerance());

            if (cmd.GetResponse() != null)
            {
                string message = cmd.GetResponse();
                List<Array.DataArray> arrayList = convertMessageToDataArrayForOutput(message);

                foreach (DataArray dataArray in arrayList)
                {
                    readings.Add(dataArray.Measurement);

                    // Add temperature because we will need it later
                    readings.Add(dataArray.getValueAt(Array.DataArray.getArrayIndexForSensorTemp()));
                }
            }

            // step 3: send back the set sensor information for the active sensors; a polynomial
            // sensor gets its coefficients back as uploadSensorInformation sends them
            foreach (SensorConfig sensor in sensorConfigList)
            {
                // Polynomial sensors go through uploadSensorInformation one at a time, which sends
                // their scaled coefficients again. Linear sensors are rebuilt here from the
                // adjusted gage factor instead.
                if (sensor.IsSensorEnabled && !sensor.IsLinear)
                    uploadSensorInformation(new List<SensorConfig> { sensor });
                else if (sensor.IsSensorEnabled)
                {
                    // The result is combined with ConversionFactor the same way
                    // uploadSensorInformation combines GageFactor with it.
                    double adjustedGageFactor = GetAdjustedGageFactor(sensor, true);

                    // A result of -999999 throws before anything is sent for this sensor. Zero
                    // means ConversionFactor is used alone; any other value is multiplied, so 2.5
                    // with a conversion factor of 4 gives 10.
                    if (adjustedGageFactor == -999999d)
                        throw new CaltetixConfigurationException("Output calculation method not set.");
                    else if (adjustedGageFactor == 0d)
                        adjustedGageFactor = sensor.ConversionFactor;
                    else
                        adjustedGageFactor *= sensor.ConversionFactor;

                    Protocol.lc3.SetSensorInformationCmd sic = new Protocol.lc3.SetSensorInformationCmd(
                        sensor.ChannelNumber,
                        true,
                        SensorModel.getSensorCode(sensor.Model),
                        sensor.ZeroReading,
                        adjustedGageFactor,
                        sensor.Offset);
                    sendMessageAndWait(sic, 5, 2);
                }
            }

            // Stops logging and puts the logger back on the configured scan interval. The state
            // saved at the start is then restored, after these settings.
            stopLogging();

            // Set the data logger back to scheduled mode
            setScanInterval(_configuration.IntervalLength);

            // Restore to the previous state (mode, etc.)
            restoreSavedStateWithLogging();

            return readings;
        }


        /// <summary>
        /// Parses a stored data file record into one two-channel array. It always uses the
        /// YYYYMMM_DD date and ZERO_x_FLAG time formats, whatever the logger's current formats are,
        /// then splits the array into one DataArray per channel, channel 0 first.
        /// </summary>
        public override List<Array.DataArray> convertDataFileRecordToDataArray(string message)
        {
            List<Array.DataArray> resultDataArray = new List<Caltetix.Model.Array.DataArray>(2);

            Array.DataArray2Channel mcdArray = (dataArrayFactory.createDataArrayFromDataFileRecord(message, JallaNix.Workspace.Conversions.DateFormat.Type.YYYYMMM_DD, JallaNix.Workspace.Conversions.TimeFormat.Type.ZERO_x_FLAG, getChannelCount())
                                                                        as Array.DataArray2Channel);
            int channel = 0;
            Array.DataArray da = null;


            // The loop bound is a literal 2, while the factory and extraction calls use
            // getChannelCount(). Both have to change together.
            for (channel = 0; channel < 2; channel++)
            {
                da = mcdArray.extractSingleChannelDataArray(channel, getChannelCount());
                resultDataArray.Add(da);
            }

            return resultDataArray;
        }


        public override List<Array.DataArray> convertMessageToDataArrayForOutput(string message)
        {
            List<Array.DataArray> resultDataArray = new List<Array.DataArray>(2);

            // Reads a live logger message using the logger's current date and time formats. Dates
            // are converted to CONVERTED_YYYY_MM_DD and the time format is kept unchanged. The
            // two-channel result is split per channel, which is the shape calibrateBaseReadings
            // walks through.
            Array.DataArray2Channel mcdArray = (dataArrayFactory.createDataArrayFromDataLoggerMessage(message,
                                                    getCurrentDateFormat(),
                                                    getCurrentTimeFormat(),
                                                    DateFormat.Type.CONVERTED_YYYY_MM_DD,
                                                    getCurrentTimeFormat(),
                                                    hasId(),
                                                    getSensors(),
                                                    getChannelCount()) as Array.DataArray2Channel);
            Array.DataArray da = null;

            for (int channel = 0; channel < getChannelCount(); channel++)
            {
                da = mcdArray.extractSingleChannelDataArray(channel, getChannelCount());
                resultDataArray.Add(da);
            }

            return resultDataArray;

        }

        public override Array.DataArray convertMessageToDataArrayForStorage(string message)
        {
            // Unlike the output path, storage keeps the combined array without splitting it, and
            // converts dates to JULIAN and times to CONVERTED_TIME.
            return dataArrayFactory.createDataArrayFromDataLoggerMessage(message,
                getCurrentDateFormat(),
                getCurrentTimeFormat(),
                JallaNix.Workspace.Conversions.DateFormat.Type.JULIAN,
                JallaNix.Workspace.Conversions.TimeFormat.Type.CONVERTED_TIME,
                hasId(),
                getSensors(),
                getChannelCount());
        }

        public override int getDataCollectionResponseTolerance()
        {
            return MAX_DATA_COLLECTION_INTERVAL_TOLERANCE;
        }

        public override int getChannelCount()
        {
            // Passed to every factory call and used as the bound of the output loop.
            return 2;
        }

        public override DataLoggerStatus getDataLoggerStatus()
        {
            // The status command is expected to answer with 6 responses, or 7 when SensorCount is
            // above 1. The count is handed to sendMessageAndWait.
            int numResponses = 6;
            DataLoggerStatus dataLoggerStatus = null;

            if (SensorCount > 1)
            {
                numResponses = 7;
            }

            Protocol.lc3.Response.GetDataLoggerStatusCmd cmd = new Protocol.lc3.Response.GetDataLoggerStatusCmd();
            sendMessageAndWait(cmd, getCommandResponseTolerance(), numResponses);

            if (cmd != null)
                Program.Log.Debug("Response (LC3): " + cmd.GetResponse());

            Protocol.lc3.Response.GetDataLoggerStatusResponse response = cmd.getParsedResponse();
            // The method returns null when no parsed response is available, so callers must handle
            // a missing status.
            if (response != null)
            {
                Protocol.Response.GetArrayPointersResponse pointersResponse = response.MemoryLocationsResponse;

                // Memory status and the output and user positions come from the pointer part of
                // the combined response. The remaining fields are copied across unchanged.
                dataLoggerStatus = new DataLoggerStatus(pointersResponse.MemoryStatus, pointersResponse.OutputPosition, pointersResponse.UserPosition);
                dataLoggerStatus.LoggerModel = response.LoggerModel;
                dataLoggerStatus.LoggingStartTime = response.LoggerStartTime;
                dataLoggerStatus.LoggingStopTime = response.LoggerStopTime;
                dataLoggerStatus.IsLoggingEnabled = response.IsLoggingEnabled;
                dataLoggerStatus.AreLogIntervalsEnabled = response.AreLogIntervalsEnabled;
                dataLoggerStatus.IsMonitoringEnabled = response.IsMonitoringEnabled;
                dataLoggerStatus.ScanInterval = response.ScanInterval;
            }

            return dataLoggerStatus;
        }

        public override double getZeroReadFormat()
        {
            return 1d;
        }

        public override bool isBatteryVoltageLow()
        {
            bool isLowBatteryVoltage = false;

            // Uses the most recent data array rather than querying the logger. With no array, or
            // with a value that fails to parse, the method logs an error and reports false.
            Array.DataArray dataArray = getLatestDataArray();
            if (dataArray != null)
            {
                string batteryVoltage = dataArray.getValueAt(Array.DataArray.getArrayIndexForBatteryVoltage());

                if (Program.Log.IsDebugEnabled) { Program.Log.Debug("Battery voltage measured as: " + batteryVoltage); }

                try
                {
                    // Invariant culture keeps '.' as the decimal separator whatever the machine
                    // locale. For example, "2.25" parses to 2.25, which is below 2.3 and counts as
                    // low.
                    double batteryVoltageMeasured = Double.Parse(batteryVoltage, System.Globalization.CultureInfo.InvariantCulture);

                    if (batteryVoltageMeasured < ALKALINE_MIDBAND_LOW_VOLTS)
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

        public override void uploadSettings()
        {
            int responseInterval = getCommandResponseTolerance();

            // The baud rate is changed first, but only when the logger's direct rate differs from
            // the configured one. If the change fails, the saved state is restored and no other
            // setting is sent.
            if (DirectBaudRate != _configuration.ConnDirectBaudRate)
            {
                // Attempt to change the baud rate.  If that fails, bail out
                if (!ChangeBaudRate())
                {
                    restoreSavedStateWithLogging();
                    return;
                }
            }

            // set array number to show
            Protocol.SetArrayNumberDisplayCmd setArrayNumberDisplayCmd = new Protocol.SetArrayNumberDisplayCmd();
            sendMessageAndWait(setArrayNumberDisplayCmd, responseInterval);


            // Single-interval mode turns logarithmic intervals off and sets one scan interval.
            // Otherwise logarithmic intervals are turned on and the configured interval list is
            // sent.
            if (_configuration.IsSingleIntervalEnabled)
            {
                Protocol.SetLogarithmicIntervalsDisableCmd logarithmicIntervalsDisableCmd = new Protocol.SetLogarithmicIntervalsDisableCmd();
                sendMessageAndWait(logarithmicIntervalsDisableCmd, responseInterval);
                setScanInterval(_configuration.IntervalLength);
            }
            else
            {
                Protocol.SetLogarithmicIntervalsEnableCmd logarithmicIntervalsEnableCmd = new Protocol.SetLogarithmicIntervalsEnableCmd();
                sendMessageAndWait(logarithmicIntervalsEnableCmd, responseInterval);
                setLogarithmicScanIntervals(_configuration.LogarithmicIntervals);
            }

            // set data logger id
            Protocol.SetDataLoggerIdCmd setDataLoggerIdCmd = new Protocol.SetDataLoggerIdCmd();
            setDataLoggerIdCmd.DataLoggerID = _configuration.Id;
            sendMessageAndWait(setDataLoggerIdCmd, responseInterval);

            // set logger memory wrap format
            Protocol.SetMemoryWrapFormatCmd setMemoryWrapFormatCmd = new Protocol.SetMemoryWrapFormatCmd(_configuration.IsMemoryWrappingEnabled);
            sendMessageAndWait(setMemoryWrapFormatCmd, responseInterval);

            System.Threading.Thread.Sleep(1);

            // setup each sensor
            uploadSensorInformation(_configuration.getSensorList());

            System.Threading.Thread.Sleep(1);

            //set date format
            Protocol.SetDateFormatCmd setDateFormatCmd = new Protocol.SetDateFormatCmd();
            setDateFormatCmd.DateFormatType = _configuration.DateFormatType;
            sendMessageAndWait(setDateFormatCmd, responseInterval);

            currentDateFormat = _configuration.DateFormatType;

            //set time format
            Protocol.SetTimeFormatCmd setTimeFormatCmd = new Protocol.SetTimeFormatCmd();
            setTimeFormatCmd.TimeFormatType = _configuration.TimeFormatType;
            sendMessageAndWait(setTimeFormatCmd, responseInterval);

            currentTimeFormat = _configuration.TimeFormatType;

            // set network address if necessary
            if (_configuration.IsNetworkAddressEnabled && (_configuration.ConnType == JallaNix.Workspace.Configuration.ConnectionType.SERIAL))
            {
                Protocol.NetworkEnableCmd cmd1 = new Protocol.NetworkEnableCmd();
                sendMessageAndWait(cmd1, responseInterval);
                _configuration.IsNetworkAddressEnabledSet = true;
                conn.setNetworkEnabled(true);

                // Save the config to record we have enabled network addressing - since we connected with the '&' character.
                // If we don't save the configuration now, we won't be able to connect in the future.
                try
                {
                    _configuration.save();
                }
                catch (JallaNix.Workspace.Configuration.CaltetixConfigurationException e)
                {
                    Program.Log.Error("Configuration save failed during upload of settings", e);
                }

                // Sent whether or not the save above succeeded, since save failures are only
                // logged.
                Protocol.SetNetworkAddressCmd cmd2 = new Protocol.SetNetworkAddressCmd();
                cmd2.setNetworkAddress(_configuration.ConnNetworkAddress);
                sendMessageAndWait(cmd2, responseInterval);
            }
            else
            {
                Protocol.NetworkDisableCmd cmd3 = new Protocol.NetworkDisableCmd();
                sendMessageAndWait(cmd3, responseInterval);
                _configuration.IsNetworkAddressEnabledSet = true;
                conn.setNetworkEnabled(false);

                try
                {
                    _configuration.save();
                }
                catch (JallaNix.Workspace.Configuration.CaltetixConfigurationException e)
                {
                    Program.Log.Error("Configuration save failed during upload of settings", e);
                }
            }


            // set logging start time if necessary
            if (_configuration.IsStartTimeEnabled)
            {
                Protocol.StartLoggingTimeCmd cmd1 = new Protocol.StartLoggingTimeCmd(_configuration.StartTime);
                // An invalid start time is skipped without a log entry. A valid one is followed by
                // two ConnectCmd messages, and savedState.IsLoggingEnabled is cleared so the saved
                // state no longer records logging as enabled.
                if (cmd1.validateTimeEntry())
                {
                    sendMessageAndWait(cmd1, responseInterval);
                    sendMessageAndWait(new Protocol.ConnectCmd(), responseInterval);
                    sendMessageAndWait(new Protocol.ConnectCmd(), responseInterval);
                    savedState.IsLoggingEnabled = false;
                }
            }

            // set logging stop time if necessary
            if (_configuration.IsStopTimeEnabled)
            {
                Protocol.StopLoggingTimeCmd cmd1 = new Protocol.StopLoggingTimeCmd(_configuration.StopTime);
                // An invalid stop time is skipped without any log entry.
                if (cmd1.validateTimeEntry())
                    sendMessageAndWait(cmd1, responseInterval);
            }

        }

        // sensorList is the list of sensors that Vibe will upload to the LC-3.
        public bool uploadSensorInformation(List<SensorConfig> sensorList)
        {
            // Nothing sets status to false; a false result comes only from the early return on
            // NotSupportedException.
            bool status = true;

            // Combined with every non-null sensor's flag, disabled sensors included. For example,
            // flags true and false give false, and the synchronize loop then writes false to both
            // sensors.
            bool firstTempInFahrenheit = true;

            int sModel = 0;
            int channel = 0;
            int responseInterval = getCommandResponseTolerance();

            foreach (SensorConfig sensor in sensorList)
            {
                if (sensor != null)
                {
                    channel = sensor.ChannelNumber;

                    Program.Log.Debug("Upload settings - set sensor " + channel + " information");

                    Protocol.lc3.SetSensorInformationCmd cmd2 = null;
                    // Disabled sensors send nothing, but they still take part in the Fahrenheit
                    // flag and the pause below.
                    if (sensor.IsSensorEnabled)
                    {
                        sModel = SensorModel.getSensorCode(sensor.Model);

                        double multiplier = sensor.ConversionFactor;

                        try
                        {
                            if (sensor.IsLinear)
                            {
                                // ConversionFactor scales GageFactor, and a GageFactor of 0 means
                                // the conversion factor is used alone. For example, GageFactor 0.5
                                // with ConversionFactor 2 gives 1.0, while GageFactor 0 with
                                // ConversionFactor 2 gives 2.
                                double gageFactor = sensor.GageFactor;
                                if (gageFactor == 0.0)
                                {
                                    gageFactor = multiplier;
                                }
                                else
                                {
                                    gageFactor = multiplier * gageFactor;
                                }

                                // With CALC_USE_RAW_RESPONSE the zero reading is sent as 0 instead
                                // of the configured value.
                                double zeroReading = sensor.OutputCalcType == OutputCalculation.Type.CALC_USE_RAW_RESPONSE
                                                      ? 0
                                                      : sensor.ZeroReading;

                                cmd2 = new Protocol.lc3.SetSensorInformationCmd(
                                        channel,
                                        true,
                                        sModel,
                                        zeroReading,
                                        gageFactor,
                                        sensor.Offset);
                            }
                            else
                            {
                                // Polynomial sensors pass false as the second argument, where
                                // linear sensors pass true. They fill the zero, gage factor and
                                // offset slots with coefficients A, B and C, each multiplied by
                                // the conversion factor.
                                cmd2 = new Protocol.lc3.SetSensorInformationCmd(
                                        channel,
                                        false,
                                        sModel,
                                        (sensor.PolynomialCoefficientA * multiplier),
                                        (sensor.PolynomialCoefficientB * multiplier),
                                        (sensor.PolynomialCoefficientC * multiplier));
                            }
                        }
                        catch (System.NotSupportedException e)
                        {
                            // Stops at the first sensor that cannot be set up. Later sensors are
                            // not sent and the Fahrenheit synchronisation below is skipped.
                            Program.Log.Debug("Bad sensor setup! " + e.Message);
                            return false;
                        }

                        // Sensor codes 810 and 821 are sent with sendMessageAndWaitForEnter; every
                        // other code waits for two responses.
                        if (sModel == 810 || sModel == 821)
                            sendMessageAndWaitForEnter(cmd2, responseInterval);

                        else
                            sendMessageAndWait(cmd2, responseInterval, 2);

                    }
                    // take on true iff ALL the temp sensors take on true bDisplayInF
                    // only allow 1 temp sensor config - multiple sensors would only mean averaging in any case
                    firstTempInFahrenheit = firstTempInFahrenheit && sensor.IsConvertTempToF;
                    BelveLio.utils.Utils.Sleep(50);
                }
            }


            // Synchronize
            foreach (SensorConfig sensor in sensorList)
            {
                if (sensor != null)
                {
                    sensor.IsConvertTempToF = firstTempInFahrenheit;
                }
            }

            sensor = null;
            return status;
        }

        public override bool verifyModel()
        {
            // Checks channel 0, or channel 1 when channel 0 is reported disabled; there is no
            // further fallback.
            int testChannelNumber = 0; //looking at channel 0 from the logger.	
            SensorType testSensorType = SensorType.Unknown;


            Protocol.lc3.Response.GetSensorInformationCmd cmd = new Protocol.lc3.Response.GetSensorInformationCmd();
            sendMessageAndWait(cmd, getCommandResponseTolerance(), 2);
            Protocol.Response.GetSensorInformationCmdResponse response = cmd.getParsedResponse();
            if (response != null)
            {
                if (!response.isSensorEnabled(testChannelNumber))
                    testChannelNumber++;

                int gageCode = response.getGageType(testChannelNumber);
                testSensorType = SensorModel.GetTypeFromCode(gageCode);

                // The model is accepted when the checked channel's gage code maps to an ES, MSI or
                // VW sensor type. A missing response gives false.
                return (testSensorType == SensorType.ES || testSensorType == SensorType.MSI || testSensorType == SensorType.VW);
            }

            return false;
        }



    }
}
