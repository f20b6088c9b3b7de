using System.Drawing;

namespace GaltaVan.UI.Plots
{
/// <summary>
/// Implements a plotmode that enables zooming using the logic provided in the
/// ZoomInteractor class.
/// </summary>
public class ZoomMode : IPermanentMode
{
	protected IPlotContainer plotContainer;
	protected ZoomInteractor zoomInteractor;
	private Color zoomRectColor = Color.White;

	public ZoomMode(IPlotContainer plotContainer)
	{
		this.plotContainer = plotContainer;
		zoomInteractor = new ZoomInteractor(plotContainer);
	}

	public Color getZoomRectColor()
	{
		return zoomRectColor;
	}

	public void setZoomRectColor(Color value)
	{
		zoomRectColor = value;
	}

	public ZoomDirection getZoomDirection()
	{
		return zoomInteractor.getZoomDirection();
	}

	public void setZoomDirection(ZoomDirection value)
	{
		zoomInteractor.setZoomDirection(value);
	}

	/// <summary>
	/// The zoom interactor is installed only while this mode is active. Leaving it or entering a
	/// temporary mode clears the interactors, and returning from the temporary mode installs it
	/// again.
	/// </summary>
	public virtual void onEnterMode(IUIMode previousMode)
	{
		plotContainer.SetInteractors(new IPlotInteractor[] {zoomInteractor});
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
		plotContainer.SetInteractors(new IPlotInteractor[] {zoomInteractor});
	}
}
}
