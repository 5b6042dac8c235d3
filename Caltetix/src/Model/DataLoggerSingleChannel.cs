/*
 * Drives a single-channel logger through its command protocol. Each exchange sends a command
 * object with sendMessageAndWait and then reads getParsedResponse from that same object.
 * uploadSettings sends the whole configuration as a fixed sequence of commands. Other methods read
 * status and arrays back and turn logger replies and data file records into DataArray objects,
 * using the single-channel factory handed to the base class. The two calibration methods save the
 * logger state, switch to linear conversion with a test gage factor and log briefly to capture one
 * reading; they then reapply the stored conversion with uploadConversionSettings and restore the
 * saved state and configured scan interval.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

using JallaNix.Workspace;
using JallaNix.Workspace.Conversions;
using JallaNix.Workspace.Configuration;
using JallaNix.Workspace.Models;

using Caltetix.Protocol;
using Caltetix.Protocol.Response;
using Caltetix.Model.Array;
using lc2 = Caltetix.Protocol.lc2;

namespace Caltetix.Model
{
    public abstract class DataLoggerSingleChannel : DataLogger
    {
        /// <summary>
        /// This is the base part of getCommandResponseTolerance; the connection's delay factor is
        /// added to it.
        /// </summary>
        private static int MAX_RESPONSE_INTERVAL_TOLERANCE = 5;
        
        /// <summary>
        /// Passes a SingleChannelDataArrayFactory to the base class, so that is the
        /// dataArrayFactory used by every conversion in this class.
        /// </summary>
        public DataLoggerSingleChannel(DataLoggerConfig configuration) : base(configuration, new SingleChannelDataArrayFactory()) { }
        
        public override List<string> calibrateBaseReadings(List<SensorConfig> sensorConfigList)
        {
            List<string> results = new List<string>();
            // With no sensors, nothing is sent to the logger and a fixed pair is returned: reading
            // "0.00" and temperature "---".
            if (sensorConfigList == null || sensorConfigList.Count == 0)
            {
                results.Add("0.00");
                results.Add("---");
                return results;
            }
            // This is 1 or -1 depending on firmware (see getZeroReadFormat). It is sent below as
            // the gage factor, with the zero reading and offset both 0.
            double zeroReadFormat = this.getZeroReadFormat();
            string measurement = null; 
            updateDataArrayFormat();
            DataLoggerState state = this.saveCurrentStateWithLogging().Clone();    // save current state for restoring

            //setup for calibration
            System.Threading.Thread.Sleep(500);
            // The scan interval is set before the conversion and sensor commands are sent, with
            // 500 ms pauses between the steps.
            setScanInterval(10000);
            System.Threading.Thread.Sleep(500);
            SetConversionToLinearCmd linearCmd = new SetConversionToLinearCmd();
            sendMessageAndWait(linearCmd, getCommandResponseTolerance());
            lc2.SetSensorInformationCmd setInfoCmd = new Caltetix.Protocol.lc2.SetSensorInformationCmd(
                JallaNix.Workspace.Models.SensorModel.getSensorCode(sensorConfigList[0].Model), 0, zeroReadFormat, 0);
            sendMessageAndWait(setInfoCmd, 10);
            System.Threading.Thread.Sleep(500);

            DoStartLogging();
            System.Threading.Thread.Sleep(500);
            // The array is read 500 ms after logging starts. Logging is stopped and the stored
            // conversion restored whether or not an array has arrived.
            DataArray dataArray = getLatestDataArray();
            DoStopLogging();
            uploadConversionSettings();     //restore to stored conversion
            // If no array arrived, the list comes back empty instead of holding placeholders.
            // Callers can tell the two outcomes apart by Count: 0 versus 2.
            if (dataArray != null)
            {
                measurement = dataArray.Measurement;
                results.Add(measurement);
                // The second entry is the sensor temperature, read from the array's
                // sensor-temperature slot.
                results.Add(dataArray.getValueAt(DataArray.getArrayIndexForSensorTemp()));
            }
            // The clone taken before calibration is put back into savedState just before
            // restoreSavedStateWithLogging. The configured scan interval is reapplied last.
            savedState = state;
            restoreSavedStateWithLogging();
            setScanInterval(_configuration.IntervalLength);
            return results;
        }

        /// <summary>
        /// Takes one reading with linear conversion and a gage factor of -1, then restores the
        /// stored conversion and state. It returns "0.0" when no array could be read, and null if
        /// the pointer reply could not be parsed.
        /// </summary>
        public override string calibrateBaseReading(SensorConfig sensorConfig)
        {
            string measurement = null;
            updateDataArrayFormat();
            DataLoggerState state = this.saveCurrentStateWithLogging().Clone();    // save current state for restoring
            
            // Unlike calibrateBaseReadings, the scan interval here is 3600. Logging is stopped
            // first if it was running, so the test sensor information is sent while logging is
            // off.
            setScanInterval(3600);
            if (isLoggingEnabled()) stopLogging();

            //Clear the sensor configurations in the data logger
            SetConversionToLinearCmd linearCmd = new SetConversionToLinearCmd();
            sendMessageAndWait(linearCmd, getCommandResponseTolerance());
            lc2.SetSensorInformationCmd setInfoCmd = new Caltetix.Protocol.lc2.SetSensorInformationCmd(
                JallaNix.Workspace.Models.SensorModel.getSensorCode(sensorConfig.Model), 0, -1, 0);

            sendMessageAndWait(setInfoCmd, 10);

            // Logging is restarted so that an array is stored under the test settings; that array
            // is then found through the array pointers.
            startLogging();
            GetArrayPointersCmd getPointersCmd = new GetArrayPointersCmd();
            sendMessageAndWait(getPointersCmd, getCommandResponseTolerance());
            if (getPointersCmd != null)
            {
                Program.Log.Debug("Response: " + getPointersCmd.GetResponse());
            }
            else Program.Log.Debug("No response to getPointersCmd...");
            GetArrayPointersResponse pointersResponse = getPointersCmd.getParsedResponse();
            // Without a parsed pointer reply, the same cleanup as the normal path runs before
            // returning null: stop logging, reapply the conversion, restore the scan interval and
            // saved state.
            if (pointersResponse == null)
            {
                stopLogging();
                uploadConversionSettings();
                savedState = state;
                setScanInterval(_configuration.IntervalLength);
                this.restoreSavedStateWithLogging();
                return null;
            }
            int memoryStatus = pointersResponse.MemoryStatus;
            int outputPos = pointersResponse.OutputPosition;
            Program.Log.Debug("Output position: " + outputPos);
            // The array just before the output position is fetched. For example, an output
            // position of 120 sets the pointer to 119.
            int lastArray = outputPos - 1;
            SetArrayPointerCmd setPtrCmd = new SetArrayPointerCmd(lastArray);
            Program.Log.Debug("Sending set pointer command " + setPtrCmd.toString());
            sendMessageAndWait(setPtrCmd, getCommandResponseTolerance());
            DataArray dataArray = null;
            GetSingleArrayCmd getSingleArrayCmd = new GetSingleArrayCmd();
            sendMessageAndWait(getSingleArrayCmd, 15);
            List<Sensor> sensorList = new List<Sensor>();
            sensorList.Add(getCurrentSensor());
            if (getSingleArrayCmd.getParsedResponse() != null)
            {
                string message = (getSingleArrayCmd.getParsedResponse()).DataArray;
                // This factory overload takes no target date and time formats, unlike the storage
                // and output conversions below.
                dataArray = dataArrayFactory.createDataArrayFromDataLoggerMessage(message, getCurrentDateFormat(), getCurrentTimeFormat(), hasId(), sensorList, 1);
            }
            stopLogging();
            uploadConversionSettings();
            savedState = state;
            // A missing array produces the "0.0" result below, so null is returned only on the
            // pointer failure above.
            measurement = (dataArray != null) ? dataArray.Measurement : null;
            setScanInterval(_configuration.IntervalLength);
            this.restoreSavedStateWithLogging();
            return measurement == null ? "0.0" : measurement;
        }

        public override int collectData(string message)
        {
            int result = 0;
            Program.Log.Debug(string.Format("In \"collectData\" with message: {0}", message));
            try
            {
                // A reply containing a comma is handled as a data array and returns 0. Any other
                // reply is parsed as the user position and returns 1. Any exception, including a
                // failed parse, gives -1.
                if (message.Contains(",")) //then this is a data array?
                {
                    DataArray dataArray = convertMessageToDataArrayForStorage(message);
                    if (dataArray == null) Program.Log.Debug("dataArray is null in SingleChannelDataLogger.collectData");
                    // Records this array's date and time, joined by a space, as the last
                    // downloaded point, then writes the array text to the data file.
                    lastArrayDateDownloaded = string.Format("{0} {1}",
                        dataArray.getValueAt(DataArray.getArrayIndexForDate()),
                        dataArray.getValueAt(DataArray.getArrayIndexForTime()));
                    this.writeData(dataArray.toString());
                }
                else //then it is just a number, indicating the user position in the data logger?
                {
                    result = 1;
                    lastArrayNumber = parseUserPosition(message);
                    // The last downloaded date is saved only on the user-position reply, not after
                    // each array.
                    saveLastDateDownloaded();
                }
            }
            catch (Exception e)
            {
                Program.Log.Error(string.Format("{0}: ERROR in SingleChannelDataLogger.collectData: RESULT = {1}, DATA = {2}", e.Message, result, message));
                result = -1;
            }
            return result;
        }

        public override List<DataArray> convertDataFileRecordToDataArray(string message)
        {
            // A single-channel record gives one array, so the list holds exactly one entry.
            // Records are read with YYYYsMMsDD dates and HsMsS times.
            List<DataArray> dataArrayList = new List<DataArray>(1);
            DataArray dataArray = dataArrayFactory.createDataArrayFromDataFileRecord(message, DateFormat.Type.YYYYsMMsDD, TimeFormat.Type.HsMsS, 1);
            dataArrayList.Add(dataArray);
            return dataArrayList;
        }

        /// <summary>
        /// converts the data file into display format: #/mm/dd or mm/dd/# sorted into correct positions
        /// ignores time format.
        /// </summary>
        public override string convertDataFileRecordForExport(string message, DateFormat.Type dft, TimeFormat.Type tft)
        {
            // Only YYYYsMMsDD is swapped, to MMsDDsYYYY; every other date format passes through
            // unchanged.
            if (dft == DateFormat.Type.YYYYsMMsDD)
            {
                dft = DateFormat.Type.MMsDDsYYYY;
            }
            // Fields are joined with the separator from GetSeparatorChar.
            DataArray converted = dataArrayFactory.createDataArrayFromDataFileRecord(message, dft, tft, 1, GetSeparatorChar());
            return converted.toString();
        }

        /// <summary>
        /// convert replies from data logger requests.
        /// </summary>
        public override DataArray convertMessageToDataArrayForStorage(string message)
        {
            List<Sensor> sensorList = new List<Sensor>(1);
            sensorList.Add(getCurrentSensor());
            // Storage always uses the julian year and day (yyyyDDD) that data file records are
            // read with, and H:M:S, whatever the logger's current formats are, so data files have
            // one fixed layout.
            DataArray dataArray = dataArrayFactory.createDataArrayFromDataLoggerMessage(message, getCurrentDateFormat(), getCurrentTimeFormat(), DateFormat.Type.JULIAN, TimeFormat.Type.HsMsS, hasId(), sensorList, 1);
            return dataArray;
        }

        /// <summary>
        /// convert replies from data logger requests.
        /// </summary>
        public override List<DataArray> convertMessageToDataArrayForOutput(string message)
        {
            List<Sensor> sensorList = new List<Sensor>(1);
            sensorList.Add(getCurrentSensor());
            List<DataArray> dataArrayList = new List<DataArray>(1);
            // Unlike storage, output keeps the logger's current time format, and only the date is
            // converted, to DEFAULT.
            DataArray dataArray = dataArrayFactory.createDataArrayFromDataLoggerMessage(message, getCurrentDateFormat(), getCurrentTimeFormat(),
                DateFormat.Type.DEFAULT, getCurrentTimeFormat(), hasId(), sensorList, 1);
            dataArrayList.Add(dataArray);
            return dataArrayList;
        }

        public override int getChannelCount()
        {
            return 1;
        }

        public override int getCommandResponseTolerance()
        {
            // For example, a delay factor of 3 gives 8; with no connection the result is 5.
            return MAX_RESPONSE_INTERVAL_TOLERANCE + ((conn != null) ? conn.getResponseDelayFactor() : 0);
        }

        public override Sensor getCurrentSensor()
        {
            SensorConfig sensorConfig = null;
            // Builds a new Sensor from the first configured sensor on every call and keeps it in
            // the inherited sensor field. When the list is empty or its first entry is null, the
            // field is returned unchanged, which may be null or a sensor from an earlier call.
            if (_configuration.getSensorList() != null && _configuration.getSensorList().Count != 0)
            {
                sensorConfig = _configuration.getSensorList()[0];
                if (sensorConfig != null)
                {
                    sensor = new Sensor(sensorConfig);
                }
            }
            return sensor;
        }


        /// <summary>
        /// getDataLoggerStatus: Use GetDataLoggerStatusCmd to get the status information about the data logger.
        /// </summary>
        /// <returns>DataLoggerStatus</returns>
		public override DataLoggerStatus getDataLoggerStatus()
        {
            DataLoggerStatus status = null;
            lc2.Response.GetDataLoggerStatusResponse statusResponse = null;
            try
            {
                lc2.GetDataLoggerStatusCmd getDataLoggerStatusCmd = new lc2.GetDataLoggerStatusCmd();
                // The status request waits two units longer than the usual tolerance. Any
                // exception is logged and null is returned.
                sendMessageAndWait(getDataLoggerStatusCmd, getCommandResponseTolerance() + 2, 6);
                statusResponse = getDataLoggerStatusCmd.getParsedResponse();
            }
            catch (Exception e)
            {
                Program.Log.Error(string.Format("{0}, Problem with: \"GetDataLoggerStatusCmd\"", e.Message));
                return status;
            }

            // Only the three pointer values, the logging, monitoring and log-interval flags and
            // the scan interval are filled in. LogIntervals, the start and stop times and the
            // logger model keep their defaults.
            if (statusResponse != null)
            {
                Caltetix.Protocol.Response.GetArrayPointersResponse mlr = statusResponse.MemoryLocationsResponse;
                status = new DataLoggerStatus(mlr.MemoryStatus, mlr.OutputPosition, mlr.UserPosition);
                status.AreLogIntervalsEnabled = statusResponse.AreLogIntervalsEnabled;
                status.IsLoggingEnabled = statusResponse.IsLoggingEnabled;
                status.IsMonitoringEnabled = statusResponse.IsMonitoringEnabled;
                status.ScanInterval = statusResponse.ScanInterval;
            }
            return status;
        }


        /// <summary>
        /// getHeaders
        /// </summary>
        /// <returns></returns>
        public override string getHeaders(DateFormat.Type dft, TimeFormat.Type tft)
        {
            return getHeaders(dft, tft, DataArray.HDR_SEPARATOR);
        }


        /// <summary>
        /// getHeaders
        /// </summary>
        /// <returns></returns>
        public override string getHeaders(DateFormat.Type dft, TimeFormat.Type tft, string separator)
        {
            string idStr = "";
            StringBuilder buffer = new StringBuilder();
            buffer.Append(DataArray.HDR_LoggerName).Append(separator); 
            buffer.Append(dataArrayFactory.getDateHeaders(dft, separator));
            //If not using the XLS date format, we need to include the time format.
            if (dft != JallaNix.Workspace.Conversions.DateFormat.Type.XLS)
            {
                buffer.Append(dataArrayFactory.getTimeHeaders(tft, separator));
            }

            // The first sensor's name is appended in parentheses to the reading and
            // external-temperature headers; for example, a sensor named S1 adds " (S1)". Without
            // sensors those headers carry no name.
            if (_configuration.SensorList != null && _configuration.SensorList.Count != 0)
            {
                idStr = string.Format(" ({0})", _configuration.SensorList[0].Name);
            }
            // The array number header comes last and has no separator after it, so the header line
            // ends without a trailing separator.
            buffer.Append(DataArray.HDR_VOLTAGE).Append(separator)
                    .Append(DataArray.HDR_INTERNAL_TEMP).Append(separator)
                    .Append((DataArray.HDR_READING + idStr)).Append(separator)
                    .Append((DataArray.HDR_EXTERNAL_TEMP + idStr)).Append(separator).Append(DataArray.HDR_ARRAY_NUMBER);
            return buffer.ToString();
        }

        /// <summary>
        /// Returns 1 for firmware 5.2 and later, so 6.1 gives 1 and 5.1 gives -1.
        /// </summary>
        public override double getZeroReadFormat()
        {
            int majorVersion = this.currentFirmwareVersion.MajorRevision;
            int minorVersion = this.currentFirmwareVersion.MinorRevision;
            if (majorVersion > 5 || (majorVersion == 5 && minorVersion >= 2))
            {
                return 1;
            }
            return -1;
        }

        public override bool isConversionToFahrenheitEnabled()
        {
            Sensor sensor = getCurrentSensor();
            // Returns false when there is no current sensor.
            if(sensor != null && sensor.IsConversionToFahrenheitEnabled) return true;
            else return false;
        }
        public override bool isMultichannel()
        {
            return false;
        }
        

        public void SetTotalReadings()
        {
            // The total-readings type comes from the configuration, and the wait is twice the
            // normal tolerance.
            SetReadingsTotalCmd totalCmd = new SetReadingsTotalCmd();
            totalCmd.setTotalReadings(this._configuration.TotalReadingsType);
            this.sendMessageAndWait(totalCmd, getCommandResponseTolerance()*2);
            GetReadingsTotalResponse totalResp = totalCmd.getParsedResponse();
        }

        protected void uploadConversionSettings()
        {
            // Does nothing when there is no current sensor. getCurrentSensor is called again to
            // get the configuration, which builds another Sensor from the first configured sensor.
            if (getCurrentSensor() != null)
            {
                SensorConfig currentSensorConfig = getCurrentSensor().Configuration;
                lc2.SetSensorInformationCmd setInfoCmd = null;
                double convFactor = currentSensorConfig.ConversionFactor;
                if (currentSensorConfig.IsLinear)  //linear - usually a sensor other than vw
                {
                    double adjustedGF = GetAdjustedGageFactor(currentSensorConfig, true);
                    // A value of -999999 from GetAdjustedGageFactor stops the upload with a
                    // configuration exception.
                    if (adjustedGF == -999999)
                        throw new CaltetixConfigurationException("Output calculation method not set.");

                    // The conversion factor multiplies the adjusted gage factor, or replaces it
                    // when that factor is 0. For example, adjusted 0.5 with factor 2 sends 1.0;
                    // adjusted 0 with factor 2 sends 2.
                    if (adjustedGF == 0) adjustedGF = convFactor;
                    else adjustedGF *= convFactor;
                    SetConversionToLinearCmd linearCmd = new SetConversionToLinearCmd();
                    sendMessageAndWait(linearCmd, getCommandResponseTolerance()); 
                    // A 50 ms pause separates the switch to linear conversion from the sensor
                    // information command.
                    System.Threading.Thread.Sleep(50);
                                         
                    //lc2 changes offset to 0 but the config offset is used.
                    double zeroReading = (currentSensorConfig.OutputCalcType ==  OutputCalculation.Type.LINEAR_MINUS_ZERO_MINUS_OFFSET) ? 0 : currentSensorConfig.ZeroReading;
                    // The zero reading sent is 0 for LINEAR_MINUS_ZERO_MINUS_OFFSET and the
                    // configured zero reading otherwise.
                    setInfoCmd = new Caltetix.Protocol.lc2.SetSensorInformationCmd(SensorModel.getSensorCode(currentSensorConfig.Model), zeroReading, adjustedGF, currentSensorConfig.Offset);
                    sendMessageAndWait(setInfoCmd, getCommandResponseTolerance());
                }
                else 
                {
                    // Each coefficient is multiplied by the conversion factor, then by 1,000,000
                    // for A, 1,000 for B and 1 for C. For example, A = 0.000002 with factor 1
                    // sends 2.
                    SetConversionToPolynomialCmd polynomialCmd = new SetConversionToPolynomialCmd();
                    sendMessageAndWait(polynomialCmd, getCommandResponseTolerance()); 
                    setInfoCmd = new Caltetix.Protocol.lc2.SetSensorInformationCmd(SensorModel.getSensorCode(currentSensorConfig.Model), 
                        currentSensorConfig.PolynomialCoefficientA * convFactor * 1000000, 
                        currentSensorConfig.PolynomialCoefficientB * convFactor * 1000, 
                        currentSensorConfig.PolynomialCoefficientC * convFactor);
                    sendMessageAndWait(setInfoCmd, getCommandResponseTolerance()); 
                }
            }
        }
        public override void uploadSettings()
        {
            // Settings go out in this order: baud rate, array number display, scan intervals,
            // logger ID, memory wrap, conversion, date and time formats, network addressing, start
            // time, stop time.
            int responseTolerance = getCommandResponseTolerance();

            // The logger's baud rate differs from the configured one. If a change is allowed but
            // fails, the upload stops here and nothing else is sent. If a change is not allowed,
            // the configuration takes the logger's current rate instead.
            if (DirectBaudRate != _configuration.ConnDirectBaudRate)
            {
                if (AllowBaudRateChange())
                {
                    if (!ChangeBaudRate())
                    {
                        Program.Log.Error("Failed to change baud rate");
                        return;
                    }
                }
                else _configuration.ConnDirectBaudRate = DirectBaudRate;
            }
            SetArrayNumberDisplayCmd setArrayNumCmd = new SetArrayNumberDisplayCmd();
            sendMessageAndWait(setArrayNumCmd, responseTolerance);
            // With a single interval, logarithmic intervals are disabled and the configured
            // interval length is set. Otherwise logarithmic intervals are enabled and the
            // configured list is sent.
            if (_configuration.IsSingleIntervalEnabled)
            {
                SetLogarithmicIntervalsDisableCmd logIntervalDisableCmd = new SetLogarithmicIntervalsDisableCmd();
                sendMessageAndWait(logIntervalDisableCmd, responseTolerance);

                setScanInterval(_configuration.IntervalLength);
            }
            else
            {
                SetLogarithmicIntervalsEnableCmd logIntervalCmd = new SetLogarithmicIntervalsEnableCmd();
                sendMessageAndWait(logIntervalCmd, responseTolerance);

                setLogarithmicScanIntervals(_configuration.LogarithmicIntervals);
            }
            SetDataLoggerIdCmd dataLoggerIdCmd = new SetDataLoggerIdCmd();
            dataLoggerIdCmd.DataLoggerID = _configuration.Id;
            sendMessageAndWait(dataLoggerIdCmd, responseTolerance);
            SetMemoryWrapFormatCmd memoryWrapCmd = new SetMemoryWrapFormatCmd(_configuration.IsMemoryWrappingEnabled);
            sendMessageAndWait(memoryWrapCmd, responseTolerance);
            Sensor sensor = getCurrentSensor();
            if (sensor != null)
            {
                uploadConversionSettings();
            }

            SetDateFormatCmd dateFormatCmd = new SetDateFormatCmd();
            dateFormatCmd.DateFormatType = _configuration.DateFormatType;
            sendMessageAndWait(dateFormatCmd, responseTolerance);
            // The cached currentDateFormat and currentTimeFormat are updated to the formats just
            // sent.
            currentDateFormat = _configuration.DateFormatType;
            SetTimeFormatCmd timeFormatCmd = new SetTimeFormatCmd();
            timeFormatCmd.TimeFormatType = _configuration.TimeFormatType;
            sendMessageAndWait(timeFormatCmd, responseTolerance);
            currentTimeFormat = _configuration.TimeFormatType;

            // send byte indicating if network address is enabled
            if (_configuration.IsNetworkAddressEnabled &&
                _configuration.ConnType == JallaNix.Workspace.Configuration.ConnectionType.RS422)
            {
                // Enable and address commands are sent only when network addressing is on and the
                // connection is RS422. The flag is marked set and saved before the address goes
                // out; a failed save is only logged.
                NetworkEnableCmd networkEnableCmd = new NetworkEnableCmd();
                sendMessageAndWait(networkEnableCmd, responseTolerance);
                
                    // UploadSetting worked, save this state
                    _configuration.IsNetworkAddressEnabledSet = true;
                    try
                    {
                        _configuration.save();
                    }
                    catch (CaltetixConfigurationException configEx)
                    {
                        Program.Log.Error("Configuration save failed during upload of settings", configEx);
                    }
                    SetNetworkAddressCmd networkAddrCmd = new SetNetworkAddressCmd();
                    networkAddrCmd.setNetworkAddress(_configuration.ConnNetworkAddress);
                    sendMessageAndWait(networkAddrCmd, responseTolerance);
            }
            else
            {
                // Every other case sends the disable command and still marks the flag set and
                // saves the configuration.
                NetworkDisableCmd networkDisableCmd = new NetworkDisableCmd();
                sendMessageAndWait(networkDisableCmd, responseTolerance);
                _configuration.IsNetworkAddressEnabledSet = true;
                try
                {
                    _configuration.save();
                }
                catch (CaltetixConfigurationException configEx)
                {
                    Program.Log.Error("Configuration save failed during upload of settings", configEx);
                }
            }
            // send start time
            if (_configuration.IsStartTimeEnabled)
            {
                // A start time that fails validateTimeEntry is skipped with a debug message, and
                // nothing is sent for it.
                StartLoggingTimeCmd startTimeCmd = new StartLoggingTimeCmd(_configuration.StartTime);
                if (startTimeCmd.validateTimeEntry())
                {
                    sendMessageAndWait(startTimeCmd, responseTolerance);
                    
                    ///delayed log start occurs once after the second 
                    sendMessageAndWait(new ConnectCmd(), responseTolerance);
                    sendMessageAndWait(new ConnectCmd(), responseTolerance);
                    // After a valid delayed start is sent, the logging flag in savedState is
                    // cleared.
                    savedState.IsLoggingEnabled = false;
                }
                else
                {
                    Program.Log.Debug("Invalid logging start time detected. Delayed start logging command not executed.");
                }
            }

            // send stop time
            if (_configuration.IsStopTimeEnabled)
            {
                StopLoggingTimeCmd stopTimeCmd = new StopLoggingTimeCmd(_configuration.StopTime);
                // Uses the same validation rule as the start time; an invalid stop time is
                // skipped.
                if (stopTimeCmd.validateTimeEntry())
                {
                    sendMessageAndWait(stopTimeCmd, responseTolerance);
                }
                else
                {
                    Program.Log.Debug("Invalid logging stop time detected. Delayed stop logging command not executed.");
                }
            }
        }

    }
}
