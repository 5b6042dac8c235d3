/*
 * Provides the shared base for factories that turn a data-file record or a data-logger message
 * into a DataArray, plus the date, time and header formatting those factories call. Subclasses
 * implement the abstract create methods and call the protected helpers in field order. The
 * collected-data helpers share a ref index into the split fields, so the date helper must run
 * before the time helper, and each moves the index past the fields it read. The _separator field
 * is instance state read by the date and time output helpers, so it has to be set before they run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using DateFormat = JallaNix.Workspace.Conversions.DateFormat;
using TimeFormat = JallaNix.Workspace.Conversions.TimeFormat;
using ParseException = JallaNix.Workspace.Conversions.ParseException;
using DateSeparator = JallaNix.Workspace.Models.DateSeparator;
using JallaNix.Workspace.Conversions;

namespace Caltetix.Model.Array
{
  public abstract class DataArrayFactory
  {
    #region Data
    //---------------------------------------------------------------------------- 
    protected static DecimalFormat SENSOR_READING_FORMAT = new DecimalFormat("##0.000");
    /// <summary>
    /// String form of the sensor pattern, passed to double.ToString when an adjusted reading is
    /// written back as text.
    /// </summary>
    protected const string SENSOR_FORMAT = "##0.000";
    protected char _separator = ',';
    /// <summary>
    /// Fixed en-US culture, so a formatted sensor value always uses '.' as its decimal mark,
    /// whatever the current culture is.
    /// </summary>
    protected CultureInfo _english = new CultureInfo("en-US");
    //---------------------------------------------------------------------------- 
    #endregion

    #region Constructors
    //----------------------------------------------------------------------------
    protected DataArrayFactory()
    {
          
    }
    //----------------------------------------------------------------------------
    #endregion

    #region Methods
    #region Abstract Methods
    //----------------------------------------------------------------------------
    public abstract DataArray createDataArrayFromDataFileRecord(string commaDelimitedList,
      DateFormat.Type outputDateFormat, TimeFormat.Type outputTimeFormat, int channelCount);
    
    /// <summary>
    /// Same as the overload above, but sets the output separator first.
    /// </summary>
    public abstract DataArray createDataArrayFromDataFileRecord(string commaDelimitedList,
      DateFormat.Type outputDateFormat, TimeFormat.Type outputTimeFormat, int channelCount, char separator);
    
    /// <summary>
    /// Builds an array from a raw logger message, keeping the date in the format the logger sent.
    /// </summary>
    public abstract DataArray createDataArrayFromDataLoggerMessage(string dataLoggerMessage,
      DateFormat.Type incomingDateFormat, TimeFormat.Type incomingTimeFormat, bool hasId,
      List<Sensor> sensors, int channelCount);

    /// <summary>
    /// Also converts the date from the incoming format to the output format.
    /// </summary>
    public abstract DataArray createDataArrayFromDataLoggerMessage(string dataLoggerMessage,
      DateFormat.Type incomingDateFormat, TimeFormat.Type incomingTimeFormat,
      DateFormat.Type outputDateFormat, TimeFormat.Type outputTimeFormat,
      bool hasId, List<Sensor> sensors, int channelCount);
    //----------------------------------------------------------------------------
    #endregion
    #region Protected Support Methods

    protected string ConvertFormat(string val, bool noChange, string decChar)
    {
      // With noChange false every '.' becomes decChar, e.g. "3.14" with "," gives "3,14"; with
      // noChange true val is returned as is.
      return noChange? val: val.Replace(".", decChar);      
    }
    /// <summary>
    /// Returns the date of a DataArray file record in the required output format.
    /// </summary>
    /// <param name="outputDateFormat">The required date format for output.</param>
    /// <param name="dateField">The date field of the record.</param>
    /// <param name="timeField">The time field of the record.</param>
    /// <returns>date value only.</returns>
    protected string formatDateInFileRecord(DateFormat.Type outputDateFormat, 
      string dateField, string timeField)
    {
      // Stays "" for any output format that has no case below.
      string dateValue = "";
      DateFormat formatter = null;

      switch(outputDateFormat)
      {
        case DateFormat.Type.MAPPING:
        case DateFormat.Type.JULIAN:
          // MAPPING and JULIAN both give year, separator, day of year; with ',' and a date in day
          // 45 of 2023 this is "2023,45", which fills two columns.
          formatter = new DateFormat("julian", dateField);
          try
          {
            dateValue = string.Format("{0}{1}{2}", formatter.Format("yyyy"),
              _separator , formatter.GetDayOfYear());
          }
          catch(ParseException)
          {
            // A parse failure yields the literal "unknown" instead of an exception, so one bad
            // record does not stop the run.
            dateValue = "unknown";
          }
          break;

        case DateFormat.Type.US_STD:
          formatter = new DateFormat("julian", dateField);
          try
          {
            dateValue = formatter.Format("MM/dd/yyyy");
          }
          catch(ParseException)
          {
            dateValue = "unknown";
          }
          break;

        case DateFormat.Type.ISO:
          formatter = new DateFormat("julian", dateField);
          try
          {
            // The current _separator is placed between year, month and day, so with ',' the ISO
            // date fills three columns, matching the Year, Month, Day headers.
            dateValue = formatter.Format(string.Format("yyyy{0}MM{1}dd", this._separator, this._separator));
          }
          catch(ParseException)
          {
            dateValue = "unknown";
          }
          break;

        case DateFormat.Type.DMY_STD:
          formatter = new DateFormat("julian", dateField);
          try
          {
            dateValue = formatter.Format("dd/MM/yyyy");
          }
          catch(ParseException)
          {
            dateValue = "unknown";
          }
          break;

        case DateFormat.Type.DMY_DASH:
          formatter = new DateFormat("julian", dateField);
          try
          {
            dateValue = formatter.Format("yyyy-MM-dd");
          }
          catch(ParseException)
          {
            dateValue = "unknown";
          }
          break;

        // GREGORIAN is the compact yyyyMMdd date (the VDV export, and loggers set to gregorian).
        case DateFormat.Type.GREGORIAN:
          formatter = new DateFormat("julian", dateField);
          try
          {
            dateValue = formatter.Format("yyyyMMdd");
          }
          catch(ParseException)
          {
            dateValue = "unknown";
          }
          break;
        case DateFormat.Type.ORDINAL:
          // ORDINAL also passes the time field; the subclass skips the separate time column for
          // this format.
          formatter = new DateFormat("julian", dateField, timeField);
          try
          {
            dateValue = string.Format("{0}{1}{2}", formatter.Format("yyyy"),
              _separator, formatter.ConvertToOrdinal());
          }
          catch(OverflowException)
          {
            dateValue = "unknown";
          }
          break;
      }//switch
      
      return dateValue;

    }//formatDateInFileRecord
   
    /// <summary>
    /// Converts a date already taken from a logger message. Only JULIAN and GREGORIAN inputs are
    /// handled; any other input format, or an output format with no case, returns null.
    /// </summary>
    protected string formatDateInLoggerMessage(DateFormat.Type inputDateFormat, 
      DateFormat.Type outputDateFormat, string dateValue)
    {
      string convertedDateValue = null;

      DateFormat formatter = null;
      
      switch(inputDateFormat)
      {
        case DateFormat.Type.JULIAN:
          try
          {
            formatter = new DateFormat("julian", dateValue);            
          
            switch(outputDateFormat)
            {
              case DateFormat.Type.JULIAN:
                // Input and output are both Julian, so the collected text is returned unchanged.
                convertedDateValue = dateValue;//nothing to do, already in required format.  
                break;
              case DateFormat.Type.US_STD:
                convertedDateValue = formatter.Format("MM/dd/yyyy");
                break;
              case DateFormat.Type.DMY_STD:
                convertedDateValue = formatter.Format("dd/MM/yyyy");
                break;
              case DateFormat.Type.DMY_DASH:
                convertedDateValue = formatter.Format("yyyy-MM-dd");
                break;
              case DateFormat.Type.MAPPING:
                convertedDateValue = formatter.Format("MM/dd/yyyy");
                break;
            }//switch
          }//try
          catch(ParseException)
          {
            convertedDateValue = "unknown";
          }
          break;

        case DateFormat.Type.GREGORIAN:
          try
          {
            formatter = new DateFormat("gregorian", dateValue);            
        
            switch(outputDateFormat)
            {
              case DateFormat.Type.JULIAN:
                // Year and day of year are joined with no separator between them.
                convertedDateValue = string.Format("{0}{1}", formatter.Format("yyyy"),
                  formatter.GetDayOfYear());
                break;
              case DateFormat.Type.US_STD:
                convertedDateValue = formatter.Format("MM/dd/yyyy");
                break;
              case DateFormat.Type.DMY_STD:
                convertedDateValue = formatter.Format("dd/MM/yyyy");
                break;
              case DateFormat.Type.DMY_DASH:
                convertedDateValue = formatter.Format("yyyy-MM-dd");
                break;
              case DateFormat.Type.MAPPING:
                convertedDateValue = formatter.Format("MM/dd/yyyy");
                break;
            }//switch            
          }//try
          catch (ParseException)
          {            
            convertedDateValue = "unknown";
          }
          break;
      }//switch (inputDateFormat)

      return convertedDateValue;

    }//formatDateInLoggerMessage

    /// <summary>
    /// Formats the Time data given a TimeFormat type.  Depends on whether 
    /// the equipment is configured with British or US Time
    /// </summary>
    /// <param name="outputTimeFormat">The output time format.</param>
    /// <param name="timeValue">The time value.</param>
    /// <returns></returns>
    protected string formatTimeInDataFileRecord(TimeFormat.Type outputTimeFormat, string timeValue)
    {
      // Stays null only if no branch sets it; every case below assigns a value.
      string formattedTimeValue = null;

      switch(outputTimeFormat)
      {
        case TimeFormat.Type.HHMMSS:
          if(timeValue.Contains(":"))
          {
            // Only the first colon is removed, and the rest become the separator: "12:34:56" gives
            // "1234:56" and then "1234,56" with ','.
            int index = timeValue.IndexOf(':');
            formattedTimeValue = timeValue.Remove(index, 1);
            formattedTimeValue = formattedTimeValue.Replace(':', this._separator);
          }
          else
          {
            // Text with no colon is passed through unchanged.
            formattedTimeValue = timeValue;
          }
          break;
        case TimeFormat.Type.BRITISH:
          // "12:34:56" gives "12,34,56"; a four-character "1234" is split into "12,34"; any other
          // length falls back to "00:00".
          if(timeValue.Contains(":"))//hh:mm:ss
            formattedTimeValue = timeValue.Replace(':', this._separator);
          else if(timeValue.Length == 4)//hhmm
          {
            StringBuilder timeBuffer = new StringBuilder();
            timeBuffer.Append(timeValue.Substring(0, 2));//hh
            timeBuffer.Append(this._separator);
            timeBuffer.Append(timeValue.Substring(2));//mm            
            formattedTimeValue = timeBuffer.ToString();
          }
          else
          {            
            formattedTimeValue = DataArray.TIME_NULL_VALUE;
          }
          break;
        case TimeFormat.Type.US_STD:
          // Colon text is kept as is; "1234" becomes "12:34"; any other length gives "00:00".
          if(timeValue.Contains(":"))//hh:mm:ss
            formattedTimeValue = timeValue;
          else if(timeValue.Length == 4)//hhmm
          {
            StringBuilder timeBuffer = new StringBuilder();
            timeBuffer.Append(timeValue.Substring(0, 2));//hh
            timeBuffer.Append(":");
            timeBuffer.Append(timeValue.Substring(2));//mm
            formattedTimeValue = timeBuffer.ToString();
          }
          else
          {            
            formattedTimeValue = DataArray.TIME_NULL_VALUE;
          }
          break;
        default:
          // Any other time format gives the null time "00:00".
          formattedTimeValue = DataArray.TIME_NULL_VALUE;
          break;
      }//switch
      return formattedTimeValue;
    }//formatTimeInDataFileRecord

    /// <summary>
    /// Reads the date fields of a split logger message, starting at currentIndex, and leaves
    /// currentIndex on the first field after the date. A format with no case returns "" and does
    /// not move the index.
    /// </summary>
    protected string FormatDateFromCollectedData(DateFormat.Type incomingDateFormat, string[] data, ref int currentIndex)
    {
      string collectedDateValue = "";
      switch(incomingDateFormat)
      {
        case DateFormat.Type.JULIAN:
          // Julian reads two fields: the year, then the day of year padded to three digits, e.g.
          // "2023" and "5" give "2023005"; the index moves by 2.
          StringBuilder dateBuffer = new StringBuilder(data[currentIndex++]);
          string dayOfYear = data[currentIndex++];
          switch(dayOfYear.Length)
          {
            case 1:
              dateBuffer.Append("00").Append(dayOfYear);
              break;
            case 2:
              dateBuffer.Append("0").Append(dayOfYear);
              break;
            default:
              dateBuffer.Append(dayOfYear);
              break;
          }
          collectedDateValue = dateBuffer.ToString();
          break;
        case DateFormat.Type.GREGORIAN:
          try
          {
            // Gregorian reads year, month and day from three fields in a row and pads month and
            // day to two digits, e.g. "2023", "3", "7" give "20230307".
            int monthIndex = currentIndex + 1;
            int dayIndex = currentIndex + 2;
            string monthValue = (data[monthIndex].Length == 1)? "0" + data[monthIndex] : data[monthIndex];
            string dayValue = (data[dayIndex].Length == 1)? "0" + data[dayIndex] : data[dayIndex];
            collectedDateValue = data[currentIndex] + monthValue + dayValue;
          }
          catch(ParseException)
          {
            collectedDateValue = "unknown";
          }
          // The index moves past all three fields.
          currentIndex = currentIndex + 3;
          break;
      }//switch
      return collectedDateValue;
    }//FormatDateFromCollectedData
    /// <summary>
    /// Formats the time data from the data in the collected data array.
    /// </summary>
    /// <param name="incomingTimeFormat">The incoming time format.</param>
    /// <param name="data">The data.</param>
    /// <param name="currentIndex">Index of the current.</param>
    /// <returns></returns>
    protected string FormatTimeFromCollectedData(TimeFormat.Type incomingTimeFormat, string[] data, ref int currentIndex)
    {      
      string collectedTimeValue = "";
            

      switch(incomingTimeFormat)
      {
        case TimeFormat.Type.HHMMSS:
          // HHMMSS reads two fields, an "hhmm" block and the seconds, and pads the seconds to two
          // digits: "1234" and "5" give "12:34:05". The first field needs at least two characters,
          // or Substring throws.
          StringBuilder timeBuffer = new StringBuilder(data[currentIndex].Substring(0, 2))
            .Append(":").Append(data[currentIndex++].Substring(2))
            .Append(":");
          if(data[currentIndex].Length == 1)
          {
            timeBuffer.Append("0");
          }

          timeBuffer.Append(data[currentIndex++]);
          collectedTimeValue = timeBuffer.ToString();
          break;
        case TimeFormat.Type.BRITISH:
          // British reads hour, minute and second from three fields, and pads only the seconds:
          // "9", "5", "7" give "9:5:07".
          StringBuilder britTimeBuffer = new StringBuilder(data[currentIndex++])
            .Append(":").Append(data[currentIndex++]).Append(":");
          if(data[currentIndex].Length == 1)
          {
            britTimeBuffer.Append("0");
          }
          britTimeBuffer.Append(data[currentIndex++]);
          collectedTimeValue = britTimeBuffer.ToString();
          break;
        default :
          collectedTimeValue = DataArray.TIME_NULL_VALUE;
          currentIndex = 2;//skip date, includes year values with no time fields following-for indexes after 2.
          break;
      }
      return collectedTimeValue;
    }//FormatTimeFromCollectedData

    

    #endregion
    #region Public Utility Methods

    /// <summary>
    /// Uses the ", " header separator.
    /// </summary>
    public string getDateHeaders(DateFormat.Type outputDateFormat)
    {
      return getDateHeaders(outputDateFormat, DataArray.HDR_SEPARATOR);
    }

    /// <summary>
    /// Builds the date column titles for an output format, e.g. JULIAN with ", " gives "Year,
    /// Julian Day, ".
    /// </summary>
    public string getDateHeaders(DateFormat.Type outputDateFormat, string separator)
    {

      string datecols = "";

      // DMY_STD and DMY_DASH have no case, so they yield only the trailing separator.
      switch(outputDateFormat)
      {
        case DateFormat.Type.MAPPING:   
        case DateFormat.Type.JULIAN:
          datecols = string.Format("{0}{1}{2}", DataArray.HDR_YEAR, separator, DataArray.HDR_JULIAN_DAY);
          break;
        case DateFormat.Type.US_STD:   
        case DateFormat.Type.ISO:
          datecols = string.Format("{0}{1}{2}{3}{4}", DataArray.HDR_YEAR, separator, DataArray.HDR_MONTH, separator, DataArray.HDR_DAY);
          break;
        case DateFormat.Type.ORDINAL:
          datecols = string.Format("{0}{1}{2}", DataArray.HDR_YEAR, separator, DataArray.HDR_DATE_AND_TIME);
          break;
      }//switch

      // The separator is always added at the end, so the result can be joined straight to the time
      // headers.
      return string.Format("{0}{1}", datecols, separator);

    }//getDateHeaders
    
    /// <summary>
    /// Uses the ", " header separator.
    /// </summary>
    public string getTimeHeaders(TimeFormat.Type outputTimeFormat)
    {
      return getTimeHeaders(outputTimeFormat, DataArray.HDR_SEPARATOR);
    }

    /// <summary>
    /// HHMMSS gives "Hours and Minutes, Seconds, "; BRITISH gives "Hour, Minute, Seconds, "; any
    /// other format gives just the separator.
    /// </summary>
    public string getTimeHeaders(TimeFormat.Type outputTimeFormat, string separator)
    {

      string timecols = "";
      
      switch(outputTimeFormat)
      {
        case TimeFormat.Type.HHMMSS:
          timecols = string.Format("{0}{1}{2}", DataArray.HDR_HRS_MINS, separator, DataArray.HDR_SECOND);
          break;
        case TimeFormat.Type.BRITISH:
          timecols = string.Format("{0}{1}{2}{3}{4}", DataArray.HDR_HOUR, separator, DataArray.HDR_MINUTE, separator, DataArray.HDR_SECOND);
          break;
      }//switch
      return string.Format("{0}{1}", timecols, separator);
    }//getTimeHeaders

    public void setDateSeparator(DateSeparator.Type separatorType)
    {
      string separator = null;
      switch(separatorType)
      {
        case DateSeparator.Type.DASH:
          separator = DateSeparator.types[(int)DateSeparator.Type.DASH];
          break;
        case DateSeparator.Type.FORWARD_SLASH:
          separator = DateSeparator.types[(int)DateSeparator.Type.FORWARD_SLASH];
          break;
        case DateSeparator.Type.PERIOD:
          separator = DateSeparator.types[(int)DateSeparator.Type.PERIOD];
          break;
        case DateSeparator.Type.BLANK:
          separator = DateSeparator.types[(int)DateSeparator.Type.DASH];
          break;
      }//switch
    }//setDateSeparator
    //----------------------------------------------------------------------------
    #endregion
    #endregion
  }//DataArrayFactory
}//namespace ...
