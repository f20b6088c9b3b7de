/*
 * Maps chart values onto a logarithmic axis with Math.Log and Math.Exp, and also handles ranges
 * that lie wholly below zero by negating values before the logarithm and restoring the sign after
 * the exponential. Two shared static SignedBase instances act as markers. The conversion methods
 * compare the passed AxisTick by reference with the negative marker to pick the sign, and
 * ImplForPatternTest picks a marker from the range end with the larger magnitude. CheckRect
 * accepts only ranges whose ends share a sign. CheckRectDimentions rebuilds a range from its
 * finitely converted ends.
 */
using System;
using System.Text;

namespace Charting
{
    public class LogScale : ScaleBase
    {
        private double fLogBase = 10.0;
        private ScaleKind fBasis = ScaleKind.Lg;
        private Transform fStep;
        private Transform fSecondaryStep;
        private static bool bMantissaByMax = true;

        private static StringBuilder SharedStringBuilder = new StringBuilder();
        
        public LogScale(ChartModel p)
            : base(p, SeriesKind.Horizontal)
        {
            fStep = new Transform();
            fSecondaryStep = new Transform();
            SetBoundary(new Rectangle(1, 100));
        }

        public LogScale(ChartModel p, string sCaption, string sMeasure, int wPaintUnitWidth) :
            base(p, SeriesKind.Horizontal, sCaption, sMeasure, wPaintUnitWidth)
        {
            fStep = new Transform();
            fSecondaryStep = new Transform();
            SetBoundary(new Rectangle(1, 100));
        }	
        
        /// <summary>
        /// Logarithm base which is used to calculate log-scale.
        /// LogBase value must be greater then 1
        /// </summary>
        public double LogBase
        {
            get
            {
                return fLogBase;
            }
            set
            {
                if (value <= 1)
                    throw new ArgumentException("LogBase must greater or equal to 1");
                fLogBase = value;
                
            }
        }

        protected override double DoDirectConvert(AxisTick sender, double val)
        {
            // A value on the negative side is negated first, so -100 converts to ln 100, about
            // 4.605; zero gives negative infinity and a value of the other sign gives NaN.
            double vr = (sender == fNegativeLog)? -1 : 1;
            return (Math.Log(val * vr));
        }

        protected override double DoReversConvert(AxisTick sender, double val)
        {
            double vr = (sender == fNegativeLog)? -1 : 1;
            // Undoes DoDirectConvert by exponentiating and reapplying the sign, so 4.605 on the
            // negative side returns about -100.
            return (vr * Math.Exp(val));
        }

        /// <summary>
        /// Logarhithm basis. 
        /// </summary>
        public ScaleKind Basis
        {
            get
            {
                return fBasis;
            }
            set
            {
                // DataChanged is raised only on a real change, and only once the scale is attached
                // to a plot.
                if (fBasis != value)
                {
                    fBasis = value;
                    if (fPlot != null)
                        DataChanged();
                }
            }
        }
                
        // Check if rectangle dimentions are correct fo log scaling
        protected override bool CheckRect(Rectangle rect)
        {
            // True only when both ends are nonzero and share a sign: 1 to 100 passes (product
            // 100), while -5 to 10 fails (product -50).
            return (rect.X*rect.Right > 0);
        }

        private static SignedBase GetImplBySignum(double x)
        {
            // Zero falls to the positive marker.
            if (x < 0)
                return fNegativeLog;
            return fPositiveLog;
        }	
        
        protected override AxisTick ImplForPatternTest(Rectangle rect)
        {
            // The side is chosen by whichever range end, Right or X, has the larger magnitude.
            if (Math.Abs(rect.Right) >= Math.Abs(rect.X))
                return GetImplBySignum(rect.Right);
            return GetImplBySignum(rect.X);		
        }

        protected override Rectangle CheckRectDimentions(AxisTick aai, Rectangle rect)
        {
            double x = DoDirectConvert(aai, rect.X);
            double r = DoDirectConvert(aai, rect.Right);

            double ey = double.NegativeInfinity;
            double sy = double.PositiveInfinity;

            if (MathUtil.IsRealNumber(x))
            {
                ey = Math.Max(ey, x);
                sy = Math.Min(sy, x);
            }

            if (MathUtil.IsRealNumber(r))
            {
                ey = Math.Max(ey, r);
                sy = Math.Min(sy, r);
            }
            double vr;

            // ey is still negative infinity only when neither converted end passed IsRealNumber;
            // the fallback then spans about 0.0316 to 31.6, negated on the negative side.
            if (double.IsNegativeInfinity(ey))
            {
                // All values zeros
                vr = (aai == fNegativeLog)? -1 : 1;

                return new Rectangle(vr/ Math.Sqrt(1000), vr*Math.Sqrt(1000));
            }
            else
            {
                double ex = DoReversConvert(aai, ey);
                double sx = DoReversConvert(aai, sy);
                // A single-point range is widened downward by a factor of 1000, so 50 becomes 0.05
                // to 50.
                if (ex == sx)
                    return new Rectangle(ex / 1000, ex);
                // Ends are ordered by converted value, so the smaller magnitude becomes X on
                // either side: -100 to -2 on the negative side returns -2 to -100.
                return new Rectangle(sx, ex);
            }
        }	

        public override RenderBase CreateReference()
        {
            return null;
        }
        
        /// <summary>
        /// Shared by every LogScale; the conversion methods test these by identity, not by content.
        /// </summary>
        private static SignedBase fPositiveLog = new SignedBase(1);
        private static SignedBase fNegativeLog = new SignedBase(-1);
                                       
        private sealed class SignedBase : AxisTick
        {
            internal SignedBase(double Mult)
            {
                fMult = Mult;
            }
        }	
    }
}
