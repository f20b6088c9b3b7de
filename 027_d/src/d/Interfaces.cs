/*
 * Declares the enums, a delegate and interfaces that connect canvas hosting, mouse input, timers,
 * animation progress, layer drawing, progress panels and graph views; none contains an
 * implementation. ICanvasContainer combines coordinate conversion and mouse capture with
 * ICanvasLayerProvider, and IGraphView ties a visual graph provider to canvases, progress panels
 * and command bindings. Several members and enum values keep one- or two-letter names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.NetMemProfiler.Visualization;
using GaltaVan.UI;
using GaltaVan.Threading;
using d;

namespace d {
    /// <summary>
    /// Values run 0, 1, 2, 4 rather than 0 to 3, yet the enum is not marked Flags.
    /// </summary>
    public enum CanvasMouseButton {
        Always = 0,
        NoNewObjects = 1,
        Auto = 2,
        Never = 4
    }

    public enum DHe {
        Auto,

        Manual
    }

    /// <summary>
    /// Implementations convert between screen and graph coordinates and must keep mouse capture
    /// paired with ReleaseCapture.
    /// </summary>
    public interface ICanvasContainer : ICanvasLayerProvider {
        /// <summary>
        /// Gets the graph that this graph view shows.
        /// </summary>
        AnimatedCanvas Graph { get; }

        /// <summary>
        /// Treat mouse input as captured
        /// </summary>
        void CaptureMouse();

        /// <summary>
        /// Ends mouse capture
        /// </summary>
        void ReleaseCapture();

        /// <summary>
        /// Converts the screen coordinates to graph coordinates.
        /// </summary>
        /// <param name="point">The position in screen coordinates.</param>
        /// <returns>The corresponding position in graph coordinates.</returns>
        PointD ScreenToGraph( Point point );

        event EventHandler D;
        RectangleD Y { get; }

        RectangleD U { get; }

        RectangleD b { get; }

        RectangleD l { get; }


    }
    /// <summary>
    /// Progress is a nullable double, so an implementation can report no current value, with
    /// separate events for progress changes and completion.
    /// </summary>
    public interface IGraphAnimationClock {
        event EventHandler Completed;
        event EventHandler ProgressChanged;
        double? CurrentProgress { get; }
    }
    /// <summary>
    /// Specifies the transformation between two coordinate systems.
    /// </summary>
    public interface ICoordinateTransform {
        PointD Transform( PointD p );
    }

    /// <summary>
    /// Extends IDisposable, so whoever creates a timer must dispose it, and Interval can be changed
    /// between Start and Stop.
    /// </summary>
    public interface ICanvasTimer : IDisposable {
        event EventHandler Tick;

        TimeSpan Interval { get; set; }
        void Start();
        void Stop();
    }
    public enum CanvasRenderContents {
        b,
        f
    }
    public delegate void DHH();
    public interface ICanvasLayerProvider {
        /// <summary>
        /// The object returned here is the drawing context that must be passed back to
        /// EndLayerDrawing for the same layer.
        /// </summary>
        object BeginLayerDrawing( CanvasLayer layer, CanvasRenderContents contents, bool freezable );
        void EndLayerDrawing( CanvasLayer layer, object drawingContext );
    }
    public interface IProgressPanel {
        bool IsShown { get; set; }
        string MessageText { get; set; }
        /// <summary>
        /// Nullable, so a panel can show a message without any progress value.
        /// </summary>
        int? ProgressValue { get; set; }
        bool IsDetailFirst { get; set; }
        bool IsButtonVisible { get; set; }
        event EventHandler LinkClicked;
        event EventHandler ButtonClicked;
    }
    public enum ElementAnimation : byte {
        d = 0,
        l = 1,
        N = 2
    }
    public enum CanvasShapeType : byte {
        M = 0,
        F = 1,
        l = 2
    }
    /// <summary>
    /// A Flags enum: O is 0 and the others are single bits, so values combine, e.g. b | H gives 3.
    /// </summary>
    [Flags]
    public enum PointOptions {
        O = 0,
        b = 1,
        H = 2,
        R = 4
    }
    public enum LineDirection : byte {
        N = 0,
        s = 1,
        A = 2,
        Q = 3
    }
    public enum CanvasArrowType : byte {
        p = 0,
        Q = 1,
        A = 2
    }
    /// <summary>
    /// Start receives the canvas to work on, and Stop takes no argument, so an implementation must
    /// keep that canvas itself between the two calls.
    /// </summary>
    public interface Dvl {
        ICanvasMouseHandler MouseHandler { get; }
        void Start( AnimatedCanvas a );
        void Stop();
    }
    /// <summary>
    /// Receives each kind of canvas mouse event separately; button events carry
    /// CanvasMouseButtonEventArgs and wheel events CanvasMouseWheelEventArgs.
    /// </summary>
    public interface ICanvasMouseHandler {
        void MouseMove( CanvasMouseEventArgs a );
        void MouseEnter( CanvasMouseEventArgs a );
        void MouseLeave( CanvasMouseEventArgs a );
        void MouseDown( CanvasMouseButtonEventArgs a );
        void MouseUp( CanvasMouseButtonEventArgs a );
        void MouseClick( CanvasMouseButtonEventArgs a );
        void MouseWheel( CanvasMouseWheelEventArgs a );
        PointD TranslateMousePosition( PointD p );
    }

    public enum CanvasLayer {
        h,
        X,
        y,
        I
    }

    public interface IUICommandProvider {
        event GaltaVan.UI.ProcessUICommandEventHandler rJ;
        event GaltaVan.UI.UpdateUICommandEventHandler j;
    }

    public enum Dwc {
        k,
        f,
        Q
    }
    public interface IGraphView {
        IVisualGraphProvider s { get; }
        AnimatedCanvas Vq { get; }
        AnimatedCanvas x { get; }
        bool y { get; set; }
        string L { get; set; }
        IGraphElementPanelButtonView e { get; }
        IProgressPanel r { get; }
        IProgressPanel i { get; }
        void Ci( Dwx[] a );
        event EventHandler<Dwv> W;
        UICommandBindingCollection m { get; }
    }
    /// <summary>
    /// Adds only a settable GraphOverviewPlacement to IGraphView.
    /// </summary>
    public interface IDualGraphView : IGraphView {
        GraphOverviewPlacement d { get; set; }
    }
    public enum Dwk {
        k = 0,
        E = 1
    }
    /// <summary>
    /// The three layout methods share the graph, NodeLayer array and VisualNode parameters; only Y
    /// returns an AsyncOp instead of a finished VisualGraphLayout.
    /// </summary>
    public interface IVisualGraphProvider {
        VisualGraph Uv( object a );
        VisualGraphLayout q( VisualGraph a, NodeLayer[] b, VisualNode c, VisualGraphChanges d );
        VisualGraphLayout a( VisualGraph a, NodeLayer[] b, VisualNode c, bool[] d );
        AsyncOp<VisualGraphLayout> Y( VisualGraph a, NodeLayer[] b, VisualNode c, ICollection<GraphNodeId[]> d, bool[] e );
    }

    public interface IGraphElementPanelButtonView {
        bool D { get; }

        GaltaVan.UI.RectangleD e( GaltaVan.UI.RectangleD a, GaltaVan.UI.PointD p );
        void p();
        event EventHandler X;
        event EventHandler L;
    }
    public enum GraphOverviewPlacement {
        l,
        r,
        A,
        e
    }

}
