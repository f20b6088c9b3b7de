namespace Charting
{
    /// <summary>
    /// Зависимость от 1/x
    /// </summary>
    public class OffsetScale : ScaleBase
    {
        /// <summary>
        /// Offset c is added before taking the reciprocal in DoDirectConvert.
        /// </summary>
        private double c = 0;
        public OffsetScale(ChartModel p)
            : base(p, SeriesKind.Vertical)
        {
            SetBoundary(new Rectangle(1, 100));
        }

        public OffsetScale(ChartModel p, string sCaption, string sMeasure, int wPaintUnitWidth) :
            base(p, SeriesKind.Vertical, sCaption, sMeasure, wPaintUnitWidth)
        {
            SetBoundary(new Rectangle(1, 100));
        }
        public double Offset
        {
            get { return c; }
            set
            {
                c = value;
                // When the current boundary no longer suits the new offset, the default 1 to 100
                // boundary is reset, shifted by -c.
                if (!CheckRect(fBoundary))
                {
                    SetBoundary(new Rectangle(1 - c, 100 - c));
                }
                else 
                    if (fPlot != null)
                        DataChanged();
            }
        }

        protected override bool CheckRect(Rectangle rect)
        {
            // The range must not contain -c, or straddle it, so that the reciprocal does not pass
            // through a pole.
            return (rect.X + c) * (rect.Right + c) > 0;
        }

        protected override double DoDirectConvert(AxisTick sender, double val)
        {
            return 1 / (val + c);
        }

        protected override double DoReversConvert(AxisTick sender, double val)
        {
            // This is the inverse of DoDirectConvert: 1/(1/(v+c)) - c gives back v.
            return 1 / (val) - c;
        }
    }
}
