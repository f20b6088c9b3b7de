/*
 * Draws lines, rectangles, rounded rectangles, ellipses, arcs, polygons, regions and text onto a
 * Win32 device context through GDI and User calls, with an API modelled on
 * System.Drawing.Graphics. Each drawing call maps user coordinates to device pixels with the
 * shared scale, xOffset and yOffset fields. UpdateScaling recomputes those fields whenever
 * PageScale, PageUnit or Transform changes, and it pushes rotation or shear to the DC as a world
 * transform instead. Pens, brushes and fonts are selected through reference-counted GdiHandle
 * objects, and the DC's own objects are remembered so that GetHdc and Dispose can put them back.
 * GetHdc lends the raw DC out and marks it retrieved until ReleaseHdc resets its mapping.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using Gdi = GaltaVan.WinInterop.Gdi.UnsafeNativeMethods;
using User = GaltaVan.WinInterop.User.UnsafeNativeMethods;

namespace GaltaVan.Drawing
{
    /// <summary>
    /// How the DC is released depends on the constructor. A DC taken from a Graphics goes back
    /// through g.ReleaseHdc, and one from FromHwnd goes back through ReleaseDC. A DC passed in
    /// directly is never released here. Dispose always restores the DC's original pen, brush and
    /// font. The finalizer runs the same cleanup with disposing set to false.
    /// </summary>
    public class GdiGraphics : IDisposable
    {
        /// <summary>
        /// Stock objects are fetched once for the whole type. Selecting the null pen draws a shape
        /// without an outline, and selecting the null brush leaves its interior unfilled.
        /// </summary>
        readonly static System.IntPtr NullBrushHandle = Gdi.GetStockObject(WinInterop.Gdi.StockObject.NullBrush);
        readonly static System.IntPtr NullPenHandle = Gdi.GetStockObject(WinInterop.Gdi.StockObject.NullPen);
        /// <summary>
        /// Used by the DrawString overloads that take no StringFormat.
        /// </summary>
        readonly static StringFormat DefaultStrFormat = StringFormat.GenericDefault;
        /// <summary>
        /// Sets the capacity of the shared lineBuff. It is also the largest point count sent in one
        /// Polyline call: DrawLines splits longer arrays into chunks of this size, and FillPolygon
        /// throws above it.
        /// </summary>
        const int MaxPointsPerPolyline = 1000;
        /// <summary>
        /// These are the positions of M11, M12, M21, M22, Dx and Dy in the six-element array
        /// returned by Matrix.Elements.
        /// </summary>
        const int IndexM11 = 0;
        const int IndexM12 = 1;
        const int IndexM21 = 2;
        const int IndexM22 = 3;
        const int IndexDx = 4;
        const int IndexDy = 5;

        /// <summary>
        /// Non-null only when the instance was built from a Graphics. Dispose uses it to return the
        /// DC with g.ReleaseHdc.
        /// </summary>
        private Graphics g;

        /// <summary>
        /// Set only through FromHwnd. When it is non-zero, Dispose(true) hands the DC back with
        /// ReleaseDC.
        /// </summary>
        IntPtr hWnd;
        /// <summary>
        /// Dispose sets this to zero, which both turns a second Dispose into a no-op and makes
        /// CheckState report the object as disposed.
        /// </summary>
        IntPtr hDC;

        /// <summary>
        /// These hold the pen, brush and font that were in the DC before this class first replaced
        /// them. Each is captured only while its value is zero, so the first replacement wins.
        /// GetHdc and Dispose select them back and zero them again.
        /// </summary>
        private IntPtr hOrgPen;
        private IntPtr hOrgBrush;
        private IntPtr hOrgFont;
        private int orgBkMode;

        /// <summary>
        /// These are the device-pixel translation, equal to the transform's Dx and Dy times the
        /// page scale. UpdateScaling sets them only when the transform is a plain translate and
        /// uniform scale.
        /// </summary>
        private float xOffset = 0;
        private float yOffset = 0;

        float pageScale = 1;

        GraphicsUnit pageUnit = GraphicsUnit.Pixel;
        /// <summary>
        /// Holds the logical pixels per inch from GetDeviceCaps. The width drives every unit
        /// conversion, and the height is passed to font sizing.
        /// </summary>
        Size resolution;
        Matrix transform = new Matrix();
        /// <summary>
        /// Holds the current matrix elements, starting as the identity. UpdateScaling and GetHdc
        /// read entries 0 to 5 to tell a plain translate/scale apart from a rotation or shear.
        /// </summary>
        float[] transformElements = new float[] { 1.0F, 0.0F, 0.0F, 1.0F, 0.0F, 0.0F };
        /// <summary>
        /// This is the full factor from user units to device pixels: the page unit factor, times
        /// pageScale, times the uniform world scale when there is one. Every drawing method
        /// multiplies coordinates by it before adding xOffset and yOffset.
        /// </summary>
        float scale = 1;
        /// <summary>
        /// Holds the uniform scale taken from the matrix, or 1 when the matrix rotates or shears
        /// and GDI applies it instead.
        /// </summary>
        float worldScale = 1;

        /// <summary>
        /// Set by GetHdc and cleared by ReleaseHdc. CheckState refuses a second GetHdc while it is
        /// set.
        /// </summary>
        bool hDcRetrieved = false;
        /// <summary>
        /// True while this class has put the DC into GM_ADVANCED with a non-identity world
        /// transform. UpdateScaling and GetHdc switch the DC back to GM_COMPATIBLE and clear it.
        /// </summary>
        bool advancedMode = false;

        /// <summary>
        /// Each current handle holds one reference owned by this object. It is released when it is
        /// replaced, when GetHdc runs (pen and brush) or when the object is disposed.
        /// </summary>
        GdiHandle currentPenHandle;
        GdiHandle currentBrushHandle;
        GdiHandle currentFontHandle;
        GdiHandle currentMetricsFontHandle;
        /// <summary>
        /// Records which of the two font handles, the display font or the metrics font, is actually
        /// selected in the DC. Both share the DC's single font slot, so switching between them
        /// forces a new SelectObject even when neither handle changed.
        /// </summary>
        GdiHandle selectedFontHandle;
        /// <summary>
        /// Created on first use and reused across DrawString calls. Its lpDx is pointed at
        /// metricsDx just before each GetCharacterPlacement call.
        /// </summary>
        WinInterop.GCP_RESULTS gcpResults;
        /// <summary>
        /// metricsDx receives per-character advances measured with the metrics font, and dx holds
        /// the same advances rescaled to the drawing font. Both arrays grow to the longest string
        /// seen and never shrink.
        /// </summary>
        int[] metricsDx;
        int[] dx;

        /// <summary>
        /// Only stored and returned by the TextRenderingQuality property; no drawing method here
        /// reads it.
        /// </summary>
        TextRenderingQuality textRenderingQuality = TextRenderingQuality.Normal;
        /// <summary>
        /// When true, DrawString(x, y) and the two simpler MeasureString overloads measure with the
        /// metrics font and rescale the results. The rectangle DrawString and the layout-area
        /// MeasureString throw NotImplementedException instead.
        /// </summary>
        bool resolutionIndependentText = false;

        /// <summary>
        /// Each thread gets its own buffer, shared by every instance on that thread, so polylines
        /// and polygons do not allocate on each call. A ThreadStatic initializer would run on only
        /// one thread, which is why every user null-checks it and allocates lazily.
        /// </summary>
        [ThreadStatic]
        static WinInterop.V_POINT[] lineBuff;

        /// <summary>
        /// Used only by FromHwnd. This is the one constructor that records hWnd, which lets Dispose
        /// release the DC with ReleaseDC.
        /// </summary>
        private GdiGraphics(IntPtr hWnd, IntPtr hDC)
        {
            this.hWnd = hWnd;
            this.hDC = hDC;
            Init();
        }

        /// <summary>
        /// Wraps a DC the caller keeps ownership of. Dispose restores the objects selected into it
        /// but does not release it.
        /// </summary>
        public GdiGraphics(IntPtr hDC)
        {
            this.hDC = hDC;
            Init();
        }

        /// <summary>
        /// Takes the Graphics' DC with GetHdc and keeps the Graphics so that Dispose can hand the
        /// DC back through g.ReleaseHdc.
        /// </summary>
        public GdiGraphics(Graphics g)
        {
            this.g = g;
            this.hDC = g.GetHdc();
            Init();
        }

        /// <summary>
        /// The DC comes from GetDC and must be returned by calling Dispose. On the finalizer path
        /// it is not released; only a trace message is written.
        /// </summary>
        public static GdiGraphics FromHwnd(IntPtr hWnd)
        {
            return new GdiGraphics(hWnd, User.GetDC(hWnd));
        }

        /// <summary>
        /// Reads the device's DPI for all later scaling and switches the background mode to
        /// transparent, so text leaves the pixels behind it untouched. The previous mode is kept in
        /// orgBkMode.
        /// </summary>
        private void Init()
        {
            this.resolution = new Size(Gdi.GetDeviceCaps(hDC, Gdi.LOGPIXELSX),
                                       Gdi.GetDeviceCaps(hDC, Gdi.LOGPIXELSY));
            this.orgBkMode = Gdi.SetBkMode(hDC, Gdi.TRANSPARENT);
        }

        /// <summary>
        /// Only GetHdc calls this. It separates "already disposed" (hDC is zero) from "DC currently
        /// lent out" (hDcRetrieved).
        /// </summary>
        private void CheckState()
        {
            if (this.hDC == IntPtr.Zero)
                throw new ObjectDisposedException("This GdiGraphics has already been disposed");
            if (this.hDcRetrieved)
                throw new InvalidOperationException("Cannot perform GdiGraphics operation, a dc has been retrieved.");
        }

        /// <summary>
        /// Units with no case here, such as Pixel, Display and World, keep scale equal to
        /// pageScale. Example: with Point units at 96 DPI, pageScale 1 and a matrix that scales by
        /// 2 and translates by (10, 0), scale first becomes 96/72 ≈ 1.333, then xOffset = 10 ×
        /// 1.333 ≈ 13.33, and finally scale = 1.333 × 2 ≈ 2.667. The translation is therefore not
        /// multiplied by the world scale, just as the matrix's Dx is not. The vertical direction
        /// also uses the horizontal DPI.
        /// </summary>
        private void UpdateScaling()
        {
            float lpixels = resolution.Width;

            this.scale = pageScale;
            switch (pageUnit)
            {
                case GraphicsUnit.Point:
                    scale *= lpixels / 72.0f;
                    break;

                case GraphicsUnit.Inch:
                    scale *= lpixels;
                    break;
                case GraphicsUnit.Document:
                    scale *= lpixels / 300.0f;
                    break;
                case GraphicsUnit.Millimeter:
                    scale *= lpixels / 25.4f;
                    break;
            }

            // The test requires no rotation or shear and equal X and Y scale. A non-uniform scale
            // such as (2, 1) therefore also takes the world-transform branch.
            if (transformElements[1] == 0.0F &&
                transformElements[2] == 0.0F &&
                transformElements[0] == transformElements[3])
            {
                // It's a simple translate/scale transformation
                xOffset = transformElements[4] * scale;
                yOffset = transformElements[5] * scale;

                this.worldScale = transformElements[0];
                scale *= worldScale;

                // The world transform is set back to the identity before the DC returns to
                // GM_COMPATIBLE. Windows does not allow leaving advanced mode while a non-identity
                // world transform is in place.
                if (advancedMode)
                {
                    WinInterop.V_XFORM xform = new WinInterop.V_XFORM();
                    xform.eM11 = 1.0f;
                    xform.eM12 = 0.0f;
                    xform.eM21 = 0.0f;
                    xform.eM22 = 1.0f;
                    xform.eDx = 0;
                    xform.eDy = 0;

                    Gdi.SetWorldTransform(hDC, ref xform);
                    Gdi.SetGraphicsMode(hDC, Gdi.GM_COMPATIBLE);
                    advancedMode = false;
                }
            }
            else
            {
                // It's a rotation or shearing transformation.
                this.worldScale = 1;
                // The translation is multiplied by the page scale only, because the coordinates
                // GDI will transform have already been multiplied by scale, which in this branch
                // excludes any world factor.
                WinInterop.V_XFORM xform = new WinInterop.V_XFORM();
                xform.eM11 = transformElements[0];
                xform.eM12 = transformElements[1];
                xform.eM21 = transformElements[2];
                xform.eM22 = transformElements[3];
                xform.eDx = transformElements[4] * scale;
                xform.eDy = transformElements[5] * scale;

                if (!advancedMode)
                {
                    // We have to set advanced mode first in Win98.
                    Gdi.SetGraphicsMode(hDC, Gdi.GM_ADVANCED);
                    advancedMode = true;
                }

                Gdi.SetWorldTransform(hDC, ref xform);
            }
        }

        /// <summary>
        /// Each GetHandle result is treated as carrying one reference. A new handle replaces and
        /// releases the old one, while an identical handle is released at once, so currentPenHandle
        /// always holds exactly one reference. The pen handle depends on scale and on whether the
        /// DC is in compatible mode, so a scaling change can produce a different handle.
        /// </summary>
        private void SelectPen(GdiPen pen)
        {
            if (pen == null)
            {
                // Passing null drops this object's pen reference and selects the stock null pen,
                // so the shape that follows is filled without an outline. The stock pen is
                // selected again on every null call.
                if (this.currentPenHandle != null)
                {
                    currentPenHandle.RemoveReference();
                    currentPenHandle = null;
                }
                IntPtr oldHandle = Gdi.SelectObject(this.hDC, NullPenHandle);
                if (this.hOrgPen == IntPtr.Zero)
                {
                    this.hOrgPen = oldHandle;
                }
            }
            else
            {
                GdiHandle penHandle = pen.GetHandle(scale, !advancedMode);

                // Casting to object forces a reference comparison that bypasses any == operator
                // GdiHandle might define. When the same handle is already current, SelectObject is
                // skipped.
                if ((object)penHandle != (object)this.currentPenHandle)
                {
                    if (this.currentPenHandle != null)
                        currentPenHandle.RemoveReference();

                    this.currentPenHandle = penHandle;
                    IntPtr oldHandle = Gdi.SelectObject(this.hDC, this.currentPenHandle.Handle);
                    if (this.hOrgPen == IntPtr.Zero)
                    {
                        this.hOrgPen = oldHandle;
                    }
                }
                else
                {
                    penHandle.RemoveReference();
                }
            }
        }

        /// <summary>
        /// Follows the same reference and original-object rules as SelectPen, but the brush handle
        /// does not depend on scale.
        /// </summary>
        private void SelectBrush(GdiBrush brush)
        {
            if (brush == null)
            {
                // Select Null brush
                if (this.currentBrushHandle != null)
                {
                    this.currentBrushHandle.RemoveReference();
                    this.currentBrushHandle = null;
                }
                // Selecting the stock null brush makes Rectangle, RoundRect and Ellipse draw only
                // their outline.
                IntPtr oldHandle = Gdi.SelectObject(this.hDC, NullBrushHandle);
                if (this.hOrgBrush == IntPtr.Zero)
                {
                    this.hOrgBrush = oldHandle;
                }
            }
            else
            {
                GdiHandle brushHandle = brush.GetHandle();

                if ((object)brushHandle != (object)this.currentBrushHandle)
                {
                    if (this.currentBrushHandle != null)
                        this.currentBrushHandle.RemoveReference();

                    this.currentBrushHandle = brushHandle;
                    IntPtr oldHandle = Gdi.SelectObject(this.hDC, this.currentBrushHandle.Handle);
                    if (this.hOrgBrush == IntPtr.Zero)
                    {
                        this.hOrgBrush = oldHandle;
                    }
                }
                else
                {
                    brushHandle.RemoveReference();
                }
            }
        }

        private void SelectFont(GdiFont font)
        {
            // The font handle is sized from the vertical DPI, the world scale and the full scale,
            // so a change to PageUnit, PageScale or Transform can return a different handle.
            GdiHandle fontHandle = font.GetHandle(this.resolution.Height, this.worldScale, this.scale);

            if ((object)fontHandle != (object)this.currentFontHandle)
            {
                if (this.currentFontHandle != null)
                    this.currentFontHandle.RemoveReference();

                this.currentFontHandle = fontHandle;
            }
            else
            {
                fontHandle.RemoveReference();
            }

            // This check uses selectedFontHandle rather than the result of the comparison above.
            // After SelectMetricsFont has put the metrics font into the DC, the display font is
            // selected again even though currentFontHandle did not change.
            if ((object)this.currentFontHandle != (object)this.selectedFontHandle)
            {
                IntPtr oldHandle = Gdi.SelectObject(this.hDC, this.currentFontHandle.Handle);
                if (this.hOrgFont == IntPtr.Zero)
                {
                    this.hOrgFont = oldHandle;
                }

                this.selectedFontHandle = this.currentFontHandle;
            }
        }

        /// <summary>
        /// The metrics handle takes no scale arguments, so the measurements it gives do not depend
        /// on the current mapping. Callers rescale them by prefSize / em height. It shares the DC's
        /// font slot and hOrgFont with SelectFont.
        /// </summary>
        private void SelectMetricsFont(GdiFont font)
        {
            GdiHandle fontHandle = font.GetMetricsHandle();

            if ((object)fontHandle != (object)this.currentMetricsFontHandle)
            {
                if (this.currentMetricsFontHandle != null)
                    this.currentMetricsFontHandle.RemoveReference();

                this.currentMetricsFontHandle = fontHandle;
            }
            else
            {
                fontHandle.RemoveReference();
            }

            if ((object)this.currentMetricsFontHandle != (object)this.selectedFontHandle)
            {
                IntPtr oldHandle = Gdi.SelectObject(this.hDC, this.currentMetricsFontHandle.Handle);
                if (this.hOrgFont == IntPtr.Zero)
                {
                    this.hOrgFont = oldHandle;
                }

                this.selectedFontHandle = this.currentMetricsFontHandle;
            }
        }
        public TextRenderingQuality TextRenderingQuality
        {
            get { return textRenderingQuality; }
            set { textRenderingQuality = value; }
        }

        /// <summary>
        /// Switches between the two text paths described on the resolutionIndependentText field.
        /// </summary>
        public bool ResolutionIndependentText
        {
            get { return resolutionIndependentText; }
            set { resolutionIndependentText = value; }
        }

        /// <summary>
        /// Coordinates are rounded by adding 0.5 and truncating. Truncation goes toward zero, so
        /// negative results round upward: -1.2 + 0.5 = -0.7 becomes 0. Example: with scale 2 and
        /// xOffset 3, x1 = 1.3 gives (int)(2.6 + 3 + 0.5) = 6. MoveToEx discards the previous
        /// position, and LineTo leaves the current position at the end point.
        /// </summary>
        public void DrawLine(GdiPen pen, float x1, float y1, float x2, float y2)
        {
            this.SelectPen(pen);
            int wx1 = (int)(x1 * scale + xOffset + 0.5f);
            int wy1 = (int)(y1 * scale + yOffset + 0.5f);
            int wx2 = (int)(x2 * scale + xOffset + 0.5f);
            int wy2 = (int)(y2 * scale + yOffset + 0.5f);

            Gdi.MoveToEx(this.hDC, wx1, wy1, null);
            Gdi.LineTo(this.hDC, wx2, wy2);
        }

        public void DrawLine(GdiPen pen, PointF start, PointF end)
        {
            this.DrawLine(pen, start.X, start.Y, end.X, end.Y);
        }

        public void DrawLine(GdiPen pen, int x1, int y1, int x2, int y2)
        {
            this.DrawLine(pen, (float)x1, (float)y1, (float)x2, (float)y2);
        }

        public void DrawLine(GdiPen pen, Point start, Point end)
        {
            this.DrawLine(pen, (float)start.X, (float)start.Y, (float)end.X, (float)end.Y);
        }

        /// <summary>
        /// The mix mode is changed only for a raster operation other than plain copy, and it is
        /// restored straight afterwards so later drawing uses the DC's previous mode.
        /// </summary>
        public void DrawLine(GdiPen pen, float x1, float y1, float x2, float y2, RasterOp rasterOp)
        {
            this.SelectPen(pen);
            int wx1 = (int)(x1 * scale + xOffset + 0.5f);
            int wy1 = (int)(y1 * scale + yOffset + 0.5f);
            int wx2 = (int)(x2 * scale + xOffset + 0.5f);
            int wy2 = (int)(y2 * scale + yOffset + 0.5f);

            int rop2 = rasterOp.GetRop2();
            if (rop2 != Gdi.R2_COPYPEN)
            {
                int oldRop2 = Gdi.SetROP2(hDC, rop2);
                Gdi.MoveToEx(this.hDC, wx1, wy1, null);
                Gdi.LineTo(this.hDC, wx2, wy2);
                Gdi.SetROP2(hDC, oldRop2);
            }
            else
            {
                Gdi.MoveToEx(this.hDC, wx1, wy1, null);
                Gdi.LineTo(this.hDC, wx2, wy2);
            }
        }

        public void DrawLine(GdiPen pen, PointF start, PointF end, RasterOp rasterOp)
        {
            this.DrawLine(pen, start.X, start.Y, end.X, end.Y, rasterOp);
        }

        public void DrawLine(GdiPen pen, int x1, int y1, int x2, int y2, RasterOp rasterOp)
        {
            this.DrawLine(pen, (float)x1, (float)y1, (float)x2, (float)y2, rasterOp);
        }

        public void DrawLine(GdiPen pen, Point start, Point end, RasterOp rasterOp)
        {
            this.DrawLine(pen, (float)start.X, (float)start.Y, (float)end.X, (float)end.Y, rasterOp);
        }

        /// <summary>
        /// Points are converted into the shared buffer in chunks of at most MaxPointsPerPolyline,
        /// and idx carries on across chunks. Example: 2500 points become Polyline calls of 1000,
        /// 1000 and 500 points. An empty array selects the pen and draws nothing.
        /// </summary>
        public void DrawLines(GdiPen pen, PointF[] lines)
        {
            this.SelectPen(pen);

            int remainPoints = lines.Length;
            int idx = 0;

            if (lineBuff == null)
                lineBuff = new WinInterop.V_POINT[MaxPointsPerPolyline];

            WinInterop.V_POINT[] buff = lineBuff;

            while (remainPoints > 0)
            {
                int points = Math.Min(MaxPointsPerPolyline, remainPoints);

                for (int i = 0; i < points; i++)
                {
                    buff[i].x = (int)(lines[idx].X * scale + xOffset + 0.5f);
                    buff[i].y = (int)(lines[idx++].Y * scale + yOffset + 0.5f);
                }

                Gdi.Polyline(hDC, lineBuff, points);

                remainPoints -= points;
            }
        }

        /// <summary>
        /// Same chunking as the PointF overload.
        /// </summary>
        public void DrawLines(GdiPen pen, Point[] lines)
        {
            this.SelectPen(pen);

            int remainPoints = lines.Length;
            int idx = 0;

            if (lineBuff == null)
                lineBuff = new WinInterop.V_POINT[MaxPointsPerPolyline];

            WinInterop.V_POINT[] buff = lineBuff;

            // At scale 1 the offsets are rounded once and added as integers. For example, xOffset
            // 2.5 becomes 3 and is added to every X.
            if (scale == 1)
            {
                int iXoffset = (int)(xOffset + 0.5f);
                int iYoffset = (int)(yOffset + 0.5f);

                while (remainPoints > 0)
                {
                    int points = Math.Min(MaxPointsPerPolyline, remainPoints);

                    for (int i = 0; i < points; i++)
                    {
                        buff[i].x = lines[idx].X + iXoffset;
                        buff[i].y = lines[idx++].Y + iYoffset;
                    }

                    Gdi.Polyline(hDC, buff, points);

                    remainPoints -= points;
                }
            }
            else
            {
                while (remainPoints > 0)
                {
                    int points = Math.Min(MaxPointsPerPolyline, remainPoints);

                    for (int i = 0; i < points; i++)
                    {
                        buff[i].x = (int)(lines[idx].X * scale + xOffset + 0.5f);
                        buff[i].y = (int)(lines[idx++].Y * scale + yOffset + 0.5f);
                    }

                    Gdi.Polyline(hDC, lineBuff, points);

                    remainPoints -= points;
                }
            }
        }

        /// <summary>
        /// Both edges are rounded up with Math.Ceiling, and the size is the difference of the
        /// rounded edges. Adjacent rectangles therefore meet without a gap or an overlap. Example
        /// at scale 1: x = 0.5 and width 1 give wx1 = 1 and wx2 = ceil(1.5) = 2, a one-pixel width.
        /// PatBlt paints with the selected brush and ignores the pen; a negative width or height
        /// gives a negative extent.
        /// </summary>
        public void FillRectangle(GdiBrush brush, float x, float y, float width, float height)
        {
            this.SelectBrush(brush);
            int wx1 = (int)Math.Ceiling(x * scale + xOffset);
            int wy1 = (int)Math.Ceiling(y * scale + yOffset);
            int wx2 = (int)Math.Ceiling((x + width) * scale + xOffset);
            int wy2 = (int)Math.Ceiling((y + height) * scale + yOffset);

            Gdi.PatBlt(hDC, wx1, wy1, wx2 - wx1, wy2 - wy1, Gdi.PATCOPY);
        }

        public void FillRectangle(GdiBrush brush, RectangleF rect)
        {
            this.FillRectangle(brush, rect.X, rect.Y, rect.Width, rect.Height);
        }

        public void FillRectangle(GdiBrush brush, int x, int y, int width, int height)
        {
            this.FillRectangle(brush, (float)x, (float)y, (float)width, (float)height);
        }

        public void FillRectangle(GdiBrush brush, Rectangle rect)
        {
            this.FillRectangle(brush, (float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height);
        }

        /// <summary>
        /// Uses the same edge rounding as the overload above, but the brush is combined with the
        /// destination through the ternary raster operation from rasterOp.GetRop.
        /// </summary>
        public void FillRectangle(GdiBrush brush, float x, float y, float width, float height, RasterOp rasterOp)
        {
            this.SelectBrush(brush);
            int wx1 = (int)Math.Ceiling(x * scale + xOffset);
            int wy1 = (int)Math.Ceiling(y * scale + yOffset);
            int wx2 = (int)Math.Ceiling((x + width) * scale + xOffset);
            int wy2 = (int)Math.Ceiling((y + height) * scale + yOffset);

            Gdi.PatBlt(hDC, wx1, wy1, wx2 - wx1, wy2 - wy1, rasterOp.GetRop());
        }

        public void FillRectangle(GdiBrush brush, RectangleF rect, RasterOp rasterOp)
        {
            this.FillRectangle(brush, rect.X, rect.Y, rect.Width, rect.Height, rasterOp);
        }

        public void FillRectangle(GdiBrush brush, int x, int y, int width, int height, RasterOp rasterOp)
        {
            this.FillRectangle(brush, (float)x, (float)y, (float)width, (float)height, rasterOp);
        }

        public void FillRectangle(GdiBrush brush, Rectangle rect, RasterOp rasterOp)
        {
            this.FillRectangle(brush, (float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height, rasterOp);
        }

        /// <summary>
        /// Selecting the null brush makes GDI's Rectangle draw only the outline with the pen. This
        /// uses +0.5 rounding, whereas FillRectangle rounds up, so an outline and a fill of the
        /// same rectangle can differ by a pixel.
        /// </summary>
        public void DrawRectangle(GdiPen pen, float x, float y, float width, float height)
        {
            this.SelectPen(pen);
            this.SelectBrush(null);
            int iX = (int)(x * scale + xOffset + 0.5f);
            int iY = (int)(y * scale + yOffset + 0.5f);
            int iRight = (int)((x + width) * scale + xOffset + 0.5f);
            int iBottom = (int)((y + height) * scale + yOffset + 0.5f);

            Gdi.Rectangle(this.hDC, iX, iY, iRight, iBottom);
        }

        /// <summary>
        /// The integer arguments are promoted to float in the arithmetic, so the result matches the
        /// float overload.
        /// </summary>
        public void DrawRectangle(GdiPen pen, int x, int y, int width, int height)
        {
            this.SelectPen(pen);
            this.SelectBrush(null);
            int iX = (int)(x * scale + xOffset + 0.5f);
            int iY = (int)(y * scale + yOffset + 0.5f);
            int iRight = (int)((x + width) * scale + xOffset + 0.5f);
            int iBottom = (int)((y + height) * scale + yOffset + 0.5f);

            Gdi.Rectangle(this.hDC, iX, iY, iRight, iBottom);
        }

        /// <summary>
        /// Right and Bottom are added in integers before scaling, which gives the same result as x
        /// + width.
        /// </summary>
        public void DrawRectangle(GdiPen pen, Rectangle rect)
        {
            this.SelectPen(pen);
            this.SelectBrush(null);
            int wx1 = (int)(rect.X * scale + xOffset + 0.5f);
            int wy1 = (int)(rect.Y * scale + yOffset + 0.5f);
            int wx2 = (int)(rect.Right * scale + xOffset + 0.5f);
            int wy2 = (int)(rect.Bottom * scale + yOffset + 0.5f);

            Gdi.Rectangle(this.hDC, wx1, wy1, wx2, wy2);
        }

        public void DrawRectangle(GdiPen pen, RectangleF rect)
        {
            this.SelectPen(pen);
            this.SelectBrush(null);
            int wx1 = (int)(rect.X * scale + xOffset + 0.5f);
            int wy1 = (int)(rect.Y * scale + yOffset + 0.5f);
            int wx2 = (int)(rect.Right * scale + xOffset + 0.5f);
            int wy2 = (int)(rect.Bottom * scale + yOffset + 0.5f);

            Gdi.Rectangle(this.hDC, wx1, wy1, wx2, wy2);
        }

        /// <summary>
        /// Uses the same rounding as the plain overload, and the mix mode is swapped only around
        /// the one Rectangle call.
        /// </summary>
        public void DrawRectangle(GdiPen pen, float x, float y, float width, float height, RasterOp rasterOp)
        {
            this.SelectPen(pen);
            this.SelectBrush(null);

            int iX = (int)(x * scale + xOffset + 0.5f);
            int iY = (int)(y * scale + yOffset + 0.5f);
            int iRight = (int)((x + width) * scale + xOffset + 0.5f);
            int iBottom = (int)((y + height) * scale + yOffset + 0.5f);

            int rop2 = rasterOp.GetRop2();
            if (rop2 != Gdi.R2_COPYPEN)
            {
                int oldRop2 = Gdi.SetROP2(hDC, rop2);
                Gdi.Rectangle(this.hDC, iX, iY, iRight, iBottom);
                Gdi.SetROP2(hDC, oldRop2);
            }
            else
            {
                Gdi.Rectangle(this.hDC, iX, iY, iRight, iBottom);
            }
        }

        public void DrawRectangle(GdiPen pen, int x, int y, int width, int height, RasterOp rasterOp)
        {
            this.DrawRectangle(pen, (float)x, (float)y, (float)width, (float)height, rasterOp);
        }

        public void DrawRectangle(GdiPen pen, Rectangle rect, RasterOp rasterOp)
        {
            this.DrawRectangle(pen, (float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height, rasterOp);
        }

        public void DrawRectangle(GdiPen pen, RectangleF rect, RasterOp rasterOp)
        {
            this.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height, rasterOp);
        }

        /// <summary>
        /// The corner ellipse size is scaled but not offset, because it is a size and not a
        /// position.
        /// </summary>
        public void DrawRoundedRectangle(GdiPen pen, float x, float y, float width, float height, float ellipseWidth, float ellipseHeight)
        {
            this.SelectPen(pen);
            this.SelectBrush(null);
            int wx1 = (int)(x * scale + xOffset + 0.5f);
            int wy1 = (int)(y * scale + yOffset + 0.5f);
            int wx2 = (int)((x + width) * scale + xOffset + 0.5f);
            int wy2 = (int)((y + height) * scale + yOffset + 0.5f);

            int wWidth = (int)(ellipseWidth * scale + 0.5f);
            int wHeight = (int)(ellipseHeight * scale + 0.5f);

            Gdi.RoundRect(hDC, wx1, wy1, wx2, wy2, wWidth, wHeight);
        }

        public void DrawRoundedRectangle(GdiPen pen, int x, int y, int width, int height, int ellipseWidth, int ellipseHeight)
        {
            this.SelectPen(pen);
            this.SelectBrush(null);
            int wx1 = (int)(x * scale + xOffset + 0.5f);
            int wy1 = (int)(y * scale + yOffset + 0.5f);
            int wx2 = (int)((x + width) * scale + xOffset + 0.5f);
            int wy2 = (int)((y + height) * scale + yOffset + 0.5f);

            int wWidth = (int)(ellipseWidth * scale + 0.5f);
            int wHeight = (int)(ellipseHeight * scale + 0.5f);

            Gdi.RoundRect(hDC, wx1, wy1, wx2, wy2, wWidth, wHeight);
        }

        public void DrawRoundedRectangle(GdiPen pen, Rectangle rect, Size ellipseSize)
        {
            this.SelectPen(pen);
            this.SelectBrush(null);
            int wx1 = (int)(rect.X * scale + xOffset + 0.5f);
            int wy1 = (int)(rect.Y * scale + yOffset + 0.5f);
            int wx2 = (int)(rect.Right * scale + xOffset + 0.5f);
            int wy2 = (int)(rect.Bottom * scale + yOffset + 0.5f);
            int wWidth = (int)(ellipseSize.Width * scale + 0.5f);
            int wHeight = (int)(ellipseSize.Height * scale + 0.5f);

            Gdi.RoundRect(hDC, wx1, wy1, wx2, wy2, wWidth, wHeight);
        }

        public void DrawRoundedRectangle(GdiPen pen, RectangleF rect, SizeF ellipseSize)
        {
            this.SelectPen(pen);
            this.SelectBrush(null);
            int wx1 = (int)(rect.X * scale + xOffset + 0.5f);
            int wy1 = (int)(rect.Y * scale + yOffset + 0.5f);
            int wx2 = (int)(rect.Right * scale + xOffset + 0.5f);
            int wy2 = (int)(rect.Bottom * scale + yOffset + 0.5f);
            int wWidth = (int)(ellipseSize.Width * scale + 0.5f);
            int wHeight = (int)(ellipseSize.Height * scale + 0.5f);

            Gdi.RoundRect(hDC, wx1, wy1, wx2, wy2, wWidth, wHeight);
        }

        /// <summary>
        /// The mix mode is set only for a non-copy operation and is restored after RoundRect.
        /// </summary>
        public void DrawRoundedRectangle(GdiPen pen, float x, float y, float width, float height, float ellipseWidth, float ellipseHeight, RasterOp rasterOp)
        {
            this.SelectPen(pen);
            this.SelectBrush(null);

            int wx1 = (int)(x * scale + xOffset + 0.5f);
            int wy1 = (int)(y * scale + yOffset + 0.5f);
            int wx2 = (int)((x + width) * scale + xOffset + 0.5f);
            int wy2 = (int)((y + height) * scale + yOffset + 0.5f);
            int wWidth = (int)(ellipseWidth * scale + 0.5f);
            int wHeight = (int)(ellipseHeight * scale + 0.5f);

            int rop2 = rasterOp.GetRop2();
            if (rop2 != Gdi.R2_COPYPEN)
            {
                int oldRop2 = Gdi.SetROP2(hDC, rop2);
                Gdi.RoundRect(hDC, wx1, wy1, wx2, wy2, wWidth, wHeight);
                Gdi.SetROP2(hDC, oldRop2);
            }
            else
            {
                Gdi.RoundRect(hDC, wx1, wy1, wx2, wy2, wWidth, wHeight);
            }
        }

        public void DrawRoundedRectangle(GdiPen pen, int x, int y, int width, int height, int ellipseWidth, int ellipseHeight, RasterOp rasterOp)
        {
            this.DrawRoundedRectangle(pen, (float)x, (float)y, (float)width, (float)height, (float)ellipseWidth, (float)ellipseHeight, rasterOp);
        }

        public void DrawRoundedRectangle(GdiPen pen, Rectangle rect, Size ellipseSize, RasterOp rasterOp)
        {
            this.DrawRoundedRectangle(pen, (float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height,
                (float)ellipseSize.Width, (float)ellipseSize.Height, rasterOp);
        }

        public void DrawRoundedRectangle(GdiPen pen, RectangleF rect, SizeF ellipseSize, RasterOp rasterOp)
        {
            this.DrawRoundedRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height,
                ellipseSize.Width, ellipseSize.Height, rasterOp);
        }

        /// <summary>
        /// Selecting the null pen makes RoundRect fill the shape with the brush and draw no
        /// outline.
        /// </summary>
        public void FillRoundedRectangle(GdiBrush brush, float x, float y, float width, float height, float ellipseWidth, float ellipseHeight)
        {
            this.SelectPen(null);
            this.SelectBrush(brush);
            int wx1 = (int)(x * scale + xOffset + 0.5f);
            int wy1 = (int)(y * scale + yOffset + 0.5f);
            int wx2 = (int)((x + width) * scale + xOffset + 0.5f);
            int wy2 = (int)((y + height) * scale + yOffset + 0.5f);

            int wWidth = (int)(ellipseWidth * scale + 0.5f);
            int wHeight = (int)(ellipseHeight * scale + 0.5f);

            Gdi.RoundRect(hDC, wx1, wy1, wx2, wy2, wWidth, wHeight);
        }

        public void FillRoundedRectangle(GdiBrush brush, int x, int y, int width, int height, int ellipseWidth, int ellipseHeight)
        {
            this.SelectPen(null);
            this.SelectBrush(brush);
            int wx1 = (int)(x * scale + xOffset + 0.5f);
            int wy1 = (int)(y * scale + yOffset + 0.5f);
            int wx2 = (int)((x + width) * scale + xOffset + 0.5f);
            int wy2 = (int)((y + height) * scale + yOffset + 0.5f);

            int wWidth = (int)(ellipseWidth * scale + 0.5f);
            int wHeight = (int)(ellipseHeight * scale + 0.5f);
            Gdi.RoundRect(hDC, wx1, wy1, wx2, wy2, wWidth, wHeight);
        }

        public void FillRoundedRectangle(GdiBrush brush, Rectangle rect, Size ellipseSize)
        {
            this.SelectPen(null);
            this.SelectBrush(brush);
            int wx1 = (int)(rect.X * scale + xOffset + 0.5f);
            int wy1 = (int)(rect.Y * scale + yOffset + 0.5f);
            int wx2 = (int)(rect.Right * scale + xOffset + 0.5f);
            int wy2 = (int)(rect.Bottom * scale + yOffset + 0.5f);
            int wWidth = (int)(ellipseSize.Width * scale + 0.5f);
            int wHeight = (int)(ellipseSize.Height * scale + 0.5f);

            Gdi.RoundRect(hDC, wx1, wy1, wx2, wy2, wWidth, wHeight);
        }

        public void FillRoundedRectangle(GdiBrush brush, RectangleF rect, SizeF ellipseSize)
        {
            this.SelectPen(null);
            this.SelectBrush(brush);
            int wx1 = (int)(rect.X * scale + xOffset + 0.5f);
            int wy1 = (int)(rect.Y * scale + yOffset + 0.5f);
            int wx2 = (int)(rect.Right * scale + xOffset + 0.5f);
            int wy2 = (int)(rect.Bottom * scale + yOffset + 0.5f);
            int wWidth = (int)(ellipseSize.Width * scale + 0.5f);
            int wHeight = (int)(ellipseSize.Height * scale + 0.5f);

            Gdi.RoundRect(hDC, wx1, wy1, wx2, wy2, wWidth, wHeight);
        }

        /// <summary>
        /// The stringFormat argument is not read in this overload. The brush is cast to
        /// GdiSolidBrush for its colour, so any other brush type throws InvalidCastException. Only
        /// the start point is mapped; glyph size comes from the font handle.
        /// </summary>
        public unsafe void DrawString(string s, GdiFont font, GdiBrush brush, float x, float y, StringFormat stringFormat)
        {
            int nx = (int)(x * scale + xOffset + 0.5f);
            int ny = (int)(y * scale + yOffset + 0.5f);

            if (resolutionIndependentText)
            {
                // lStructSize must hold the structure's marshalled size before the structure is
                // passed to GetCharacterPlacement.
                if (this.gcpResults == null)
                {
                    this.gcpResults = new WinInterop.GCP_RESULTS();
                    this.gcpResults.lStructSize = Marshal.SizeOf(typeof(WinInterop.GCP_RESULTS));
                }

                // The metrics font has to be in the DC while GetCharacterPlacement measures, and
                // SelectFont must follow before ExtTextOut so the text is drawn with the display
                // font.
                SelectMetricsFont(font);

                if (dx == null || dx.Length < s.Length)
                {
                    dx = new int[s.Length];
                    metricsDx = new int[s.Length];
                }

                float prefSize = font.GetSize(resolution.Height, this.worldScale, this.scale);
                // This is the ratio from the metrics font's design units to the size GetSize
                // returns for the drawing font.
                float metricScale = prefSize / font.FontFamily.GetEmHeight(font.Style);

                // The array is pinned because the native call writes advances through lpDx. The
                // pointer is valid only inside this block, so it is stored again before every
                // call. nGlyphs tells the call how many entries the buffer can hold.
                fixed (int* pdx = metricsDx)
                {
                    this.gcpResults.nGlyphs = s.Length;
                    this.gcpResults.lpDx = (IntPtr)pdx;
                    Gdi.GetCharacterPlacement(hDC, s, s.Length, 0, gcpResults, 0);
                }

                SelectFont(font);

                {
                    // Advances are summed in float and each position is rounded on its own, so
                    // rounding errors do not build up along the string. Example: advances 1000,
                    // 1000 and 1000 with em height 2048 and prefSize 20 give positions 9.77, 19.53
                    // and 29.30, rounded to 10, 20 and 29, so dx becomes 10, 10 and 9.
                    float xF = 0;
                    int prevx = 0;
                    for (int i = 0; i < s.Length; i++)
                    {
                        xF += metricsDx[i];
                        int actx = (int)(xF * metricScale + 0.5f);
                        dx[i] = actx - prevx;
                        prevx = actx;
                    }

                    Gdi.SetTextColor(hDC, Gdi.RGB(((GdiSolidBrush)brush).Color));
                    Gdi.ExtTextOut(hDC, nx, ny, WinInterop.Gdi.ETO_Options.NONE, null, s, s.Length, dx);
                }
            }
            else
            {
                // In the plain path GDI spaces the characters from the display font alone.
                SelectFont(font);
                Gdi.SetTextColor(hDC, Gdi.RGB(((GdiSolidBrush)brush).Color));
                Gdi.ExtTextOut(hDC, nx, ny, WinInterop.Gdi.ETO_Options.NONE, null, s, s.Length, null);
            }
        }

        public void DrawString(String s, GdiFont font, GdiBrush brush, PointF pt, StringFormat stringFormat)
        {
            this.DrawString(s, font, brush, pt.X, pt.Y, stringFormat);
        }

        public void DrawString(String s, GdiFont font, GdiBrush brush, PointF point)
        {
            this.DrawString(s, font, brush, point.X, point.Y, DefaultStrFormat);
        }

        public void DrawString(String s, GdiFont font, GdiBrush brush, RectangleF rect)
        {
            DrawString(s, font, brush, rect, DefaultStrFormat);
        }

        /// <summary>
        /// Rectangle layout goes through DrawText. It throws NotImplementedException in
        /// resolution-independent mode. Trimming modes without an ellipsis add no flag, and without
        /// NoWrap, text wraps at words.
        /// </summary>
        public void DrawString(String s, GdiFont font, GdiBrush brush, RectangleF rect, StringFormat stringFormat)
        {
            if (resolutionIndependentText)
                throw new NotImplementedException();

            int wx1 = (int)(rect.Left * scale + xOffset + 0.5f);
            int wy1 = (int)(rect.Top * scale + yOffset + 0.5f);
            int wx2 = (int)(rect.Right * scale + xOffset + 0.5f);
            int wy2 = (int)(rect.Bottom * scale + yOffset + 0.5f);
            WinInterop.V_RECT vr = new WinInterop.V_RECT(wx1, wy1, wx2, wy2);

            int options = (int)WinInterop.User.DrawTextFlags.DT_EDITCONTROL;

            switch (stringFormat.Alignment)
            {
                case StringAlignment.Near:
                    options |= (int)WinInterop.User.DrawTextFlags.DT_LEFT;
                    break;
                case StringAlignment.Center:
                    options |= (int)WinInterop.User.DrawTextFlags.DT_CENTER;
                    break;
                case StringAlignment.Far:
                    options |= (int)WinInterop.User.DrawTextFlags.DT_RIGHT;
                    break;
            }

            // DrawText honours DT_VCENTER and DT_BOTTOM only for single-line text, so centre and
            // far alignment are applied by hand. The text is measured first with DT_CALCRECT, and
            // then the top of the layout rectangle is moved down.
            bool manualVCenter = false;
            switch (stringFormat.LineAlignment)
            {
                case StringAlignment.Center:
                    manualVCenter = true;
                    break;
                case StringAlignment.Far:
                    manualVCenter = true;
                    break;
            }

            switch (stringFormat.Trimming)
            {
                case StringTrimming.EllipsisCharacter:
                    options |= (int)WinInterop.User.DrawTextFlags.DT_END_ELLIPSIS;
                    break;
                case StringTrimming.EllipsisWord:
                    options |= (int)WinInterop.User.DrawTextFlags.DT_WORD_ELLIPSIS;
                    break;
                case StringTrimming.EllipsisPath:
                    options |= (int)WinInterop.User.DrawTextFlags.DT_PATH_ELLIPSIS;
                    break;
            }

            if ((stringFormat.FormatFlags & StringFormatFlags.NoWrap) == 0)
                options |= (int)WinInterop.User.DrawTextFlags.DT_WORDBREAK;

            SelectFont(font);

            // Transparent mode is set again before drawing, in case the DC's background mode has
            // changed since Init.
            Gdi.SetBkMode(hDC, Gdi.TRANSPARENT);
            Gdi.SetTextColor(hDC, Gdi.RGB(((GdiSolidBrush)brush).Color));
            if (manualVCenter)
            {
                // DT_CALCRECT only measures. It writes the wrapped text's extent into textSize and
                // draws nothing.
                WinInterop.V_RECT textSize = new WinInterop.V_RECT(wx1, wy1, wx2, wy2);
                User.DrawText(hDC, s, s.Length, ref textSize, options |
                    (int)WinInterop.User.DrawTextFlags.DT_CALCRECT);

                // Calculate the vertical space not used by the text
                int validH = wy2 - wy1;
                int actualH = textSize.bottom - textSize.top;
                switch (stringFormat.LineAlignment)
                {
                    // Example: a 100-pixel-high rectangle holding 40 pixels of text moves its top
                    // down by round(60 / 2) = 30. Math.Max keeps text taller than the rectangle
                    // from moving upward.
                    case StringAlignment.Center:
                        // Center the text
                        vr.top += Math.Max(0, (int)Math.Round((validH - actualH) / 2d));
                        break;
                    // Example: with validH 100 and actualH 40, the top moves down 60 and the
                    // bottom grows by 40. The 80-pixel rectangle that remains holds the text at
                    // its lower end.
                    case StringAlignment.Far:
                        // Add the empty space to the top of the layout area
                        vr.top += Math.Max(0, validH - actualH);
                        vr.bottom += actualH;
                        break;
                }
            }
            User.DrawText(hDC, s, s.Length, ref vr, options);
        }

        /// <summary>
        /// Only single-line measurement is supported here: NoWrap must be set and width must be 0,
        /// or the call throws NotImplementedException.
        /// </summary>
        public SizeF MeasureString(string s, GdiFont font, int width, StringFormat strFormat)
        {
            if ((strFormat.FormatFlags & StringFormatFlags.NoWrap) == 0 || width != 0)
                throw new NotImplementedException();

            WinInterop.V_SIZE size;

            // GetTextExtentPoint32 returns the extent in the metrics font's units. Dividing
            // prefSize by scale brings the result back to user units rather than device pixels.
            if (resolutionIndependentText)
            {
                SelectMetricsFont(font);

                Gdi.GetTextExtentPoint32(hDC, s, s.Length, out size);

                float prefSize = font.GetSize(resolution.Height, this.worldScale, this.scale) / scale;

                float metricScale = prefSize / font.FontFamily.GetEmHeight(font.Style);

                return new SizeF(size.cx * metricScale, size.cy * metricScale);
            }
            else
            {
                // The extent comes back in device pixels and is divided by scale into user units.
                // For example, 100 × 20 pixels at scale 2 becomes 50 × 10.
                SelectFont(font);
                Gdi.GetTextExtentPoint32(hDC, s, s.Length, out size);

                return new SizeF(size.cx / scale, size.cy / scale);
            }
        }

        /// <summary>
        /// Performs the same measurement as the overload above, without checking any format or
        /// width.
        /// </summary>
        public SizeF MeasureString(string s, GdiFont font)
        {
            WinInterop.V_SIZE size;

            if (resolutionIndependentText)
            {
                SelectMetricsFont(font);

                Gdi.GetTextExtentPoint32(hDC, s, s.Length, out size);

                float prefSize = font.GetSize(resolution.Height, this.worldScale, this.scale) / scale;

                float metricScale = prefSize / font.FontFamily.GetEmHeight(font.Style);

                return new SizeF(size.cx * metricScale, size.cy * metricScale);
            }
            else
            {
                SelectFont(font);
                Gdi.GetTextExtentPoint32(hDC, s, s.Length, out size);

                return new SizeF(size.cx / scale, size.cy / scale);
            }
        }

        /// <summary>
        /// The layout area is converted to device pixels with its origin at (0, 0). DT_CALCRECT
        /// sets only the wrap width; DrawText then reports the text's extent in the rectangle's
        /// right and bottom, and those are divided by scale back into user units.
        /// Resolution-independent mode is not supported here and throws NotImplementedException.
        /// </summary>
        public SizeF MeasureString(string text, GdiFont font, SizeF layoutArea, StringFormat stringFormat)
        {
            if (resolutionIndependentText)
                throw new NotImplementedException();

            int wLayoutWidth = (int)(layoutArea.Width * scale + 0.5f);
            int wLayoutHeight = (int)(layoutArea.Height * scale + 0.5f);
            WinInterop.V_RECT vr = new WinInterop.V_RECT(0, 0, wLayoutWidth, wLayoutHeight);

            int options = (int)WinInterop.User.DrawTextFlags.DT_CALCRECT;

            switch (stringFormat.Alignment)
            {
                case StringAlignment.Near:
                    options |= (int)WinInterop.User.DrawTextFlags.DT_LEFT;
                    break;
                case StringAlignment.Center:
                    options |= (int)WinInterop.User.DrawTextFlags.DT_CENTER;
                    break;
                case StringAlignment.Far:
                    options |= (int)WinInterop.User.DrawTextFlags.DT_RIGHT;
                    break;
            }

            switch (stringFormat.LineAlignment)
            {
                case StringAlignment.Near:
                    options |= (int)WinInterop.User.DrawTextFlags.DT_TOP;
                    break;
                case StringAlignment.Center:
                    options |= (int)WinInterop.User.DrawTextFlags.DT_VCENTER;
                    break;
                case StringAlignment.Far:
                    options |= (int)WinInterop.User.DrawTextFlags.DT_BOTTOM;
                    break;
            }

            switch (stringFormat.Trimming)
            {
                case StringTrimming.EllipsisCharacter:
                    options |= (int)WinInterop.User.DrawTextFlags.DT_END_ELLIPSIS;
                    break;
                case StringTrimming.EllipsisWord:
                    options |= (int)WinInterop.User.DrawTextFlags.DT_WORD_ELLIPSIS;
                    break;
                case StringTrimming.EllipsisPath:
                    options |= (int)WinInterop.User.DrawTextFlags.DT_PATH_ELLIPSIS;
                    break;
            }

            if ((stringFormat.FormatFlags & StringFormatFlags.NoWrap) == 0)
                options |= (int)WinInterop.User.DrawTextFlags.DT_WORDBREAK;

            SelectFont(font);

            User.DrawText(hDC, text, text.Length, ref vr, options);

            return new SizeF(vr.right / scale, vr.bottom / scale);
        }

        /// <summary>
        /// Rounds the bounding box up on every edge, like FillRectangle, and selects the null brush
        /// so only the outline is drawn.
        /// </summary>
        public void DrawEllipse(GdiPen pen, float x, float y, float width, float height)
        {
            this.SelectPen(pen);
            this.SelectBrush(null);
            int nx = (int)Math.Ceiling(x * scale + xOffset);
            int ny = (int)Math.Ceiling(y * scale + yOffset);
            int nx2 = (int)Math.Ceiling((x + width) * scale + xOffset);
            int ny2 = (int)Math.Ceiling((y + height) * scale + yOffset);

            Gdi.Ellipse(hDC, nx, ny, nx2, ny2);
        }

        public void DrawEllipse(GdiPen pen, int x, int y, int width, int height)
        {
            this.DrawEllipse(pen, (float)x, (float)y, (float)width, (float)height);
        }

        public void DrawEllipse(GdiPen pen, RectangleF rect)
        {
            this.DrawEllipse(pen, rect.X, rect.Y, rect.Width, rect.Height);
        }

        public void DrawEllipse(GdiPen pen, Rectangle rect)
        {
            this.DrawEllipse(pen, (float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height);
        }

        /// <summary>
        /// Converts a start angle and sweep in degrees into the two radial end points that GDI's
        /// Arc expects. Arc draws counterclockwise from the start point to the end point, so for a
        /// positive (clockwise) sweep the two ends are swapped. Example: start 0 and sweep 90
        /// become start 90 and end 0. GDI then runs counterclockwise on screen from the bottom
        /// point to the right point, covering the lower-right quarter. The points are computed in
        /// user units and then scaled and offset.
        /// </summary>
        public void DrawArc(GdiPen pen, float x, float y, float width,
                float height, float startAngle, float sweepAngle)
        {
            this.SelectPen(pen);
            float cX = x + width / 2;
            float cY = y + height / 2;

            // C# % keeps the sign, so -450 becomes -90, and the next step turns that into 270.
            // Angles above 360 are left alone because sine and cosine accept them.
            if (startAngle < -360)
                startAngle = startAngle % 360;
            if (startAngle < 0)
                startAngle += 360;

            // A sweep beyond a full turn sets both ends to the same angle. Equal start and end
            // points make Arc draw the whole ellipse.
            float endAngle;
            if (sweepAngle < 0)
            {
                // Clockwise
                if (sweepAngle < -360)
                    endAngle = startAngle;
                else
                    endAngle = startAngle + sweepAngle;
            }
            else
            {
                // Anti-clockwise
                if (sweepAngle >= 360)
                    endAngle = startAngle;
                else
                {
                    startAngle = startAngle + sweepAngle;
                    endAngle = startAngle - sweepAngle;
                }
            }
            double cosRadiansStart = cX + System.Math.Cos((startAngle * Math.PI) / 180.0) * width / 2;
            double sinRadiansStart = cY + System.Math.Sin((startAngle * Math.PI) / 180.0) * height / 2;
            double cosRadiansEnd = cX + System.Math.Cos((endAngle * Math.PI) / 180.0) * width / 2;
            double sinRadiansEnd = cY + System.Math.Sin((endAngle * Math.PI) / 180.0) * height / 2;

            int nLeft = (int)Math.Ceiling(x * scale + xOffset);
            int nTop = (int)Math.Ceiling(y * scale + yOffset);
            int nRight = (int)Math.Ceiling((x + width) * scale + xOffset);
            int nBottom = (int)Math.Ceiling((y + height) * scale + yOffset);
            int nXStartArc = (int)Math.Ceiling(cosRadiansStart * scale + xOffset);
            int nYStartArc = (int)Math.Ceiling(sinRadiansStart * scale + yOffset);
            int nXEndArc = (int)Math.Ceiling(cosRadiansEnd * scale + xOffset);
            int nYEndArc = (int)Math.Ceiling(sinRadiansEnd * scale + yOffset);

            Gdi.Arc(this.hDC, nLeft, nTop, nRight, nBottom, nXStartArc,
                nYStartArc, nXEndArc, nYEndArc);
        }

        public void DrawArc(GdiPen pen, Rectangle rect, float startAngle, float sweepAngle)
        {
            this.DrawArc(pen, (float)rect.X, (float)rect.Y, rect.Width, rect.Height,
                startAngle, sweepAngle);
        }

        public void DrawArc(GdiPen pen, RectangleF rect, float startAngle, float sweepAngle)
        {
            this.DrawArc(pen, rect.X, rect.Y, rect.Width, rect.Height,
                startAngle, sweepAngle);
        }

        public void DrawArc(GdiPen pen, int x, int y, int width, int height, float startAngle, float sweepAngle)
        {
            this.DrawArc(pen, (float)x, (float)y, width, height, startAngle, sweepAngle);
        }

        /// <summary>
        /// The null pen makes Ellipse fill only with the brush. The edges are rounded up, like
        /// FillRectangle.
        /// </summary>
        public void FillEllipse(GdiBrush brush, float x, float y, float width, float height)
        {
            this.SelectPen(null);
            this.SelectBrush(brush);
            int nX = (int)Math.Ceiling(x * scale + xOffset);
            int nY = (int)Math.Ceiling(y * scale + yOffset);
            int nRight = (int)Math.Ceiling((x + width) * scale + xOffset);
            int nBottom = (int)Math.Ceiling((y + height) * scale + yOffset);

            Gdi.Ellipse(hDC, nX, nY, nRight, nBottom);
        }

        public void FillEllipse(GdiBrush brush, int x, int y, int width, int height)
        {
            this.FillEllipse(brush, (float)x, (float)y, (float)width, (float)height);
        }

        public void FillEllipse(GdiBrush brush, RectangleF rect)
        {
            this.FillEllipse(brush, rect.X, rect.Y, rect.Width, rect.Height);
        }

        public void FillEllipse(GdiBrush brush, Rectangle rect)
        {
            this.FillEllipse(brush, (float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height);
        }

        /// <summary>
        /// Converts the points into the shared thread buffer and calls Polygon. More than
        /// MaxPointsPerPolyline points throws before anything changes. The fill mode is set on the
        /// DC and stays set after the call.
        /// </summary>
        public void FillPolygon(GdiBrush brush, Point[] points, System.Drawing.Drawing2D.FillMode fillMode)
        {
            if (points.Length > MaxPointsPerPolyline)
                throw new NotImplementedException("Cannot draw a polygon with more than MaxPointsPerPolyline points");

            SelectPen(null);
            SelectBrush(brush);
            Gdi.SetPolyFillMode(hDC, (FillMode.Alternate == fillMode) ?
                WinInterop.Gdi.PolyFillMode.ALTERNATE : WinInterop.Gdi.PolyFillMode.WINDING);

            if (lineBuff == null)
                lineBuff = new WinInterop.V_POINT[MaxPointsPerPolyline];

            WinInterop.V_POINT[] buff = lineBuff;

            // At scale 1 the offsets are rounded once and added as integers, the same shortcut
            // DrawLines uses.
            if (scale == 1)
            {
                int iXoffset = (int)(xOffset + 0.5f);
                int iYoffset = (int)(yOffset + 0.5f);

                for (int i = 0; i < points.Length; i++)
                {
                    buff[i].x = points[i].X + iXoffset;
                    buff[i].y = points[i].Y + iYoffset;
                }
            }
            else
            {
                for (int i = 0; i < points.Length; i++)
                {
                    buff[i].x = (int)(points[i].X * scale + xOffset + 0.5f);
                    buff[i].y = (int)(points[i].Y * scale + yOffset + 0.5f);
                }
            }

            Gdi.Polygon(hDC, buff, points.Length);
        }

        /// <summary>
        /// Always takes the scaled path. Otherwise it works like the Point overload, with the same
        /// size limit.
        /// </summary>
        public void FillPolygon(GdiBrush brush, PointF[] points, System.Drawing.Drawing2D.FillMode fillMode)
        {
            if (points.Length > MaxPointsPerPolyline)
                throw new NotImplementedException("Cannot draw a polygon with more than MaxPointsPerPolyline points");

            SelectPen(null);
            SelectBrush(brush);
            Gdi.SetPolyFillMode(hDC, (FillMode.Alternate == fillMode) ?
                WinInterop.Gdi.PolyFillMode.ALTERNATE : WinInterop.Gdi.PolyFillMode.WINDING);

            if (lineBuff == null)
                lineBuff = new WinInterop.V_POINT[MaxPointsPerPolyline];

            WinInterop.V_POINT[] buff = lineBuff;

            for (int i = 0; i < points.Length; i++)
            {
                buff[i].x = (int)(points[i].X * scale + xOffset + 0.5f);
                buff[i].y = (int)(points[i].Y * scale + yOffset + 0.5f);
            }

            Gdi.Polygon(hDC, buff, points.Length);
        }

        /// <summary>
        /// Both short overloads use the alternate (even-odd) fill rule.
        /// </summary>
        public void FillPolygon(GdiBrush brush, Point[] points)
        {
            this.FillPolygon(brush, points, FillMode.Alternate);
        }

        public void FillPolygon(GdiBrush brush, PointF[] points)
        {
            this.FillPolygon(brush, points, FillMode.Alternate);
        }

        public void IntersectClip(Rectangle rect)
        {
            this.IntersectClip(new RectangleF(rect.X, rect.Y, rect.Width, rect.Height));
        }

        /// <summary>
        /// Narrows the DC's current clip region to the mapped rectangle, rounding every edge up.
        /// Repeated calls keep narrowing the clip until Clip is set again.
        /// </summary>
        public void IntersectClip(RectangleF rect)
        {
            int wx1 = (int)Math.Ceiling(rect.X * scale + xOffset);
            int wy1 = (int)Math.Ceiling(rect.Y * scale + yOffset);
            int wx2 = (int)Math.Ceiling((rect.Right) * scale + xOffset);
            int wy2 = (int)Math.Ceiling((rect.Bottom) * scale + yOffset);
            Gdi.IntersectClipRect(hDC, wx1, wy1, wx2, wy2);
        }

        public void IntersectClip(GdiRegion region)
        {
            // Construct a new region, since we cannot disturb the referenced one
            GdiRegion newRegion = this.Clip;
            newRegion.Intersect(region);
            Gdi.SelectObject(hDC, newRegion.GetHRgn(this.scale, this.xOffset, this.yOffset));
            newRegion.Dispose();
        }

        /// <summary>
        /// Fills the mapped region with the brush directly. The DC's brush selection and
        /// currentBrushHandle are left alone, and the brush handle's reference is released in
        /// finally even if building the region throws.
        /// </summary>
        public void FillRegion(GdiBrush brush, GdiRegion region)
        {
            GdiHandle brushHandle = brush.GetHandle();
            try
            {
                IntPtr hRegion = region.GetHRgn(this.scale, this.xOffset, this.yOffset);
                Gdi.FillRgn(hDC, hRegion, brushHandle.Handle);
            }
            finally
            {
                brushHandle.RemoveReference();
            }
        }

        public RectangleF ClipBounds
        {
            get
            {
                // For valid bounds, GetClipBox's device rectangle is mapped back through the
                // inverse of the drawing mapping. Example: with scale 2 and xOffset 10, a left
                // edge of 30 becomes (30 - 10) / 2 = 10 user units.
                WinInterop.V_RECT rect;
                int result = Gdi.GetClipBox(hDC, out rect);
                if (result == 0)
                {
                    // Error

                    // Win32Exception will get the last error code, provided by GetClipBox.
                    throw new System.ComponentModel.Win32Exception();

                }
                else if (result == 1)
                {
                    // Infinite clipping

                    return new RectangleF(float.MinValue / 2, float.MinValue / 2, float.MaxValue, float.MaxValue);
                }
                else
                {
                    // Valid bounds 

                    RectangleF bounds = RectangleF.FromLTRB((rect.left - xOffset) / scale, (rect.top - yOffset) / scale,
                                         (rect.right - xOffset) / scale, (rect.bottom - yOffset) / scale);
                    return bounds;
                }
            }
        }

        public GdiRegion Clip
        {
            get
            {
                // GetClipRgn copies the DC's clip into an existing region, so an empty rectangle
                // region is created first to receive it. A result of 1 means a clip region was
                // present. After the GdiRegion is built, the local reference is dropped. Each call
                // returns a new GdiRegion that the caller must dispose.
                GdiRegion region;
                GdiHandle handle = new GdiHandle(Gdi.CreateRectRgn(0, 0, 0, 0));
                int result = Gdi.GetClipRgn(hDC, handle.Handle);
                if (result == 1)
                    region = new GdiRegion(handle);
                else
                    region = new GdiRegion();
                handle.RemoveReference();
                return region;
            }
            set
            {
                // Selecting a null region removes all clipping from the DC. Otherwise the region
                // is mapped with the current scale and offsets before it is selected.
                if (value == null || value.IsInfinite)
                {
                    Gdi.SelectClipRgn(hDC, (IntPtr)(0));
                }
                else
                {
                    IntPtr hRegion = value.GetHRgn(scale, xOffset, yOffset);
                    Gdi.SelectObject(hDC, hRegion);
                }
            }
        }

        public float DpiX
        {
            get { return this.resolution.Width; }
        }

        public float DpiY
        {
            get { return this.resolution.Height; }
        }

        /// <summary>
        /// keepClipRegions is not read. A non-zero transformationScale rebuilds the page unit, page
        /// scale and transform in the DC's own mapping mode, so code drawing on the raw DC in user
        /// units lands where this class would draw. Zero leaves MM_TEXT and drops any world
        /// transform. In both cases the DC's original pen, brush and font are restored and this
        /// object's pen and brush references are dropped.
        /// </summary>
        public IntPtr GetHdc(float transformationScale, bool keepClipRegions)
        {
            CheckState();

            if (transformationScale != 0)
            {
                int dpi = this.resolution.Width;
                int windowExtent = 1;
                int viewportExtent = 1;

                // The extents express the unit as a ratio of window to viewport. Millimetres use
                // 254 : dpi × 10, which is 25.4 mm per inch kept in integers.
                switch (this.pageUnit)
                {
                    case GraphicsUnit.Point:
                        windowExtent = 72;
                        viewportExtent = dpi;
                        break;
                    case GraphicsUnit.Inch:
                        windowExtent = 1;
                        viewportExtent = dpi;
                        break;
                    case GraphicsUnit.Document:
                        windowExtent = 300;
                        viewportExtent = dpi;
                        break;
                    case GraphicsUnit.Millimeter:
                        windowExtent = 254;
                        viewportExtent = dpi * 10;
                        break;
                }

                float zoom = this.pageScale / transformationScale;

                float originX = 0;
                float originY = 0;

                // In this case originX and originY equal xOffset and yOffset, because scale
                // already contains worldScale and dividing it out leaves Dx × page factor.
                if (transformElements[1] == 0.0F &&
                    transformElements[2] == 0.0F &&
                    transformElements[0] == transformElements[3])
                {
                    // It's a simple translate/scale transformation
                    zoom *= transformElements[0];

                    originX = (transformElements[4] * scale) / worldScale;
                    originY = (transformElements[5] * scale) / worldScale;
                }
                else
                {
                    // It's a rotation or shearing transformation.
                    WinInterop.V_XFORM xform = new WinInterop.V_XFORM();
                    xform.eM11 = transformElements[0];
                    xform.eM12 = transformElements[1];
                    xform.eM21 = transformElements[2];
                    xform.eM22 = transformElements[3];
                    xform.eDx = transformElements[4];
                    xform.eDy = transformElements[5];

                    Gdi.SetWorldTransform(hDC, ref xform);
                }

                // Whichever extent grows is chosen so that it never rounds down to 0. Example in
                // Pixel units: zoom 2 gives a window of 1 and a viewport of 2, and zoom 0.5 gives
                // a window of round(1 / 0.5) = 2 and a viewport of 1. With Point units at 96 DPI
                // and zoom 1, the mapping is 72 : 96.
                if ((double)zoom > 1)
                    viewportExtent = (int)((float)viewportExtent * zoom + 0.5f);
                else
                    windowExtent = (int)((float)windowExtent / zoom + 0.5f);

                // Equal extents mean one-to-one mapping, so the mapping mode is left as it is.
                if (windowExtent != viewportExtent)
                {
                    Gdi.SetMapMode(hDC, Gdi.MM_ANISOTROPIC);

                    Gdi.SetWindowExtEx(hDC, windowExtent, windowExtent, null);
                    Gdi.SetViewportExtEx(hDC, viewportExtent, viewportExtent, null);
                }

                Gdi.SetViewportOrgEx(this.hDC, (int)Math.Round(originX), (int)Math.Round(originY), null);
            }
            else if (advancedMode)
            {
                WinInterop.V_XFORM xform = new WinInterop.V_XFORM();
                xform.eM11 = 1.0f;
                xform.eM12 = 0.0f;
                xform.eM21 = 0.0f;
                xform.eM22 = 1.0f;
                xform.eDx = 0;
                xform.eDy = 0;

                Gdi.SetWorldTransform(hDC, ref xform);
                Gdi.SetGraphicsMode(hDC, Gdi.GM_COMPATIBLE);
                advancedMode = false;
            }

            if (this.hOrgPen != IntPtr.Zero)
            {
                Gdi.SelectObject(this.hDC, this.hOrgPen);
                this.hOrgPen = IntPtr.Zero;
            }

            if (this.hOrgBrush != IntPtr.Zero)
            {
                Gdi.SelectObject(this.hDC, this.hOrgBrush);
                this.hOrgBrush = IntPtr.Zero;
            }

            if (this.hOrgFont != IntPtr.Zero)
            {
                Gdi.SelectObject(this.hDC, this.hOrgFont);
                this.hOrgFont = IntPtr.Zero;
            }

            // The font references are kept so they can be reused. Clearing this forces the next
            // SelectFont or SelectMetricsFont to select its handle again, since the original font
            // is now back in the DC.
            this.selectedFontHandle = null;

            if (currentBrushHandle != null)
            {
                currentBrushHandle.RemoveReference();
                currentBrushHandle = null;
            }
            if (this.currentPenHandle != null)
            {
                this.currentPenHandle.RemoveReference();
                this.currentPenHandle = null;
            }
            this.hDcRetrieved = true;

            return hDC;
        }

        /// <summary>
        /// Maps the flag onto the scale overload: true keeps the transformation at scale 1, and
        /// false hands out the plain DC.
        /// </summary>
        public IntPtr GetHdc(bool keepTransformation, bool keepClipRegions)
        {
            return this.GetHdc(keepTransformation ? 1f : 0f, keepClipRegions);
        }

        public IntPtr GetHdc()
        {
            return this.GetHdc(0, false);
        }

        /// <summary>
        /// Must be given the same DC that GetHdc returned, and only once per GetHdc. It puts the DC
        /// back into MM_TEXT with zero origins so the coordinate formulas here apply again. The
        /// original objects were zeroed by GetHdc, so the next selection records the DC's current
        /// objects afresh.
        /// </summary>
        public void ReleaseHdc(IntPtr hDC)
        {
            if (this.hDC != hDC)
                throw new ArgumentException("The dc released has not been obtained from this GdiGraphics.");

            if (!hDcRetrieved)
                throw new InvalidOperationException("Cannot release a dc multiple times.");

            Gdi.SetMapMode(hDC, Gdi.MM_TEXT);
            Gdi.SetWindowOrgEx(hDC, 0, 0, null);
            Gdi.SetViewportOrgEx(hDC, 0, 0, null);

            hDcRetrieved = false;
        }

        /// <summary>
        /// GdiFlush pushes the calling thread's batched GDI calls to the device. The pixel read
        /// that follows is discarded; only the call on this DC matters.
        /// </summary>
        public void Flush()
        {
            Gdi.GdiFlush();
            Gdi.GetPixel(hDC, 10, 10);
        }

        /// <summary>
        /// Setting the same value does nothing. A new value recomputes scale, and pen and font
        /// handles pick up the change the next time they are selected.
        /// </summary>
        public float PageScale
        {
            get { return this.pageScale; }
            set
            {
                if (pageScale != value)
                {
                    this.pageScale = value;
                    UpdateScaling();
                }
            }
        }

        public GraphicsUnit PageUnit
        {
            get { return this.pageUnit; }
            set
            {
                if (pageUnit != value)
                {
                    this.pageUnit = value;
                    UpdateScaling();
                }
            }
        }

        /// <summary>
        /// The getter returns a clone, so changing it does not affect this object; a change takes
        /// effect only by assigning the property. The setter stores its own clone and compares
        /// values with Matrix.Equals, so setting an equal matrix skips the recompute.
        /// transformElements takes a fresh copy of the matrix's six values.
        /// </summary>
        public Matrix Transform
        {
            get { return transform.Clone(); }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("Cannot set a null transform");

                if (!transform.Equals(value))
                {
                    transform.Dispose();
                    transform = value.Clone();
                    transformElements = transform.Elements;
                    UpdateScaling();
                }
            }
        }

        /// <summary>
        /// Restores the DC's original objects, releases every handle reference and the matrix, and
        /// then returns the DC to where it came from. On the finalizer path a DC obtained from a
        /// window is not released; only a trace line is written. Zeroing hDC makes later calls
        /// no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.hDC != IntPtr.Zero)
            {
                if (hOrgPen != IntPtr.Zero)
                    Gdi.SelectObject(this.hDC, this.hOrgPen);
                if (hOrgBrush != IntPtr.Zero)
                    Gdi.SelectObject(this.hDC, this.hOrgBrush);
                if (hOrgFont != IntPtr.Zero)
                    Gdi.SelectObject(this.hDC, this.hOrgFont);

                this.hOrgPen = IntPtr.Zero;
                this.hOrgBrush = IntPtr.Zero;
                hOrgFont = IntPtr.Zero;

                if (this.currentPenHandle != null)
                    this.currentPenHandle.RemoveReference();
                this.currentPenHandle = null;
                if (currentBrushHandle != null)
                    this.currentBrushHandle.RemoveReference();
                this.currentBrushHandle = null;
                if (currentFontHandle != null)
                    currentFontHandle.RemoveReference();
                currentFontHandle = null;
                if (currentMetricsFontHandle != null)
                    currentMetricsFontHandle.RemoveReference();
                currentMetricsFontHandle = null;

                if (transform != null)
                    this.transform.Dispose();
                transform = null;

                if (this.g != null)
                {
                    g.ReleaseHdc(hDC);
                }
                else if (hWnd != IntPtr.Zero)
                {
                    if (!disposing)
                    {
                        System.Diagnostics.Trace.WriteLine("Failed to dispose a GdiGraphics created from a hWnd");
                    }
                    else
                    {
                        User.ReleaseDC(hWnd, hDC);
                    }
                }
                hDC = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Suppresses finalization, since everything the finalizer would do has already been done.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs the cleanup with disposing set to false.
        /// </summary>
        ~GdiGraphics()
        {
            Dispose(false);
        }
    }
}
