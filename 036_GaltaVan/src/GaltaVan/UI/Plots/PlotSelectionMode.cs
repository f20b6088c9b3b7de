namespace GaltaVan.UI.Plots
{
/// <summary>
/// Implements a plotmode in which clicking selects plot parts, using the logic provided in the
/// PlotPartSelector class; the selection is handed on to the plot container.
/// </summary>
public class PlotSelectionMode : IPermanentMode
{
	protected IPlotContainer plotContainer;
	protected PlotPartSelector plotPartSelector;

	public PlotSelectionMode(IPlotContainer plotContainer)
	{
		this.plotContainer = plotContainer;
		plotPartSelector = new PlotPartSelector(plotContainer, true);
	}

	public virtual void onEnterMode(IUIMode previousMode)
	{
		plotContainer.SetInteractors(new IPlotInteractor[] {plotPartSelector});
	}

	public virtual void onLeaveMode(IUIMode newMode)
	{
		plotContainer.SetInteractors(null);
	}

	public virtual bool canChangeMode()
	{
		return true;
	}

	public virtual void onEnterTemporaryMode(IUIMode temporaryMode)
	{
		plotContainer.SetInteractors(null);
	}

	public virtual void onRestoreMode(IUIMode fromTemporaryMode)
	{
		plotContainer.SetInteractors(new IPlotInteractor[] {plotPartSelector});
	}
}
}
