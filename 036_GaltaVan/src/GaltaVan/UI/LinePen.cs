/*
 * Describes a line pen by color, width, width unit and dash style, and lazily builds one HybridPen
 * from them, keeping it in a single cache slot. Each property setter that really changes a value
 * disposes the cached pen, so the next request builds a fresh one. GetPen converts the width
 * through the given GraphicsScale and reuses the cached pen only while its width still matches.
 * GetSinglePixelPen shares that slot, so alternating between the two rebuilds each time.
 * ReleasePen frees the cache, and ClonePen hands out a copy the caller owns while the cache stays.
 */
using System.Drawing.Drawing2D;
using GaltaVan.Drawing;

using D=System.Drawing;

namespace GaltaVan.UI
{
    public sealed partial class PenDescr
    {
        private D.Color color;
        private float width;
        private D.GraphicsUnit unit;
        private DashStyle dashStyle;

        public PenDescr()
        {
        }

        /// <summary>
        /// Copies the settings and clones any cached pen, so the two descriptors never dispose the
        /// same pen.
        /// </summary>
        public PenDescr(PenDescr linePen)
        {
            color = linePen.color;
            dashStyle = linePen.dashStyle;
            width = linePen.width;
            unit = linePen.unit;

            if (linePen.pen != null)
                pen = (HybridPen) linePen.pen.Clone();
        }

        /// <summary>
        /// No pen is built here; it is created on the first GetPen or GetSinglePixelPen call, with
        /// the dash style left at its default.
        /// </summary>
        public PenDescr(D.Color color, float width, D.GraphicsUnit unit)
        {
            this.color = color;
            this.width = width;
            this.unit = unit;
        }

        /// <summary>
        /// The only cached pen, owned by this instance; null means it has to be built on the next
        /// request.
        /// </summary>
        private HybridPen pen = null;

        public D.Color Color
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

        public float Width
        {
            get { return width; }
            set
            {
                if (this.Width != value)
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

        /// <summary>
        /// Gives the width GetPen would use, without building a pen.
        /// </summary>
        public float GetWidth(GraphicsScale gc)
        {
            return gc.Convert(width, unit);
        }

        /// <summary>
        /// The width is compared exactly, so any change of scale that alters the converted width by
        /// any amount disposes the cached pen and builds a new one.
        /// </summary>
        public HybridPen GetPen(GraphicsScale gc)
        {
            float wd = gc.Convert(width, unit);
            if (pen != null && pen.Width == wd)
                return pen;

            if (pen != null)
                pen.Dispose();

            // Round start cap and bevel join are set only on scaled pens; the single-pixel pen
            // keeps the HybridPen defaults.
            pen = new HybridPen(color, wd);
            pen.DashStyle = dashStyle;
            pen.StartCap = LineCap.Round;
            pen.LineJoin = LineJoin.Bevel;
            return pen;
        }

        public HybridPen GetSinglePixelPen()
        {
            // Width 1 marks the single-pixel pen, so it and the scaled pen replace each other in the
            // single cache slot.
            if (pen != null && pen.Width == 1)
                return pen;

            if (pen != null)
                pen.Dispose();

            pen = new HybridPen(color);
            pen.DashStyle = dashStyle;
            return pen;
        }

        public HybridPen ClonePen(GraphicsScale gc)
        {
            // Returns a copy so the caller may dispose it freely while the cached pen stays valid
            // for later calls.
            return (HybridPen) GetPen(gc).Clone();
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
