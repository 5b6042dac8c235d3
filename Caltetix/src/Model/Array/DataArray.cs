using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DateFormat = JallaNix.Workspace.Conversions.DateFormat;
using TimeFormat = JallaNix.Workspace.Conversions.TimeFormat;
using ParseException = JallaNix.Workspace.Conversions.ParseException;
using DateSeparator = JallaNix.Workspace.Models.DateSeparator;
using JallaNix.Workspace.Conversions;
using Caltetix.util;

namespace Caltetix.Model.Array
{
  /// <summary>
  /// Abstract data array class.  Defines common behaviors.
  /// </summary>
  public abstract class DataArray
  {
    #region Data
    //----------------------------------------------------------------------------
    protected List<string> values;
    /// <summary>
    /// Column order in every row is ID, date, time, voltage, logger temp, sensor readings, sensor
    /// temps, then an optional array number; the INDEX_ values below assume that order.
    /// </summary>
    protected static string HDR_ID			    = "Logger ID";
    protected static string HDR_DATE			  = "Date";
    public static string HDR_VOLTAGE				= "Battery Voltage";
    public static string HDR_READING				= "Sensor Reading";
    public static string HDR_ARRAY_NUMBER		= "Array #";
    public static string HDR_LoggerName      = "Logger Name";
    public static string HDR_HOUR			      = "Hour";
    public static string HDR_DAY			      = "Day";
    public static string HDR_HRS_MINS        = "Hours and Minutes";
    public static string HDR_JULIAN_DAY		  = "Julian Day";
    public static string HDR_MINUTE			    = "Minute";
    public static string HDR_MONTH			    = "Month";
    public static string HDR_YEAR			      = "Year";
    public static string HDR_DATE_AND_TIME	= "Date and Time";
    public static string HDR_SECOND			    = "Seconds";
    protected static string HDR_TIME			      = "Time";
    public static string HDR_INTERNAL_TEMP	= "Logger Temp";
    public static string HDR_EXTERNAL_TEMP	= "Sensor Temp";
    public static string HDR_SEPARATOR		  = ", ";
    public static string LOGGER_ID_PREFIX	  = "LC";
    public static string TEMP_CENTIGRADE_SUFFIX = "C";
    public static string TIME_NULL_VALUE = "00:00";	
    public static string UNKNOWN_LOGGER_ID = "Unknown ID";
    /// <summary>
    /// These indexes hold only when the ID is at position 0 and a separate time value was added;
    /// rows built for ORDINAL output skip the time, which shifts every later column down by one.
    /// </summary>
    protected static int  INDEX_DATE        = 1;
    protected static int  INDEX_TIME        = 2;
    protected static int  INDEX_BATTERY_VOLTAGE = 3;
    protected static int  INDEX_LOGGER_TEMP = 4;
    protected static int  INDEX_SENSOR_READING = 5;
    protected static int  INDEX_SENSOR_TEMPERATURE = 6;
    private string _measurement;
    private string _temperature;
    protected char _separator = ',';
    private int _arrayNumber = -1;
    /// <summary>
    /// Pattern keeps up to three integer digits and always five decimal places.
    /// </summary>
    protected static DecimalFormat myFormatter = new DecimalFormat("##0.00000");
    //---------------------------------------------------------------------------
    #endregion
    #region Constructors

    /// <summary>
    /// Default constructor
    /// </summary>
    protected DataArray(int valueArraySize)
    {
      // The size is only an initial capacity; the list is still empty until values are added.
      values = new List<string>(valueArraySize);		 

    }//constructor
    #endregion

    #region Accessors and Mutators

		/// <summary>
		/// Getter/Setter property for Map Array number.
		/// </summary>
    public int ArrayNumber 
    { 
      // The array number is read lazily from the last value; if that value is not an integer the
      // result is -1 and nothing is cached, so later reads parse again.
      get 
      {
        if (_arrayNumber >= 0)
          return _arrayNumber;
        else
        {
          // Last() throws when the list is empty.
          string arrayNumberObj = values.Last();		
          try
          {
            _arrayNumber = int.Parse(arrayNumberObj);
            return _arrayNumber;
          }
          catch(FormatException)
          {
            return -1;
          }
        
        }
      } 
      set 
      {
        _arrayNumber = value;
      }
    }//ArrayNum Property

		/// <summary>
		/// Getter/Setter property for the array Date.
		/// </summary>
    public string Date
    {
      get
      {         
      	// Throws ArgumentOutOfRangeException until at least two values have been added.
      	return values[INDEX_DATE];
      }
      set
      {
        // Adding instead of setting appends at the end, so this only lands at INDEX_DATE when
        // exactly one value (the ID) is already present.
        if (values.Count <= INDEX_DATE) 
          values.Add(value);
        else
          values[INDEX_DATE] = value;
      }
    }//Date property
    //----------------------------------------------------------------------------
		/// <summary>
		/// Getter/Setter property for the Sensor reading.
		/// </summary>
		public string Measurement
		{
			get
			{			  
    		return this._measurement; 
      }
			set
			{				
        this._measurement = value;
			}
		}//Measurement property
    //----------------------------------------------------------------------------
		/// <summary>
		/// Getter/Setter property for the Temperature.
		/// </summary>
		public string Temperature
		{
			get{ return this._temperature; }
			set
			{ 
        this._temperature = value;        
      }
		}//Temperature Property
		
    public char Separator
    {
      get { return _separator; }
      set { _separator = value; }
    }

    /// <summary>
    /// Getter/Setter property for the Time.
    /// </summary>
    public string Time
    {
      get
      {         
        // Throws until at least three values have been added.
        return values[INDEX_TIME];
      }
      set
      {
        // Appends when too short, so the value lands at INDEX_TIME only when the ID and date are
        // already present.
        if (values.Count <= INDEX_TIME) 
          values.Add(value);
        else
          values[INDEX_TIME] = value;
      }
    }//Time property
    //----------------------------------------------------------------------------
    /// <summary>
    /// Add values to array.
    /// </summary>
    public void AddValue(string val)
    {
      values.Add(val);	
    }
    /// <summary>
    /// Geta value in array at specified index.
    /// </summary>
    public string getValueAt(int index)
    {
      return values[index];
    }
    /// <summary>
    /// Returns the array index for the data in the sensor readings column.
    /// </summary>
    /// <returns>5</returns>
    public static int getArrayIndexForSensorReading()
    {
      return INDEX_SENSOR_READING;
    }
    /// <summary>
    /// Returns the array index for the data in the Battery Voltage column.
    /// </summary>
    /// <returns>3</returns>
    public static int getArrayIndexForBatteryVoltage()
    {
      return INDEX_BATTERY_VOLTAGE;
    }
    /// <summary>
    /// Returns the array index for the data in the Logger Temperature column.
    /// </summary>
    /// <returns>4</returns>
    public static int getArrayIndexForLoggerTemperature()
    {
      return INDEX_LOGGER_TEMP;
    }
    
    public static int getArrayIndexForSensorTemp()
    {
      return INDEX_SENSOR_TEMPERATURE;
    }

    public static int getArrayIndexForDate()
    {
      return INDEX_DATE;
    }

    public static int getArrayIndexForTime()
    {
      return INDEX_TIME;
    }
    /// <summary>
    /// Constructs the 'header' or title row for the data.
    /// </summary>
    /// <param name="hasId">true to include the logger ID column.</param>
    /// <returns>the header row.</returns>
    public static string getHeaders(bool hasId)
    {
      StringBuilder headersBuffer = new StringBuilder();
      if (hasId) headersBuffer.Append(HDR_ID).Append(HDR_SEPARATOR);
      // Each header, including the last, is followed by HDR_SEPARATOR, so the row ends with ", ".
      headersBuffer.Append(HDR_DATE).Append(HDR_SEPARATOR).Append(HDR_TIME).Append(HDR_SEPARATOR).Append(HDR_VOLTAGE).Append(HDR_SEPARATOR).Append(HDR_INTERNAL_TEMP).Append(HDR_SEPARATOR).Append(HDR_READING).Append(HDR_SEPARATOR).Append(HDR_EXTERNAL_TEMP).Append(HDR_SEPARATOR).Append(HDR_ARRAY_NUMBER).Append(HDR_SEPARATOR) ;
      return headersBuffer.ToString();
    }//getHeaders

    

    /// <summary>
    /// Determines if the passed-in record is a 'headers' title row for this product.
    /// </summary>
    /// <param name="record">Record to examine for determining if a headers row.</param>
    /// <returns>boolean indicating if the passed-in record is a headers row.</returns>
    public static bool isHeaderRecord(string record)
    {
      // Matches the ID header or the date header at the start of the record; a data row starting
      // with "Date" text would also count.
      if (record.StartsWith(HDR_ID) || record.StartsWith(HDR_DATE)) return true;
      else return false;
    }
    
    public void SetArrayNumber(int arrayNumber)
    {
      this.ArrayNumber = arrayNumber;
    }
    
    /// <summary>
    /// Prepares a string of delimited values to send to a data consumer application.
    /// </summary>
    /// <returns>a string of the contents of this array, delimited for consumer application.</returns>
    public string toString()
    {
      StringBuilder b = new StringBuilder();
      // Every value is followed by the separator, so the trailing one is cut off below; an empty
      // list yields an empty string.
      foreach (string value in values) b.Append(value).Append(_separator);

			if (values.Count > 0)
			{
				return b.ToString().Substring(0, b.Length - 1);
			}
			else
				return b.ToString();				 
			
		}//toString
    
    public override string ToString()
    {
      return toString();
    }//ToString
    //----------------------------------------------------------------------------
#endregion
   }//DataArray class
}//namespace ...
