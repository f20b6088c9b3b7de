using System.Drawing.Drawing2D;
using PlotCore;

using D=System.Drawing;

namespace Plots
{
    /// <summary>
    /// Pen description that caches one GDI+ pen. Changing any property disposes the cached pen, so
    /// the next Get call rebuilds it.
    /// </summary>
    public sealed class LinePen
    {
        private D.Color color;
        private float width;
        private D.GraphicsUnit unit;
        private DashStyle dashStyle;

        public LinePen()
        {
        }

        public LinePen(LinePen linePen)
        {
            color = linePen.color;
            dashStyle = linePen.dashStyle;
            width = linePen.width;
            unit = linePen.unit;

            // The copy gets its own clone of the pen, so disposing one LinePen never disposes the
            // other's pen.
            if (linePen.pen != null)
                pen = (DrawPen) linePen.pen.Clone();
        }

        public LinePen(D.Color color, float width, D.GraphicsUnit unit)
        {
            this.color = color;
            this.width = width;
            this.unit = unit;
        }

        private DrawPen pen = null;

        public D.Color LineColor
        {
            get { return color; }
            set
            {
                if (color != value)
                {
                    if (pen != null)
                    {
                        pen.Dispose();
                        pen = null;
                    }
                    color = value;
                }
            }
        }

        public float LineWidth
        {
            get { return width; }
            set
            {
                if (this.LineWidth != value)
                {
                    if (pen != null)
                    {
                        pen.Dispose();
                        pen = null;
                    }
                    width = value;
                }
            }
        }

        public DashStyle DashPattern
        {
            get { return dashStyle; }
            set
            {
                if (dashStyle != value)
                {
                    if (pen != null)
                    {
                        pen.Dispose();
                        pen = null;
                    }
                    dashStyle = value;
                }
            }
        }

        public D.GraphicsUnit Unit
        {
            get { return unit; }
            set
            {
                if (unit != value)
                {
                    if (pen != null)
                    {
                        pen.Dispose();
                        pen = null;
                    }
                    unit = value;
                }
            }
        }

        public float ToPixels(PlotContext gc)
        {
            return gc.yF(width, unit);
        }

        public DrawPen GetPen(PlotContext gc)
        {
            float wd = gc.yF(width, unit);
            // The cached pen is reused only if its width matches the device width for this
            // context; otherwise it is disposed and rebuilt.
            if (pen != null && pen.Sf() == wd)
                return pen;

            if (pen != null)
                pen.Dispose();

            pen = new DrawPen(color, wd);
            pen.yQ(dashStyle);
            pen.yC(LineCap.Round);
            pen.ym(LineJoin.Bevel);
            return pen;
        }

        public DrawPen GetUnscaledPen()
        {
            // Width -1 marks the unscaled pen, so it and the scaled pen replace each other in the
            // single cache slot.
            if (pen != null && pen.Sf() == -1)
                return pen;

            if (pen != null)
                pen.Dispose();

            pen = new DrawPen(color, -1);
            pen.yQ(dashStyle);
            return pen;
        }

        public DrawPen ClonePen(PlotContext gc)
        {
            // Returns a copy that the caller owns and must dispose; the cached pen remains held
            // here.
            return (DrawPen) GetPen(gc).Clone();
        }

        public void ReleasePen()
        {
            if (pen != null)
            {
                pen.Dispose();
                pen = null;
            }
        }
    }
}
