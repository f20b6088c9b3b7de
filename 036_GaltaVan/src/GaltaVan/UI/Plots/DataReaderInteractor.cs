/*
 * Provides a data-reader mode for a plot. As the pointer moves over the plot area, it snaps to the
 * nearest curve point within a pixel limit, shows that point's formatted coordinates and indices
 * in a floating topmost form, marks the point with an XOR crosshair, and highlights the curve with
 * its associated parts. Pressing the button starts a ruler measured from a snapped curve point, or
 * else from the pointer position on each plain scalar axis; while held, moves show per-axis deltas
 * in the form and an XOR ruler from origin to current point. Start creates the form and must
 * precede mouse events; Stop hides and disposes it. Overlays are XOR-drawn so a second drawing
 * erases them, and the shadowDrawn and rulerDrawn flags record what is on screen, which Paint uses
 * to put them back.
 */
using GaltaVan.Drawing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using GaltaVan.UI;
using GaltaVan.WinInterop;
using Gdi = GaltaVan.WinInterop.Gdi.UnsafeNativeMethods;
using User = GaltaVan.WinInterop.User.UnsafeNativeMethods;
using System.Windows.Forms;
using GaltaVan.Util;

namespace GaltaVan.UI.Plots
{
        /// <summary>
        /// Members below work on the plot taken from the container at construction; the
        /// IPlotInteractor region at the end holds the callbacks that drive the rest.
        /// </summary>
        public class DataReaderInteractor : IPlotInteractor
        {
            /// <summary>
            /// Pairs an axis with a coordinate in that axis's own units, as produced by
            /// ScreenToAxis or read from a data point; used for ruler origins and for ruler
            /// destinations alike.
            /// </summary>
            private class AxisAndCoord
            {
                private ScalarAxis axis;
                private double coord;
                internal AxisAndCoord(ScalarAxis axis, double coord)
                {
                    this.axis = axis;
                    this.coord = coord;
                }

                public ScalarAxis Axis
                {
                    get { return axis; }
                }

                public double Coord
                {
                    get { return coord; }
                }
            }

            /// <summary>
            /// Ruler origin used when the press was not near any curve: one entry per X and per Y
            /// scalar axis, each holding the press position converted into that axis's units.
            /// </summary>
            private class MultiAxisOrigin
            {
                private List<AxisAndCoord> xAxes;
                private List<AxisAndCoord> yAxes;
                internal MultiAxisOrigin(List<AxisAndCoord> xAxes, List<AxisAndCoord> yAxes)
                {
                    this.xAxes = xAxes;
                    this.yAxes = yAxes;
                }

                internal List<AxisAndCoord> XAxes
                {
                    get { return xAxes; }
                }

                internal List<AxisAndCoord> YAxes
                {
                    get { return yAxes; }
                }
            }

            /// <summary>
            /// Result of FindSnap: the winning curve and the distance record for its closest point,
            /// whose X and Y are in plot coordinates.
            /// </summary>
            private class CurveDataPointAndLineDistance
            {
                private XYCurve curve;
                private DataPointAndLineDistance dist;
                internal CurveDataPointAndLineDistance(XYCurve curve, DataPointAndLineDistance dist)
                {
                    this.curve = curve;
                    this.dist = dist;
                }

                internal XYCurve Curve
                {
                    get { return curve; }
                }

                internal DataPointAndLineDistance Dist
                {
                    get { return dist; }
                }
            }

            /// <summary>
            /// One row of the ruler readout: a label that already contains RTF markup, and the
            /// formatted value.
            /// </summary>
            private class LabelledString
            {
                private string label;
                private string val;
                internal LabelledString(string label, string val)
                {
                    this.label = label;
                    this.val = val;
                }

                internal string Label
                {
                    get { return label; }
                }

                internal string Value
                {
                    get { return val; }
                }
            }

            /// <summary>
            /// Half-length in pixels of each crosshair arm; drawShadow draws from 16 before to 16
            /// after the centre, 33 pixels per line.
            /// </summary>
            private const int SHADOW_SIZE = 16;

            /// <summary>
            /// Upper bound for arrowhead length; DrawRuler reduces it to a fifth of the ruler's
            /// longer side for short rulers.
            /// </summary>
            private const int ArrowSize = 8;
            /// <summary>
            /// Largest pixel distance from the pointer at which a curve point may be snapped to;
            /// beyond it FindSnap reports nothing.
            /// </summary>
            private const int MAX_DISTANCE = 25;
            /// <summary>
            /// Curve filters passed to FindSnap during ruler mode; built once in the constructor so
            /// the same delegate instances are reused on each move.
            /// </summary>
            private AcceptCurveHandler acceptRulerMultiAxisHandler;
            private AcceptCurveHandler acceptRulerCurveHandler;
            private IPlotContainer plotContainer;
            private Plot plot;
            private Control control;
            /// <summary>
            /// Created in Start and disposed in Stop; showReaderForm and updateReaderForm use it
            /// without a null check, so mouse callbacks must arrive between those two calls.
            /// </summary>
            private DataReaderForm readerForm = null;
            /// <summary>
            /// True while the form window is visible; showReaderForm and hideReaderForm switch it
            /// so the window is shown or hidden only on a change.
            /// </summary>
            private bool readerFormShown = false;
            /// <summary>
            /// Centre of the crosshair in pixels of the container's drawing surface, kept so the
            /// same crosshair can be XOR-drawn again to erase it.
            /// </summary>
            private int /*int_coord*/ shadowX;
            private int /*int_coord*/ shadowY;
            /// <summary>
            /// True while the crosshair is on screen; since XOR drawing toggles, each draw must
            /// flip this flag or later draws will add instead of erase.
            /// </summary>
            private bool shadowDrawn = false;

            /// <summary>
            /// Ruler bounding box in pixels, set by SetRuler from min and max values so left &lt;=
            /// right and top &lt;= bottom.
            /// </summary>
            private Rect rulerPixRect;
            /// <summary>
            /// Ruler start in pixels; it is always a corner of rulerPixRect, which DrawRuler uses
            /// to tell which edges belong to the destination.
            /// </summary>
            private Point /*int_coord*/ rulerPixOrigin;
            /// <summary>
            /// Same toggling rule as shadowDrawn, for the ruler.
            /// </summary>
            private bool rulerDrawn = false;

            /// <summary>
            /// Side of the plot area against which UpdateReaderFormPosition places the form.
            /// </summary>
            private DataReaderFormLocation formLocation = DataReaderFormLocation.Left;
            private bool showIndices = true;
            /// <summary>
            /// Formats passed to NumberConvert: the prefix format when a unit is known, the
            /// standard one when none is.
            /// </summary>
            private string stdFormatString = "######e";
            private string prefixFormatString = "######. p";

            /// <summary>
            /// Set between mouseEnter and mouseLeave; endScroll refreshes the readout only while it
            /// is true.
            /// </summary>
            private bool inside = false;
            /// <summary>
            /// Currently highlighted curves, with their saved line and symbol pen colours at
            /// matching positions so updateHighLight can restore them; all three are null when
            /// nothing is highlighted.
            /// </summary>
            private XYCurve[] lastMinCurves;
            private Color[] lastMinCurveColors = null;
            private Color[] lastMinCurveSymbolColors = null;
            /// <summary>
            /// Colour painted onto highlighted curves; Color.Transparent switches highlighting off
            /// in updateHighLight.
            /// </summary>
            private Color curveHighlightColor = System.Drawing.Color.White;
            /// <summary>
            /// Loaded from an embedded resource named datareader.cur scoped to this type's
            /// namespace, and returned for every position by getCursor.
            /// </summary>
            private Cursor cursor = new Cursor(typeof(DataReaderInteractor), "datareader.cur");

            /// <summary>
            /// True from a mouseDown that starts a ruler until mouseUp; selects the ruler branch of
            /// updateReaderForm.
            /// </summary>
            private bool isRulering = false;
            /// <summary>
            /// Ruler origin when the press snapped to a curve: that curve and the point in its plot
            /// coordinates. mouseDown sets either these two or rulerMultiOrigin, and mouseUp clears
            /// all three.
            /// </summary>
            private XYCurve measuredCurve;
            private PointDEx rulerCurveOrigin;
            private MultiAxisOrigin rulerMultiOrigin;

            /// <summary>
            /// Curve that Start added to the plot, remembered so Stop removes that same part.
            /// </summary>
            private XYCurve m_addedPosterityCurve = null;

            /// <summary>
            /// The plot is read once here into the plot field, while UpdateReaderFormPosition,
            /// Start and Stop call getPlot again.
            /// </summary>
            public DataReaderInteractor(IPlotContainer plotContainer, Control control,
                bool showIndices)
            {
                this.plotContainer = plotContainer;
                this.plot = plotContainer.getPlot();
                this.control = control;
                this.acceptRulerMultiAxisHandler = new AcceptCurveHandler(this.AcceptRulerMultiAxis);
                this.acceptRulerCurveHandler = new AcceptCurveHandler(this.AcceptRulerCurve);
                // readerForm is still null here, so this only stores the flag; Start applies it to
                // the form.
                setShowDataReaderIndices(showIndices);
            }

            public bool getShowDataReaderIndices()
            {
                return this.showIndices;
            }

            /// <summary>
            /// Only a real change reaches the form, because UpdateFormShowIndices resizes relative
            /// to the current height and two calls with the same value would shrink or grow it
            /// twice.
            /// </summary>
            public void setShowDataReaderIndices(bool value)
            {
                if (value != this.showIndices)
                {
                    this.showIndices = value;
                    if (readerForm != null)
                    {
                        UpdateFormShowIndices();
                    }
                }
            }

            /// <summary>
            /// Shows or hides the index panel and changes the client height by the panel height;
            /// e.g. a 200-pixel client with a 40-pixel panel becomes 160 on hiding and 240 on
            /// showing, so hide and show calls must stay paired.
            /// </summary>
            void UpdateFormShowIndices()
            {
                if (!this.showIndices)
                {
                    readerForm.indicesPanel.Visible = false;
                    readerForm.ClientSize = new Size(
                        readerForm.ClientSize.Width,
                        readerForm.ClientSize.Height - readerForm.indicesPanel.Height);
                }
                else
                {
                    readerForm.indicesPanel.Visible = true;
                    readerForm.ClientSize = new Size(
                        readerForm.ClientSize.Width,
                        readerForm.ClientSize.Height + readerForm.indicesPanel.Height);
                }
            }

            public DataReaderFormLocation FormLocation
            {
                get { return formLocation; }
                set { formLocation = value; }
            }

            public string StdFormatString
            {
                get { return stdFormatString; }
                set { stdFormatString = value; }
            }

            public string PrefixFormatString
            {
                get { return prefixFormatString; }
                set { prefixFormatString = value; }
            }

            public Color getCurveHighlightColor()
            {
                return this.curveHighlightColor;
            }

            /// <summary>
            /// Applies from the next updateHighLight that changes the highlighted set; curves
            /// highlighted already keep the old colour, because an unchanged set returns early
            /// there.
            /// </summary>
            public void setCurveHightLightColor(Color value)
            {
                this.curveHighlightColor = value;
            }

            /// <summary>
            /// XOR-draws a crosshair at shadowX, shadowY. With null graphics it creates its own
            /// from the container, disposes it afterwards, and returns quietly if none can be made.
            /// The pen is the plot background XOR white, so where the background shows, the XOR
            /// result is white, and drawing the same lines again restores the pixels.
            /// </summary>
            private void drawShadow(HybridGraphics g)
            {
                bool border = false;
                if (g == null)
                {
                    g = plotContainer.CreateGraphics();
                    if (g == null)
                    {
                        return;
                    }
                    border = true;
                }

                IntPtr pen = Gdi.CreatePen(Gdi.PS_SOLID, 1, Gdi.RGB(plot.getPlotPartBkColor()) ^ Gdi.RGB(Color.White));

                // Drawing goes directly to the HDC through GDI, because the XOR raster mode is set
                // on that DC with SetROP2.
                IntPtr hDC = g.GetHdc();
                int oldRop = Gdi.SetROP2(hDC, Gdi.R2_XORPEN);
                IntPtr oldPen = Gdi.SelectObject(hDC, pen);
                // GDI LineTo stops one pixel short of its end point, hence the +1, making both
                // arms symmetric about the centre.
                Gdi.MoveToEx(hDC, shadowX - SHADOW_SIZE, shadowY, null);
                Gdi.LineTo(hDC, shadowX + SHADOW_SIZE + 1, shadowY);
                Gdi.MoveToEx(hDC, shadowX, shadowY - SHADOW_SIZE, null);
                Gdi.LineTo(hDC, shadowX, shadowY + SHADOW_SIZE + 1);
                // The old pen and raster mode are restored before the DC is released, and the pen
                // is deleted only after being deselected.
                Gdi.SelectObject(hDC, oldPen);
                Gdi.SetROP2(hDC, oldRop);
                g.ReleaseHdc(hDC);
                Gdi.DeleteObject(pen);

                if (border)
                {
                    g.Dispose();
                }
            }

            /// <summary>
            /// Moves the crosshair: erases the old one if shown, then, given a snap result,
            /// converts its plot coordinates to pixels with that curve's X and Y scalers and draws
            /// it there. A null argument only erases.
            /// </summary>
            private void SetShadow(CurveDataPointAndLineDistance curveMinDistData)
            {
                HybridGraphics g = plotContainer.CreateGraphics();
                if (this.shadowDrawn)
                {
                    drawShadow(g);
                    this.shadowDrawn = false;
                }
                if (curveMinDistData != null)
                {
                    XYCurve curveMin = curveMinDistData.Curve;
                    ScalarAxisScaler scalerX = curveMin.XAxisScaler;
                    ScalarAxisScaler scalerY = curveMin.YAxisScaler;
                    DataPointAndLineDistance dist = curveMinDistData.Dist;
                    this.shadowX = scalerX.PlotToScreen(dist.X);
                    this.shadowY = scalerY.PlotToScreen(dist.Y);
                    drawShadow(g);
                    this.shadowDrawn = true;
                }
                if (g != null)
                {
                    g.Dispose();
                }
            }

            /// <summary>
            /// XOR-draws the ruler described by rulerPixRect and rulerPixOrigin, or erases it if it
            /// is already on screen. A horizontal arrowed line crosses the middle of the box and a
            /// vertical one runs down it, each with short cross ticks at the source and destination
            /// positions.
            /// </summary>
            private void DrawRuler(HybridGraphics g)
            {
                bool border = false;
                if (g == null)
                {
                    g = plotContainer.CreateGraphics();
                    if (g == null)
                    {
                        return;
                    }
                    border = true;
                }

                IntPtr pen = Gdi.CreatePen(Gdi.PS_SOLID, 1, Gdi.RGB(plot.getPlotPartBkColor()) ^ Gdi.RGB(Color.White));

                IntPtr hDC = g.GetHdc();
                int oldRop = Gdi.SetROP2(hDC, Gdi.R2_XORPEN);
                IntPtr oldPen = Gdi.SelectObject(hDC, pen);

                // Parameters
                int xSize = rulerPixRect.right - rulerPixRect.left;
                int ySize = rulerPixRect.bottom - rulerPixRect.top;
                int maxSize = System.Math.Max(xSize, ySize);

                // A direction is drawn only if its extent is at least half the longer one.
                // Example: a 200 by 30 box gives maxSize 200, so the horizontal line shows (200 >=
                // 100) and the vertical one does not (30 < 100); arrowSize = min(8, 40) = 8,
                // arrowHorzSize 2, arrowVertSize 16. A zero-sized box shows both lines with
                // zero-length arrows.
                bool showHLine = (xSize >= maxSize / 2);
                bool showVLine = (ySize >= maxSize / 2);
                int arrowSize = System.Math.Min(ArrowSize, maxSize / 5);
                int arrowHorzSize = arrowSize / 4;
                int arrowVertSize = arrowSize * 2;
                int midPosY = (rulerPixRect.top + rulerPixRect.bottom) / 2;
                int midPosX = (rulerPixRect.left + rulerPixRect.right) / 2;

                int srcX = rulerPixOrigin.X;
                // Because the origin is a corner, the destination is the edge the origin is not
                // on; when both share an x, left equals right and destX is that same column.
                int destX = (srcX == rulerPixRect.left) ? rulerPixRect.right : rulerPixRect.left;
                int srcY = rulerPixOrigin.Y;
                int destY = (srcY == rulerPixRect.top) ? rulerPixRect.bottom : rulerPixRect.top;

                // Horizontal ruler path
                if (showHLine)
                {
                    // Main horizontal line, then two strokes back from each end forming the right
                    // and left arrowheads.
                    Gdi.MoveToEx(hDC, rulerPixRect.left, midPosY, null);
                    Gdi.LineTo(hDC, rulerPixRect.right + 1, midPosY);
                    Gdi.MoveToEx(hDC, rulerPixRect.right, midPosY, null);
                    Gdi.LineTo(hDC, rulerPixRect.right - arrowSize, midPosY - arrowHorzSize);
                    Gdi.MoveToEx(hDC, rulerPixRect.right, midPosY, null);
                    Gdi.LineTo(hDC, rulerPixRect.right - arrowSize, midPosY + arrowHorzSize);
                    Gdi.MoveToEx(hDC, rulerPixRect.left, midPosY, null);
                    Gdi.LineTo(hDC, rulerPixRect.left + arrowSize, midPosY - arrowHorzSize);
                    Gdi.MoveToEx(hDC, rulerPixRect.left, midPosY, null);
                    Gdi.LineTo(hDC, rulerPixRect.left + arrowSize, midPosY + arrowHorzSize);
                    
                    // Vertical input and output positions
                    Gdi.MoveToEx(hDC, destX, midPosY - arrowVertSize, null);
                    // Tick across the line at the destination x, arrowVertSize pixels above and
                    // below the middle.
                    Gdi.LineTo(hDC, destX, midPosY + arrowVertSize + 1);
                    int srcYLineStart = midPosY - arrowVertSize;
                    int srcYLineEnd = midPosY + arrowVertSize;
                    // With no vertical line nothing else joins the origin to the horizontal line,
                    // so the origin tick is stretched to reach srcY; e.g. a box from y 0 to 60
                    // with the origin at y 0 gives midPosY 30 and a tick from 0 instead of from
                    // 14.
                    if(!showVLine)
                    {
                        srcYLineStart = System.Math.Min(srcYLineStart, srcY);
                        srcYLineEnd = System.Math.Max(srcYLineEnd, srcY);
                    }
                    Gdi.MoveToEx(hDC, srcX, srcYLineStart, null);
                    Gdi.LineTo(hDC, srcX, srcYLineEnd + 1);
                }

                // Vertical ruler path
                if (showVLine)
                {
                    // Same layout turned a quarter turn: main line, arrowheads at bottom and top,
                    // a tick at destY, and an origin tick at srcY stretched to srcX when no
                    // horizontal line is drawn.
                    Gdi.MoveToEx(hDC, midPosX, rulerPixRect.top, null);
                    Gdi.LineTo(hDC, midPosX, rulerPixRect.bottom + 1);
                    Gdi.MoveToEx(hDC, midPosX, rulerPixRect.bottom, null);
                    Gdi.LineTo(hDC, midPosX + arrowHorzSize, rulerPixRect.bottom - arrowSize);
                    Gdi.MoveToEx(hDC, midPosX, rulerPixRect.bottom, null);
                    Gdi.LineTo(hDC, midPosX - arrowHorzSize, rulerPixRect.bottom - arrowSize);
                    Gdi.MoveToEx(hDC, midPosX, rulerPixRect.top, null);
                    Gdi.LineTo(hDC, midPosX + arrowHorzSize, rulerPixRect.top + arrowSize);
                    Gdi.MoveToEx(hDC, midPosX, rulerPixRect.top, null);
                    Gdi.LineTo(hDC, midPosX - arrowHorzSize, rulerPixRect.top + arrowSize);

                    // Horizontal input and output positions
                    Gdi.MoveToEx(hDC, midPosX - arrowVertSize, destY, null);
                    Gdi.LineTo(hDC, midPosX + arrowVertSize + 1, destY);
                    int srcXLineStart = midPosX - arrowVertSize;
                    int srcXLineEnd = midPosX + arrowVertSize;
                    if (!showHLine)
                    {
                        srcXLineStart = System.Math.Min(srcXLineStart, srcX);
                        srcXLineEnd = System.Math.Max(srcXLineEnd, srcX);
                    }
                    Gdi.MoveToEx(hDC, srcXLineStart, srcY, null);
                    Gdi.LineTo(hDC, srcXLineEnd + 1, srcY);
                }

                Gdi.SelectObject(hDC, oldPen);

                Gdi.SetROP2(hDC, oldRop);
                g.ReleaseHdc(hDC);
                Gdi.DeleteObject(pen);

                if (border)
                {
                    g.Dispose();
                }
            }

            /// <summary>
            /// Erases the ruler by drawing it again, and only when it is on screen, so repeated
            /// calls are harmless.
            /// </summary>
            private void HideRuler()
            {
                if (this.rulerDrawn)
                {
                    HybridGraphics g = plotContainer.CreateGraphics();
                    DrawRuler(g);
                    this.rulerDrawn = false;
                    if (g != null)
                    {
                        g.Dispose();
                    }
                }
            }

            /// <summary>
            /// Erases any current ruler, then looks up the origin's coordinate on the two
            /// destination axes: from the multi-axis origin lists, or from the measured curve's
            /// point when that curve's own axes are the destination axes. Both ends are then mapped
            /// to pixels on the destination axes and the ruler is drawn.
            /// </summary>
            private void SetRuler(AxisAndCoord xDestAxis, AxisAndCoord yDestAxis)
            {
                HybridGraphics g = plotContainer.CreateGraphics();
                if (this.rulerDrawn)
                {
                    DrawRuler(g);
                    this.rulerDrawn = false;
                }

                DoubleEx srcX = DoubleEx.Undefined;
                DoubleEx srcY = DoubleEx.Undefined;
                if (rulerMultiOrigin != null)
                {
                    // Find the axis coordinates of the destination axes
                    srcX = FindAxisCoord(rulerMultiOrigin.XAxes, xDestAxis.Axis);
                    srcY = FindAxisCoord(rulerMultiOrigin.YAxes, yDestAxis.Axis);
                }
                else
                {
                    if (measuredCurve != null)
                    {
                        if(measuredCurve.getXAxis() == xDestAxis.Axis)
                        {
                            srcX = (DoubleEx)rulerCurveOrigin.X;
                        }

                        if(measuredCurve.getYAxis() == yDestAxis.Axis)
                        {
                            srcY = (DoubleEx)rulerCurveOrigin.Y;
                        }
                    }
                }
                // Leaves with rulerDrawn false when the origin lacks a coordinate on either
                // destination axis, so a later Paint or HideRuler draws nothing.
                if (!srcX.Valid || !srcY.Valid)
                {
                    return;
                }

                ScalarAxis xDestScalarAxis = xDestAxis.Axis;
                // Origin and destination go through the same axis, so the ruler's pixels match the
                // deltas shown for those axes even when the origin was recorded on several axes.
                int srcScreenX = xDestScalarAxis.AxisToScreen(srcX.Value);
                int destScreenX = xDestScalarAxis.AxisToScreen(xDestAxis.Coord);

                ScalarAxis yDestScalarAxis = yDestAxis.Axis;
                int srcScreenY = yDestScalarAxis.AxisToScreen(srcY.Value);
                int destScreenY = yDestScalarAxis.AxisToScreen(yDestAxis.Coord);

                rulerPixOrigin = new Point(srcScreenX, srcScreenY);
                // Built from min and max so DrawRuler sees an ordered box whichever way the
                // pointer was dragged.
                rulerPixRect = new Rect(
                    System.Math.Min(srcScreenX, destScreenX),
                    System.Math.Min(srcScreenY, destScreenY),
                    System.Math.Max(srcScreenX, destScreenX),
                    System.Math.Max(srcScreenY, destScreenY)
                    );
                DrawRuler(g);
                rulerDrawn = true;
                if (g != null)
                {
                    g.Dispose();
                }
            }

            /// <summary>
            /// Places the form beside the plot area, level with its top: for Left the form's right
            /// edge meets the area's left edge, for Right the form's left edge meets the area's
            /// right edge. The point is worked out in control client pixels, converted to screen
            /// pixels, and any other location value leaves it at the client origin.
            /// </summary>
            private void UpdateReaderFormPosition()
            {
                RectangleF plotRect = plotContainer.getPlot().PlotPartArea;
                Point p = new Point();
                
                switch (formLocation)
                {
                    case DataReaderFormLocation.Left:
                        p = new Point((int)plotRect.Left - readerForm.Width, (int)plotRect.Top);
                        break;
                    case DataReaderFormLocation.Right:
                        p = new Point((int)plotRect.Right, (int)plotRect.Top);
                        break;
                }

                p = control.PointToScreen(p);
                readerForm.StartPosition = FormStartPosition.Manual;
                readerForm.Location = p;
                

                // Make the window topmost
                IntPtr hWnd = readerForm.Handle;
                // SWP_NOSIZE and SWP_NOMOVE keep the size and the location just set, and
                // SWP_NOACTIVATE keeps the active window unchanged while the form is raised above
                // normal windows.
                User.SetWindowPos(hWnd, User.HWND_TOPMOST, 0, 0, 0, 0,
                    User.SWP_NOSIZE | User.SWP_NOMOVE | User.SWP_NOACTIVATE);
            }
            
            /// <summary>
            /// A mode change hides the form first so the block below runs again, storing the new
            /// mode and re-placing the window before it is shown. SW_SHOWNOACTIVATE shows the
            /// window without activating it.
            /// </summary>
            private void showReaderForm(bool rulerMode)
            {
                if (readerForm.RulerMode != rulerMode)
                {
                    // Need to hide and recreate the form for formatting to work out
                    hideReaderForm();
                }
                if (!this.readerFormShown)
                {
                    readerForm.RulerMode = rulerMode;
                    UpdateReaderFormPosition();
                    
                    User.ShowWindow(readerForm.Handle, User.SW_SHOWNOACTIVATE);
                    // Update paints the form at once rather than waiting for its next paint
                    // message.
                    readerForm.Update();
                    this.readerFormShown = true;
                }
            }

            /// <summary>
            /// Also erases the crosshair and ruler, so every path that hides the form leaves no XOR
            /// overlay behind.
            /// </summary>
            private void hideReaderForm()
            {
                if (this.readerFormShown)
                {
                    User.ShowWindow(readerForm.Handle, User.SW_HIDE);
                    this.readerFormShown = false;
                }
                SetShadow(null);
                HideRuler();
            }

            /// <summary>
            /// Formats one coordinate for the point readout. The scaler's range length is divided
            /// by the plot area's width or height to get value per pixel, which sets how fine the
            /// time formats are. Example on an absolute-time axis: 5000 per pixel exceeds 3600 but
            /// not 86400, giving TimeBase.Hours; at 30 no threshold is exceeded and
            /// TimeBase.Default stays.
            /// </summary>
            private string getLabelText(ScalarAxis axis, ScalarAxisScaler scaler,
                double pos, string curveUnit)
            {
                double valueLength = scaler.GetRange().Length;
                if (axis.AxisType == AxisType.X)
                {
                    valueLength /= plot.PlotPartArea.Width;
                }
                else
                {
                    valueLength /= plot.PlotPartArea.Height;
                }

                switch (axis.UnitType)
                {
                    case AxisUnitType.AbsoluteTime:
                        TimeBase timeBase = TimeBase.Default;
                        if (valueLength > 31622400.0)
                        {
                            timeBase = TimeBase.Years;
                        }
                        else if (valueLength > 2678400.0)
                        {
                            timeBase = TimeBase.Months;
                        }
                        else if (valueLength > 86400.0)
                        {
                            timeBase = TimeBase.Days;
                        }
                        else if (valueLength > 3600.0)
                        {
                            timeBase = TimeBase.Hours;
                        }
                        else if (valueLength > 60.0)
                        {
                            timeBase = TimeBase.Minutes;
                        }

                        StringBuilder builder = new StringBuilder();
                        // The text is built relative to DateTime.Now, after the stored double is
                        // converted to a local DateTime.
                        TimeConvert.GenerateDateDiffStr(DateTime.Now, TimeConvert.DoubleToLocalDateTime(pos), DateTimeFormat.SmartDate, timeBase, builder);
                        return (builder.ToString());

                    case AxisUnitType.RelativeTime:
                        // Finer resolution adds finer fields: 2 per pixel exceeds 1.0 but not 60
                        // and gives the whole-seconds format, while 0.05 exceeds no threshold and
                        // gives the two-decimal seconds format.
                        string formatStr;
                        if (valueLength > 86400.0)
                        {
                            formatStr = "#d";
                        }
                        else if (valueLength > 3600.0)
                        {
                            formatStr = "#d #h";
                        }
                        else if (valueLength > 60.0)
                        {
                            formatStr = "#d #h #m";
                        }
                        else if (valueLength > 1.0)
                        {
                            formatStr = "#d #h #m #s";
                        }
                        else if (valueLength > 0.1)
                        {
                            formatStr = "#d #h #m #.0s";
                        }
                        else
                        {
                            formatStr = "#d #h #m #.00s";
                        }
                        return (NumberConvert.DoubleToString(pos, formatStr, plot.PlotCulture));
                    default:
                        // The axis's own unit string is tried first and the curve's unit only if
                        // that yields no unit; with neither, the standard format is used with no
                        // unit symbol.
                        Unit unit = Unit.Create(axis.getUnitStr());
                        if (unit == null)
                        {
                            unit = Unit.Create(curveUnit);
                        }
                        if (unit != null)
                        {
                            return NumberConvert.DoubleToString(pos, prefixFormatString, unit, plot.PlotCulture) + unit.GetSymbolString(false);
                        }
                        else
                        {
                            return NumberConvert.DoubleToString(pos, stdFormatString, plot.PlotCulture);
                        }
                }
            }

            /// <summary>
            /// Highlights minCurve together with the XYCurves the plot associates with it,
            /// restoring the previous set first. Example: a curve with two associated parts, one of
            /// them an XYCurve, yields [minCurve, thatCurve]. A null argument restores the old set
            /// and clears the saved state; nothing happens while curveHighlightColor is
            /// Transparent.
            /// </summary>
            private void updateHighLight(XYCurve minCurve)
            {
                // Calculate new set of curves that are associated in the same PlotParts
                XYCurve[] newCurves = null;
                if (minCurve != null)
                {
                    PlotPart[] associatedParts = plot.GetPlotPartAssociations(minCurve);
                    if (associatedParts.Length > 0)
                    {
                        ArrayList arr = new ArrayList();
                        arr.Add(minCurve);
                        for (int i = 0; i < associatedParts.Length; ++i)
                        {
                            XYCurve curve = associatedParts[i] as XYCurve;
                            if (curve != null)
                            {
                                arr.Add(curve);
                            }
                        }
                        newCurves = (XYCurve[])arr.ToArray(typeof(XYCurve));
                    }
                    else
                    {
                        newCurves = new XYCurve[] { minCurve };
                    }
                }
                
                // newCurves is a fresh array whenever it is not null, so the reference test only
                // skips the case of both being null; the element-by-element check below catches an
                // unchanged set and returns before any colour is touched or the plot redrawn.
                if (curveHighlightColor != Color.Transparent && lastMinCurves != newCurves)
                {
                    // Restore last curve color
                    if (newCurves != null && lastMinCurves != null &&
                        newCurves.Length == lastMinCurves.Length)
                    {
                        // Check if the sets of curves are the same
                        bool sameSetCurves = true;
                        for (int i = 0; i < newCurves.Length; ++i)
                        {
                            if (newCurves[i] != lastMinCurves[i])
                            {
                                sameSetCurves = false;
                                break;
                            }
                        }
                        if (sameSetCurves)
                        {
                            return;
                        }
                    }

                    // Saved colours are written back by position, relying on the three arrays
                    // having been stored together below; each restored curve goes back to using
                    // plot data colour.
                    if (lastMinCurves != null)
                    {
                        for (int i = 0; i < lastMinCurves.Length; ++i)
                        {
                            lastMinCurves[i].setCurveLinePenColor(lastMinCurveColors[i]);
                            if (lastMinCurves[i].curveAppearance.symbol != null)
                            {
                                lastMinCurves[i].curveAppearance.symbol.getPen().Color = lastMinCurveSymbolColors[i];
                            }
                            lastMinCurves[i].UsePlotDataColor = true;
                        }
                    }

                    Color[] newCurveColors = null;
                    Color[] newCurveSymbolColors = null;
                    if (newCurves != null)
                    {
                        // Colours are saved before being overwritten; a curve without a symbol
                        // leaves a default entry in the symbol array, read back only if that curve
                        // has a symbol when restored.
                        newCurveColors = new Color[newCurves.Length];
                        newCurveSymbolColors = new Color[newCurves.Length];
                        for (int i = 0; i < newCurves.Length; ++i)
                        {
                            newCurveColors[i] = newCurves[i].getCurveLinePenColor();
                            if (newCurves[i].curveAppearance.symbol != null)
                            {
                                newCurveSymbolColors[i] = newCurves[i].curveAppearance.symbol.getPen().Color;
                            }
                            newCurves[i].setCurveLinePenColor(curveHighlightColor);
                            if (newCurves[i].curveAppearance.symbol != null)
                            {
                                newCurves[i].curveAppearance.symbol.getPen().Color = curveHighlightColor;
                            }
                            newCurves[i].UsePlotDataColor = false;
                        }
                    }

                    lastMinCurveColors = newCurveColors;
                    lastMinCurveSymbolColors = newCurveSymbolColors;
                    lastMinCurves = newCurves;

                    // The highlighted set is brought to the top of the plot's drawing order and
                    // the plot area is redrawn; null is passed when nothing is highlighted.
                    plot.SetTopMostPlotParts(newCurves);
                    plotContainer.Redraw(plot.PlotPartArea);
                }
            }

            /// <summary>
            /// Returns unit for the specified axis.
            /// </summary>
            /// <param name="axis">The axis.</param>
            /// <param name="curve">Curve to take the unit from; if null, a curve on the axis is used.</param>
            /// <returns>the Unit of the specified axis or null.</returns>
            private Unit GetUnit(ScalarAxis axis, XYCurve curve)
            {
                try
                {

                    // Time axes always count as seconds, which CalculateDelta uses to choose its
                    // hours-minutes-seconds format.
                    if (axis.UnitType == AxisUnitType.AbsoluteTime ||
                        axis.UnitType == AxisUnitType.RelativeTime)
                    {
                        return GaltaVan.Util.Units.Second;
                    }

                    if (curve == null)
                    {
                        // Without a curve, the loop runs through all plot parts without stopping,
                        // so the last XYCurve on this axis supplies the unit.
                        foreach (PlotPart part in plot.getPlotParts())
                        {
                            XYCurve c = part as XYCurve;
                            if (c != null)
                            {
                                Axis a;
                                if (axis.AxisType == AxisType.X)
                                {
                                    a = c.getXAxis();
                                }
                                else
                                {
                                    a = c.getYAxis();
                                }

                                if (a == axis)
                                {
                                    curve = c;
                                }
                            }
                        }
                    }

                    if (curve != null)
                    {
                        string unitStr = (axis.AxisType == AxisType.X) ? curve.UnitX : curve.UnitY;
                        // A curve with no unit string gives null, as does any exception raised
                        // while the unit is looked up.
                        if (unitStr != null)
                        {
                            return Unit.Create(unitStr);
                        }
                    }

                    return (null);
                }
                catch (Exception)
                {
                    return (null);
                }
            }

            /// <summary>
            /// Builds one ruler row: the label is an RTF group followed by the axis type string, or
            /// X or Y when the axis has none, and the value is toCoord minus fromCoord formatted
            /// according to the unit. Example: 2.0 to 5.5 on an axis with no unit gives 3.5 through
            /// the standard format; a non-scalar axis yields a fixed message with an empty value.
            /// </summary>
            private LabelledString CalculateDelta(double fromCoord, double toCoord, Axis axis, XYCurve curve)
            {
                ScalarAxis scalarAxis = axis as ScalarAxis;

                if (scalarAxis == null)
                {
                    return new LabelledString("Not a scalar axis", "");
                }
                string type = scalarAxis.getTypeStr();
                string axisStr;
                if (type != null && type.Length > 0)
                {
                    axisStr = type;
                }
                else
                {
                    axisStr = (scalarAxis.AxisType == AxisType.X) ? "X" : "Y";
                }
                string label = "{\\f1 D}" + axisStr;

                string val;
                double delta = toCoord - fromCoord;
                Unit unit = GetUnit(scalarAxis, curve);
                // Seconds, which include every time axis through GetUnit, use the
                // hours-minutes-seconds format, called without the plot culture.
                if (unit != null && unit.Equals(GaltaVan.Util.Units.Second))
                {
                    val = NumberConvert.DoubleToString(delta, "##h##m##s");
                }
                else if (unit != null)
                {
                    val = NumberConvert.DoubleToString(delta, prefixFormatString, unit, plot.PlotCulture) + unit.GetSymbolString(false);
                }
                else
                {
                    val = NumberConvert.DoubleToString(delta, stdFormatString, plot.PlotCulture);
                }
                return new LabelledString(label, val);
            }

            /// <summary>
            /// Returns the closest data point on an accepted curve within MAX_DISTANCE pixels of
            /// (x, y), or null when the point is outside the plot area, Alt is held, or nothing is
            /// near enough. A null handler accepts every XYCurve, and the strict &lt; keeps the
            /// earlier curve on equal distances.
            /// </summary>
            private CurveDataPointAndLineDistance FindSnap(int x, int y, AcceptCurveHandler acceptCurveHandler)
            {
                RectangleF plotRect = plot.PlotPartArea;
                if (!plotRect.Contains(x, y))
                {
                    return null;
                }
                Keys keys = Control.ModifierKeys;
                if ((keys & Keys.Alt) == Keys.Alt)
                {
                    return null;
                }
                Point pPos = new Point(x, y);
                PlotPart[] parts = plot.getPlotParts();
                float minDist = Single.MaxValue;
                XYCurve curveMin = null;
                DataPointAndLineDistance bestDist = null;

                for (int i = 0; i < parts.Length; ++i)
                {
                    if (parts[i] is XYCurve)
                    {
                        XYCurve curve = ((XYCurve)parts[i]);
                        if (acceptCurveHandler == null || acceptCurveHandler(curve))
                        {
                            DataPointAndLineDistance dist = curve.findClosestDataPoint(pPos, false);
                            // Example: a closest point 30 pixels away is ignored even when its
                            // curve is the only candidate, since 30 > 25.
                            if (dist != null && dist.distance < minDist && dist.distance <= MAX_DISTANCE)
                            {
                                minDist = dist.distance;
                                bestDist = dist;
                                curveMin = curve;
                            }
                        }
                    }
                }
                if (bestDist == null)
                {
                    return null;
                }

                // When the first search returned a range (endIndex >= 0), the same curve is
                // searched again with the flag set, and that answer replaces the first only if it
                // lies under 10 pixels away.
                if (bestDist.endIndex >= 0)
                {
                    DataPointAndLineDistance slopeDist = curveMin.findClosestDataPoint(pPos, true);
                    if (slopeDist.distance < 10)
                    {
                        bestDist = slopeDist;
                    }
                }

                return new CurveDataPointAndLineDistance(curveMin, bestDist);
            }

            /// <summary>
            /// Linear search by reference; returns the origin coordinate stored for the axis, or
            /// Undefined when the axis had no part in the origin, which callers test with Valid.
            /// </summary>
            private static DoubleEx FindAxisCoord(List<AxisAndCoord> axes, Axis axis)
            {
                for (int i = 0; i < axes.Count; ++i)
                {
                    if (axes[i].Axis == axis)
                    {
                        return (DoubleEx)axes[i].Coord;
                    }
                }
                return DoubleEx.Undefined;
            }

            /// <summary>
            /// Refreshes everything for the pointer at (x, y) in control pixels: inside the plot
            /// area it fills the form in ruler or point mode and updates crosshair, ruler and
            /// highlight; outside it hides the form and clears the highlight.
            /// </summary>
            private void updateReaderForm(int x, int y)
            {
                if (plot.PlotPartArea.Contains(x, y))
                {
                    // Is ruler mode
                    if (isRulering)
                    {
                        // Both overlays are erased before new ones are drawn, so each move leaves
                        // at most one crosshair and one ruler on screen.
                        showReaderForm(true);
                        readerForm.RulerMode = true;
                        SetShadow(null);
                        HideRuler();

                        List<LabelledString> vals = new List<LabelledString>();
                        XYCurve curveMin = null;
                        // Multi-axis origin: snapping considers only curves whose X and Y axes
                        // both had a part in the origin, so the origin has a coordinate on each of
                        // them; deltas run from the origin to the snapped point on that curve's
                        // axes.
                        if(rulerMultiOrigin != null)
                        {
                            CurveDataPointAndLineDistance curveMinDistData = FindSnap(x, y, acceptRulerMultiAxisHandler);
                            SetShadow(curveMinDistData);

                            if (curveMinDistData != null)
                            {
                                DataPointAndLineDistance dist = curveMinDistData.Dist;
                                curveMin = curveMinDistData.Curve;
                                ScalarAxis curveMinXAxis = curveMin.getXAxis();
                                ScalarAxis curveMinYAxis = curveMin.getYAxis();

                                DoubleEx destXCoord = DoubleEx.Undefined;
                                DoubleEx destYCoord = DoubleEx.Undefined;

                                if (curveMinXAxis != null)
                                {
                                    DoubleEx srcX = FindAxisCoord(rulerMultiOrigin.XAxes, curveMinXAxis);
                                    if (srcX.Valid)
                                    {
                                        destXCoord = (DoubleEx)dist.X;
                                        vals.Add(CalculateDelta(srcX.Value, destXCoord.Value, curveMinXAxis, curveMin));
                                    }
                                }
                                if (curveMinYAxis != null)
                                {
                                    DoubleEx srcY = FindAxisCoord(rulerMultiOrigin.YAxes, curveMinYAxis);
                                    if (srcY.Valid)
                                    {
                                        destYCoord = (DoubleEx)dist.Y;
                                        vals.Add(CalculateDelta(srcY.Value, destYCoord.Value, curveMinYAxis, curveMin));
                                    }
                                }
                                // The ruler needs both coordinates; with only one delta the
                                // readout shows it but no ruler is drawn.
                                if (destXCoord.Valid && destYCoord.Valid)
                                {
                                    SetRuler(new AxisAndCoord(curveMinXAxis, destXCoord.Value), new AxisAndCoord(curveMinYAxis, destYCoord.Value));
                                }
                            }
                            else
                            {

                                // Horizontal positions
                                for (int i = 0; i < rulerMultiOrigin.XAxes.Count; ++i)
                                {
                                    // No snap: each origin axis gets a row whose delta runs to the
                                    // pointer position on that axis; e.g. two X axes and one Y
                                    // axis give three rows.
                                    AxisAndCoord srcPos = rulerMultiOrigin.XAxes[i];
                                    double destX = srcPos.Axis.ScreenToAxis(x);
                                    vals.Add(CalculateDelta(srcPos.Coord, destX, srcPos.Axis, null));
                                }

                                // Vertical positions
                                for (int i = 0; i < rulerMultiOrigin.YAxes.Count; ++i)
                                {
                                    AxisAndCoord srcPos = rulerMultiOrigin.YAxes[i];
                                    double destY = srcPos.Axis.ScreenToAxis(y);
                                    vals.Add(CalculateDelta(srcPos.Coord, destY, srcPos.Axis, null));
                                }

                                // The ruler is drawn against the first X and the first Y axis of
                                // the origin only.
                                if (rulerMultiOrigin.XAxes.Count > 0 && rulerMultiOrigin.YAxes.Count > 0)
                                {
                                    ScalarAxis xScalarAxis = rulerMultiOrigin.XAxes[0].Axis;
                                    ScalarAxis yScalarAxis = rulerMultiOrigin.YAxes[0].Axis;
                                        
                                    SetRuler(new AxisAndCoord(xScalarAxis, xScalarAxis.ScreenToAxis(x)), new AxisAndCoord(yScalarAxis, yScalarAxis.ScreenToAxis(y)));
                                }
                            }
                        }
                        else if(rulerCurveOrigin.Valid)
                        {
                            // Curve origin: snapping is limited to curves on the measured curve's
                            // X and Y axes, so a snapped point is in the origin's units; without a
                            // snap the pointer is mapped through the measured curve's axes.
                            DoubleEx destXCoord = DoubleEx.Undefined;
                            DoubleEx destYCoord = DoubleEx.Undefined;
                            CurveDataPointAndLineDistance curveMinDistData = FindSnap(x, y, acceptRulerCurveHandler);
                            SetShadow(curveMinDistData);

                            if (curveMinDistData != null)
                            {
                                DataPointAndLineDistance dist = curveMinDistData.Dist;
                                curveMin = curveMinDistData.Curve;
                                ScalarAxis curveMinXAxis = curveMin.getXAxis();
                                // The accept handler has already required equal axes, so these
                                // tests pass whenever the axis is not null.
                                if (curveMinXAxis == measuredCurve.getXAxis())
                                {
                                    if (curveMinXAxis != null)
                                    {
                                        destXCoord = (DoubleEx)dist.X;
                                    }
                                }
                                ScalarAxis curveMinYAxis = curveMin.getYAxis();
                                if (curveMinYAxis == measuredCurve.getYAxis())
                                {
                                    if (curveMinYAxis != null)
                                    {
                                        destYCoord = (DoubleEx)dist.Y;
                                    }
                                }
                            }
                            else
                            {
                                ScalarAxis xAxis = measuredCurve.getXAxis();
                                ScalarAxis yAxis = measuredCurve.getYAxis();

                                if(xAxis != null)
                                {
                                    destXCoord = (DoubleEx)xAxis.ScreenToAxis(x);
                                }
                                if(yAxis != null)
                                {
                                    destYCoord = (DoubleEx)yAxis.ScreenToAxis(y);
                                }
                            }

                            // Deltas run from the press point on the measured curve; curveMin,
                            // which may be null, only decides which curve GetUnit reads units
                            // from.
                            if(destXCoord.Valid)
                            {
                                vals.Add(CalculateDelta(rulerCurveOrigin.X, destXCoord.Value, measuredCurve.getXAxis(), curveMin));
                            }
                            if (destYCoord.Valid)
                            {
                                vals.Add(CalculateDelta(rulerCurveOrigin.Y, destYCoord.Value, measuredCurve.getYAxis(), curveMin));
                            }

                            if (destXCoord.Valid && destYCoord.Valid)
                            {
                                SetRuler(new AxisAndCoord(measuredCurve.getXAxis(), destXCoord.Value),
                                    new AxisAndCoord(measuredCurve.getYAxis(), destYCoord.Value));
                            }
                        }
                        // Highlight follows the snapped curve, or is cleared when nothing snapped.
                        updateHighLight(curveMin);

                        readerForm.PlotLabel = ((curveMin != null) ? curveMin.getName() : "<No plot>");

                        StringBuilder allVals = new StringBuilder();
                        
                        // RTF control words open the text with a decimal-aligned tab stop so
                        // values after each tab line up; rows after the first are preceded by a
                        // vertical-tab character.
                        allVals.Append("\\tqdec \\tx2200 ");
                        for (int i = 0; i < vals.Count; ++i)
                        {
                            if (i != 0)
                            {
                                allVals.Append("\v");
                            }
                            allVals.Append("{\\b " + vals[i].Label + ":}\\tab " + vals[i].Value);
                        }

                        // The rich text label's whole content is replaced on every move.
                        readerForm.richTextLabel.RTF = allVals.ToString();
                    }
                    else
                    {
                        // Point mode: the RTF panel used for ruler readouts is hidden and the
                        // fixed X, Y and index labels are filled instead.
                        showReaderForm(false);
                        readerForm.RulerMode = false;
                        ((Control)readerForm.panelRTF).Visible = false;

                        // Run the search to find the minimum curve
                        XYCurve curveMin = null;
                        CurveDataPointAndLineDistance curveMinDistData = FindSnap(x, y, null);
                        SetShadow(curveMinDistData);
                        if (curveMinDistData != null)
                        {
                            curveMin = curveMinDistData.Curve;
                            DataPointAndLineDistance dist = curveMinDistData.Dist;
                            ScalarAxisScaler scalerX = curveMin.XAxisScaler;
                            ScalarAxisScaler scalerY = curveMin.YAxisScaler;
                            double posX = dist.X;
                            double posY = dist.Y;
                            // The axis unit type picks the format; the curve's unit string is the
                            // fallback unit when the axis has none.
                            string labelX = getLabelText(curveMin.getXAxis(), scalerX, posX, curveMin.UnitX);
                            string labelY = getLabelText(curveMin.getYAxis(), scalerY, posY, curveMin.UnitY);
                            readerForm.PlotLabel = (curveMin.getName());
                            readerForm.xLabel.Text = labelX;
                            readerForm.yLabel.Text = labelY;
                            if (showIndices)
                            {
                                // Indices are shown 1-based, so data index 0 displays as 1. A
                                // range (endIndex >= 0) shows start and end, a single point shows
                                // Index, and a negative index hides both.
                                if (dist.endIndex >= 0)
                                {
                                    readerForm.startIndexTextLabel.Text = "Start index:";
                                    readerForm.startIndexLabel.Text = Convert.ToString(dist.index + 1);
                                    readerForm.endIndexTextLabel.Text = "End index:";
                                    readerForm.endIndexLabel.Text = Convert.ToString(dist.endIndex + 1);
                                    readerForm.startIndexTextLabel.Visible = true;
                                    readerForm.startIndexLabel.Visible = true;
                                    readerForm.endIndexTextLabel.Visible = true;
                                    readerForm.endIndexLabel.Visible = true;
                                }
                                else
                                {
                                    readerForm.endIndexTextLabel.Visible = false;
                                    readerForm.endIndexLabel.Visible = false;
                                    if (dist.index >= 0)
                                    {
                                        readerForm.startIndexTextLabel.Text = "Index:";
                                        readerForm.startIndexLabel.Text = Convert.ToString(dist.index + 1);
                                        readerForm.startIndexTextLabel.Visible = true;
                                        readerForm.startIndexLabel.Visible = true;
                                    }
                                    else
                                    {
                                        readerForm.startIndexTextLabel.Visible = false;
                                        readerForm.startIndexLabel.Visible = false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no snap the texts are blanked; the end labels are hidden, while
                            // the start labels keep whatever visibility they had.
                            readerForm.PlotLabel = ("<No plot>");
                            readerForm.xLabel.Text = ("");
                            readerForm.yLabel.Text = ("");
                            readerForm.startIndexTextLabel.Text = "Index:";
                            readerForm.startIndexLabel.Text = "";
                            readerForm.endIndexTextLabel.Visible = false;
                            readerForm.endIndexLabel.Visible = false;
                        }
                        updateHighLight(curveMin);
                    }
                }
                else
                {
                    // Outside the plot area the form is hidden, both overlays erased and curve
                    // colours restored.
                    hideReaderForm();
                    updateHighLight(null);
                }
            }

            /// <summary>
            /// Reference comparison of axes, used by AcceptRulerMultiAxis.
            /// </summary>
            private static bool Contains(List<AxisAndCoord> axes, Axis axis)
            {
                for(int i = 0; i <  axes.Count; ++i)
                {
                    if (axes[i].Axis == axis)
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Accepts a curve only if both its axes had a part in the multi-axis origin; it is
            /// passed to FindSnap only while rulerMultiOrigin is set.
            /// </summary>
            private bool AcceptRulerMultiAxis(XYCurve curve)
            {
                Axis xAxis = curve.getXAxis();
                if (!Contains(rulerMultiOrigin.XAxes, xAxis))
                {
                    return false;
                }

                Axis yAxis = curve.getYAxis();
                if (!Contains(rulerMultiOrigin.YAxes, yAxis))
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Accepts curves that share both axes with measuredCurve, so their points can be
            /// compared with the origin directly.
            /// </summary>
            private bool AcceptRulerCurve(XYCurve curve)
            {
                if(curve.getXAxis() == measuredCurve.getXAxis() &&
                    curve.getYAxis() == measuredCurve.getYAxis())
                {
                    return true;
                }
                return false;
            }

            #region IPlotInteractor Members

            /// <summary>
            /// Draws each overlay flagged as shown with the painting graphics and leaves the flags
            /// unchanged, so after a repaint has redrawn the area underneath, the XOR lines come
            /// back and the flags remain true.
            /// </summary>
            public void Paint(HybridGraphics g, RectangleF paintRect)
            {
                if (this.shadowDrawn)
                {
                    drawShadow(g);
                }
                if (this.rulerDrawn)
                {
                    DrawRuler(g);
                }
            }

            public bool mouseEnter(bool handled)
            {
                // Only records that the pointer is inside; the readout appears on the next move.
                inside = true;
                return false;
            }

            public bool mouseLeave(bool handled)
            {
                // Clears the highlight and the form; hideReaderForm also erases both overlays.
                inside = false;
                updateHighLight(null);
                hideReaderForm();
                return false;
            }

            public bool mouseMove(MouseEventArgs e, Keys modifierKeys, bool handled)
            {
                // When another handler has already handled the move, the form and overlays are
                // hidden instead of updated.
                if (!handled)
                {
                    updateReaderForm(e.X, e.Y);
                }
                else
                {
                    hideReaderForm();
                }
                return false;
            }

            public bool mouseUp(MouseEventArgs e, Keys modifierKeys, bool handled)
            {
                // Ends any ruler whatever the handled flag: releases capture, clears every origin
                // field, erases the ruler and refreshes the form in point mode at the release
                // position.
                plotContainer.setCapture(false);
                isRulering = false;
                measuredCurve = null;
                rulerCurveOrigin = PointDEx.Undefined;
                rulerMultiOrigin = null;

                HideRuler();
                updateReaderForm(e.X, e.Y);
                return false;
            }

            public bool mouseDown(MouseEventArgs e, Keys modifierKeys, bool handled)
            {
                // Starts a ruler. The first updateReaderForm runs in point mode and shows the
                // crosshair at the press. A snap makes the snapped point the origin; otherwise the
                // press is converted on every scalar axis that is neither MultiOffset nor
                // MultiScale.
                if(handled)
                {
                    return false;
                }
                updateReaderForm(e.X, e.Y);

                CurveDataPointAndLineDistance curveMinDistData = FindSnap(e.X, e.Y, null);
                if (curveMinDistData != null)
                {
                    XYCurve curveMin = curveMinDistData.Curve;
                    DataPointAndLineDistance dist = curveMinDistData.Dist;
                    measuredCurve = curveMin;
                    rulerCurveOrigin = new PointDEx(dist.X, dist.Y);
                }
                else
                {
                    // Example: a plot with one such X axis and two such Y axes gives one X entry
                    // holding e.X and two Y entries holding e.Y, each in that axis's units.
                    Axis[] axes = plot.getAxes();
                    List<AxisAndCoord> xAxesList = new List<AxisAndCoord>();
                    List<AxisAndCoord> yAxesList = new List<AxisAndCoord>();
                    for (int i = 0; i < axes.Length; ++i)
                    {
                        ScalarAxis axis = axes[i] as ScalarAxis;
                        if (axis != null && !axis.MultiOffset && !axis.MultiScale)
                        {
                            switch (axis.AxisType)
                            {
                                case AxisType.X:
                                    double destX = axis.ScreenToAxis(e.X);
                                    xAxesList.Add(new AxisAndCoord(axis, destX));
                                    break;
                                case AxisType.Y:
                                    double destY = axis.ScreenToAxis(e.Y);
                                    yAxesList.Add(new AxisAndCoord(axis, destY));
                                    break;
                            }
                        }
                    }
                    // With no usable axis the press is not taken: ruler mode stays off and false
                    // is returned.
                    if (xAxesList.Count == 0 && yAxesList.Count == 0)
                    {
                        return false;
                    }

                    rulerMultiOrigin = new MultiAxisOrigin(xAxesList, yAxesList);
                }

                isRulering = true;
                updateReaderForm(e.X, e.Y);
                // Capture keeps moves and the release coming to the container if the pointer
                // leaves it during the drag; mouseUp releases it.
                this.plotContainer.setCapture(true);
                return true;
            }

            public bool keyDown(KeyEventArgs ke)
            {
                // Keyboard input is not used; each key callback returns false.
                return false;
            }

            public bool keyUp(KeyEventArgs ke)
            {
                return false;
            }

            public bool keyPress(KeyPressEventArgs kpe)
            {
                return false;
            }

            /// <summary>
            /// Focus changes and plot changes need no action here.
            /// </summary>
            public void gotFocus()
            {
            }

            public void lostFocus()
            {
            }

            public Cursor getCursor(int cursorPosX, int cursorPosY)
            {
                return cursor;
            }

            public void plotChanged()
            {
            }

            public bool allowScaleChange()
            {
                // Scaling and scrolling are allowed on every axis; startScroll and endScroll keep
                // the overlays consistent around them.
                return true;
            }

            public bool canScroll(AxisType axisType)
            {
                return true;
            }

            public void startScroll(AxisType axisType)
            {
                // Scrolling moves the pixels under the XOR overlays, so both are erased first and
                // their flags cleared, leaving nothing to erase at stale positions.
                SetShadow(null);
                HideRuler();                
            }

            public void endScroll(AxisType axisType)
            {
                // After a scroll the readout is rebuilt at the current mouse position, converted
                // from screen to control client pixels, but only while the pointer is inside.
                if (inside)
                {
                    Point screenPos = Control.MousePosition;
                    Point ctrlPos = control.PointToClient(screenPos);
                    updateReaderForm(ctrlPos.X, ctrlPos.Y);
                }
            }

            /// <summary>
            /// Create a form for this interactor.
            /// </summary>
            public void Start()
            {
                // The form is created here and lives until Stop; showIndices is applied at once,
                // resizing the new form by the index panel's height.
                this.readerForm = new DataReaderForm();

                UpdateFormShowIndices();

                // A curve supplied by the interactor manager, if any, is added to the plot for the
                // interactor's lifetime and remembered for Stop.
                XYCurve posteriorCurve = plotContainer.PlotInteractorManager.CreatePosteriorCurve();
                if (posteriorCurve != null)
                {
                    plotContainer.getPlot().addPlotPart(posteriorCurve);
                    m_addedPosterityCurve = posteriorCurve;
                    plotContainer.Redraw();
                }
            }

            /// <summary>
            /// Dispose the datareader form.
            /// </summary>
            public void Stop()
            {
                // The added curve is removed before KeepPosterityCurve is called, which happens
                // whether or not a curve was added.
                if (m_addedPosterityCurve != null)
                {
                    plotContainer.getPlot().removePlotPart(m_addedPosterityCurve);
                    m_addedPosterityCurve = null;
                    plotContainer.Redraw();
                }
                plotContainer.PlotInteractorManager.KeepPosterityCurve();

                // Hiding first erases the overlays while the form still exists; the form is then
                // disposed and the field nulled, so Start must run again before further mouse
                // events.
                this.hideReaderForm();
                if (readerForm != null)
                {
                    readerForm.Dispose();
                    readerForm = null;
                }
            }

            #endregion
        }
}
