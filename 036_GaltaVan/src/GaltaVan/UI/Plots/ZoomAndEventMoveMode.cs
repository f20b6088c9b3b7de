using GaltaVan.UI.Plots;
using System.Windows.Forms;

namespace GaltaVan.UI.Plots
{
/// <summary>
/// Implements a plotmode thats enables zooming using the logic provided in the
/// ZoomInteractor class combined with dragging events using the logic provided in the
/// EventMover class.
/// </summary>
public class ZoomAndEventMoveMode : ZoomMode
{
	private EventMover eventMover;

	/// <summary>
	/// Constructs an instance of the ZoomAndEventMoveMode
	/// </summary>
	/// <param name="plotContainer">The plot container that contains the plot</param>
	public ZoomAndEventMoveMode(IPlotContainer plotContainer) : base(plotContainer)
    {
		eventMover = new EventMover(plotContainer);
    }

	/// <summary>
	/// Default accessor method for the EventMover that handles
	/// dragging of events.
	/// </summary>
	public EventMover getEventMover()
    {
		return eventMover;
    }

    /// <summary>
    /// The event mover is listed before the zoom interactor, so it gets the first chance at mouse
    /// input.
    /// </summary>
    public override void onEnterMode(IUIMode previousMode)
    {
		plotContainer.SetInteractors(new IPlotInteractor[] {eventMover, zoomInteractor});
    }

    public override void onLeaveMode(IUIMode newMode)
    {
		plotContainer.SetInteractors(null);
    }

    public override bool canChangeMode()
    {
		return true;
    }

    /// <summary>
    /// Interactors are removed while a temporary mode is active and put back in onRestoreMode.
    /// </summary>
    public override void onEnterTemporaryMode(IUIMode temporaryMode)
    {
		plotContainer.SetInteractors(null);
    }

    public override void onRestoreMode(IUIMode fromTemporaryMode)
    {
		// Must match the list set in onEnterMode so restoring gives the same behaviour as
		// entering.
		plotContainer.SetInteractors(new IPlotInteractor[] {eventMover, zoomInteractor});
    }
}
}
