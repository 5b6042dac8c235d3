using System;

using DateFormat = JallaNix.Workspace.Conversions.DateFormat;
using TimeFormat = JallaNix.Workspace.Conversions.TimeFormat;
using ParseException = JallaNix.Workspace.Conversions.ParseException;
using DateSeparator = JallaNix.Workspace.Models.DateSeparator;
using JallaNix.Workspace.Models;

namespace Caltetix.Model.Array
{
  /// <summary>
  /// Represents a 2 station downloaded multi-channel data array.
  /// </summary>
  public class DataArray2Channel : DataArrayMultiChannel
  {
    #region Data
    //----------------------------------------------------------------------------
    protected static int ARRAY_SIZE = 9;
    //----------------------------------------------------------------------------
    #endregion

    #region Constructors
    //----------------------------------------------------------------------------
    /// <summary>
    /// Default Constructor.
    /// </summary>
    public DataArray2Channel() : base(ARRAY_SIZE){}
    //----------------------------------------------------------------------------
    #endregion
    
  }//DataArray2Channel class
}//namespace ...
