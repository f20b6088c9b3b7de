using System.Windows.Forms;
using GaltaVan.Drawing;

namespace GaltaVan.UI.Plots
{
  public abstract class PlotPartInfo
  {
    public object customData;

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
