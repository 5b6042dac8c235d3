using System;

using DateFormat = JallaNix.Workspace.Conversions.DateFormat;
using TimeFormat = JallaNix.Workspace.Conversions.TimeFormat;
using ParseException = JallaNix.Workspace.Conversions.ParseException;
using DateSeparator = JallaNix.Workspace.Models.DateSeparator;
using JallaNix.Workspace.Models;

namespace Caltetix.Model.Array
{
  /// <summary>
  /// Represents a 4 station downloaded multi-channel data array.
  /// </summary>
  public class DataArray4Channel : DataArrayMultiChannel
  {
    #region Data
    //----------------------------------------------------------------------------
    protected static int  ARRAY_SIZE = 13;
    //----------------------------------------------------------------------------
    #endregion

    #region Constructors
    //----------------------------------------------------------------------------
    /// <summary>
    /// Default Constructor.
    /// </summary>
    public DataArray4Channel() : base(ARRAY_SIZE){}
    //----------------------------------------------------------------------------
    #endregion

    #region Methods
    //----------------------------------------------------------------------------
    #endregion

  }//DataArray4Channel
}//namespace...
