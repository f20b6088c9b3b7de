using System;

namespace GaltaVan.UI.Plots
{
	/// <summary>
	/// Identifies the tick text of one axis line of an axis.
	/// </summary>
	public class TickTextObjectId : AxisObjectId
	{
    #region Constructor
    /// <summary>
    /// Initializes a new instance of the <see cref="TickTextObjectId"/> class.
    /// </summary>
    /// <param name="axis">The axis that contains this tick text.</param>
    /// <param name="axisLineIndex">Index of the axis line.</param>
    internal TickTextObjectId(Axis axis, int axisLineIndex)
       : base(axis,axisLineIndex)
    {         
    }
    #endregion Constructor

	}

  /// <summary>
  /// Tick text identifier for absolute-time axes that also records the largest time base shown in
  /// its text.
  /// </summary>
  public class AbsTimeTickTextObjectId : TickTextObjectId
  {
    GaltaVan.Util.TimeBase maxTimeBase;
    
    #region Constructor
    /// <summary>
    /// Initializes a new instance of the <see cref="AbsTimeTickTextObjectId"/> class.
    /// </summary>
    /// <param name="axis">The axis that contains this tick text.</param>
    /// <param name="axisLineIndex">Index of the axis line.</param>
    /// <param name="maxTimeBase">The largest time base of the tick text.</param>
    internal AbsTimeTickTextObjectId(Axis axis, int axisLineIndex,GaltaVan.Util.TimeBase maxTimeBase)
       : base(axis,axisLineIndex)
    {
      this.maxTimeBase=maxTimeBase;
    }

    public GaltaVan.Util.TimeBase MaxTimeBase
    {
      get
      {
        return maxTimeBase;
      }
    }
    #endregion Constructor
  }
}
