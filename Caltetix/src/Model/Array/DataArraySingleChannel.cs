/*
 * Holds the values of a single sensor channel, in the same leading column order as the
 * multi-channel arrays. It can be built empty, built with a chosen separator, or built around an
 * existing list, such as the one extractSingleChannelDataArray makes.
 */
using System;
using System.Collections.Generic;

using DateFormat = JallaNix.Workspace.Conversions.DateFormat;
using TimeFormat = JallaNix.Workspace.Conversions.TimeFormat;
using ParseException = JallaNix.Workspace.Conversions.ParseException;
using DateSeparator = JallaNix.Workspace.Models.DateSeparator;
using JallaNix.Workspace.Models;


namespace Caltetix.Model.Array
{
	public class DataArraySingleChannel : DataArray
	{
    #region Data
    //----------------------------------------------------------------------------
    protected static int ARRAY_SIZE = 9;
    //----------------------------------------------------------------------------
    #endregion

    #region Constructors
    //----------------------------------------------------------------------------
    /// <summary>
    /// Default constructor.
    /// </summary>
    public DataArraySingleChannel() : base(ARRAY_SIZE){}
    public DataArraySingleChannel(char separator) : base(ARRAY_SIZE)
    {
      _separator = separator;
    }
    /// <summary>
    /// Uses the given list itself rather than a copy, so later changes through either reference are
    /// shared. The list needs at least six entries, because Measurement is read from index 5.
    /// </summary>
    public DataArraySingleChannel(List<string> values) : this()
    {
      this.values = values;
      this.Measurement = values[INDEX_SENSOR_READING];
    }
    //----------------------------------------------------------------------------
    #endregion

    #region Methods
    //----------------------------------------------------------------------------
    #endregion
	}//DataArraySingleChannel class
}//names...
