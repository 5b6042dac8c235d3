using System;
using System.Collections.Generic;
using System.Linq;
using JallaNix.Workspace;
using Conversions = JallaNix.Workspace.Conversions;

namespace Caltetix.Model.Array
{
    /// <summary>
    /// Factory for creating a SingleChannelArrayData objects.
    /// </summary>
    public class SingleChannelDataArrayFactory : DataArrayFactory
    {

        /// <summary>
        /// Creates a data array from a data file record without needing to set the separator.
        /// </summary>
        /// <param name="commaDelimitedList">The data file record.</param>
        /// <param name="outputDateFormat">Format to use for dates.</param>
        /// <param name="outputTimeFormat">Format to use for times.</param>
        /// <param name="channelCount">Number of channels being monitored (not used).</param>
        /// <returns>A data array with the data from the data file record.</returns>
        override public DataArray createDataArrayFromDataFileRecord(string commaDelimitedList, 
                                                                    Conversions.DateFormat.Type outputDateFormat,
                                                                    Conversions.TimeFormat.Type outputTimeFormat,
                                                                    int channelCount)
        {

            // Set true when the current culture's decimal separator is a period. ConvertFormat
            // receives both the flag and the separator, so each value is rewritten for the
            // machine's number format before display.
            bool isEnglish = false;
            // Starts at 1 because field 0 is the logger ID, which is copied as is. Date and time
            // follow it, and i then moves through the readings in file order.
            int i = 1;
            string batteryVoltage = null, loggerTemp = null, sensorTemp = null;

            // Other parameters.
            string[] fields = commaDelimitedList.Split(',');
            // The record needs at least eight fields: ID, date, time and four readings. A shorter
            // line throws IndexOutOfRangeException, since nothing checks the length first.
            string date = fields[i++];
            string time = fields[i++];
            // Built with the factory's current separator, so a separator set by the other overload
            // stays in effect for later calls on this instance.
            DataArraySingleChannel da = new DataArraySingleChannel(this._separator);

            string decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            isEnglish = decimalSeparator == ".";
            // The ID is added first so it is always column 0 of the row.
            da.AddValue(fields[0]);

            // Format and add date.
            date = formatDateInFileRecord(outputDateFormat, date, time);

            // Main readings.
            batteryVoltage = ConvertFormat(fields[i++], isEnglish, decimalSeparator);
            // The file stores the readings in the order battery voltage, logger temperature,
            // reading, sensor temperature, the order of the live logger message below.
            loggerTemp = ConvertFormat(fields[i++], isEnglish, decimalSeparator);
            string currentReading = ConvertFormat(fields[i++], isEnglish, decimalSeparator);
            sensorTemp = ConvertFormat(fields[i++], isEnglish, decimalSeparator);
            // Measurement holds the converted reading string, the same value added as a column
            // further down.
            da.Measurement = currentReading;

            da.AddValue(date);
            // With XLS output the time is not added as its own column, as the logger's headers
            // have no time columns for XLS.
            if (outputDateFormat != Conversions.DateFormat.Type.XLS)
            {

                time = formatTimeInDataFileRecord(outputTimeFormat, time);
                da.AddValue(time);
            }

            da.AddValue(batteryVoltage);
            da.AddValue(loggerTemp);
            da.AddValue(currentReading);
            da.AddValue(sensorTemp);

            // An optional ninth field is copied into the row. When it holds no period it is also
            // parsed as the array (graph) number, and a value that is not an integer makes
            // Int32.Parse throw.
            if (i < fields.Length)
            {
                da.AddValue(fields[i]);

                if (!fields[i].Contains("."))
                {

                    da.SetArrayNumber(System.Int32.Parse(fields[i]));

                }


            }
            else
            {
                          
            // With no ninth field the row gets "000" as a placeholder, so both record shapes end
            // with the same number of columns. The array number is left unset in that case.
            da.AddValue("000");
            }

            return da;
        }

        /// <summary>
        /// Creates a data array from a data file record where the separator must be set.
        /// </summary>
        /// <param name="commaDelimitedList">The data file record.</param>
        /// <param name="outputDateFormat">Format to use for dates.</param>
        /// <param name="outputTimeFormat">Format to use for times.</param>
        /// <param name="channelCount">Number of channels being monitored (not used).</param>
        /// <param name="separator">Delimiter for the data array</param>
        /// <returns>A data array with the data from the data file record.</returns>
        override public DataArray createDataArrayFromDataFileRecord(string commaDelimitedList,
                                                                           Conversions.DateFormat.Type outputDateFormat,
                                                                           Conversions.TimeFormat.Type outputTimeFormat,
                                                                           int channelCount, char separator)
        {

            // The separator is stored on the factory, not passed along, so it stays in effect for
            // every later call on this instance.
            this._separator = separator;

            return createDataArrayFromDataFileRecord(commaDelimitedList,

                                                    outputDateFormat, outputTimeFormat, channelCount);

        }

        /// <summary>
        /// Creates a data array from the specified message provided by the data logger. The message is assumed to 
        /// be correct, no errors or exceptions are checked or generated. This methods checks to see if the message
        /// begins with an ID, if it does then hasId was set to false, incorrect results will occur.
        /// </summary>
        /// <param name="dataLoggerMessage">The message from the data logger to be converted to a data array. It can
        /// either begin with the logger ID or with the time stamp.</param>
        /// <param name="incomingDateFormat">The format being used for the dates.</param>
        /// <param name="incomingTimeFormat">The format being using for the times.</param>
        /// <param name="hasId">Indicates whether the message contains the logger ID at its
        /// start.</param>
        /// <param name="sensors">List of sensors for the graphs. The index of the sensor corresponds to the array
        /// number of it (of the returned data arrays) and hence the graph number (lowest graph is 0, increase by
        /// one as you go up).</param>
        /// <param name="channelCount">The number of channels the data logger and graphing application is monitoring
        /// (not used).</param>
        /// <returns>The appropriate data array that is ready for display, returns null if the message does not
        /// contain any data.</returns>
        override public DataArray createDataArrayFromDataLoggerMessage(string dataLoggerMessage,
                                                                              Conversions.DateFormat.Type incomingDateFormat,
                                                                              Conversions.TimeFormat.Type incomingTimeFormat,
                                                                              bool hasId, List<Sensor> sensors, int channelCount)
        {
            Sensor sensor;
            string[] fields;
            int i = 0;

            // sensors must hold at least one entry, because only index 0 is used. An empty list
            // throws. A null entry skips the adjustment and the Fahrenheit conversion.
            sensor = sensors[0];
            DataArraySingleChannel dda = new DataArraySingleChannel();
            fields = dataLoggerMessage.Split(',');
            // The ID is taken from the message when hasId is set, or when field 0 starts with the
            // logger ID prefix. Otherwise a placeholder ID is added so column 0 is always an ID.
            if (hasId || fields[0].StartsWith(DataArray.LOGGER_ID_PREFIX))
            {

                dda.AddValue(fields[0]);
                i = 1;
            }
            else
            {

                dda.AddValue(DataArray.UNKNOWN_LOGGER_ID);
            }

            // A message that is only an ID has no data, so null is returned. Callers must handle a
            // null result.
            if (i >= fields.Length)
            {
                return null;
            }


            string batteryVoltage = null, sensorTemp = null, currentReading = null, loggerTemp = null;
            // Both helpers advance i past the fields they use. The date must be read before the
            // time, or the reading fields that follow are taken from the wrong positions.
            string date = FormatDateFromCollectedData(incomingDateFormat, fields, ref i);

            string time = FormatTimeFromCollectedData(incomingTimeFormat, fields, ref i);


            // The live message order is battery voltage, logger temperature, reading, sensor
            // temperature, as in the file record. The columns below are added in this same order.
            batteryVoltage = fields[i++];
            loggerTemp = fields[i++];
            currentReading = fields[i++];
            sensorTemp = fields[i++];

            if (sensor != null)
            {
                try
                {

                    // The adjusted reading is formatted with SENSOR_FORMAT and the English
                    // culture. The result is the same on every machine and does not depend on the
                    // locale.
                    currentReading = sensor.adjustSensorReading(sensorTemp, currentReading).ToString(SENSOR_FORMAT, _english);
                }
                catch (Exception ex)
                {
                    // When the adjustment fails, the error is logged and the raw reading string is
                    // kept, so one bad value does not lose the row.
                    Caltetix.Model.Program.Log.Error(String.Format("Error calculating measurement: {0}", ex.Message));
                }
                if (sensor.IsConversionToFahrenheitEnabled)
                {
                    // Both temperatures go through the Fahrenheit conversion. The reading itself
                    // is already adjusted and is left unchanged.
                    loggerTemp = sensor.convertToFahrenheit(loggerTemp);
                    sensorTemp = sensor.convertToFahrenheit(sensorTemp);
                }
            }

            

            dda.Measurement = currentReading;
            // Temperature is taken from sensorTemp, the converted value when Fahrenheit is enabled.
            dda.Temperature = sensorTemp;

            dda.Date = date;
            dda.Time = time;
            dda.AddValue(batteryVoltage);
            dda.AddValue(loggerTemp);
            dda.AddValue(currentReading);
            dda.AddValue(sensorTemp);

            if (i < fields.Length)
            {

                dda.AddValue(fields[i]);

                if (!fields[i].Contains("."))
                {


                    // As with file records, a trailing field with no period sets the graph number.
                    // A value that is not an integer makes Int32.Parse throw.
                    dda.SetArrayNumber(System.Int32.Parse(fields[i]));
                }
            }
            else
            {
                
                dda.AddValue("000");
                    
            }
            return dda;
        }

        /// <summary>
        /// Creates a data array from the specified message provided by the data logger. The message is assumed to 
        /// be correct, no errors or exceptions are checked or generated. This methods checks to see if the message
        /// begins with an ID, if it does then hasId was set to false, incorrect results will occur.
        /// </summary>
        /// <param name="dataLoggerMessage">The message from the data logger to be converted to a data array. It can
        /// either begin with the logger ID or with the time stamp.</param>
        /// <param name="incomingDateFormat">The format being used for the dates.</param>
        /// <param name="incomingTimeFormat">The format being using for the times.</param>
        /// <param name="outputDateFormat">Format to use for dates</param>
        /// <param name="outputTimeFormat">Format to use for times</param>
        /// <param name="hasId">Indicates whether the message contains the logger ID at its
        /// start.</param>
        /// <param name="sensors">List of sensors for the graphs. The index of the sensor corresponds to the array
        /// number of it (of the returned data arrays) and hence the graph number (lowest graph is 0, increase by
        /// one as you go up).</param>
        /// <param name="channelCount">The number of channels the data logger and graphing application is monitoring
        /// (not used).</param>
        /// <returns>The appropriate data array that is ready for display, returns null if the message does not
        /// contain any data.</returns>
        override public DataArray createDataArrayFromDataLoggerMessage(string dataLoggerMessage,
                                                                       Conversions.DateFormat.Type incomingDateFormat,
                                                                       Conversions.TimeFormat.Type incomingTimeFormat,
                                                                       Conversions.DateFormat.Type outputDateFormat,
                                                                       Conversions.TimeFormat.Type outputTimeFormat,
                                                                       bool hasId, List<Sensor> sensors, int channelCount)
      
        {
            // A null result from the overload above, for an ID-only message, is passed on as null.
            DataArraySingleChannel dda = (DataArraySingleChannel)(createDataArrayFromDataLoggerMessage(dataLoggerMessage, incomingDateFormat, incomingTimeFormat, hasId, sensors, 1));
            // Only the date is re-formatted for output. The time keeps its incoming format even
            // when outputTimeFormat differs.
            if (dda != null && incomingDateFormat != outputDateFormat)
            {

                string date = formatDateInLoggerMessage(incomingDateFormat, outputDateFormat, dda.Date);
                dda.Date = date;
            }

            return dda;
        }
    }

}
