/*
 * Declares the event-handler delegates and the contracts that connect a plot to the control
 * hosting it and to the interactors that handle user input. A container implementing
 * IPlotContainer owns an ordered list of IPlotInteractor objects, each receiving paint, mouse,
 * keyboard, focus and scroll calls. The container also tracks the selected plot parts and the
 * current UI mode. Plot parts reach their drawing area and scale settings through
 * IPlotPartContainer. A "posterity" curve can be kept across modes through
 * IPlotInteractionManager, with modes reporting whether they need or produce one.
 */
namespace GaltaVan.UI.Plots;

using System;
using System.Drawing;

using GaltaVan.Drawing;
using GaltaVan.Util;

public delegate void AxisCoordinateEventHandler( object sender, AxisCoordinateEventArgs e );
public delegate void AxisIntervalEventHandler( object sender, AxisIntervalEventArgs e );
public delegate void RangeChangeEventHandler( object sender, RangeChangeEventArgs e );
public delegate void ManualScaleEventHandler( object sender, ManualScaleEventArgs e );
public delegate void ScaleScrollEventHandler( object sender, ScaleScrollEventArgs e );
public delegate void SingleEndScaleChangeEventHandler( object sender, SingleEndScaleChangeEventArgs e );
public delegate void PlotPartEventHandler( object sender, PlotPartEventArgs e );
/// <summary>
/// Unlike the other handlers, this one names its first parameter source rather than sender; callers
/// are unaffected, since only the types matter for delegate compatibility.
/// </summary>
public delegate void PlotPartsEventHandler( object source, PlotPartsEventArgs e );
public delegate void DataPointMoveEventHandler( object sender, DataPointMoveEventArgs e );
public delegate void EventMoveEventHandler( object sender, EventMoveEventArgs e );

//----------------------------------------------------------------------

public interface IPlotPartContainer {
    RectangleF PlotPartArea { get; }
    RectangleF InnerRect { get; }
    void AddPlotText( PlotText plotText );
    bool OptimizeDrawing { get; }
    bool OneToOneResolution { get; }
    GraphicsScale GraphicsScale { get; }
} // interface IPlotPartContainer

public interface IPlotSelectionListener {
    void plotPartsSelected( PlotPart[] plotParts );
} // interface IPlotSelectionListener

public interface IPlotListener {
    void axisRangeChanged( Axis axis, Range range );
    void axisRangeSet( Axis axis, Range range );
} // interface IPlotListener

//----------------------------------------------------------------------

/// <summary>
///  Interface defining a plot container for a Plot control, which is
///  a typical windows control with Plot logic and a paint method.
/// </summary>
public interface IPlotContainer {

    /// <summary>
    /// Two factories are exposed: one for painting and one for measuring, so layout code can
    /// measure without a paint surface.
    /// </summary>
    HybridGraphics CreateGraphics();
    HybridGraphics CreateMetricsGraphics();
    
    System.Windows.Forms.DragDropEffects DoDragDrop(Object _object);

    /// <summary>
    /// Capture is set and queried through a separate setter and getter.
    /// </summary>
    void setCapture( bool capture );
    bool getCapture();

    Plot getPlot();
    void setCursorPos(int x, int y);
    void clipCursor( RectangleF rect );
    void Redraw();
    void Redraw(RectangleF area);
    void ContinuousScroll(float xSpeed, float ySpeed);
    void invalidateAutoscale(AxisType axisType);
    void saveZoomState(int id, bool merge);
    
    /// <summary>
    ///  Sets IPlotInteractors to the container. This replaces the currently used
    ///  IPlotInteractors.
    /// </summary>
    /// <param name="interactors"></param>
    /// <returns>The old IPlotInteractors</returns>
    IPlotInteractor[] SetInteractors(IPlotInteractor[] interactors);
    /// <summary>
    ///  Add an IPlotInteractor to the list of IPlotInteractors. They will be fired in the
    ///  order they appear.
    /// </summary>
    /// <param name="interactor"></param>
    void AddInteractor(IPlotInteractor interactor, bool first);

    PlotPart[] getSelectedPlotParts();
    void setSelectedPlotParts(PlotPart[] plotParts);

    /// <summary>
    /// leaveMode takes no argument, so it works on whatever mode the container currently holds,
    /// which getCurrentMode reports.
    /// </summary>
    void enterMode(IUIMode mode);

    void leaveMode();

    IUIMode getCurrentMode();

    IPlotInteractionManager PlotInteractorManager { get; }
} // interface IPlotContainer

/// <summary>
/// Defines the methods that must be implemented by IPlotInteractor objects.
/// </summary>
public interface IPlotInteractor {
    void Paint( HybridGraphics g, RectangleF paintRect );

    /// <summary>
    /// Every mouse method receives a handled flag and returns a bool, and the key methods also
    /// return one, so a container running interactors in list order can pass a result from one to
    /// the next.
    /// </summary>
    bool mouseEnter( bool handled );
    bool mouseLeave( bool handled );
    bool mouseMove( System.Windows.Forms.MouseEventArgs e,
                          System.Windows.Forms.Keys modifierKeys,
                          bool handled );
    bool mouseUp( System.Windows.Forms.MouseEventArgs e,
                        System.Windows.Forms.Keys modifierKeys,
                        bool handled );
    bool mouseDown( System.Windows.Forms.MouseEventArgs e,
                          System.Windows.Forms.Keys modifierKeys,
                          bool handled );
    bool keyDown(System.Windows.Forms.KeyEventArgs ke);
    bool keyUp(System.Windows.Forms.KeyEventArgs ke);
    bool keyPress(System.Windows.Forms.KeyPressEventArgs kpe);
    void gotFocus();
    void lostFocus();

    /// <summary>
    /// Lets an interactor choose the cursor shown at a given pixel position.
    /// </summary>
    System.Windows.Forms.Cursor getCursor(int cursorPosX, int cursorPosY);

    void plotChanged();
    bool allowScaleChange();

    /// <summary>
    /// canScroll, startScroll and endScroll are called per axis type.
    /// </summary>
    bool canScroll(AxisType axisType);
    void startScroll(AxisType axisType);
    void endScroll(AxisType axisType);

    void Start();
    void Stop();
} // interface IPlotInteractor


/// <summary>
/// A predicate over curves; the true or false result decides acceptance for a single curve.
/// </summary>
internal delegate bool AcceptCurveHandler(XYCurve curve);

/// <summary>
/// Building a curve is deferred to whoever invokes the producer, so SaveCurveForPosterity receives
/// a way to make a curve rather than a curve.
/// </summary>
public delegate XYCurve XYCurveProducer();

public interface IPlotInteractionManager
{
    void SaveCurveForPosterity (XYCurveProducer curveProducer);
    void KeepPosterityCurve ();
    /// <summary>
    /// Tells whether a posterity curve is currently present, which callers can check before calling
    /// CreatePosteriorCurve.
    /// </summary>
    bool HasPosteriorCurve { get; }
    XYCurve CreatePosteriorCurve ();
    void EradicatePosterityCurve ();
}

/// <summary>
/// Modes report through these flags whether they consume or would leave behind a posterity curve.
/// </summary>
public interface IPosterityInputInteractorMode {
    bool RequiresPosterity { get; }

}
public interface IPosterityOutputMode {
    bool WouldProducePosterity { get; }

}
