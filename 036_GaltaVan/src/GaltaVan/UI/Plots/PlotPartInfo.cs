using System.Windows.Forms;
using GaltaVan.Drawing;

namespace GaltaVan.UI.Plots
{
  public abstract class PlotPartInfo
  {
    public object customData;

    /// <summary>
    /// Order of a part's data positions: rising, falling, mixed, or not yet known.
    /// </summary>
    public const int ASCENDING=0;
    public const int DESCENDING=1;
    public const int UNSORTED=2;
    public const int UNDEFINED=3;

    public abstract PlotPart create(Plot plot);

    /// <summary>
    /// Captures the part's custom data so create can rebuild an equivalent part later.
    /// </summary>
    protected PlotPartInfo(PlotPart plotPart)
    {
      customData=plotPart.getCustomData();
    }
  }
}
