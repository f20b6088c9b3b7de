namespace GaltaVan.Drawing
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Security.Permissions;
	using GaltaVan.WinInterop;
	using Gdi = GaltaVan.WinInterop.Gdi.UnsafeNativeMethods;

    /// <summary>
    /// Provides a drawing surface using either GDI or GDI+.
    /// </summary>
    public sealed class HybridGraphics : IDisposable
    {
        /// <summary>
        /// Chooses where draw calls go. It is fixed at construction, so drawing calls always go
        /// through the GdiGraphics or Graphics accessor for this choice, and that accessor converts
        /// the active surface when needed.
        /// </summary>
        bool useGdi;
        /// <summary>
        /// Records which surface the caller passed in. The conversion and Dispose paths use it to
        /// decide whether to create and destroy the other surface, or only to detach it.
        /// </summary>
        GraphicsType initialGraphics;
        /// <summary>
        /// Records the surface currently live. The state setters write to it directly, so it must
        /// always match the non-null, usable field (gdiGraphics or graphics).
        /// </summary>
        GraphicsType activeGraphics;
        GdiGraphics gdiGraphics;
        Graphics graphics;
        /// <summary>
        /// Holds the HDC taken from gdiGraphics to build the temporary Graphics when the initial
        /// surface is GDI. It must be released back to gdiGraphics after that Graphics is disposed,
        /// and is reset to zero once released.
        /// </summary>
        IntPtr graphicsHdc;
        /// <summary>
        /// When false, the caller's initial surface is left undisposed, although a converted
        /// surface created here is always disposed.
        /// </summary>
        bool ownsGraphics;

        /// <summary>
        /// Page scale, page unit and transform are cached here so they can be re-applied to
        /// whichever surface becomes active after a switch (see UpdateScaling).
        /// </summary>
        float pageScale = 1f;
        GraphicsUnit pageUnit = GraphicsUnit.Pixel;
        Matrix transform = new Matrix();
        /// <summary>
        /// Kept here for the same reason as the scaling state: a switch re-applies it to the new
        /// surface.
        /// </summary>
        TextRenderingQuality textRenderingQuality;
        bool resolutionIndependentText;

        /// <summary>
        /// These are positions in Matrix.Elements, which returns {M11, M12, M21, M22, Dx, Dy} in
        /// that order.
        /// </summary>
        const int IndexM11 = 0;
        const int IndexM12 = 1;
        const int IndexM21 = 2;
        const int IndexM22 = 3;
        const int IndexDx = 4;
        const int IndexDy = 5;

        /// <summary>
        /// Initializes a new instance of the <see cref="HybridGraphics"/> class, using GDI+ as the default graphics surface.
        /// </summary>
        /// <param name="g">The Graphics object</param>
        /// <param name="defaultGraphics">The default drawing surface to use for the drawing</param>
        /// <param name="takeOwnership">Indicates whether the created hybrid class should take ownership of the instance and ensure
        /// that it is disposed correctly.</param>
        public HybridGraphics(Graphics g, GraphicsType defaultGraphics, bool takeOwnership)
        {
            // The Graphics starts as the active surface. A GdiGraphics is only created on first
            // demand through the GdiGraphics property.
            this.initialGraphics = GraphicsType.GdiPlus;
            this.graphics = g;
            this.activeGraphics = GraphicsType.GdiPlus;

            // Any value other than Gdi routes drawing calls to GDI+.
            if (defaultGraphics == GraphicsType.Gdi)
                this.useGdi = true;

            // This only decides whether g itself is disposed. A GdiGraphics created later from it
            // is always disposed by this class.
            this.ownsGraphics = takeOwnership;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HybridGraphics"/> class, using GDI as the default graphics surface.
        /// </summary>
        /// <param name="g">The Graphics object</param>
        /// <param name="defaultGraphics">The default drawing surface to use for the drawing</param>
        /// <param name="takeOwnership">Indicates whether the created hybrid class should take ownership of the instance and ensure
        /// that it is disposed correctly.</param>
        public HybridGraphics(GdiGraphics g, GraphicsType defaultGraphics, bool takeOwnership)
        {
            // The GdiGraphics starts as the active surface. A Graphics is only built over its HDC
            // when first demanded through the Graphics property.
            this.initialGraphics = GraphicsType.Gdi;
            this.gdiGraphics = g;
            this.activeGraphics = GraphicsType.Gdi;

            if (defaultGraphics == GraphicsType.Gdi)
                this.useGdi = true;

            this.ownsGraphics = takeOwnership;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HybridGraphics"/> class, using GDI+ as the default graphics surface.
        /// </summary>
        /// <param name="g">The Graphics object</param>
        /// <param name="defaultGraphics">The default drawing surface to use for the drawing</param>
        public HybridGraphics(Graphics g, GraphicsType defaultGraphics) : this(g, defaultGraphics, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HybridGraphics"/> class, using GDI as the default graphics surface.
        /// </summary>
        /// <param name="g">The GdiGraphics object</param>
        /// <param name="defaultGraphics">The default drawing surface to use for the drawing</param>
        public HybridGraphics(GdiGraphics g, GraphicsType defaultGraphics) : this(g, defaultGraphics, false)
        {
        }

        /// <summary>
        /// Maps the abstract quality onto a GDI+ hint for the active Graphics. Grid-fitted hints
        /// snap glyphs to the pixel grid, so their size follows DPI. Without grid fitting, the same
        /// text measures the same at any DPI, so that mode picks non-grid-fit hints where GDI+
        /// offers them. ClearType has no ungridded hint, so it stays ClearTypeGridFit in both
        /// modes.
        /// </summary>
        void UpdateGdiPlusTextRendering()
        {
            // Normal falls back to AntiAlias here because SingleBitPerPixelGridFit would bring
            // back the DPI-dependent size.
            if (resolutionIndependentText)
            {
                switch (textRenderingQuality)
                {
                    case TextRenderingQuality.ClearType:
                        this.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                        break;
                    case TextRenderingQuality.AntiAlias:
                    case TextRenderingQuality.Normal:
                        this.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        break;
                    case TextRenderingQuality.Draft:
                        this.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;
                        break;
                }
            }
            else
            {
                // Normal is treated the same as Draft in this mode: aliased and grid-fitted.
                switch (textRenderingQuality)
                {
                    case TextRenderingQuality.ClearType:
                        this.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                        break;
                    case TextRenderingQuality.AntiAlias:
                        this.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                        break;
                    case TextRenderingQuality.Normal:
                    case TextRenderingQuality.Draft:
                        this.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                        break;
                }
            }
        }

        /// <summary>
        /// Gets/sets the text rendering quality.
        /// </summary>
        public TextRenderingQuality TextRenderingQuality
        {
            get { return this.textRenderingQuality; }
            set
            {
                // Skipping equal values avoids an unneeded hint write. Note that this also means
                // the first assignment of the default enum value never reaches the surface.
                if (value != this.textRenderingQuality)
                {
                    this.textRenderingQuality = value;
                    // Only the active surface is updated. The inactive one gets the value when the
                    // GdiGraphics or Graphics accessor switches to it.
                    if (this.activeGraphics == GraphicsType.Gdi)
                        this.gdiGraphics.TextRenderingQuality = value;
                    else
                        this.UpdateGdiPlusTextRendering();
                }
            }
        }

        /// <summary>
        /// Indicates whether the text should be rendered the same size regardless
        /// of dpi
        /// </summary>
        /// <remarks>
        /// The true type renderer appears to be sensitive to the DPI settings, causing
        /// text to be rendered in slightly different sizes if the DPI is different, e.g.
        /// 120 DPI instead of 96 DPI. If true, it will alwas produce a size of 64,54 at 
        /// 96 DPI and regardless of DPI setting.
        /// </remarks>
        public bool ResolutionIndependentText
        {
            get { return this.resolutionIndependentText; }
            set
            {
                // There is no equality check here, so every assignment reapplies the GDI+ hint.
                // The GDI side gets the flag directly when it is active.
                this.resolutionIndependentText = value;
                if ( this.activeGraphics == GraphicsType.GdiPlus)
                    this.UpdateGdiPlusTextRendering();
                else
                    this.gdiGraphics.ResolutionIndependentText = value;
            }
        }


        /// <summary>
        /// Draws a line using the specified start and end points.
        /// </summary>
        public void DrawLine(HybridPen pen, PointF start, PointF end)
        {
            // When the inactive surface is needed, the GdiGraphics or Graphics accessor converts
            // it first. Interleaving calls that use different surfaces therefore forces repeated
            // switches.
            if (this.useGdi)
                this.GdiGraphics.DrawLine(pen.GetGdiPen(), start.X, start.Y, end.X, end.Y);
            else
                this.Graphics.DrawLine(pen.GetPen(), start.X, start.Y, end.X, end.Y);
        }

        /// <summary>
        /// Draws a line using the specified start and end points.
        /// </summary>
        public void DrawLine(HybridPen pen, Point start, Point end)
        {
            if (this.useGdi)
                this.GdiGraphics.DrawLine(pen.GetGdiPen(), start.X, start.Y, end.X, end.Y);
            else
                this.Graphics.DrawLine(pen.GetPen(), start.X, start.Y, end.X, end.Y);
        }

        /// <summary>
        /// Draws a line using the specified start and end points.
        /// </summary>
        public void DrawLine(HybridPen pen, float x1, float y1, float x2, float y2)
        {
            if (this.useGdi)
                this.GdiGraphics.DrawLine(pen.GetGdiPen(), x1, y1, x2, y2);
            else
                this.Graphics.DrawLine(pen.GetPen(), x1, y1, x2, y2);
        }

        /// <summary>
        /// Draws a line using the specified start and end points.
        /// </summary>
        public void DrawLine(HybridPen pen, int x1, int y1, int x2, int y2)
        {
            if (this.useGdi)
                this.GdiGraphics.DrawLine(pen.GetGdiPen(), x1, y1, x2, y2);
            else
                this.Graphics.DrawLine(pen.GetPen(), x1, y1, x2, y2);
        }

        /// <summary>
        /// Draws a connected series of lines.
        /// </summary>
        public void DrawLines(HybridPen pen, PointF[] lines)
        {
            if (this.useGdi)
                this.GdiGraphics.DrawLines(pen.GetGdiPen(), lines);
            else
                this.Graphics.DrawLines(pen.GetPen(), lines);
        }

        /// <summary>
        /// Draws a connected series of lines.
        /// </summary>
        public void DrawLines(HybridPen pen, Point[] lines)
        {
            if (this.useGdi)
                this.GdiGraphics.DrawLines(pen.GetGdiPen(), lines);
            else
                this.Graphics.DrawLines(pen.GetPen(), lines);
        }

        /// <summary>
        /// Fills the rectangle.
        /// </summary>
        public void FillRectangle(HybridBrush brush, float x, float y, float width, float height)
        {
            if (this.useGdi)
                this.GdiGraphics.FillRectangle(brush.GetGdiBrush(), x, y, width, height);
            else
                this.Graphics.FillRectangle(brush.GetBrush(), x, y, width, height);
        }
        /// <summary>
        /// Fills the rectangle.
        /// </summary>
        public void FillRectangle(HybridBrush brush, RectangleF rect)
        {
            if (this.useGdi)
                this.GdiGraphics.FillRectangle(brush.GetGdiBrush(), rect);
            else
                this.Graphics.FillRectangle(brush.GetBrush(), rect);
        }

        /// <summary>
		/// Fills the rectangle.
        /// </summary>
        public void FillRectangle(HybridBrush brush, int x, int y, int width, int height)
        {
            if (this.useGdi)
                this.GdiGraphics.FillRectangle(brush.GetGdiBrush(), x, y, width, height);
            else
                this.Graphics.FillRectangle(brush.GetBrush(), x, y, width, height);
        }

        /// <summary>
        /// Fills the rectangle.
        /// </summary>
        public void FillRectangle(HybridBrush brush, Rectangle rect)
        {
            if (this.useGdi)
                this.GdiGraphics.FillRectangle(brush.GetGdiBrush(), rect);
            else
                this.Graphics.FillRectangle(brush.GetBrush(), rect);
        }
        /// <summary>
        /// Draws rectangle.
        /// </summary>
        public void DrawRectangle(HybridPen pen, float x, float y, float width, float height)
        {
            if (this.useGdi)
                this.GdiGraphics.DrawRectangle(pen.GetGdiPen(), x, y, width, height);
            else
                this.Graphics.DrawRectangle(pen.GetPen(), x, y, width, height);
        }

        /// <summary>
        /// Draws rectangle.
        /// </summary>
        public void DrawRectangle(HybridPen pen, int x, int y, int width, int height)
        {
            if (this.useGdi)
                this.GdiGraphics.DrawRectangle(pen.GetGdiPen(), x, y, width, height);
            else
                this.Graphics.DrawRectangle(pen.GetPen(), x, y, width, height);
        }

        /// <summary>
        /// Draws rectangle.
        /// </summary>
        public void DrawRectangle(HybridPen pen, Rectangle rect)
        {
            if (this.useGdi)
                this.GdiGraphics.DrawRectangle(pen.GetGdiPen(), rect);
            else
                this.Graphics.DrawRectangle(pen.GetPen(), rect);
        }

        /// <summary>
        /// Draws rectangle.
        /// </summary>
        public void DrawRectangle(HybridPen pen, RectangleF rect)
        {
            if (this.useGdi)
                this.GdiGraphics.DrawRectangle(pen.GetGdiPen(), rect);
            else
                this.Graphics.DrawRectangle(pen.GetPen(), rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// Draws a round cornered rectangle
        /// </summary>
        private static void DrawRoundedRectangle(Graphics g, Pen pen, float x, float y, float width, float height, float ellipseWidth, float ellipseHeight)
        {
            // GraphicsPath version does not behave correctly, leaving a gap in the 
            // left ellipse in WM_PAINT
            if (ellipseWidth > width)
                ellipseWidth = width;
            if (ellipseHeight > height)
                ellipseHeight = height;

            // Calculate ractangle corners.
            float left = x;
            float top = y;
            float right = x + width;
            float bottom = y + height;

            //Get half width and half height for the ellipse
            float halfEllipticWidth = ellipseWidth * 0.5f;
            float halfEllipticHeight = ellipseHeight * 0.5f;

            // The rectangle is drawn clockwise from the top-left corner. GDI+ angles run clockwise
            // from the positive x-axis, so 180° to 270° is the top-left quarter, -90° to 0° the
            // top-right, 0° to 90° the bottom-right and 90° to 180° the bottom-left. Each straight
            // edge joins the ends of the neighbouring arcs, half an ellipse in from each corner.
            g.DrawArc(pen, left, top, ellipseWidth, ellipseHeight, 180f, 90f);
            g.DrawLine(pen, left + halfEllipticWidth, top, right - halfEllipticWidth, top);
            g.DrawArc(pen, right - ellipseWidth, top, ellipseWidth, ellipseHeight, -90f, 90f);
            g.DrawLine(pen, right, top + halfEllipticHeight, right, bottom - halfEllipticHeight);
            g.DrawArc(pen, right - ellipseWidth, bottom - ellipseHeight, ellipseWidth, ellipseHeight, 0f, 90f);
            g.DrawLine(pen, right - halfEllipticWidth, bottom, left + halfEllipticWidth, bottom);
            g.DrawArc(pen, left, bottom - ellipseHeight, ellipseWidth, ellipseHeight, 90f, 90f);
            g.DrawLine(pen, left, bottom - halfEllipticHeight, left, top + halfEllipticHeight);
        }

        /// <summary>
        /// Draws a round cornered rectangle, using the ellipse size, 
        /// specified by the ellipseWidth, ellipseHeight
        /// </summary>
        public void DrawRoundedRectangle(HybridPen pen, float x, float y, float width, float height, float ellipseWidth, float ellipseHeight)
        {
            if (this.useGdi)
                this.GdiGraphics.DrawRoundedRectangle(pen.GetGdiPen(), x, y, width, height, ellipseWidth, ellipseHeight);
            else
                DrawRoundedRectangle(this.Graphics, pen.GetPen(), x, y, width, height, ellipseWidth, ellipseHeight);
        }

        /// <summary>
        /// Draws a round cornered rectangle, using the ellipse size, 
        /// specified by the ellipseWidth, ellipseHeight
        /// </summary>
        public void DrawRoundedRectangle(HybridPen pen, int x, int y, int width, int height, int ellipseWidth, int ellipseHeight)
        {
            if (this.useGdi)
                this.GdiGraphics.DrawRoundedRectangle(pen.GetGdiPen(), x, y, width, height, ellipseWidth, ellipseHeight);
            else
                DrawRoundedRectangle(this.Graphics, pen.GetPen(), x, y, width, height, ellipseWidth, ellipseHeight);
        }

        /// <summary>
        /// Draws a round cornered rectangle
        /// </summary>
        public void DrawRoundedRectangle(HybridPen pen, Rectangle rect, Size ellipseSize)
        {
            if (this.useGdi)
                this.GdiGraphics.DrawRoundedRectangle(pen.GetGdiPen(), rect, ellipseSize);
            else
                DrawRoundedRectangle(this.Graphics, pen.GetPen(), rect.Left, rect.Top, rect.Width, rect.Height, ellipseSize.Width, ellipseSize.Height);
        }

        /// <summary>
        /// Draws a round cornered rectangle
        /// </summary>
        public void DrawRoundedRectangle(HybridPen pen, RectangleF rect, SizeF ellipseSize)
        {
            if (this.useGdi)
                this.GdiGraphics.DrawRoundedRectangle(pen.GetGdiPen(), rect, ellipseSize);
            else
                DrawRoundedRectangle(this.Graphics, pen.GetPen(), rect.X, rect.Y, rect.Width, rect.Height, ellipseSize.Width, ellipseSize.Height);
        }


        /// <summary>
        /// The rounded rectangle is filled with four quarter pies and three rectangles. Example:
        /// x=0, y=0, 100×50 with a 20×10 ellipse. The centre band covers x 10..90 at full height.
        /// The side strips cover x 0..10 and 90..100, over y 5..45. The pies fill the four 10×5
        /// corner quarters.
        /// </summary>
        private static void FillRoundedRectangle(Graphics g, Brush brush, float x, float y, float width, float height, float ellipseWidth, float ellipseHeight)
        {
            // The ellipse is clamped to the rectangle, so the strip widths and heights computed
            // below never go negative.
            if (ellipseWidth > width)
                ellipseWidth = width;
            if (ellipseHeight > height)
                ellipseHeight = height;

            // Calculate ractangle corners.
            float left = x;
            float top = y;
            float right = x + width;
            float bottom = y + height;

            //Get half width and half height for the ellipse
            float halfEllipticWidth = ellipseWidth * 0.5f;
            float halfEllipticHeight = ellipseHeight * 0.5f;

            g.FillPie(brush, left, top, ellipseWidth, ellipseHeight, 180f, 90f);
            g.FillPie(brush, right - ellipseWidth, top, ellipseWidth, ellipseHeight, -90f, 90f);
            g.FillPie(brush, right - ellipseWidth, bottom - ellipseHeight, ellipseWidth, ellipseHeight, 0f, 90f);
            g.FillPie(brush, left, bottom - ellipseHeight, ellipseWidth, ellipseHeight, 90f, 90f);
            // The centre band spans the full height, so only the two side strips need the
            // shortened height.
            g.FillRectangle(brush, left + halfEllipticWidth, top, right - left - ellipseWidth, height);
            g.FillRectangle(brush, left, top + halfEllipticHeight, halfEllipticWidth, bottom - top - ellipseHeight);
            g.FillRectangle(brush, right - halfEllipticWidth, top + halfEllipticHeight, halfEllipticWidth, bottom - top - ellipseHeight);
        }

        /// <summary>
        /// Fills a round cornered rectangle, using the ellipse size, specified 
        /// by ellipseWidth, ellipseHeight
        /// </summary>
        public void FillRoundedRectangle(HybridBrush brush, float x, float y, float width, float height, float ellipseWidth, float ellipseHeight)
        {
            if (this.useGdi)
                this.GdiGraphics.FillRoundedRectangle(brush.GetGdiBrush(), x, y, width, height, ellipseWidth, ellipseHeight);
            else
                FillRoundedRectangle(this.Graphics, brush.GetBrush(), x, y, width, height, ellipseWidth, ellipseHeight);
        }

        /// <summary>
        /// Fills a round cornered rectangle
        /// </summary>
        public void FillRoundedRectangle(HybridBrush brush, RectangleF rect, SizeF ellipseSize)
        {
            if (this.useGdi)
                this.GdiGraphics.FillRoundedRectangle(brush.GetGdiBrush(), rect, ellipseSize);
            else
                FillRoundedRectangle(this.Graphics, brush.GetBrush(), rect.X, rect.Y, rect.Width, rect.Height, ellipseSize.Width, ellipseSize.Height);
        }

        /// <summary>
        /// Fills a round cornered rectangle, using the ellipse size, specified 
        /// by ellipseWidth, ellipseHeight
        /// </summary>
        public void FillRoundedRectangle(HybridBrush brush, int x, int y, int width, int height, int ellipseWidth, int ellipseHeight)
        {
            if (this.useGdi)
                this.GdiGraphics.FillRoundedRectangle(brush.GetGdiBrush(), x, y, width, height, ellipseWidth, ellipseHeight);
            else
                FillRoundedRectangle(this.Graphics, brush.GetBrush(), x, y, width, height, ellipseWidth, ellipseHeight);
        }

        /// <summary>
        /// Fills a round cornered rectangle
        /// </summary>
        public void FillRoundedRectangle(HybridBrush brush, Rectangle rect, Size ellipseSize)
        {
            if (this.useGdi)
                this.GdiGraphics.FillRoundedRectangle(brush.GetGdiBrush(), rect, ellipseSize);
            else
                FillRoundedRectangle(this.Graphics, brush.GetBrush(), rect.X, rect.Y, rect.Width, rect.Height, ellipseSize.Width, ellipseSize.Height);
        }

        /// <summary>
        /// Measures the size of a string for the given font.
        /// </summary>
        public SizeF MeasureString(string s, HybridFont font, int width, StringFormat strFormat)
        {
            if (this.useGdi)
                return this.GdiGraphics.MeasureString(s, font.GetGdiFont(), width, strFormat);
            else
                return this.Graphics.MeasureString(s, font.GetFont(), width, strFormat);
        }

        /// <summary>
        /// Measures the size of a string for the given font. No width restriction
        /// is placed on the string.
        /// </summary>
        public SizeF MeasureString(string s, HybridFont font)
        {
            if (this.useGdi)
                return this.GdiGraphics.MeasureString(s, font.GetGdiFont());
            else
                return this.Graphics.MeasureString(s, font.GetFont());
        }

        /// <summary>
        /// Draws a string with the given location.
        /// </summary>
        public void DrawString(string s, HybridFont font, HybridBrush brush, PointF point)
        {
            if (this.useGdi)
                this.GdiGraphics.DrawString(s, font.GetGdiFont(), brush.GetGdiBrush(), point);
            else
                this.Graphics.DrawString(s, font.GetFont(), brush.GetBrush(), point);
        }

        /// <summary>
        /// Draws a string within the given rectangle.
        /// </summary>
        public void DrawString(string s, HybridFont font, HybridBrush brush, RectangleF rect)
        {
            if (this.useGdi)
                this.GdiGraphics.DrawString(s, font.GetGdiFont(), brush.GetGdiBrush(), rect);
            else
                this.Graphics.DrawString(s, font.GetFont(), brush.GetBrush(), rect);
        }
        /// <summary>
        /// Draws a string within the given rectangle
        /// </summary>
        public void DrawString(string s, HybridFont font, HybridBrush brush, RectangleF rect, StringFormat stringFormat)
        {
            if (this.useGdi)
                this.GdiGraphics.DrawString(s, font.GetGdiFont(), brush.GetGdiBrush(), rect, stringFormat);
            else
                this.Graphics.DrawString(s, font.GetFont(), brush.GetBrush(), rect, stringFormat);
        }

        /// <summary>
		/// Draws a string with the given location and using the given string format.
        /// </summary>
        public void DrawString(string s, HybridFont font, HybridBrush brush, float x, float y, StringFormat stringFormat)
        {
            if (this.useGdi)
                this.GdiGraphics.DrawString(s, font.GetGdiFont(), brush.GetGdiBrush(), x, y, stringFormat);
            else
                this.Graphics.DrawString(s, font.GetFont(), brush.GetBrush(), x, y, stringFormat);
        }

        /// <summary>
        /// Fills the interior of a polygon with the specified points.
        /// </summary>
        public void FillPolygon(HybridBrush brush, Point[] points)
        {
            if (this.useGdi)
                this.GdiGraphics.FillPolygon(brush.GetGdiBrush(), points);
            else
                this.Graphics.FillPolygon(brush.GetBrush(), points);
        }
        /// <summary>
        /// Fills the interior of a polygon with the specified points.
        /// </summary>
        public void FillPolygon(HybridBrush brush, PointF[] points)
        {
            if (this.useGdi)
                this.GdiGraphics.FillPolygon(brush.GetGdiBrush(), points);
            else
                this.Graphics.FillPolygon(brush.GetBrush(), points);
        }

        /// <summary>
        /// Fills the interior of a polygon with the specified points.
        /// </summary>
        public void FillPolygon(HybridBrush brush, Point[] points, FillMode fillMode)
        {
            if (this.useGdi)
                this.GdiGraphics.FillPolygon(brush.GetGdiBrush(), points, fillMode);
            else
                this.Graphics.FillPolygon(brush.GetBrush(), points, fillMode);
        }
        /// <summary>
        /// Fills the interior of a polygon with the specified points.
        /// </summary>
        public void FillPolygon(HybridBrush brush, PointF[] points, FillMode fillMode)
        {
            if (this.useGdi)
                this.GdiGraphics.FillPolygon(brush.GetGdiBrush(), points, fillMode);
            else
                this.Graphics.FillPolygon(brush.GetBrush(), points, fillMode);
        }


        /// <summary>
        /// This is a shared one-element array of character ranges.
        /// </summary>
        static CharacterRange[] tmpCharacterRanges = new CharacterRange[] { new CharacterRange(0, 0) };

        /// <summary>
        /// Draws a sequence of lines that pass through a specified array 
        /// of PointF structures.
        /// </summary>
        public void DrawPolygon(HybridPen pen, Point[] points)
        {
        }
        /// <summary>
        /// Draws a sequence of lines that pass through a specified array 
        /// of PointF structures.
        /// </summary>
        public void DrawPolygon(HybridPen pen, PointF[] points)
        {
        }


        /// <summary>
        /// Fills an ellipse with the specified bounds
        /// </summary>
        public void FillEllipse(HybridBrush brush, Rectangle rect)
        {
            if (this.useGdi)
                this.GdiGraphics.FillEllipse(brush.GetGdiBrush(), rect);
            else
                this.Graphics.FillEllipse(brush.GetBrush(), rect);
        }

        /// <summary>
        /// Fills an ellipse with the specified bounds
        /// </summary>
        public void FillEllipse(HybridBrush brush, RectangleF rect)
        {
            if (this.useGdi)
                this.GdiGraphics.FillEllipse(brush.GetGdiBrush(), rect);
            else
                this.Graphics.FillEllipse(brush.GetBrush(), rect);
        }

        /// <summary>
        /// Fills an ellipse with the specified bounds
        /// </summary>
        public void FillEllipse(HybridBrush brush, int x, int y, int width, int height)
        {
            if (this.useGdi)
                this.GdiGraphics.FillEllipse(brush.GetGdiBrush(), x, y, width, height);
            else
                this.Graphics.FillEllipse(brush.GetBrush(), x, y, width, height);
        }

        /// <summary>
        /// Fills an ellipse with the specified bounds
        /// </summary>
        public void FillEllipse(HybridBrush brush, float x, float y, float width, float height)
        {
            if (this.useGdi)
                this.GdiGraphics.FillEllipse(brush.GetGdiBrush(), x, y, width, height);
            else
                this.Graphics.FillEllipse(brush.GetBrush(), x, y, width, height);
        }
        /// <summary>
        /// Draw ellipse
        /// </summary>
        public void DrawEllipse(HybridPen pen, Rectangle rect)
        {
            if (this.useGdi)
                this.GdiGraphics.DrawEllipse(pen.GetGdiPen(), rect);
            else
                this.Graphics.DrawEllipse(pen.GetPen(), rect);
        }
        /// <summary>
        /// Draw ellipse
        /// </summary>
        public void DrawEllipse(HybridPen pen, RectangleF rect)
        {
            if (this.useGdi)
                this.GdiGraphics.DrawEllipse(pen.GetGdiPen(), rect);
            else
                this.Graphics.DrawEllipse(pen.GetPen(), rect);
        }
        /// <summary>
        /// Draw ellipse
        /// </summary>
        public void DrawEllipse(HybridPen pen, int x, int y, int width, int height)
        {
            if (this.useGdi)
                this.GdiGraphics.DrawEllipse(pen.GetGdiPen(), x, y, width, height);
            else
                this.Graphics.DrawEllipse(pen.GetPen(), x, y, width, height);
        }
        /// <summary>
        /// Draw ellipse
        /// </summary>
        public void DrawEllipse(HybridPen pen, float x, float y, float width, float height)
        {
            if (this.useGdi)
                this.GdiGraphics.DrawEllipse(pen.GetGdiPen(), x, y, width, height);
            else
                this.Graphics.DrawEllipse(pen.GetPen(), x, y, width, height);
        }
        /// <summary>
        /// Draws a arc with specified rectangle
        /// </summary>
        public void DrawArc(HybridPen pen, Rectangle rect, float startAngle, float sweepAngle)
        {
            if (this.useGdi)
                this.GdiGraphics.DrawArc(pen.GetGdiPen(), rect, startAngle, sweepAngle);
            else
                this.Graphics.DrawArc(pen.GetPen(), rect, startAngle, sweepAngle);
        }
        /// <summary>
        /// Draws a arc with specified rectangle
        /// </summary>
        public void DrawArc(HybridPen pen, RectangleF rect, float startAngle, float sweepAngle)
        {
            if (this.useGdi)
                this.GdiGraphics.DrawArc(pen.GetGdiPen(), rect, startAngle, sweepAngle);
            else
                this.Graphics.DrawArc(pen.GetPen(), rect, startAngle, sweepAngle);
        }
        /// <summary>
        /// Draws a arc with specified rectangle
        /// </summary>
        public void DrawArc(HybridPen pen, int x, int y, int width, int height, float startAngle, float sweepAngle)
        {
            if (this.useGdi)
                this.GdiGraphics.DrawArc(pen.GetGdiPen(), x, y, width, height, startAngle, sweepAngle);
            else
                this.Graphics.DrawArc(pen.GetPen(), x, y, width, height, startAngle, sweepAngle);
        }
        /// <summary>
        /// Draws a arc with specified rectangle
        /// </summary>
        public void DrawArc(HybridPen pen, float x, float y, float width, float height, float startAngle, float sweepAngle)
        {
            if (this.useGdi)
                this.GdiGraphics.DrawArc(pen.GetGdiPen(), x, y, width, height, startAngle, sweepAngle);
            else
                this.Graphics.DrawArc(pen.GetPen(), x, y, width, height, startAngle, sweepAngle);
        }

        /// <summary>
        /// Sets the current clipping region to the intersection of the current clipping region and the specified Rectangle structure.
        /// </summary>
        public void IntersectClip(Rectangle rect)
        {
            if (this.useGdi)
                this.GdiGraphics.IntersectClip(rect);
            else
                this.Graphics.IntersectClip(rect);
        }
        /// <summary>
        /// Sets the current clipping region to the intersection of the current clipping region and the specified Rectangle structure.
        /// </summary>
        public void IntersectClip(RectangleF rect)
        {
            if (this.useGdi)
                this.GdiGraphics.IntersectClip(rect);
            else
                this.Graphics.IntersectClip(rect);
        }

        /// <summary>
        /// Fills the interior of the specified region
        /// </summary>
        public void FillRegion(HybridBrush brush, HybridRegion region)
        {
            if (this.useGdi)
            {
                // A GDI region is only created from the Graphics when the HybridRegion does not
                // already hold one. Reading this.Graphics here converts the active surface to
                // GDI+, so the GdiGraphics accessor on the next line converts it back.
                GdiRegion gdiRegion = region.GetGdiRegion(region.HasGdiRegion ? null : this.Graphics);
                this.GdiGraphics.FillRegion(brush.GetGdiBrush(), gdiRegion);
            }
            else
                this.Graphics.FillRegion(brush.GetBrush(), region.GetRegion());
        }

        /// <summary>
        /// Gets the bounding rectangle of the current clip region for this Graphics.
        /// </summary>
        public RectangleF ClipBounds
        {
            get
            {
                if (this.useGdi)
                    return this.GdiGraphics.ClipBounds;
                else
                    return this.Graphics.ClipBounds;
            }
        }

        /// <summary>
        /// Gets/sets the current clip region for the underlying graphics.
        /// </summary>
        public HybridRegion Clip
        {
            get
            {
                // A new HybridRegion is built on each get. The GDI+ Clip getter returns a fresh
                // Region copy, and the GDI path wraps whatever gdiGraphics.Clip returns.
                if (this.activeGraphics == GraphicsType.Gdi)
                    return new HybridRegion(this.gdiGraphics.Clip);
                else
                    return new HybridRegion(this.graphics.Clip);

            }
            set
            {
                if (this.activeGraphics == GraphicsType.Gdi)
                {
                    // Reading this.Graphics converts the active surface. After that, the
                    // GdiGraphics accessor converts back and copies the GDI+ clip onto the new GDI
                    // surface.
                    GdiRegion gdiRegion = value.GetGdiRegion(value.HasGdiRegion ? null : this.Graphics);
                    this.GdiGraphics.Clip = gdiRegion;
                }
                else
                {
                    Region region = value.GetRegion();
                    this.Graphics.Clip = region;
                }

            }
        }

        /// <summary>
        /// Gets a GdiGraphics object. This is the default (or existing) GdiGraphics, converting
        /// a Graphics object if nessecary
        /// </summary>
        public GdiGraphics GdiGraphics
        {
            get
            {
                // GDI is already active, so there is nothing to convert.
                if (this.activeGraphics == GraphicsType.Gdi)
                    return this.gdiGraphics;
                else
                {
                    GdiRegion gdiRegion = null;
                    // The GdiGraphics is the caller's original. The temporary Graphics built over
                    // its HDC is torn down: its clip is captured first, then it is disposed, and
                    // only then is the HDC handed back. Releasing the HDC while the Graphics is
                    // still alive would leave GDI+ drawing to a released DC.
                    if (this.initialGraphics == GraphicsType.Gdi)
                    {
                        // Copy the graphics clipping to the saved gdiGraphics
                        if (this.graphics != null)
                        {
                            using (Region region = this.graphics.Clip)
                            {
                                // An infinite clip is not copied. GetHrgn on an infinite region
                                // gives no usable handle, and an unclipped surface needs no clip.
                                if (!region.IsInfinite(this.graphics))
                                {
                                    GdiHandle hRgn = new GdiHandle(region.GetHrgn(this.graphics));
                                    gdiRegion = new GdiRegion(hRgn);
                                    // The GdiRegion takes its own reference to the handle, so this
                                    // local reference is dropped to leave the region as the only
                                    // owner.
                                    hRgn.RemoveReference();
                                }
                            }
                            this.graphics.Dispose();
                        }
                        this.graphics = null;
                        this.gdiGraphics.ReleaseHdc(this.graphicsHdc);
                        this.graphicsHdc = IntPtr.Zero;
                    }
                    else
                    {
                        // Copy the clipping from the graphics to the new gdiGraphics
                        using (Region region = this.graphics.Clip)
                        {
                            if (!region.IsInfinite(this.graphics))
                            {
                                GdiHandle hRgn = new GdiHandle(region.GetHrgn(this.graphics));
                                gdiRegion = new GdiRegion(hRgn);
                                hRgn.RemoveReference();
                            }
                        }
                        // The Graphics is the caller's original and is kept alive. The GDI wrapper
                        // is created over it once per switch, and the Graphics accessor disposes
                        // it again on the way back.
                        this.gdiGraphics = new GdiGraphics(this.graphics);
                    }

                    // activeGraphics must become Gdi before UpdateScaling, because UpdateScaling
                    // picks its target surface from this flag.
                    this.activeGraphics = GraphicsType.Gdi;
                    this.UpdateScaling();
                    this.gdiGraphics.ResolutionIndependentText = this.resolutionIndependentText;
                    this.gdiGraphics.TextRenderingQuality = this.textRenderingQuality;
                    // The clip is applied after the scaling is restored, and then disposed because
                    // the surface no longer needs it.
                    if (gdiRegion != null)
                    {
                        this.gdiGraphics.Clip = gdiRegion;
                        gdiRegion.Dispose();
                    }

                    return this.gdiGraphics;
                }
            }
        }

        /// <summary>
        /// Gets a Graphics object. This is the default (or existing) Graphics, converting
        /// a GdiGraphics object if nessecary
        /// </summary>
        public Graphics Graphics
        {
            get
            {
                if (this.activeGraphics == GraphicsType.GdiPlus)
                    return this.graphics;
                else
                {
                    // The switch to GDI+ mirrors the GdiGraphics accessor. If the Graphics was the
                    // original, the GDI wrapper around it is disposed and the Graphics is used
                    // again. If the GdiGraphics was the original, a Graphics is created over its
                    // HDC and that HDC stays taken until the next switch back or Dispose.
                    Region region = null;
                    if (this.initialGraphics == GraphicsType.GdiPlus)
                    {
                        if (this.gdiGraphics != null)
                        {
                            region = this.gdiGraphics.Clip.ToRegion();
                            this.gdiGraphics.Dispose();
                        }
                        this.gdiGraphics = null;
                    }
                    else
                    {
                        region = this.gdiGraphics.Clip.ToRegion();

                        this.graphicsHdc = this.gdiGraphics.GetHdc();
                        this.graphics = Graphics.FromHdc(this.graphicsHdc);
                    }

                    // activeGraphics must be set first so that UpdateScaling and
                    // UpdateGdiPlusTextRendering target the Graphics.
                    this.activeGraphics = GraphicsType.GdiPlus;
                    if (region != null)
                    {
                        // The GDI clip is in device pixels, so it is set while the Graphics maps
                        // one unit to one pixel. GDI+ keeps the clip in device space, so
                        // UpdateScaling below does not move it.
                        this.graphics.ResetTransform();
                        this.graphics.PageUnit = GraphicsUnit.Pixel;
                        this.graphics.PageScale = 1f;
                        this.graphics.Clip = region;
                        region.Dispose();
                    }
                    this.UpdateScaling();
                    this.UpdateGdiPlusTextRendering();
                    return this.graphics;
                }
            }
        }

        /// <summary>
        /// Gets/sets the pageScale. This is the default scale of the drawing session if
        /// pageUnit is does not use pixels.
        /// </summary>
        public float PageScale
        {
            get { return this.pageScale; }
            set
            {
                // Only the active surface is written. The inactive one receives the cached value
                // through UpdateScaling at the next switch.
                if (value != this.pageScale)
                {
                    this.pageScale = value;
                    if (this.activeGraphics == GraphicsType.Gdi)
                        this.gdiGraphics.PageScale = this.pageScale;
                    else
                        this.graphics.PageScale = this.pageScale;
                }
            }
        }

        /// <summary>
        /// Gets/sets the page unit that is in use by this Graphics and thus is used as the unit
        /// of measure for page coordinates.
        /// </summary>
        public GraphicsUnit PageUnit
        {
            get { return this.pageUnit; }
            set
            {
                if (value != this.pageUnit)
                {
                    this.pageUnit = value;
                    if (this.activeGraphics == GraphicsType.Gdi)
                        this.gdiGraphics.PageUnit = this.pageUnit;
                    else
                        this.graphics.PageUnit = this.pageUnit;
                }
            }
        }

        /// <summary>
        /// Gets/sets the transform matrix used for scaling.
        /// </summary>
        public Matrix Transform
        {
            // A clone is returned, so changing the result has no effect on this object until it is
            // assigned back.
            get { return this.transform.Clone(); }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("Cannot set a null transform");
                // Matrix overrides Equals to compare elements, so assigning an identical matrix
                // does nothing.
                if (!object.Equals(this.transform, value))
                {
                    this.transform.Dispose();
                    // A private clone is kept, so the caller can dispose or change its own matrix
                    // afterwards without affecting this object.
                    this.transform = value.Clone();
                    if (this.activeGraphics == GraphicsType.Gdi)
                        this.gdiGraphics.Transform = this.transform;
                    else
                        this.graphics.Transform = this.transform;
                }
            }
        }

        /// <summary>
        /// Gets the horizontal resolution of this Graphics.
        /// </summary>
        public float DpiX
        {
            get
            {
                if (this.activeGraphics == GraphicsType.Gdi)
                    return this.gdiGraphics.DpiX;
                else
                    return this.graphics.DpiX;
            }
        }

        /// <summary>
        /// Gets the vertical resolution of this Graphics.
        /// </summary>
        public float DpiY
        {
            get
            {
                if (this.activeGraphics == GraphicsType.Gdi)
                    return this.gdiGraphics.DpiY;
                else
                    return this.graphics.DpiY;
            }
        }

        /// <summary>
        /// Pushes the cached page scale, page unit and transform to whichever surface
        /// activeGraphics names. It must be called after the flag changes.
        /// </summary>
        void UpdateScaling()
        {
            if (this.activeGraphics == GraphicsType.Gdi)
            {
                this.gdiGraphics.PageScale = this.pageScale;
                this.gdiGraphics.PageUnit = this.pageUnit;
                this.gdiGraphics.Transform = this.transform;
            }
            else
            {
                this.graphics.PageScale = this.pageScale;
                this.graphics.PageUnit = this.pageUnit;
                this.graphics.Transform = this.transform;
            }
        }

        private void UpdateRegions()
        {
        }

        /// <summary>
        /// Returns a HDC for use with unmanaged GDI functions.
        /// </summary>
        public IntPtr GetHdc()
        {
            if (this.activeGraphics == GraphicsType.Gdi)
                return this.gdiGraphics.GetHdc();
            else
                return this.graphics.GetHdc();
        }

        /// <summary>
        /// Returns a HDC for use with unmanaged GDI functions. Allows controlling
        /// if the graphics matrix and teh clipping region should be preserved.
        /// </summary>
        public IntPtr GetHdc(bool keepTransformation, bool keepClipRegions)
        {
            // With keepTransformation, the GDI+ page unit, page scale and matrix are turned into
            // GDI map-mode extents, plus a world transform when the matrix has rotation, skew or
            // unequal axis scaling. The factor numeratorScale/denominatorScale converts one page
            // unit into device pixels through DpiX. For example, Millimeter at 96 DPI gives
            // 960/254, about 3.78 pixels per mm. keepClipRegions has no effect on this path.
            if (this.activeGraphics == GraphicsType.Gdi)
                return this.gdiGraphics.GetHdc(keepTransformation, keepClipRegions);
            else
            {
                IntPtr dc;
                if (keepTransformation)
                {
                    int numeratorScale = 1;
                    int denominatorScale = 1;
                    float scale = this.graphics.PageScale;

                    // Only the horizontal DPI is used, so both axes are scaled alike. This assumes
                    // square pixels.
                    int dpiX = (int)this.graphics.DpiX; 

                    switch (this.graphics.PageUnit)
                    {
                        case GraphicsUnit.Document:
                            // 1/300 inch
                            numeratorScale = dpiX;
                            denominatorScale = 300;
                            break;

                        case GraphicsUnit.Inch:
                            numeratorScale = dpiX;
                            denominatorScale = 1;
                            break;

                        case GraphicsUnit.Millimeter:
                            numeratorScale = dpiX * 10; // 254/10 = 25,4 mm/inch
                            denominatorScale = 254;
                            break;

                        case GraphicsUnit.Point:
                            numeratorScale = dpiX;
                            denominatorScale = 72;
                            break;

                        case GraphicsUnit.Display:
                            // Display = 1/75 inch (reported by device)
                            break;

                        case GraphicsUnit.Pixel:
                            break;
                    }

                    float temp = this.graphics.PageScale;

                    float[] elements = this.graphics.Transform.Elements;
                    dc = this.graphics.GetHdc();
                    // Only a uniform scale with no rotation or skew takes the cheaper map-mode
                    // path. Its scale folds into temp.
                    if (elements[IndexM12] == 0 && elements[IndexM21] == 0 && elements[IndexM11] == elements[IndexM22])
                    {
                        // No rotation

                        temp *= elements[IndexM11];
                        float translateX = elements[IndexDx];
                        float translateY = elements[IndexDy];

                        // dx and dy are computed in device pixels. For example, Dx=10 in Inch at
                        // 96 DPI gives 960.
                        int dx = (int)(translateX * numeratorScale / denominatorScale);
                        int dy = (int)(translateY * numeratorScale / denominatorScale);
                    }
                    else
                    {
                        // Set up a world transformation
                        V_XFORM xformWorld;

                        xformWorld.eM11 = elements[IndexM11];
                        xformWorld.eM12 = elements[IndexM12];
                        xformWorld.eM21 = elements[IndexM21];
                        xformWorld.eM22 = elements[IndexM22];
                        xformWorld.eDx = elements[IndexDx];
                        xformWorld.eDy = elements[IndexDy];

                        // GM_ADVANCED must be set before SetWorldTransform, because GDI ignores
                        // world transforms in compatible mode.
                        Gdi.SetGraphicsMode(dc, (int)GM.GM_ADVANCED);
                        Gdi.SetWorldTransform(dc, ref xformWorld);
                    }

                    // The denominator is divided by the combined scale so that the extent ratio
                    // becomes numerator·scale/denominator. For example, Point at 96 DPI with scale
                    // 2 gives 72/2 = 36, so extents are 36 and 96, and one point maps to 2.67
                    // pixels. The + 0.5 rounds to the nearest integer.
                    if (temp > 0)
                        denominatorScale = (int)(denominatorScale / temp + 0.5f);
                    else
                        denominatorScale = (int)(denominatorScale * temp + 0.5f);

                    // With an identity ratio, such as Pixel at scale 1, the default MM_TEXT
                    // mapping is left unchanged.
                    if (denominatorScale != numeratorScale)
                    {
                        // MM_ANISOTROPIC is needed for SetWindowExtEx and SetViewportExtEx to take
                        // effect. Equal x and y extents keep the scaling uniform.
                        Gdi.SetMapMode(dc, (int)MM.MM_ANISOTROPIC);
                        Gdi.SetWindowExtEx(dc, denominatorScale, denominatorScale, null);
                        Gdi.SetViewportExtEx(dc, numeratorScale, numeratorScale, null);
                    }
                }
                else
                {
                    dc = this.graphics.GetHdc();
                }
                return dc;
            }
        }

        /// <summary>
        /// Releases a HDC obtained using GetHdc.
        /// </summary>
        public void ReleaseHdc(IntPtr hDC)
        {
            // Before returning a DC to GDI+, everything GetHdc may have set is undone: map mode,
            // world transform and graphics mode. The world transform is reset to identity before
            // leaving GM_ADVANCED, because GDI refuses to switch back to compatible mode while a
            // non-identity transform is set.
            if (this.activeGraphics == GraphicsType.Gdi)
                this.gdiGraphics.ReleaseHdc(hDC);
            else
            {
                // Extra reset required to keep GDI+ drawing correctly.
                Gdi.SetMapMode(hDC, (int)MM.MM_TEXT);

                V_XFORM xformWorld;
                xformWorld.eM11 = 1;
                xformWorld.eM12 = 0;
                xformWorld.eM21 = 0;
                xformWorld.eM22 = 1;
                xformWorld.eDx = 0;
                xformWorld.eDy = 0;

                Gdi.SetWorldTransform(hDC, ref xformWorld);
                Gdi.SetGraphicsMode(hDC, (int)GM.GM_COMPATIBLE);

                this.graphics.ReleaseHdc(hDC);
            }
        }

        /// <summary>
        /// Releases any held unmanaged resources. Required to convert between graphics objects.
        /// </summary>
        /// <remarks>After a HybridGraphics has been disposed it is still usable, but
        /// likely to be much slower.</remarks>
        public void Dispose()
        {
            // Teardown order matters. The temporary Graphics is disposed before its HDC is
            // released back to the GdiGraphics, and the original is disposed last, and only when
            // it is owned.
            if (this.initialGraphics == GraphicsType.Gdi)
            {
                // Release Hybrid and original GDI+ objects 
                if (this.graphics != null)
                {
                    // The Graphics must be disposed before ReleaseHdc, because it still draws
                    // through that HDC.
                    this.graphics.Dispose();
                    this.gdiGraphics.ReleaseHdc(this.graphicsHdc);

                    this.graphics = null;
                    this.graphicsHdc = IntPtr.Zero;
                }
                if (this.ownsGraphics)
                    this.gdiGraphics.Dispose();
                this.gdiGraphics = null;
            }
            else
            {
                // Release GDI graphics object
                if (this.gdiGraphics != null)
                {
                    this.gdiGraphics.Dispose();
                    this.gdiGraphics = null;
                }

                if (this.ownsGraphics)
                    this.graphics.Dispose();
                this.graphics = null;
            }

            // The transform is disposed and set to null.
            if (this.transform != null)
            {
                this.transform.Dispose();
                this.transform = null;
            }
        }
    }
}
