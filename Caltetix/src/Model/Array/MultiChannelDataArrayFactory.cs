using System;
using System.Collections.Generic;

using DateFormat = JallaNix.Workspace.Conversions.DateFormat;
using TimeFormat = JallaNix.Workspace.Conversions.TimeFormat;
using DateSeparator = JallaNix.Workspace.Models.DateSeparator;
using JallaNix.Workspace.Models;
using JallaNix.Workspace.Conversions;
using System.Globalization;
using Caltetix.Model.Array;
using Caltetix.util;

namespace Caltetix.Model.Array
{
  /// <summary>
  /// Creates multi-channel DataArray objects from data file records and
  /// data logger messages.
  /// </summary>
  public class MultiChannelDataArrayFactory : DataArrayFactory
  {
    #region Data
    //---------------------------------------------------------------------------- 
    //---------------------------------------------------------------------------- 
    #endregion

    #region Constructors
    //----------------------------------------------------------------------------
    //----------------------------------------------------------------------------
    #endregion

    #region Methods
    #region public methods
    //---------------------------------------------------------------------------- 
    public override DataArray createDataArrayFromDataFileRecord(string commaDelimitedList, 
      DateFormat.Type outputDateFormat, TimeFormat.Type outputTimeFormat, int channelCount)
    {
      bool isEnglish = false;
      // Starts at 1 because field 0 is the logger ID, which is copied as is.
      int currentIndex = 1;//used to keep track of the element index 
      // get array of values from DataArray
      string decChar = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
      
      
      string batteryVoltage;
      string loggerTemp;

      // Records are always split on commas, whatever _separator is set to.
      string[] values = commaDelimitedList.Split(',');
      string date = values[currentIndex++];
      string time = values[currentIndex++];//keep the time value

      DataArrayMultiChannel resultDataArray = createArrayObject(channelCount);

      // When the culture already uses ".", values pass through unconverted.
      isEnglish = decChar == ".";

      resultDataArray.AddValue(values[0]);
      date = this.formatDateInFileRecord(outputDateFormat, date, time);
      // Fields 3 and 4 are added after the date and time, in the voltage and logger temp columns.
      batteryVoltage = ConvertFormat(values[currentIndex++], isEnglish, decChar) ;
      loggerTemp = ConvertFormat(values[currentIndex++], isEnglish, decChar) ;
      resultDataArray.AddValue(date);

      //the ordinal date already holds the time, so the time value is only added
      //for the other date formats.
      if(outputDateFormat != DateFormat.Type.ORDINAL)
      {
        // Added for every format except ORDINAL, so ORDINAL rows have one fewer column before the
        // readings.
        time = this.formatTimeInDataFileRecord(outputTimeFormat, time);
        resultDataArray.AddValue(time);
      }

      resultDataArray.AddValue(batteryVoltage);                                      
      resultDataArray.AddValue(loggerTemp);
  
      //processes the sensor readings and then the sensor temperatures,
      //adjusting currentIndex on the local side.
      for(int index = 0; index < channelCount; index++)
      {        
        // The record must hold channelCount readings and then channelCount temperatures, or
        // IndexOutOfRangeException is thrown.
        resultDataArray.AddValue(ConvertFormat(values[currentIndex++], isEnglish, decChar));//sensor readings                                                                 
      }
      for(int index = 0; index < channelCount; index++)
      {        
        resultDataArray.AddValue(ConvertFormat(values[currentIndex++], isEnglish, decChar));//sensor temperatures
      }
      //adds the array number, if present.
      if (currentIndex < values.Length)
      {
        try
        {
          // The bounds check above means the catch is never reached.
          resultDataArray.AddValue(values[currentIndex]);
        }
        catch(IndexOutOfRangeException)
        {
          
        } 
      }     
      
      return resultDataArray;
    }//createDataArrayFromDataFileRecord
    /// <summary>
    /// Sets the separator used for the output fields, then creates the data array.
    /// </summary>
    /// <param name="commaDelimitedList">data from the equipment to processe.</param>
    /// <param name="outputDateFormat"></param>
    /// <param name="outputTimeFormat"></param>
    /// <param name="channelCount"></param>
    /// <param name="separator"></param>
    /// <returns></returns>
    public override DataArray createDataArrayFromDataFileRecord(string commaDelimitedList, DateFormat.Type outputDateFormat, 
      TimeFormat.Type outputTimeFormat, int channelCount, char separator)
    {
      // The separator remains on the factory and applies to every later call, not just this one.
      this._separator = separator;
      return this.createDataArrayFromDataFileRecord(commaDelimitedList, outputDateFormat, outputTimeFormat, channelCount);
    }
    //----------------------------------------------------------------------------
    public override DataArray createDataArrayFromDataLoggerMessage(string dataLoggerMessage,
      DateFormat.Type incomingDateFormat, TimeFormat.Type incomingTimeFormat, bool hasId, List<Sensor> sensors,
      int channelCount)
    {
      DataArrayMultiChannel resultDataArray = this.createArrayObject(channelCount);      

      string[] fields = dataLoggerMessage.Split(',');      
      int index = 0;

      //first grab the logger ID, if available
      if(hasId || fields[0].StartsWith(DataArray.LOGGER_ID_PREFIX))
      {
        resultDataArray.AddValue(fields[0]);
        index = 1;//indicates the id column is accounted for, so increment the index here    
      }
      else
      {
        // Padding keeps the ID at column 0 so the fixed column indexes stay valid.
        resultDataArray.AddValue(DataArray.UNKNOWN_LOGGER_ID);//pad the ID so the ID is always in the first column of the array
      }
 
      string collectedLoggerTemp = null;
      string collectedBatteryVoltage = null;
      string collectedSensorValue = null;
      string collectedTempValue = null;
            
      //first, grab the date/time info off the logged data array.
      //we reuse the variable currentIndex since parsing the
      //Julian date could use 3 separate positions, for
      //yyyy, Day of Year, and 00 (which is the Julian time -- meaningless).
      //we have the index know in the equipment to the position of the data
      //that is returned.
  
      string collectedDateValue = FormatDateFromCollectedData(incomingDateFormat, fields, ref index);
      string collectedTimeValue = FormatTimeFromCollectedData(incomingTimeFormat, fields, ref index);
      
      collectedBatteryVoltage = fields[index++];
      collectedLoggerTemp = fields[index++];
      
      resultDataArray.AddValue(collectedDateValue);
      resultDataArray.AddValue(collectedTimeValue);
      resultDataArray.AddValue(collectedBatteryVoltage);
      Sensor internalTempSensor = null;

      if (sensors != null && sensors.Count > 0)
      {
        internalTempSensor = sensors[0];

        if (internalTempSensor.IsConversionToFahrenheitEnabled)
        {
          collectedLoggerTemp = internalTempSensor.convertToFahrenheit(collectedLoggerTemp);
        }
      }
      
      resultDataArray.AddValue(collectedLoggerTemp);

      List<string> storedSensorTemps = new List<string>(channelCount);
      
      // Sensor temperatures follow all channelCount readings, so they are collected first, ahead
      // of the readings they adjust.
      int sensorTempsIndex = index + channelCount;

      for(int count = 0;count < channelCount; count++)
      {
        collectedTempValue = fields[sensorTempsIndex++];
        storedSensorTemps.Add(collectedTempValue);
      }
      double result;

      sensorTempsIndex = 0;
      for(int count = 0;count < channelCount; count++)
      {
        //note: we do not take the Fahrenheit temps from the equipment read cycle, we grab it from
        //the instruments configuration in the field, above.

        collectedSensorValue = fields[index++];
        // Readings ending in "-" or equal to "nan" skip adjustment and are stored as received.
        if (sensors != null && !collectedSensorValue.EndsWith("-") && !collectedSensorValue.Equals("nan"))
        {

					if (sensors.Count > count)
					{
						// Sensors are matched to channels by position; the first sensor also
						// provides the logger temperature conversion above.
						internalTempSensor = sensors[count];

						if (internalTempSensor.Configuration.IsSensorEnabled && collectedSensorValue != null && !collectedSensorValue.Equals("---"))
						{
							try
							{
								result = internalTempSensor.adjustSensorReading(storedSensorTemps[sensorTempsIndex], collectedSensorValue);
								collectedSensorValue = result.ToString(SENSOR_FORMAT, this._english);
							}
							catch (Exception ex)
							{
								// When adjustment fails the raw reading is kept and only the error
								// is logged.
								Program.Log.Error(string.Format("Error calculating measurement: {0}", ex.Message));
							}
						}
					}
				}
        // Advanced for every channel, adjusted or not, so temperatures stay matched to their
        // channel.
        sensorTempsIndex++;
        resultDataArray.AddValue(collectedSensorValue);
      }
      //grab the external temps from the data logger message
      
      for(int count = 0;count < channelCount; count++)
      {
        collectedTempValue = fields[index++];
        if (sensors != null && !collectedTempValue.EndsWith("-"))
        {
          if (sensors.Count > count)
          {
            internalTempSensor = sensors[count];

            if (internalTempSensor.Configuration.IsSensorEnabled)
            {
              if (internalTempSensor.IsConversionToFahrenheitEnabled)
              {
                collectedTempValue = internalTempSensor.convertToFahrenheit(collectedTempValue);
              }

            }
          }
        }
        resultDataArray.AddValue(collectedTempValue);

      }

      // Anything after the temperatures is taken as the array number.
      if(index < fields.Length)
      {
        try
        {
          //there is some known data issue here regarding the reason fields[currentIndex]
          //contains the dataLoggerMessage from the incoming logger array.  The following
          //logic takes this occurrence into account
          if (fields[index].Contains(fields[0]))
          {
            string val = fields[index];
            Program.Log.Debug(string.Format("Possible problem with Array Index, {0}, for Array: {1}", val, dataLoggerMessage));
            // Cuts the value at the first appearance of field 0. Example: with field 0 "LC7",
            // "3LC7" becomes "3".
            fields[index] = val.Substring(0, val.IndexOf(fields[0]));            
          }
          // A value that is not an integer makes the whole message rejected with null.
          if (!DataFileHandler.IsIntegerIndex(fields[index]))//in case we have the data array in the index field
            return null;
          resultDataArray.AddValue(fields[index]);
        }
        catch(IndexOutOfRangeException)
        {
          return null;
        } 
      }     
      
      return resultDataArray;
    }//createDataArrayFromDataLoggerMessage    
    //--------------------------------------------------------------------------
    public override DataArray createDataArrayFromDataLoggerMessage(string dataLoggerMessage,
      DateFormat.Type incomingDateFormat, TimeFormat.Type incomingTimeFormat,
      DateFormat.Type outputDateFormat, TimeFormat.Type outputTimeFormat,
      bool hasId, List<Sensor> sensors, int channelCount)
    {

      // A message the base call rejects with null is passed on as null.
      DataArrayMultiChannel resultDataArray = (DataArrayMultiChannel)this.createDataArrayFromDataLoggerMessage(dataLoggerMessage, incomingDateFormat, incomingTimeFormat, hasId, sensors, channelCount);
      
      if(resultDataArray != null && incomingDateFormat != outputDateFormat)
      {
        // The date is converted after the array is built, since the base call stores it in the
        // incoming format.
        string convertedDateValue = this.formatDateInLoggerMessage(incomingDateFormat, outputDateFormat, resultDataArray.Date);
        resultDataArray.Date = convertedDateValue;
      }
      return resultDataArray;
    }//createDataArrayFromDataLoggerMessage
    //----------------------------------------------------------------------------
    #endregion

    #region private methods 
    
    private DataArrayMultiChannel createArrayObject(int channelCount)
    {
      DataArrayMultiChannel arrayObj = null;
      // Only 2, 4 and 16 channels are supported; any other count leaves arrayObj null, and the
      // next line then throws NullReferenceException.
      switch(channelCount)
      {
        case 2:
          arrayObj = new DataArray2Channel();
          break;
        case 4:
          arrayObj = new DataArray4Channel();
          break;
        case 16:
          arrayObj = new DataArray16Channel();
          break;
      }
      arrayObj.Separator = _separator;
      return arrayObj;
    }
    
    #endregion
    #endregion
  }//MultiChannelDataArrayFactory
}//namespace ...
