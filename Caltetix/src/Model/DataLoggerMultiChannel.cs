/*
 * Drives a multichannel logger over its command protocol and turns its replies into stored and
 * exported records. Base-reading calibration saves the logger's state, loads a neutral conversion
 * onto the channels (zero 0, slope ±1, constant 0), reads one array, uploads the configured
 * conversion again, then resets the scan interval and restores the saved state. collectData routes
 * each incoming line to storage or to the last-downloaded bookkeeping. uploadSettings pushes the
 * whole configuration as a fixed sequence of commands. All of these share _configuration,
 * savedState, the cached sensor and the response tolerance from getCommandResponseTolerance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using System.Diagnostics;
using System.Threading;
using System.Security;
using NLog;
using Caltetix.Protocol;
using Caltetix.Protocol.lc2x4;
using Caltetix.Protocol.lc2x4.Response;
using Caltetix.Protocol.Response;
using JallaNix.Workspace.Configuration;
using JallaNix.Workspace.Models;
using JallaNix.Workspace.Conversions;
using System.Linq;
using Caltetix.Model.Array;

namespace Caltetix.Model
{
	/// <summary>
	/// Subclasses inherit the calibration, collection, status, header and upload logic here and are
	/// always treated as multichannel, with single reads supported.
	/// </summary>
	public abstract class DataLoggerMultiChannel : DataLogger
	{
        /// <summary>
        /// The base of the response tolerance; the connection's delay factor is added to it per
        /// call. It is static and writable, so a change affects every instance.
        /// </summary>
        protected static int MAX_RESPONSE_INTERVAL_TOLERANCE = 6;

		#region public methods

		/// <summary>
		/// Takes a MultiChannelDataArrayFactory rather than a general factory, so any subclass has
		/// to supply the multichannel variant.
		/// </summary>
		protected DataLoggerMultiChannel( DataLoggerConfig configuration, MultiChannelDataArrayFactory dataArrayFactory)
            : base (configuration, dataArrayFactory)
		{
		}

		#region public override methods
		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public override string calibrateBaseReading(SensorConfig sensorConfig)
		{
			// The array format is refreshed before the read, so the reply below is parsed in the
			// logger's current layout.
			string retVal = null;
            updateDataArrayFormat();
			// A clone is kept so this snapshot can be put back into savedState just before the
			// restore, whatever the calls in between do to savedState.
			DataLoggerState  ds = saveCurrentStateWithLogging().Clone();

            double conversionFactor = sensorConfig.GageFactor;
            if (conversionFactor == 0)
            {
                conversionFactor = sensorConfig.ConversionFactor;
            }
            else
            {
                conversionFactor = sensorConfig.ConversionFactor * conversionFactor;
            }

            // Loads a neutral conversion (zero 0, slope 1, constant 0), so the value read back is
            // the raw base reading.
            SetSensorInformationCmd sic = new SetSensorInformationCmd( sensorConfig.ChannelNumber,
                                                                        true, // linear
                                                                        SensorModel.getSensorCode(sensorConfig.Model),
                                                                        0,    // zero reading
                                                                        1,    // conversion slope
                                                                        0);   // conversion constant
            // 5 is the tolerance, and the last argument is a response count, as
            // getDataLoggerStatus passes numResponses in that position.
            sendMessageAndWait(sic, 5, 2);
			DataArray da = null;

            ReadSingleArrayCmd cmd = new ReadSingleArrayCmd();
            sendMessageAndWait(cmd, getCommandResponseTolerance());
            // With no reply, da stays null and the method returns "0.0".
            if (cmd.GetResponse() != null)
            {
                string msg = (cmd.GetResponse());
                List<Sensor> sensors = getSensors();
                List<DataArray> arrayList = convertMessageToDataArrayForOutput(msg);
                // SensorIndex picks this sensor's array; a SensorIndex at or past the list's count
                // makes the List indexer throw.
                da = arrayList[sensorConfig.SensorIndex];
            }
            

            stopLogging();
            // The channel gets its stored conversion back, as uploadSettings sends it.
            uploadSensorInformation(new List<SensorConfig> { sensorConfig });
			retVal = da != null ? da.Measurement : null;

			// The configured scan interval is set again before the saved state comes back.
			setScanInterval( _configuration.IntervalLength );
			savedState = ds;
			restoreSavedStateWithLogging();
			
			return retVal == null ? "0.0" : retVal;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sensorConfigList"></param>
		/// <returns></returns>
		public override List<string> calibrateBaseReadings(List<SensorConfig> sensorConfigList)
		{
            // Unlike the single-sensor version, the saved state is not cloned here.
            List<string> retVal = new List<string>();
            updateDataArrayFormat();
            DataLoggerState state = saveCurrentStateWithLogging();
            // The slope is 1 for firmware 3.1 and later and -1 otherwise.
            double readingsFormat = getZeroReadFormat();
            
            // Disabled sensors are skipped in this pass and in the second pass, so their channels
            // keep whatever conversion they had.
            foreach (SensorConfig sc in sensorConfigList)
            {
                if (sc.IsSensorEnabled)
                {
                    SetSensorInformationCmd sic = new SetSensorInformationCmd( sc.ChannelNumber,
                                                                            true, // linear
                                                                            SensorModel.getSensorCode(sc.Model),
                                                                            0,    // zero reading
                                                                            readingsFormat,    // conversion slope
                                                                            0);   // conversion constant
                    sendMessageAndWait(sic, 5, 2);
                }
			}

            ReadSingleArrayCmd cmd = new ReadSingleArrayCmd();
            sendMessageAndWait(cmd, getCommandResponseTolerance());
            if (cmd.GetResponse() != null)
            {
                string msg = (cmd.GetResponse());
                
                List<DataArray> arrayList = convertMessageToDataArrayForOutput(msg);
                // Each array adds two strings, its measurement and then its sensor temperature;
                // three arrays give six entries, m0, t0, m1, t1, m2, t2. With no reply the list
                // stays empty.
                foreach(DataArray da in arrayList)
                {
                    retVal.Add(da.Measurement);
                    retVal.Add(da.getValueAt(DataArray.getArrayIndexForSensorTemp()));
                }
            }

            // Second pass: the real zero, factor and offset, or a polynomial sensor's coefficients,
            // are uploaded again whether or not the read succeeded.
            foreach (SensorConfig sc in sensorConfigList)
            {
                // Non-linear sensors go through uploadSensorInformation, which sends scaled
                // polynomial coefficients instead of a zero, factor and offset.
                if (sc.IsSensorEnabled && !sc.IsLinear)
                    uploadSensorInformation(new List<SensorConfig> { sc });
                else if (sc.IsSensorEnabled)
                {
                    // -999999 marks an output calculation method that is not set; the exception
                    // leaves earlier channels already updated and skips the stopLogging and state
                    // restore below.
                    double conversionFactor = GetAdjustedGageFactor(sc, true);
                    if( conversionFactor == -999999d)
                        throw new CaltetixConfigurationException("Output calculation method not set.");

                    // A zero gage factor means the conversion factor is used alone; otherwise they
                    // multiply, e.g. gage factor 2 and conversion factor 0.5 give 1.0.
                    if (conversionFactor == 0)
                    {
                        conversionFactor = sc.ConversionFactor;
                    }
                    else
                    {
                        conversionFactor = sc.ConversionFactor * conversionFactor;         //  adjust for datalogger series being used 
                    }
                    SetSensorInformationCmd sic = new SetSensorInformationCmd( sc.ChannelNumber,
                                                                                true,
                                                                                SensorModel.getSensorCode(sc.Model),
                                                                                sc.ZeroReading,
                                                                                conversionFactor,
                                                                                sc.Offset);
                    sendMessageAndWait(sic, 5, 2);
                }
            }
			stopLogging();
			setScanInterval( _configuration.IntervalLength );
			restoreSavedStateWithLogging();
			return retVal;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="message"></param>
		/// <returns></returns>
		public override int collectData(string message)
		{
			// Returns 0 after storing a data record or for a line it does not recognise, 1 for a
			// user-position line, and -1 when anything throws.
			int retVal = 0;
			int dtIndex = 0;
			int tmIndex = 0;
			DataArray da = null;
			try
			{

				// A comma marks a data array; it is tested first, so a line holding both a comma
				// and "UP:" is treated as data.
				if(message.Contains(","))
				{
					da = convertMessageToDataArrayForStorage(message);
					dtIndex = DataArray.getArrayIndexForDate();
					tmIndex = DataArray.getArrayIndexForTime();

					// The date and time columns are joined with one space to form the
					// last-downloaded stamp.
					lastArrayDateDownloaded = da.getValueAt(dtIndex) +" "+ da.getValueAt(tmIndex);
					lastArrayNumber = da.ArrayNumber;
					writeData(da.toString());
				}
				else if(message.Contains("UP:"))
				{
					// The parsed user position is stored as the last array number, and the last
					// download date is then saved.
					lastArrayNumber = parseUserPosition(message);
					// store this somewhere to be picked up by UI
					saveLastDateDownloaded();
					retVal = 1;
				}
			}
			catch(Exception e)
			{
				Program.Log.Error(string.Format("ERROR in MultichannelDataLogger:collectData: {0}", e.Message));
				retVal = -1;
            }
			return retVal;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="message"></param>
		/// <param name="dft"></param>
		/// <param name="tft"></param>
		/// <returns></returns>
		public override string convertDataFileRecordForExport(string message, 
															DateFormat.Type dft, 
															TimeFormat.Type tft)
		{
            // because the original data files (pre version 4.0), used the Hex and
            // Integer date formats as the same format, we have to make sure we
            // use the correct output data format.  Version 4 will actually have
            // the date format in the data files.
            if (dft == DateFormat.Type.INTEGER) { dft = DateFormat.Type.INTEGER_NO_LEADING_ZEROS; }
			// The channel count and separator set how many columns the record is split into and
			// what divides them.
			DataArray da = dataArrayFactory.createDataArrayFromDataFileRecord(message, dft, tft, getChannelCount(), GetSeparatorChar() );
			return da.toString();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public override int getCommandResponseTolerance()
		{
			// E.g. a delay factor of 2 gives 8; with no connection the tolerance is 6.
			return MAX_RESPONSE_INTERVAL_TOLERANCE + (conn != null ? conn.getResponseDelayFactor() : 0);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public override Sensor getCurrentSensor()
		{
            // Built lazily from the first sensor config and cached; when the list is empty or its
            // first entry is null it returns null and tries again on the next call.
            // uploadSensorInformation clears the cache.
            if( sensor == null )
			{
				SensorConfig sensorConfiguration = null;
				if(_configuration.getSensorList() != null && _configuration.getSensorList().Count > 0 )
				{
					sensorConfiguration = _configuration.getSensorList()[0];
					if( sensorConfiguration != null )
					{
						sensor = new Sensor(sensorConfiguration);
					}
				}

			}
			return sensor;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public override DataLoggerStatus getDataLoggerStatus()
		{
			// The status command expects six responses.
			int numResponses = 6;
			// Stays null if the command throws or the parsed response is null, so callers must
			// handle a null status.
			DataLoggerStatus retVal = null;
			GetDataLoggerStatusResponse response = null;
			try
			{
				GetDataLoggerStatusCmd cmd = new GetDataLoggerStatusCmd();
                sendMessageAndWait(cmd, getCommandResponseTolerance(), numResponses);
				response = cmd.getParsedResponse();
			}
			catch(Exception e)
			{
				Program.Log.Error(string.Format("{0}, Problem with: \"GetDataLoggerStatusCmd\"",e.Message));
				return retVal;
			}
			if( response != null)
			{
				GetArrayPointersResponse ms = response.MemoryLocationsResponse;
                // Memory status and the output and user positions come from the memory-pointer
                // part of the status reply.
                retVal = new DataLoggerStatus( ms.MemoryStatus,
					ms.OutputPosition,
					ms.UserPosition);

                retVal.LoggerModel = response.LoggerModel; //GK3LT
                retVal.AreLogIntervalsEnabled = response.AreLogIntervalsEnabled;
                retVal.IsLoggingEnabled = response.IsLoggingEnabled;
                retVal.IsMonitoringEnabled = response.IsMonitoringEnabled;
                retVal.ScanInterval = response.ScanInterval; //GK3LT
            }
			return retVal;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public override string getHeaders(DateFormat.Type dft, TimeFormat.Type tft)
		{
            // Uses the default header separator.
            return getHeaders(dft, tft, DataArray.HDR_SEPARATOR);
		}

        /// <summary>
        /// Get the headers for this logger type
        /// </summary>
        /// <param name="dft"></param>
        /// <param name="tft"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
		public override string getHeaders(DateFormat.Type dft, TimeFormat.Type tft, string separator)
		{
            // Column order: logger name, date headers, time headers (left out for GMCSL dates),
            // voltage, internal temperature, every reading column, every external temperature
            // column, and then the array number.
            int numberOfChannels = 0;
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(DataArray.HDR_LoggerName).Append(separator);
            stringBuilder.Append(dataArrayFactory.getDateHeaders(dft, separator));
            if (dft != DateFormat.Type.GMCSL) stringBuilder.Append(dataArrayFactory.getTimeHeaders(tft, separator));
            stringBuilder.Append(DataArray.HDR_VOLTAGE).Append(separator).Append(DataArray.HDR_INTERNAL_TEMP).Append(separator);
            numberOfChannels = getChannelCount();
            StringBuilder readingString = new StringBuilder();
            StringBuilder tempString = new StringBuilder();
            for (int i = 1; i <= numberOfChannels; i++)
            {
                string nm = "";
                // Channel i takes the name of SensorList[i - 1]; channels beyond the list get no
                // name suffix. E.g. with one sensor named "A" and two channels, the readings are
                // HDR_READING + "1 (A)" and HDR_READING + "2".
                if (_configuration.SensorList != null && _configuration.SensorList.Count >= i)
                {
                    nm = string.Format(" ({0})", _configuration.SensorList[i - 1].Name);
                }
                readingString.Append(DataArray.HDR_READING).Append(i).Append(nm).Append(separator);
                tempString.Append(DataArray.HDR_EXTERNAL_TEMP).Append(i).Append(nm).Append(separator);
            }
            // The array number column ends the header, with no trailing separator.
            stringBuilder.Append(readingString).Append(tempString).Append(DataArray.HDR_ARRAY_NUMBER);
            return stringBuilder.ToString();
		}
		
		#endregion

		#region protected methods
		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		protected List<Sensor> getSensors()
		{
			// Null configs are skipped, so a position in this list can differ from a position in
			// the config list.
			List<Sensor> sensors = new List<Sensor>();
			foreach( SensorConfig config in _configuration.getSensorList() )
			{
				if( config != null )
				{
					sensors.Add(new Sensor(config));
				}
			}
			return sensors;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public override double getZeroReadFormat()
		{
        	// This returns 1 for firmware 3.1 and later, so 4.0 gives 1 and 3.0 gives -1.
        	int majRev = currentFirmwareVersion.MajorRevision, minRev = currentFirmwareVersion.MinorRevision;

        	// E.g. 2.9 gives -1, since only major revisions of 3 or above are checked further.
        	if (majRev >= 3)
        	{
        		if (majRev > 3 || minRev >= 1) return 1;
				else return -1;
			}
			else return -1;
		}
		
		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public override bool isMultichannel()
		{
			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public override bool isConversionToFahrenheitEnabled()
		{
			// With no current sensor this returns false.
			Sensor sensor = getCurrentSensor();
			if( sensor != null && sensor.IsConversionToFahrenheitEnabled)
			{
    			return true;    
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public override bool isSingleReadSupported()
		{
			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		public override void uploadSettings()
		{

			// One tolerance value is computed once and used for most commands in the upload.
			int commandTolerance = getCommandResponseTolerance();
	
			Program.Log.Debug("Upload settings - save current state");

            // When the logger's baud rate differs from the configured one, the rate is changed if
            // allowed; if the change fails, the saved state is restored and no other setting is
            // sent. If a change is not allowed, the configuration takes the logger's rate.
            if (this.DirectBaudRate != _configuration.ConnDirectBaudRate)
            {
                if (AllowBaudRateChange())
                { 
                    // the connection may have changed the base rat, but we didn'te get the message.
                    if (!ChangeBaudRate())
                    {
                        Program.Log.Error("Failed to change baud rate");
                        restoreSavedStateWithLogging();
                        return; 
                    }
                }
                else
                {
                    // just to keep the configuration consistent.
                    _configuration.ConnDirectBaudRate = this.DirectBaudRate;
                }
            }

            Thread.Sleep(1);

            // set array number display mode to always show the array number as a base 16 value
            Caltetix.Protocol.SetArrayNumberDisplayCmd headerCmd = new Caltetix.Protocol.SetArrayNumberDisplayCmd();
            sendMessageAndWait(headerCmd, commandTolerance);
            Thread.Sleep(1);
			Program.Log.Debug("Upload settings - set scan interval");
			
			// Set logging interval method
			if ( _configuration.IsSingleIntervalEnabled )
			{
				// GK2110
				SetLogarithmicIntervalsDisableCmd cmd = new SetLogarithmicIntervalsDisableCmd();
                sendMessageAndWait(cmd, commandTolerance);
				setScanInterval( _configuration.IntervalLength );
			}
			else
			{
				// GK2110
				SetLogarithmicIntervalsEnableCmd cmd = new SetLogarithmicIntervalsEnableCmd();
                sendMessageAndWait(cmd, commandTolerance);		
				setLogarithmicScanIntervals( _configuration.LogarithmicIntervals );
			}
		
            Thread.Sleep(1);

            Program.Log.Debug("Upload settings - set Datalogger id");
            SetDataLoggerIdCmd dataLoggerIdCmd = new SetDataLoggerIdCmd();
			dataLoggerIdCmd.DataLoggerID = _configuration.Id;
            sendMessageAndWait(dataLoggerIdCmd, commandTolerance);
            Thread.Sleep(1);

            SetMemoryWrapFormatCmd memCommand = new SetMemoryWrapFormatCmd(_configuration.IsMemoryWrappingEnabled);
			sendMessageAndWait(memCommand, commandTolerance);
            Thread.Sleep(1);
			// Sensor information goes after the memory-wrap setting and is followed by a 150 ms
			// pause before the date format is set.
			uploadSensorInformation( _configuration.getSensorList() );

            Thread.Sleep(150);

			Program.Log.Debug("Upload settings - set date format");
			SetDateFormatCmd dateFmtCmd = new SetDateFormatCmd();
			dateFmtCmd.DateFormatType = _configuration.DateFormatType;
			// Date and time formats use a fixed tolerance of 5, and the current formats are
			// recorded so later parsing matches what the logger now sends.
			sendMessageAndWait(dateFmtCmd,5);
            currentDateFormat = _configuration.DateFormatType;

			Program.Log.Debug("Upload settings - set time format");
			SetTimeFormatCmd timeFmtCmd = new SetTimeFormatCmd();
			timeFmtCmd.TimeFormatType = _configuration.TimeFormatType;
			sendMessageAndWait(timeFmtCmd,5);
            currentTimeFormat = _configuration.TimeFormatType;

			Thread.Sleep(50);

            // A valid start time is sent, followed by a connect command, and IsLoggingEnabled in
            // savedState is cleared; an invalid start time is only logged.
            if (_configuration.IsStartTimeEnabled)
            {
                StartLoggingTimeCmd cmd = new StartLoggingTimeCmd(_configuration.StartTime);
                if (cmd.validateTimeEntry())
                {
                    sendMessageAndWait(cmd, commandTolerance);
                    sendMessageAndWait(new ConnectCmd(), commandTolerance);
                    savedState.IsLoggingEnabled = false;
                }
                else
                {
                    Program.Log.Debug("Invalid logging start time detected.");
                }
            }

            // A valid stop time is sent; an invalid one is only logged.
            if (_configuration.IsStopTimeEnabled)
            {
                StopLoggingTimeCmd cmd = new StopLoggingTimeCmd(_configuration.StopTime);
                if (cmd.validateTimeEntry())
                {
                    sendMessageAndWait(cmd, commandTolerance);
                }
                else
                {
                    Program.Log.Debug("Invalid logging stop time detected.");
                }
            }

            // The network address is enabled and sent only when it is enabled in the configuration
            // and the connection is a network one; in every other case networking is disabled.
            if ( _configuration.IsNetworkAddressEnabled && _configuration.ConnType == ConnectionType.NETWORK )
            {
                NetworkEnableCmd cmd = new NetworkEnableCmd();
                sendMessageAndWait(cmd, commandTolerance );
                // Both branches mark the network setting as applied and save the configuration; a
                // failed save is logged and the upload carries on.
                _configuration.IsNetworkAddressEnabledSet = true;
                try
                {
                    _configuration.save();
                }
                catch (CaltetixConfigurationException ex)
                {
                    Program.Log.Error("Configuration save failed during upload of settings", ex);
                }
                SetNetworkAddressCmd cmd2 = new SetNetworkAddressCmd();
                cmd2.setNetworkAddress(_configuration.ConnNetworkAddress);
                sendMessageAndWait(cmd2,commandTolerance);
            }
            else
            {
                NetworkDisableCmd cmd = new NetworkDisableCmd();
                sendMessageAndWait(cmd,commandTolerance);
                _configuration.IsNetworkAddressEnabledSet = true;
                try
                { 
                    _configuration.save();
                }
                catch (CaltetixConfigurationException ex)
                {
                    Program.Log.Error("Configuration save failed during upload of settings", ex);
                }
            }


			Program.Log.Debug("Upload settings - restore saved settings");
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sensorList"></param>
		/// <returns></returns>
		public bool uploadSensorInformation(List<SensorConfig> sensorList)
		{
			bool rv = false;
			int model = 0;
			int commandTolerance = getCommandResponseTolerance();
			// Null entries are skipped; each other entry gets one command and a 50 ms pause.
			foreach( SensorConfig config in sensorList )
			{
				if( config != null)
				{
					Program.Log.Debug("Upload settings - set sensor information");

					SetSensorInformationCmd cmd = null;
					double conversionFactor = config.ConversionFactor;
					// A disabled sensor is sent with model code 0.
					model = config.IsSensorEnabled? SensorModel.getSensorCode(config.Model) : 0;
                    if (config.IsLinear)
                    {
                        // The same -999999 marker as in calibration stops the upload with an
                        // exception, leaving earlier channels already sent.
                        double sf = GetAdjustedGageFactor(config, true);
                        if (sf == -999999d)
                            throw new CaltetixConfigurationException("Output calculation method not set.");

                        // A zero gage factor leaves the conversion factor alone; otherwise they
                        // multiply, e.g. 2 × 0.5 = 1.0.
                        if (sf == 0)
                            sf = conversionFactor;
                        else
                            sf *= conversionFactor;

                        // For AUTO_RECORD_DATA the zero reading is sent as 0 instead of the
                        // configured value.
                        double zero = config.OutputCalcType == OutputCalculation.Type.AUTO_RECORD_DATA ? 0 : config.ZeroReading;
                        cmd = new SetSensorInformationCmd(config.ChannelNumber,
                                true, // linear
                                model,
                                zero,
                                sf,
                                config.Offset);
                    }
                    else
                    {
                        // Coefficients are scaled by the conversion factor and the powers of ten
                        // shown, e.g. a = 1.5e-6 with factor 2 gives A = 3.0.
                        cmd = new SetSensorInformationCmd(config.ChannelNumber,
                                    config.IsLinear,
                                    model,
                                    config.PolynomialCoefficientA * conversionFactor * 1000000.0,   // A = a * 10^6
                                    config.PolynomialCoefficientB * conversionFactor * 1000,        // B = b * 10^3
                                    config.PolynomialCoefficientC * conversionFactor);              // C = c
                    }
					
					// Enabled sensors wait with a response count of 2, while disabled ones use the
					// other send helper.
					if(config.IsSensorEnabled )
					{
                        sendMessageAndWait(cmd, commandTolerance, 2);
					}
					else
					{
                        sendMessageAndWaitForEnter(cmd, commandTolerance);
					}
					Thread.Sleep(50);
				}
			}
			// Clearing the cached sensor makes getCurrentSensor rebuild it from the configuration
			// on its next call.
			sensor = null;
			return rv;
		}

		#endregion

		#endregion


	}
}
