/*
 * Forms the base of the multi-channel arrays. Values are kept in the order logger ID, date, time,
 * battery voltage, logger temperature, one reading for each channel starting at index 5, then one
 * temperature for each channel, and the array number if present. extractSingleChannelDataArray
 * uses that layout to copy one channel into a DataArraySingleChannel.
 */
using System;
using System.Collections.Generic;

using DateFormat = JallaNix.Workspace.Conversions.DateFormat;
using TimeFormat = JallaNix.Workspace.Conversions.TimeFormat;
using DateSeparator = JallaNix.Workspace.Models.DateSeparator;
using ParseException = JallaNix.Workspace.Conversions.ParseException;
using Caltetix.Model.Array;

namespace Caltetix.Model.Array
{
  /// <summary>
  /// Base class for downloaded multi-channel data arrays.
  /// </summary>
  public abstract class DataArrayMultiChannel :  DataArray
  {
    #region Data
    //----------------------------------------------------------------------------
    //----------------------------------------------------------------------------
    #endregion

    #region Constructors
    //----------------------------------------------------------------------------
    /// <summary>
    /// Constructor.
    /// </summary>
    protected DataArrayMultiChannel(int valueArraySize) : base(valueArraySize){}
    /// <summary>
    /// Chains to the size constructor, then replaces the default ',' separator.
    /// </summary>
    protected DataArrayMultiChannel(int valueArraySize, char separator) 
      : this(valueArraySize)
    {
      this._separator = separator;
    }
    //----------------------------------------------------------------------------
    #endregion

    #region Methods
    //----------------------------------------------------------------------------
    public DataArray extractSingleChannelDataArray(int channelIndex, int sensorCount)
    {
      DataArray dataArray = null;
      List<string> singleChArray = new List<string>();

      // The first temperature slot is 5 plus the channel count: 7 for 2, 9 for 4, and 21 for 16.
      int tempIndex = 0;
      switch (sensorCount)
      {
        case 2:
          tempIndex = 7;
          break;
        case 4:
          tempIndex = 9;
          break;
        case 16:
          tempIndex = 21;
          break;
      }
      singleChArray.Add(values[0]);
      singleChArray.Add(values[INDEX_DATE]);//Date
      singleChArray.Add(values[INDEX_TIME]);//Time
      singleChArray.Add(values[INDEX_BATTERY_VOLTAGE]);//volt
      singleChArray.Add(values[INDEX_LOGGER_TEMP]);//Internal Temperature
      // channelIndex is zero-based; with 4 channels and channelIndex 2, the reading comes from
      // values[7] and the temperature from values[11].
      singleChArray.Add(values[INDEX_SENSOR_READING + channelIndex]); //sensor measurement
      singleChArray.Add(values[tempIndex + channelIndex]); //external temperature

      // The new array is built with the default ',' separator, not this array's separator.
      dataArray = new DataArraySingleChannel(singleChArray);
      return dataArray;
      
    }
    
    #endregion
  }//DataArrayMultiChannel class
}//namespace ...
