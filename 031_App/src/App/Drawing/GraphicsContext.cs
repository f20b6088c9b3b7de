/*
 * Wraps one drawing surface that can be driven through either a System.Drawing.Graphics or a
 * GdiGraphics, switching between the two lazily. Each drawing call picks its path from a flag
 * fixed at construction and reaches the surface through the NativeTarget or Graphics getter. Those
 * getters convert the live backing object when needed and carry the clip, page scale, page unit,
 * transform and text settings across. Page and text settings are also kept in fields, so whichever
 * object becomes live can be brought up to date. Device-context access and Dispose depend on which
 * object the caller passed in and whether the context owns it.
 */
namespace App.Drawing;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

/// <summary>
/// References returned by Graphics or NativeTarget stay valid only until the next call that
/// switches the backing. When the caller supplied a GdiGraphics, switching back to the native
/// target disposes the Graphics that had been built over its HDC.
/// </summary>
public sealed class GraphicsContext : IDisposable
{
    /// <summary>
    /// Fixed in the constructor and true only when drawingKind is BackingKind.D, whatever target
    /// type was passed. Every drawing, measuring, clip-bounds and text call branches on it.
    /// </summary>
    private bool useNativeDrawing;

    /// <summary>
    /// Records which object the caller supplied and never changes. It tells the switch getters
    /// whether the other backing was built over an HDC (which must be released) or wrapped around
    /// the Graphics, and tells Dispose which object may belong to the caller.
    /// </summary>
    private BackingKind originalKind;

    /// <summary>
    /// Records which backing object is live now. Setters and ApplyPageSettings push state only into
    /// this one; the other picks the state up when a getter switches to it.
    /// </summary>
    private BackingKind currentKind;

    private GdiGraphics gdiGraphics;

    /// <summary>
    /// Set only when Graphics builds a System.Drawing.Graphics over an HDC taken from a
    /// caller-supplied GdiGraphics. It is cleared when NativeTarget or Dispose hands that HDC back.
    /// </summary>
    private nint hdc;

    /// <summary>
    /// When false, Dispose leaves the caller-supplied target alone but still disposes any backing
    /// object this context created itself.
    /// </summary>
    private bool ownsTarget;

    /// <summary>
    /// Kept here as well as on the live backing, so that a switch can reapply it to the newly live
    /// object.
    /// </summary>
    private PaintBinder textQuality;

    private bool overrideTextQuality;

    /// <summary>
    /// Page scale, page unit and transform are the context's own record, starting at 1, Pixel and
    /// identity. ApplyPageSettings copies them onto whichever backing becomes live.
    /// </summary>
    private float pageScale = 1.0f;

    private System.Drawing.Graphics graphics;

    private System.Drawing.GraphicsUnit pageUnit = System.Drawing.GraphicsUnit.Pixel;

    /// <summary>
    /// Owned by this context: the getter hands out clones and Dispose disposes this instance.
    /// </summary>
    private System.Drawing.Drawing2D.Matrix transform = new System.Drawing.Drawing2D.Matrix();

    private static System.Drawing.CharacterRange[] characterRanges = new System.Drawing.CharacterRange[1]
    {
        new System.Drawing.CharacterRange(0, 0)
    };

    /// <summary>
    /// drawingKind only chooses the drawing path; the Graphics stays the live backing until
    /// something reads NativeTarget. ownsTarget decides whether Dispose disposes target.
    /// </summary>
    public GraphicsContext(System.Drawing.Graphics target, BackingKind drawingKind, bool ownsTarget)
    {
        this.originalKind = BackingKind.W;
        this.graphics = target;
        this.currentKind = BackingKind.W;
        if (drawingKind == BackingKind.D)
        {
            this.useNativeDrawing = true;
        }
        this.ownsTarget = ownsTarget;
    }

    /// <summary>
    /// Starts with the GdiGraphics live. Any drawingKind other than BackingKind.D routes drawing
    /// through Graphics, which first builds a Graphics over an HDC taken from target.
    /// </summary>
    public GraphicsContext(GdiGraphics target, BackingKind drawingKind, bool ownsTarget)
    {
        this.originalKind = BackingKind.D;
        this.gdiGraphics = target;
        this.currentKind = BackingKind.D;
        if (drawingKind == BackingKind.D)
        {
            this.useNativeDrawing = true;
        }
        this.ownsTarget = ownsTarget;
    }

    /// <summary>
    /// Leaves ownership of target with the caller.
    /// </summary>
    public GraphicsContext(System.Drawing.Graphics target, BackingKind drawingKind) : this(target, drawingKind, false)
    {
    }

    public GraphicsContext(GdiGraphics target, BackingKind drawingKind) : this(target, drawingKind, false)
    {
    }

    /// <summary>
    /// Writes straight to the graphics field, so it must run only while the managed Graphics is
    /// live; its callers check currentKind or set it first. With the override on, l and Q map to
    /// AntiAlias and P to SingleBitPerPixel, with no grid fitting. With it off, Q gets
    /// AntiAliasGridFit and l joins P on SingleBitPerPixelGridFit. o is ClearTypeGridFit either
    /// way, and unlisted values leave the hint unchanged.
    /// </summary>
    private void ApplyTextRenderingHint()
    {
        if (this.overrideTextQuality)
        {
            switch (this.textQuality)
            {
                case PaintBinder.o:
                    this.graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                    break;
                case PaintBinder.l:
                case PaintBinder.Q:
                    this.graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    break;
                case PaintBinder.P:
                    this.graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;
                    break;
            }
        }
        else
        {
            switch (this.textQuality)
            {
                case PaintBinder.o:
                    this.graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                    break;
                case PaintBinder.Q:
                    this.graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                    break;
                case PaintBinder.l:
                case PaintBinder.P:
                    this.graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                    break;
            }
        }
    }

    public PaintBinder TextQuality
    {
        get
        {
            return this.textQuality;
        }
        set
        {
            // Assigning the current value does nothing. Otherwise only the live backing is
            // updated, and the other one receives the value on the next switch.
            if (value != this.textQuality)
            {
                this.textQuality = value;
                if (this.currentKind == BackingKind.D)
                {
                    this.gdiGraphics.PaintSource = value;
                }
                else
                {
                    this.ApplyTextRenderingHint();
                }
            }
        }
    }

    public bool OverrideTextQuality
    {
        get
        {
            return this.overrideTextQuality;
        }
        set
        {
            // There is no equality check, so every assignment reapplies the setting. On the native
            // side the flag goes to DeviceWidth, the same property NativeTarget sets from it after
            // a switch.
            this.overrideTextQuality = value;
            if (this.currentKind == BackingKind.W)
            {
                this.ApplyTextRenderingHint();
            }
            else
            {
                this.gdiGraphics.DeviceWidth = value;
            }
        }
    }

    /// <summary>
    /// Like every drawing method below, this picks its path from useNativeDrawing, not from
    /// currentKind. Reading NativeTarget or Graphics converts the live backing first if the other
    /// one is current, for example after FillRegion has passed through Graphics.
    /// </summary>
    public void DrawLine(PenDescriptor pen, System.Drawing.PointF start, System.Drawing.PointF end)
    {
        if (this.useNativeDrawing)
        {
            // The native path takes GetStrokePen and the managed path GetPen from the same
            // descriptor.
            this.NativeTarget.DrawLine(pen.GetStrokePen(), start.X, start.Y, end.X, end.Y);
        }
        else
        {
            this.Graphics.DrawLine(pen.GetPen(), start.X, start.Y, end.X, end.Y);
        }
    }

    public void DrawLine(PenDescriptor pen, System.Drawing.Point start, System.Drawing.Point end)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.DrawLine(pen.GetStrokePen(), start.X, start.Y, end.X, end.Y);
        }
        else
        {
            this.Graphics.DrawLine(pen.GetPen(), start.X, start.Y, end.X, end.Y);
        }
    }

    public void DrawLine(PenDescriptor pen, float x1, float y1, float x2, float y2)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.DrawLine(pen.GetStrokePen(), x1, y1, x2, y2);
        }
        else
        {
            this.Graphics.DrawLine(pen.GetPen(), x1, y1, x2, y2);
        }
    }

    public void DrawLine(PenDescriptor pen, int x1, int y1, int x2, int y2)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.DrawLine(pen.GetStrokePen(), x1, y1, x2, y2);
        }
        else
        {
            this.Graphics.DrawLine(pen.GetPen(), x1, y1, x2, y2);
        }
    }

    /// <summary>
    /// The native side draws the same open polyline with DrawPolyline.
    /// </summary>
    public void DrawLines(PenDescriptor pen, System.Drawing.PointF[] points)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.DrawPolyline(pen.GetStrokePen(), points);
        }
        else
        {
            this.Graphics.DrawLines(pen.GetPen(), points);
        }
    }

    public void DrawLines(PenDescriptor pen, System.Drawing.Point[] points)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.DrawPolyline(pen.GetStrokePen(), points);
        }
        else
        {
            this.Graphics.DrawLines(pen.GetPen(), points);
        }
    }

    /// <summary>
    /// Brushes follow the same split: GetNativeBrush on the native path, GetGdiBrush on the managed
    /// one.
    /// </summary>
    public void FillRectangle(BrushSource brush, float x, float y, float width, float height)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.FillRectangle(brush.GetNativeBrush(), x, y, width, height);
        }
        else
        {
            this.Graphics.FillRectangle(brush.GetGdiBrush(), x, y, width, height);
        }
    }

    public void FillRectangle(BrushSource brush, System.Drawing.RectangleF rect)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.FillRectangle(brush.GetNativeBrush(), rect);
        }
        else
        {
            this.Graphics.FillRectangle(brush.GetGdiBrush(), rect);
        }
    }

    public void FillRectangle(BrushSource brush, int x, int y, int width, int height)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.FillRectangle(brush.GetNativeBrush(), x, y, width, height);
        }
        else
        {
            this.Graphics.FillRectangle(brush.GetGdiBrush(), x, y, width, height);
        }
    }

    public void FillRectangle(BrushSource brush, System.Drawing.Rectangle rect)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.FillRectangle(brush.GetNativeBrush(), rect);
        }
        else
        {
            this.Graphics.FillRectangle(brush.GetGdiBrush(), rect);
        }
    }

    public void DrawRectangle(PenDescriptor pen, float x, float y, float width, float height)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.DrawRectangle(pen.GetStrokePen(), x, y, width, height);
        }
        else
        {
            this.Graphics.DrawRectangle(pen.GetPen(), x, y, width, height);
        }
    }

    public void DrawRectangle(PenDescriptor pen, int x, int y, int width, int height)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.DrawRectangle(pen.GetStrokePen(), x, y, width, height);
        }
        else
        {
            this.Graphics.DrawRectangle(pen.GetPen(), x, y, width, height);
        }
    }

    public void DrawRectangle(PenDescriptor pen, System.Drawing.Rectangle rect)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.DrawRectangle(pen.GetStrokePen(), rect);
        }
        else
        {
            this.Graphics.DrawRectangle(pen.GetPen(), rect);
        }
    }

    public void DrawRectangle(PenDescriptor pen, System.Drawing.RectangleF rect)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.DrawRectangle(pen.GetStrokePen(), rect);
        }
        else
        {
            this.Graphics.DrawRectangle(pen.GetPen(), rect.X, rect.Y, rect.Width, rect.Height);
        }
    }

    /// <summary>
    /// Builds the outline from four quarter arcs and four straight edges, going clockwise from the
    /// top-left corner. cornerWidth and cornerHeight are the full size of each corner's ellipse,
    /// clamped to the rectangle; each edge runs between the arc ends, half a corner inward. For
    /// x=0, y=0, width=100, height=50 and corner 20 by 10, the top-left arc sits in (0,0,20,10)
    /// from 180 to 270 degrees, the top edge runs from (10,0) to (90,0) and the right edge from
    /// (100,5) to (100,45).
    /// </summary>
    private static void StrokeRoundedRectangle(System.Drawing.Graphics target, System.Drawing.Pen pen, float x, float y, float width, float height, float cornerWidth, float cornerHeight)
    {
        if (cornerWidth > width)
        {
            cornerWidth = width;
        }
        if (cornerHeight > height)
        {
            cornerHeight = height;
        }
        float left = x;
        float top = y;
        float right = x + width;
        float bottom = y + height;
        float halfCornerWidth = cornerWidth * 0.5f;
        float halfCornerHeight = cornerHeight * 0.5f;
        target.DrawArc(pen, left, top, cornerWidth, cornerHeight, 180f, 90f);
        target.DrawLine(pen, left + halfCornerWidth, top, right - halfCornerWidth, top);
        target.DrawArc(pen, right - cornerWidth, top, cornerWidth, cornerHeight, -90f, 90f);
        target.DrawLine(pen, right, top + halfCornerHeight, right, bottom - halfCornerHeight);
        target.DrawArc(pen, right - cornerWidth, bottom - cornerHeight, cornerWidth, cornerHeight, 0f, 90f);
        target.DrawLine(pen, right - halfCornerWidth, bottom, left + halfCornerWidth, bottom);
        target.DrawArc(pen, left, bottom - cornerHeight, cornerWidth, cornerHeight, 90f, 90f);
        target.DrawLine(pen, left, bottom - halfCornerHeight, left, top + halfCornerHeight);
    }

    /// <summary>
    /// The native path receives the corner sizes unclamped; only the managed helper applies the
    /// clamp.
    /// </summary>
    public void DrawRoundedRectangle(PenDescriptor pen, float x, float y, float width, float height, float cornerWidth, float cornerHeight)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.DrawRoundedRectangle(pen.GetStrokePen(), x, y, width, height, cornerWidth, cornerHeight);
        }
        else
        {
            GraphicsContext.StrokeRoundedRectangle(this.Graphics, pen.GetPen(), x, y, width, height, cornerWidth, cornerHeight);
        }
    }

    public void DrawRoundedRectangle(PenDescriptor pen, int x, int y, int width, int height, int cornerWidth, int cornerHeight)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.DrawRoundedRectangle(pen.GetStrokePen(), x, y, width, height, cornerWidth, cornerHeight);
        }
        else
        {
            GraphicsContext.StrokeRoundedRectangle(this.Graphics, pen.GetPen(), x, y, width, height, cornerWidth, cornerHeight);
        }
    }

    public void DrawRoundedRectangle(PenDescriptor pen, System.Drawing.Rectangle rect, System.Drawing.Size corner)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.DrawRoundedRectangle(pen.GetStrokePen(), rect, corner);
        }
        else
        {
            // Integer rectangle and corner sizes widen to float for the shared helper.
            GraphicsContext.StrokeRoundedRectangle(this.Graphics, pen.GetPen(), rect.Left, rect.Top, rect.Width, rect.Height, corner.Width, corner.Height);
        }
    }

    public void DrawRoundedRectangle(PenDescriptor pen, System.Drawing.RectangleF rect, System.Drawing.SizeF corner)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.DrawRoundedRectangle(pen.GetStrokePen(), rect, corner);
        }
        else
        {
            GraphicsContext.StrokeRoundedRectangle(this.Graphics, pen.GetPen(), rect.X, rect.Y, rect.Width, rect.Height, corner.Width, corner.Height);
        }
    }

    /// <summary>
    /// Fills four quarter pies in the corners plus three rectangles: a full-height band between the
    /// corner columns and two side strips between the top and bottom pies. With x=0, y=0,
    /// width=100, height=50 and corner 20 by 10, the band covers x 10 to 90 at full height. The
    /// strips cover x 0 to 10 and 90 to 100 for y 5 to 45, and each pie fills the 10 by 5 quarter
    /// left in its corner, so the pieces meet edge to edge.
    /// </summary>
    private static void PaintRoundedRectangle(System.Drawing.Graphics target, System.Drawing.Brush brush, float x, float y, float width, float height, float cornerWidth, float cornerHeight)
    {
        if (cornerWidth > width)
        {
            cornerWidth = width;
        }
        if (cornerHeight > height)
        {
            cornerHeight = height;
        }
        float left = x;
        float top = y;
        float right = x + width;
        float bottom = y + height;
        float halfCornerWidth = cornerWidth * 0.5f;
        float halfCornerHeight = cornerHeight * 0.5f;
        target.FillPie(brush, left, top, cornerWidth, cornerHeight, 180f, 90f);
        target.FillPie(brush, right - cornerWidth, top, cornerWidth, cornerHeight, -90f, 90f);
        target.FillPie(brush, right - cornerWidth, bottom - cornerHeight, cornerWidth, cornerHeight, 0f, 90f);
        target.FillPie(brush, left, bottom - cornerHeight, cornerWidth, cornerHeight, 90f, 90f);
        target.FillRectangle(brush, left + halfCornerWidth, top, right - left - cornerWidth, height);
        target.FillRectangle(brush, left, top + halfCornerHeight, halfCornerWidth, bottom - top - cornerHeight);
        target.FillRectangle(brush, right - halfCornerWidth, top + halfCornerHeight, halfCornerWidth, bottom - top - cornerHeight);
    }

    public void FillRoundedRectangle(BrushSource brush, float x, float y, float width, float height, float cornerWidth, float cornerHeight)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.FillRoundedRectangle(brush.GetNativeBrush(), x, y, width, height, cornerWidth, cornerHeight);
        }
        else
        {
            GraphicsContext.PaintRoundedRectangle(this.Graphics, brush.GetGdiBrush(), x, y, width, height, cornerWidth, cornerHeight);
        }
    }

    public void FillRoundedRectangle(BrushSource brush, System.Drawing.RectangleF rect, System.Drawing.SizeF corner)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.FillRoundedRectangle(brush.GetNativeBrush(), rect, corner);
        }
        else
        {
            GraphicsContext.PaintRoundedRectangle(this.Graphics, brush.GetGdiBrush(), rect.X, rect.Y, rect.Width, rect.Height, corner.Width, corner.Height);
        }
    }

    public void FillRoundedRectangle(BrushSource brush, int x, int y, int width, int height, int cornerWidth, int cornerHeight)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.FillRoundedRectangle(brush.GetNativeBrush(), x, y, width, height, cornerWidth, cornerHeight);
        }
        else
        {
            GraphicsContext.PaintRoundedRectangle(this.Graphics, brush.GetGdiBrush(), x, y, width, height, cornerWidth, cornerHeight);
        }
    }

    public void FillRoundedRectangle(BrushSource brush, System.Drawing.Rectangle rect, System.Drawing.Size corner)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.FillRoundedRectangle(brush.GetNativeBrush(), rect, corner);
        }
        else
        {
            GraphicsContext.PaintRoundedRectangle(this.Graphics, brush.GetGdiBrush(), rect.X, rect.Y, rect.Width, rect.Height, corner.Width, corner.Height);
        }
    }

    /// <summary>
    /// The native path measures with GetManagedFont and the managed path with GetCachedFont. width
    /// is the maximum layout width and is passed through unchanged.
    /// </summary>
    public System.Drawing.SizeF MeasureString(string text, FontDescriptor font, int width, System.Drawing.StringFormat format)
    {
        if (this.useNativeDrawing)
        {
            return this.NativeTarget.MeasureString(text, font.GetManagedFont(), width, format);
        }
        return this.Graphics.MeasureString(text, font.GetCachedFont(), width, format);
    }

    public System.Drawing.SizeF MeasureString(string text, FontDescriptor font)
    {
        if (this.useNativeDrawing)
        {
            return this.NativeTarget.MeasureString(text, font.GetManagedFont());
        }
        return this.Graphics.MeasureString(text, font.GetCachedFont());
    }

    /// <summary>
    /// Text follows the same font split as MeasureString, so both paths may resolve the descriptor
    /// to different Font objects.
    /// </summary>
    public void DrawString(string text, FontDescriptor font, BrushSource brush, System.Drawing.PointF location)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.DrawString(text, font.GetManagedFont(), brush.GetNativeBrush(), location);
        }
        else
        {
            this.Graphics.DrawString(text, font.GetCachedFont(), brush.GetGdiBrush(), location);
        }
    }

    public void DrawString(string text, FontDescriptor font, BrushSource brush, System.Drawing.RectangleF layout)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.DrawString(text, font.GetManagedFont(), brush.GetNativeBrush(), layout);
        }
        else
        {
            this.Graphics.DrawString(text, font.GetCachedFont(), brush.GetGdiBrush(), layout);
        }
    }

    public void DrawString(string text, FontDescriptor font, BrushSource brush, System.Drawing.RectangleF layout, System.Drawing.StringFormat format)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.DrawString(text, font.GetManagedFont(), brush.GetNativeBrush(), layout, format);
        }
        else
        {
            this.Graphics.DrawString(text, font.GetCachedFont(), brush.GetGdiBrush(), layout, format);
        }
    }

    public void DrawString(string text, FontDescriptor font, BrushSource brush, float x, float y, System.Drawing.StringFormat format)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.DrawString(text, font.GetManagedFont(), brush.GetNativeBrush(), x, y, format);
        }
        else
        {
            this.Graphics.DrawString(text, font.GetCachedFont(), brush.GetGdiBrush(), x, y, format);
        }
    }

    public void FillPolygon(BrushSource brush, System.Drawing.Point[] points)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.FillPolygon(brush.GetNativeBrush(), points);
        }
        else
        {
            this.Graphics.FillPolygon(brush.GetGdiBrush(), points);
        }
    }

    public void FillPolygon(BrushSource brush, System.Drawing.PointF[] points)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.FillPolygon(brush.GetNativeBrush(), points);
        }
        else
        {
            this.Graphics.FillPolygon(brush.GetGdiBrush(), points);
        }
    }

    public void FillPolygon(BrushSource brush, System.Drawing.Point[] points, System.Drawing.Drawing2D.FillMode fillMode)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.FillPolygon(brush.GetNativeBrush(), points, fillMode);
        }
        else
        {
            this.Graphics.FillPolygon(brush.GetGdiBrush(), points, fillMode);
        }
    }

    public void FillPolygon(BrushSource brush, System.Drawing.PointF[] points, System.Drawing.Drawing2D.FillMode fillMode)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.FillPolygon(brush.GetNativeBrush(), points, fillMode);
        }
        else
        {
            this.Graphics.FillPolygon(brush.GetGdiBrush(), points, fillMode);
        }
    }

    public void DrawPolygon(PenDescriptor pen, System.Drawing.Point[] points)
    {
    }

    public void DrawPolygon(PenDescriptor pen, System.Drawing.PointF[] points)
    {
    }

    public void FillEllipse(BrushSource brush, System.Drawing.Rectangle rect)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.FillEllipse(brush.GetNativeBrush(), rect);
        }
        else
        {
            this.Graphics.FillEllipse(brush.GetGdiBrush(), rect);
        }
    }

    public void FillEllipse(BrushSource brush, System.Drawing.RectangleF rect)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.FillEllipse(brush.GetNativeBrush(), rect);
        }
        else
        {
            this.Graphics.FillEllipse(brush.GetGdiBrush(), rect);
        }
    }

    public void FillEllipse(BrushSource brush, int x, int y, int width, int height)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.FillEllipse(brush.GetNativeBrush(), x, y, width, height);
        }
        else
        {
            this.Graphics.FillEllipse(brush.GetGdiBrush(), x, y, width, height);
        }
    }

    public void FillEllipse(BrushSource brush, float x, float y, float width, float height)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.FillEllipse(brush.GetNativeBrush(), x, y, width, height);
        }
        else
        {
            this.Graphics.FillEllipse(brush.GetGdiBrush(), x, y, width, height);
        }
    }

    public void DrawEllipse(PenDescriptor pen, System.Drawing.Rectangle rect)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.DrawEllipse(pen.GetStrokePen(), rect);
        }
        else
        {
            this.Graphics.DrawEllipse(pen.GetPen(), rect);
        }
    }

    public void DrawEllipse(PenDescriptor pen, System.Drawing.RectangleF rect)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.DrawEllipse(pen.GetStrokePen(), rect);
        }
        else
        {
            this.Graphics.DrawEllipse(pen.GetPen(), rect);
        }
    }

    public void DrawEllipse(PenDescriptor pen, int x, int y, int width, int height)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.DrawEllipse(pen.GetStrokePen(), x, y, width, height);
        }
        else
        {
            this.Graphics.DrawEllipse(pen.GetPen(), x, y, width, height);
        }
    }

    public void DrawEllipse(PenDescriptor pen, float x, float y, float width, float height)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.DrawEllipse(pen.GetStrokePen(), x, y, width, height);
        }
        else
        {
            this.Graphics.DrawEllipse(pen.GetPen(), x, y, width, height);
        }
    }

    /// <summary>
    /// Angles are in degrees, measured clockwise from the x axis as System.Drawing uses them, and
    /// go through unchanged on both paths.
    /// </summary>
    public void DrawArc(PenDescriptor pen, System.Drawing.Rectangle rect, float startAngle, float sweepAngle)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.DrawArc(pen.GetStrokePen(), rect, startAngle, sweepAngle);
        }
        else
        {
            this.Graphics.DrawArc(pen.GetPen(), rect, startAngle, sweepAngle);
        }
    }

    public void DrawArc(PenDescriptor pen, System.Drawing.RectangleF rect, float startAngle, float sweepAngle)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.DrawArc(pen.GetStrokePen(), rect, startAngle, sweepAngle);
        }
        else
        {
            this.Graphics.DrawArc(pen.GetPen(), rect, startAngle, sweepAngle);
        }
    }

    public void DrawArc(PenDescriptor pen, int x, int y, int width, int height, float startAngle, float sweepAngle)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.DrawArc(pen.GetStrokePen(), x, y, width, height, startAngle, sweepAngle);
        }
        else
        {
            this.Graphics.DrawArc(pen.GetPen(), x, y, width, height, startAngle, sweepAngle);
        }
    }

    public void DrawArc(PenDescriptor pen, float x, float y, float width, float height, float startAngle, float sweepAngle)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.DrawArc(pen.GetStrokePen(), x, y, width, height, startAngle, sweepAngle);
        }
        else
        {
            this.Graphics.DrawArc(pen.GetPen(), x, y, width, height, startAngle, sweepAngle);
        }
    }

    /// <summary>
    /// Narrows the clip of the backing chosen by the drawing path. The narrowed clip survives a
    /// later switch because both switch getters copy the clip across.
    /// </summary>
    public void IntersectClip(System.Drawing.Rectangle rect)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.IntersectClip(rect);
        }
        else
        {
            this.Graphics.IntersectClip(rect);
        }
    }

    public void IntersectClip(System.Drawing.RectangleF rect)
    {
        if (this.useNativeDrawing)
        {
            this.NativeTarget.IntersectClip(rect);
        }
        else
        {
            this.Graphics.IntersectClip(rect);
        }
    }

    /// <summary>
    /// When the region has no native form yet, it is given this.Graphics to build one, which
    /// switches the live backing to the managed Graphics. The NativeTarget read on the next line
    /// switches it back, so the region is resolved before the target is fetched.
    /// </summary>
    public void FillRegion(BrushSource brush, ClipRegion region)
    {
        if (this.useNativeDrawing)
        {
            RegionBuilder nativeRegion = region.GetNativeRegion(region.HasNativeRegion() ? null : this.Graphics);
            this.NativeTarget.FillRegion(brush.GetNativeBrush(), nativeRegion);
        }
        else
        {
            this.Graphics.FillRegion(brush.GetGdiBrush(), region.GetRegion());
        }
    }

    /// <summary>
    /// Goes through NativeTarget or Graphics, so reading it can convert the live backing just as a
    /// drawing call does.
    /// </summary>
    public System.Drawing.RectangleF ClipBounds
    {
        get
        {
            if (this.useNativeDrawing)
            {
                return this.NativeTarget.ClipBounds;
            }
            return this.Graphics.ClipBounds;
        }
    }

    public ClipRegion Clip
    {
        // Unlike the drawing methods, this follows currentKind, so reading it never converts the
        // backing. Each read wraps the current clip in a new ClipRegion.
        get
        {
            if (this.currentKind == BackingKind.D)
            {
                return new ClipRegion(this.gdiGraphics.ClipArea);
            }
            return new ClipRegion(this.graphics.Clip);
        }
        set
        {
            if (this.currentKind == BackingKind.D)
            {
                // As in FillRegion, building the native region may pass through Graphics and
                // switch the backing; NativeTarget then switches back before the clip is assigned.
                RegionBuilder nativeRegion = value.GetNativeRegion(value.HasNativeRegion() ? null : this.Graphics);
                this.NativeTarget.ClipArea = nativeRegion;
            }
            else
            {
                System.Drawing.Region rgn = value.GetRegion();
                this.Graphics.Clip = rgn;
            }
        }
    }

    /// <summary>
    /// Returns the GdiGraphics, converting from the managed Graphics if that is live. A finite
    /// Graphics clip is turned into an HRGN and wrapped in a RefCountedHandle, whose own reference
    /// is released once the RegionBuilder holds it. If the caller supplied the GdiGraphics, the
    /// Graphics was built over its HDC, so it is disposed and the HDC handed back. Otherwise a new
    /// GdiGraphics is created over the kept Graphics.
    /// </summary>
    public GdiGraphics NativeTarget
    {
        get
        {
            if (this.currentKind == BackingKind.D)
            {
                return this.gdiGraphics;
            }
            // Stays null when the clip is infinite, so no clip is assigned to the target after the
            // switch.
            RegionBuilder clipRegion = null;
            if (this.originalKind == BackingKind.D)
            {
                if (this.graphics != null)
                {
                    using (System.Drawing.Region clip = this.graphics.Clip)
                    {
                        if (!clip.IsInfinite(this.graphics))
                        {
                            RefCountedHandle regionHandle = new RefCountedHandle(clip.GetHrgn(this.graphics));
                            clipRegion = new RegionBuilder(regionHandle);
                            regionHandle.Release();
                        }
                    }
                    // The Graphics built over the HDC is disposed before the HDC is released back
                    // to the GdiGraphics.
                    this.graphics.Dispose();
                }
                this.graphics = null;
                this.gdiGraphics.ReleaseHdc(this.hdc);
                this.hdc = IntPtr.Zero;
            }
            else
            {
                using (System.Drawing.Region clip = this.graphics.Clip)
                {
                    if (!clip.IsInfinite(this.graphics))
                    {
                        RefCountedHandle regionHandle = new RefCountedHandle(clip.GetHrgn(this.graphics));
                        clipRegion = new RegionBuilder(regionHandle);
                        regionHandle.Release();
                    }
                }
                this.gdiGraphics = new GdiGraphics(this.graphics);
            }
            // currentKind must change before ApplyPageSettings, which branches on it. Scale, unit,
            // transform, both text settings and the clip are then copied onto the GdiGraphics, and
            // the temporary clip builder is disposed after assignment.
            this.currentKind = BackingKind.D;
            this.ApplyPageSettings();
            this.gdiGraphics.DeviceWidth = this.overrideTextQuality;
            this.gdiGraphics.PaintSource = this.textQuality;
            if (clipRegion != null)
            {
                this.gdiGraphics.ClipArea = clipRegion;
                clipRegion.Dispose();
            }
            return this.gdiGraphics;
        }
    }

    /// <summary>
    /// Mirrors NativeTarget. If the caller supplied the Graphics, the GdiGraphics was created over
    /// it, so its clip is read back as a Region and it is disposed, leaving the original Graphics
    /// live again. Otherwise an HDC is taken from the GdiGraphics and a Graphics built with
    /// FromHdc; that HDC stays in hdc until NativeTarget or Dispose hands it back.
    /// </summary>
    public System.Drawing.Graphics Graphics
    {
        get
        {
            if (this.currentKind == BackingKind.W)
            {
                return this.graphics;
            }
            System.Drawing.Region clipRegion = null;
            if (this.originalKind == BackingKind.W)
            {
                if (this.gdiGraphics != null)
                {
                    clipRegion = this.gdiGraphics.ClipArea.GetRegion();
                    this.gdiGraphics.Dispose();
                }
                this.gdiGraphics = null;
            }
            else
            {
                clipRegion = this.gdiGraphics.ClipArea.GetRegion();
                this.hdc = this.gdiGraphics.AcquireHdc();
                this.graphics = System.Drawing.Graphics.FromHdc(this.hdc);
            }
            // Set before ApplyPageSettings and ApplyTextRenderingHint, because both write to the
            // object that currentKind, or the graphics field, selects.
            this.currentKind = BackingKind.W;
            this.ApplyPageSettings();
            this.ApplyTextRenderingHint();
            if (clipRegion != null)
            {
                this.graphics.Clip = clipRegion;
                clipRegion.Dispose();
            }
            return this.graphics;
        }
    }

    public float PageScale
    {
        get
        {
            return this.pageScale;
        }
        set
        {
            // PageScale, PageUnit and Transform share this pattern: an unchanged value is ignored,
            // and a new one is stored and written only to the live backing.
            if (value != this.pageScale)
            {
                this.pageScale = value;
                if (this.currentKind == BackingKind.D)
                {
                    this.gdiGraphics.PageScale = this.pageScale;
                }
                else
                {
                    this.graphics.PageScale = this.pageScale;
                }
            }
        }
    }

    public System.Drawing.GraphicsUnit PageUnit
    {
        get
        {
            return this.pageUnit;
        }
        set
        {
            if (value != this.pageUnit)
            {
                this.pageUnit = value;
                if (this.currentKind == BackingKind.D)
                {
                    this.gdiGraphics.PageUnit = this.pageUnit;
                }
                else
                {
                    this.graphics.PageUnit = this.pageUnit;
                }
            }
        }
    }

    /// <summary>
    /// Returns a fresh clone on every read; the caller owns and disposes it, and the stored matrix
    /// never leaves the context.
    /// </summary>
    public System.Drawing.Drawing2D.Matrix Transform
    {
        get
        {
            return this.transform.Clone();
        }
        set
        {
            // A null value is rejected before the stored matrix is touched.
            if (value == null)
            {
                throw new ArgumentNullException("Cannot set a null transform");
            }
            // Matrix compares by its elements, so assigning an equal matrix changes nothing.
            // Otherwise the old matrix is disposed and a clone stored, so the caller keeps
            // ownership of value.
            if (!object.Equals(this.transform, value))
            {
                this.transform.Dispose();
                this.transform = value.Clone();
                if (this.currentKind == BackingKind.D)
                {
                    this.gdiGraphics.Transform = this.transform;
                }
                else
                {
                    this.graphics.Transform = this.transform;
                }
            }
        }
    }

    /// <summary>
    /// Reads from whichever backing is live, without switching: DeviceHeight on the native side,
    /// DpiY on the managed side.
    /// </summary>
    public float Dpi
    {
        get
        {
            if (this.currentKind == BackingKind.D)
            {
                return this.gdiGraphics.DeviceHeight;
            }
            return this.graphics.DpiY;
        }
    }

    public float ScaleFactor
    {
        get;
    }

    /// <summary>
    /// Both switch getters call this after changing currentKind. It pushes all three page fields
    /// onto the newly live object, so changes made while the other object was live are not lost.
    /// </summary>
    private void ApplyPageSettings()
    {
        if (this.currentKind == BackingKind.D)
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

    /// <summary>
    /// Takes the HDC from the live backing without switching. The result should go back through
    /// ReleaseHdc on this context while the same backing is live.
    /// </summary>
    public nint GetHdc()
    {
        if (this.currentKind == BackingKind.D)
        {
            return this.gdiGraphics.AcquireHdc();
        }
        return this.graphics.GetHdc();
    }

    /// <summary>
    /// On the native side both flags pass through to AcquireHdc. On the managed side with
    /// applyPageScaling, page unit, page scale and transform become a ratio of page units to device
    /// units, applied to the raw HDC through NativeGdi calls; flag is not used on this side.
    /// </summary>
    public nint GetHdcScaled(bool applyPageScaling, bool flag)
    {
        if (this.currentKind == BackingKind.D)
        {
            return this.gdiGraphics.AcquireHdc(applyPageScaling, flag);
        }
        nint deviceContext;
        if (applyPageScaling)
        {
            // DpiX is truncated to int. For units not listed, such as Pixel, Display and World,
            // both counts stay 1, a one-to-one ratio before scaling.
            int dpi = (int)this.graphics.DpiX;
            int pageUnits = 1;
            int deviceUnits = 1;
            switch (this.graphics.PageUnit)
            {
                case System.Drawing.GraphicsUnit.Document:
                    deviceUnits = dpi;
                    pageUnits = 300;
                    break;
                case System.Drawing.GraphicsUnit.Inch:
                    deviceUnits = dpi;
                    pageUnits = 1;
                    break;
                // At 96 DPI this gives 960 device units per 254 page units: 25.4 mm per inch, both
                // scaled by ten so they stay integers.
                case System.Drawing.GraphicsUnit.Millimeter:
                    deviceUnits = dpi * 10;
                    pageUnits = 254;
                    break;
                case System.Drawing.GraphicsUnit.Point:
                    deviceUnits = dpi;
                    pageUnits = 72;
                    break;
            }
            // Scale and transform are read before GetHdc, because the Graphics cannot be used
            // while its HDC is held.
            float scale = this.graphics.PageScale;
            float[] elements = this.graphics.Transform.Elements;
            deviceContext = this.graphics.GetHdc();
            // A transform with no rotation or shear and equal x and y scale folds into the scale
            // factor. Any other transform is copied element by element into a WorldTransform and
            // passed to NativeGdi after a call with the value 2.
            if (elements[1] == 0f && elements[2] == 0f && elements[0] == elements[3])
            {
                scale *= elements[0];
            }
            else
            {
                WorldTransform xform;
                xform.Y = elements[0];
                xform.b = elements[1];
                xform.v = elements[2];
                xform.N = elements[3];
                xform.U = elements[4];
                xform.g = elements[5];
                NativeGdi.vx(deviceContext, 2);
                NativeGdi.vh(deviceContext, ref xform);
            }
            // The page-unit count is divided by the scale and rounded half up. For Point at 96
            // DPI, PageScale 1 and a uniform transform of 2, scale is 2 and pageUnits is
            // (int)(72/2+0.5)=36 against 96 device units. The calls below then run with 7, then 36
            // by 36, then 96 by 96.
            if (scale > 0f)
            {
                pageUnits = (int)((float)pageUnits / scale + 0.5f);
            }
            else
            {
                pageUnits = (int)((float)pageUnits * scale + 0.5f);
            }
            // When the counts already match, the HDC is returned without these calls.
            if (pageUnits != deviceUnits)
            {
                NativeGdi.vK(deviceContext, 7);
                NativeGdi.fi(deviceContext, pageUnits, pageUnits, IntPtr.Zero);
                NativeGdi.fl(deviceContext, deviceUnits, deviceUnits, IntPtr.Zero);
            }
        }
        else
        {
            deviceContext = this.graphics.GetHdc();
        }
        return deviceContext;
    }

    /// <summary>
    /// On the managed side, every HDC coming back goes through NativeGdi with the value 1 and an
    /// identity matrix (1,0,0,1,0,0), where GetHdcScaled may have passed 7 and 2, before the
    /// Graphics gets it back. This also runs for HDCs from the unscaled GetHdc.
    /// </summary>
    public void ReleaseHdc(nint deviceContext)
    {
        if (this.currentKind == BackingKind.D)
        {
            this.gdiGraphics.ReleaseHdc(deviceContext);
            return;
        }
        NativeGdi.vK(deviceContext, 1);
        WorldTransform xform;
        xform.Y = 1f;
        xform.b = 0f;
        xform.v = 0f;
        xform.N = 1f;
        xform.U = 0f;
        xform.g = 0f;
        NativeGdi.vh(deviceContext, ref xform);
        NativeGdi.vx(deviceContext, 1);
        this.graphics.ReleaseHdc(deviceContext);
    }

    /// <summary>
    /// What gets disposed depends on who created it. With a caller-supplied GdiGraphics, any
    /// Graphics built over its HDC is disposed first and the HDC released, and the GdiGraphics
    /// itself only if ownsTarget. With a caller-supplied Graphics, a GdiGraphics this context
    /// created is always disposed, and the Graphics only if ownsTarget. Fields are nulled, so any
    /// later use fails.
    /// </summary>
    public void Dispose()
    {
        if (this.originalKind == BackingKind.D)
        {
            if (this.graphics != null)
            {
                this.graphics.Dispose();
                this.gdiGraphics.ReleaseHdc(this.hdc);
                this.graphics = null;
                this.hdc = IntPtr.Zero;
            }
            if (this.ownsTarget)
            {
                this.gdiGraphics.Dispose();
            }
            this.gdiGraphics = null;
        }
        else
        {
            if (this.gdiGraphics != null)
            {
                this.gdiGraphics.Dispose();
                this.gdiGraphics = null;
            }
            if (this.ownsTarget)
            {
                this.graphics.Dispose();
            }
            this.graphics = null;
        }
        // The owned transform is disposed last; clones handed out by the Transform getter stay
        // with their callers.
        if (this.transform != null)
        {
            this.transform.Dispose();
            this.transform = null;
        }
    }
}
