/*
 * Holds how a curve is drawn: the line pen, whether points are connected (DC_NONE or DC_LINE) and
 * the data symbol, defaulting to a thin red line and a red-outlined symbol. The copy constructor
 * builds new PenDescr and DataSymbol objects from the source's ones and keeps null as null. Clone
 * goes through that constructor, so a copy does not share its pen or symbol with the original.
 */
using System;
using System.Drawing;

namespace GaltaVan.UI.Plots
{
  public sealed class CurveAppearance : ICloneable
  {
    public PenDescr curvePen=new PenDescr(Color.Red,0.75f,GraphicsUnit.Point);
    public int dataConnect=DC_LINE;
    public DataSymbol symbol=new DataSymbol(0,new Size(150,150),
                                             new PenDescr(Color.Red,0.75f,GraphicsUnit.Point),Color.Transparent);

    public const int DC_NONE=0;
    public const int DC_LINE=1;

    /// <summary>
    /// Order of a curve's X values: rising, falling, mixed, or not yet known.
    /// </summary>
    public const int DATA_ORDER_ASCENDING=0;
    public const int DATA_ORDER_DESCENDING=1;
    public const int DATA_ORDER_UNORDERED=2;
    public const int DATA_ORDER_UNKNOWN=3;

    public CurveAppearance(PenDescr curvePen,int dataConnect,DataSymbol symbol)
    {
      this.curvePen=curvePen;
      this.dataConnect=dataConnect;
      this.symbol=symbol;
    }

    public CurveAppearance(CurveAppearance appearance)
    {
      curvePen=(appearance.curvePen!=null) ? new PenDescr(appearance.curvePen) : null;
      dataConnect=appearance.dataConnect;      
      symbol=(appearance.symbol!=null) ? new DataSymbol(appearance.symbol) : null;      
    }

    #region ICloneable Members

    public object Clone()
    {
      return new CurveAppearance(this);
    }

    #endregion
  }
}
