using System;

using DateFormat = JallaNix.Workspace.Conversions.DateFormat;
using TimeFormat = JallaNix.Workspace.Conversions.TimeFormat;
using ParseException = JallaNix.Workspace.Conversions.ParseException;
using DateSeparator = JallaNix.Workspace.Models.DateSeparator;
using JallaNix.Workspace.Models;

namespace Caltetix.Model.Array
{
  /// <summary>
  /// Represents a 16 station downloaded multi-channel data array.
  /// </summary>
  public class DataArray16Channel : DataArrayMultiChannel
  {
    #region Data
    //----------------------------------------------------------------------------
    protected static int ARRAY_SIZE = 37;
    //----------------------------------------------------------------------------
    #endregion

    #region Constructors
    //----------------------------------------------------------------------------
    /// <summary>
    /// Default constructor.
    /// </summary>
    public DataArray16Channel() : base(ARRAY_SIZE){}
    //----------------------------------------------------------------------------
    #endregion

    #region Methods
    //----------------------------------------------------------------------------
    #endregion

  }//DataArray16Channel class
}//namespace ...
