/*
 * Exposes a single line segment as a data array with two points, or with none once it is removed.
 * SetLine and RemoveLine both call DataChanged, so the base class recomputes its valid points on
 * the next lock.
 */
using GaltaVan.Util;

namespace GaltaVan.UI.Plots
{
  #region LinePlotDataArray
  public sealed class LinePlotDataArray : PlotDataArray
  {
    private double startX;
    private double startY;
    private double endX;
    private double endY;
    bool hasLine;

    public void SetLine(double startX,double startY,double endX,double endY)
    {
      this.startX=startX;
      this.startY=startY;
      this.endX=endX;
      this.endY=endY;
      hasLine=true;

      DataChanged();
    }

    public void RemoveLine()
    {
      hasLine=false;

      DataChanged();
    }

    public override int getNumData()
    {
      return (hasLine) ? 2 : 0;
    }

    /// <summary>
    /// Position 1 yields the start point and any other position yields the end point. Entry 0 gets
    /// the x coordinate and entry 1 the y coordinate.
    /// </summary>
    public override bool getDataAt(int pos, PlotData plotData)
    {
      if(pos==1)
      {
        plotData.entries[0].val=startX;
        plotData.entries[1].val=startY;
      }
      else
      {
        plotData.entries[0].val=endX;
        plotData.entries[1].val=endY;
      }
      
      return true;
    }
    public override PlotDataType[] getDataTypes()
    {
      // Only the second slot is set to Y; the first keeps the enum's default value.
      PlotDataType[] types=new PlotDataType[2];
      types[1]=PlotDataType.Y;

      return types;
    }
  }
  #endregion
}
