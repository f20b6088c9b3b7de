namespace GaltaVan.UI.Plots
{
  /// <summary>
  /// Plot interactor that CoordinateSelectMode installs while an axis coordinate is chosen.
  /// </summary>
  public class AxisCoordinateChooser : PlotInteractorAdapter
  {
    protected IPlotContainer plotContainer;

    public AxisCoordinateChooser(IPlotContainer plotContainer)
    {
      this.plotContainer = plotContainer;
    }
  }
}
