/*
 * Numeric helpers: finite-difference derivatives and minimizers, trapezoid integration of sampled
 * curves, least-squares error estimates, piecewise function evaluation, binary search over sorted
 * samples and tracking of signed interval coverage. Minimizer supplies central-difference
 * gradients and Hessians. HessianCalculator reaches them through a subclass whose Iterate does
 * nothing, and LeastSquaresStatistics passes a sum-of-squares function through that calculator to
 * get standard errors. CurveIntegrator and IntervalCoverage walk samples the same way, with
 * optional mask and break vectors, and use SortedSearch.Floor to find where to start. Several
 * classes return internal buffers that later calls on the same instance overwrite.
 */
using System;
using GaltaVan.Util;

namespace k
{
    public sealed class IndexPair
    {
        public int First;
        public int Second;

        public void Set(int first, int second)
        {
            First = first;
            Second = second;
        }

        public IndexPair(int first, int second)
        {
            this.First = first;
            this.Second = second;
        }

        /// <summary>
        /// Copies both fields from other, which must not be null.
        /// </summary>
        public IndexPair(IndexPair other)
        {
            this.First = other.First;
            this.Second = other.Second;
        }

        public IndexPair()
        {}
    }
    
    public class InsertionSorter
    {
        /// <summary>
        /// Sorts items in place, ascending by comparer, by moving each element down through
        /// adjacent swaps. The inner loop never stops early, but once item is in place the already
        /// sorted prefix causes no further swaps. Only a result below zero moves item, so equal
        /// elements keep their order. Example: [3, 1, 2] becomes [1, 3, 2] at i = 1 and [1, 2, 3]
        /// at i = 2, where comparing 2 with 1 leaves it in place.
        /// </summary>
        public static void Sort (object[] items, System.Collections.IComparer comparer)
        {
            for (int i = 1; i < items.Length; ++i)
            {
                object item = items[i];
                int j = i;
                while (--j >= 0)
                {
                    if (comparer.Compare (item, items[j]) < 0)
                    {
                        items[j+1] = items[j];
                        items[j] = item;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Records the current stack trace as text when constructed; Text, GetText and Print all expose
    /// that same captured string.
    /// </summary>
    public class StackTraceCapture
    {
        string stackTrace;

        string[] lines;


        public StackTraceCapture(bool parse)
		{
			// Taken here rather than when read, so the trace reflects the call site that
			// constructed the object.
			stackTrace = System.Environment.StackTrace;

			// The parameterless constructor passes true, so lines is filled unless a caller opts
			// out.
			if (parse)
				ParseLines ();
        }

        public StackTraceCapture ()
            : this (true)
		{}


        /// <summary>
        /// Splits the captured text at each '\r', drops the first three pieces and stores the rest
        /// in lines. An empty trace yields an empty array, and text without '\r' becomes a single
        /// piece, which the skip count then drops.
        /// </summary>
        void ParseLines ()
		{
			string text = GetText ();

			System.Collections.ArrayList

				list = new System.Collections.ArrayList ();
				
			int lineEnd, position = 0, skip = 3;


			while (position < text.Length)
			{
				lineEnd = text.IndexOf ('\r', position);

				// The last line has no terminator, so it runs to the end of the text.
				if (lineEnd < 0)
					lineEnd = text.Length;

				string line = text.Substring (position, lineEnd - position);

				if (skip == 0)
					list.Add (line);

				else
					skip--;


				// Step past the '\r' so the next search starts after it.
				position	= lineEnd + 1;
			}


			lines = (string[]) list.ToArray (typeof (string));
        }


        public string GetText ()
        {
            return this.stackTrace;
        }
        
        public string Text
        {
            get { return this.stackTrace; }
        }


        public void Print ()
		{
			string text					= GetText ();

			System.Console.WriteLine (text);
        }
    }

    public class NumericException : System.Exception
    {
        internal static byte[] Bytes;

        public NumericException () {}

        public NumericException (string message) : base (message) {}
    }

    public class NumericAbortException : System.Exception
	{
        public NumericAbortException()
        {
        }
    }

    /// <summary>
    /// Computes a matrix of second partial derivatives of function at a point, using Minimizer's
    /// central differences through a private subclass that exists only to reach them.
    /// </summary>
    public class HessianCalculator
    {
        private HessianCalculator.Differentiator differentiator;

        internal double[][] hessian;

        public HessianCalculator (IYc	function, double[] steps)
        {
            differentiator = new HessianCalculator.Differentiator (function, steps);

            // This is the length of steps, which fixes the matrix size.
            int	n	= differentiator.dimension;

            // Allocated once. Every Compute call writes into this same array and returns it, so an
            // earlier result changes when Compute runs again.
            hessian = uP.s (n, n);
        }

        public double[][]	Compute(double[] point)
        {
            // second is the differentiator's own buffer, overwritten by its next call.
            double[][] second                = differentiator.ComputeHessian (point);

            uP.CL ().ii (second, hessian);

            // After second and hessian are passed to uP.CL().ii, each entry is doubled. The loop
            // runs over point.Length, which must not exceed the size set in the constructor.
            for (int n = point.Length, row = 0; row < n; row++)
                for (int column = 0; column < n; column++)
                    hessian[row][column] *= 2;

            return	hessian;
        }

        private sealed class Differentiator : Minimizer
        {
            internal Differentiator (IYc function, double[] steps)
                : base (function, steps)
            {
            }

            /// <summary>
            /// Returns false at once, so only the derivative helpers of this subclass are of use.
            /// </summary>
            protected override bool Iterate(double[] point)
            {
                return	false;
            }
        }
    }

    /// <summary>
    /// Base for minimizers. A subclass implements Iterate, which Minimize calls until it returns
    /// false, and can use the central-difference gradient and Hessian helpers. The scratch arrays
    /// are fields reused on every call, so one instance must not be used from several threads at
    /// once.
    /// </summary>
    public abstract class Minimizer
    {
        internal IYc function;
        /// <summary>
        /// Per-coordinate step sizes. Their count sets dimension, so points passed in need at least
        /// that many entries.
        /// </summary>
        internal double[] tolerances;
        internal int dimension;

        /// <summary>
        /// FirstDerivative and SecondDerivative use separate buffers. SecondDerivative passes
        /// hessianPoint into FirstDerivative, which shifts one coordinate of its own copy; with a
        /// single array it would shift the very point SecondDerivative is still using.
        /// </summary>
        private double[] gradientPoint;

        private double[][] hessianMatrix;

        private double[] gradient;

        private double[] workBuffer;

        private double[] hessianPoint;

        protected abstract bool	Iterate	(double[] point);

        /// <summary>
        /// Fraction of a coordinate's magnitude used as its step when that coordinate's tolerance
        /// is zero.
        /// </summary>
        internal double relativeStep = 1e-009;

        
        internal Minimizer (IYc function, double[] tolerances)
        {
            this.function = function;
            this.tolerances = tolerances;

            int n = tolerances.Length;

            dimension = n;
            gradientPoint = new double[n];
            gradient = new double[n];
            hessianMatrix = uP.s (n, n);
            workBuffer = new double[n];
            hessianPoint = new double[n];
        }

        /// <summary>
        /// Uses the coordinate's tolerance if nonzero, else point[index] times relativeStep, else
        /// 1e-6 for a zero coordinate. Example: tolerance 0 and point[index] = 5e6 give 5e-3, while
        /// point[index] = 0 gives 1e-6. A negative product is returned as is; the difference
        /// formulas still hold because the step appears in both the shift and the divisor.
        /// </summary>
        protected double GetStep (double[] point, int index)
        {
            double	step;

            step = tolerances[index];

            if (step != 0) return step;

            step = point[index] * relativeStep;

            if (step != 0) return step;

            return 1e-006;
        }

        /// <summary>
        /// Central difference (f(x + h) - f(x - h)) / 2h along one coordinate, with h from GetStep,
        /// at the cost of two evaluations of function.ov. Example: f = x squared at 3 with h = 0.1
        /// gives (9.61 - 8.41) / 0.2 = 6.
        /// </summary>
        protected double FirstDerivative (double[] point, int index)
        {
            int	i;

            for (i = 0; i < dimension; i++) gradientPoint[i] = point[i];

            double	step	= GetStep (point, index);

            gradientPoint[index] = point[index] + step;
            double	upper	= function.ov (gradientPoint);

            gradientPoint[index] = point[index] - step;
            double	lower	= function.ov (gradientPoint);

            return	(upper - lower) / (2 * step);
        }

        /// <summary>
        /// Takes the central difference of FirstDerivative along coordinate first. This gives the
        /// mixed derivative with respect to first and second, from four function evaluations.
        /// </summary>
        protected double SecondDerivative (double[] point, int first, int second)
        {
            int i;

            for (i = 0; i < this.dimension; i++) hessianPoint[i] = point[i];

            // The outer step comes from coordinate first; the inner step, inside FirstDerivative,
            // comes from coordinate second of the shifted point.
            double step = GetStep (point, first);

            hessianPoint[first] = point[first] + step;
            double	upper	= FirstDerivative (hessianPoint, second);

            hessianPoint[first] = point[first] - step;
            double lower = FirstDerivative (hessianPoint, second);

            return (upper - lower) / (2 * step);
        }

        /// <summary>
        /// Computes only entries with j &lt;= i and mirrors each one, so n(n + 1) / 2 second
        /// derivatives are taken at four evaluations each: for n = 3 that is 6 entries and 24
        /// evaluations. Returns the shared hessianMatrix field.
        /// </summary>
        protected internal double[][] ComputeHessian (double[] point)
        {
            for (int i = 0; i < dimension; i++)
            {
                for (int j = 0; j <= i; j++)
                {
                    double	value;

                    value = SecondDerivative (point, i, j);

                    hessianMatrix[i][j] = value;
                    hessianMatrix[j][i] = value;
                }
            }

            return	hessianMatrix;
        }

        /// <summary>
        /// Costs two evaluations per coordinate and returns the shared gradient field, which the
        /// next call overwrites.
        /// </summary>
        protected internal double[] ComputeGradient (double[] point)
        {
            for (int i = 0; i < dimension; i++) gradient[i] = FirstDerivative (point, i);

            return gradient;
        }

        /// <summary>
        /// Calls Iterate on point until it returns false, evaluates function once more at the final
        /// point and returns that point.
        /// </summary>
        public	double[] Minimize (double[] start)
        {
            // point comes from Hv.kR(start); this is the array Iterate updates and the method
            // returns.
            double[] point = Hv.kR (start);

            try
            {
                bool	more;
                do more = Iterate (point);

                while (more);
            }
            catch (System.Threading.ThreadInterruptedException exc)
            {
                // An interrupt ends the iteration loop early; it is reported, and the current
                // point is still evaluated and returned.
                GaltaVan.Diagnostics.ExceptionManager.UnexpectedException(exc);
            }

            try 
            { 
                // The value is discarded, and an interrupt during this final evaluation is
                // ignored.
                function.ov (point); 
            }
            catch (System.Threading.ThreadInterruptedException)
            {}

            return point;
        }
    }

    public class CurveIntegrator
    {
        /// <summary>
        /// One search object is shared by all callers, which is why every public method locks on
        /// the CurveIntegrator type. Monitor locks are reentrant, so the wrapper methods can call
        /// Integrate while already holding the lock.
        /// </summary>
        static SortedSearch
            search = new SortedSearch ();


        /// <summary>
        /// Returns the area under the straight segment from (x1, y1) to (x2, y2) after clipping it
        /// to [lower, upper], or 0 when both ends lie on the same outside side. The sign follows x2
        /// - x1, so a segment that runs backwards contributes negative area. Example: lower 0,
        /// upper 2 and ends (-1, 0) and (1, 2) clip to (0, 1) and (1, 2), giving (1 + 2) * 1 * 0.5
        /// = 1.5.
        /// </summary>
        static double TrapezoidArea (double lower, double upper, double x1, double y1, double x2, double y2)
		{
			bool

				x1Below = x1 < lower,
				x2Below = x2 < lower;


			if (x1Below && x2Below) return 0;


			bool

				x1Above = x1 > upper,
				x2Above = x2 > upper;


			if (x1Above && x2Above) return 0;


			double yLower;


			// Exactly one end lies below lower, so that end is replaced by the interpolated point
			// at lower.
			if (x1Below != x2Below)
			{
				yLower = y1 + (y2 - y1) * (lower - x1) / (x2 - x1);


				if (x1Below)
				{
					x1 = lower;
					y1 = yLower;
				}
				else
				{
					x2 = lower;
					y2 = yLower;
				}
			}


			double yUpper;


			// The same clipping for upper, using the endpoints already clipped at lower; both
			// clips apply when the segment spans the whole interval.
			if (x1Above != x2Above)
			{
				yUpper = y1 + (y2 - y1) * (upper - x1) / (x2 - x1);


				if (x1Above)
				{
					x1 = upper;
					y1 = yUpper;
				}
				else
				{
					x2 = upper;
					y2 = yUpper;
				}
			}


			double area = (y1 + y2) * (x2 - x1) * 0.5;


			return area;
        }


        /// <summary>
        /// Integrates y over x from a to b by the trapezoid rule, and all vectors must have equal
        /// lengths. mask[i] true excludes sample i; breaks[i] false stops the segment from sample i
        /// to the next included sample from counting. When sorted is false, every segment between
        /// consecutive included samples is clipped and summed. When sorted is true, x must be
        /// non-decreasing and the walk starts at the sample at or below the lower bound. If b &lt;
        /// a, the bounds are swapped and the result negated.
        /// </summary>
        public static	double Integrate(double a, double b, Rn x, Rn y, Rm mask, Rm breaks, bool sorted, bool extrapolate)
        {
			lock (typeof (CurveIntegrator))
			{
				int

					count	= x.s;


				if (count	!= y.s|| mask	!= null && count != mask.s || breaks != null && count != breaks.s)
					throw new NumericException ("Vectors must be of same size");


				bool reversed	= b < a;


				double

					lower	= reversed ? b : a,
					upper	= reversed ? a : b;


				// The unsorted path keeps sample order, so steps backwards in x subtract area.
				if (!sorted)
				{
					double sum = 0;

					bool

						hasPrevious	= false;

					double

						previousX	= 0,
						previousY	= 0;

					bool connected	= false;


					for (int i	= 0; i < count; i++)
					{
						bool include	= true;


						if (mask != null)
							include		= !mask[i];


						if (include)
						{
							double

								currentX	= x[i],
								currentY	= y[i];


							if (hasPrevious && connected)
								sum	+= TrapezoidArea (lower, upper, previousX, previousY, currentX, currentY);


							previousX	= currentX;
							previousY	= currentY;


							hasPrevious	= true;
							connected	= true;
						}


						// The break is applied after sample i is recorded, so it cuts only the
						// segment leaving i. A masked sample that has a break still cuts the
						// bridge across it.
						if (breaks != null && !breaks[i])
							connected		= false;
					}


					if (reversed)
						sum = -sum;


					return sum;
				}


				// Floor returns the last index whose x is at or below lower, or -1 when lower lies
				// before the first sample or x is empty.
				search.SetValues (x);


				double area = 0;


				try
				{
					int

						start	= search.Floor (lower);


					// When lower lies before the data and extrapolate is set, the walk starts at
					// sample 0 (returning 0 for empty data) and the first segment's line is
					// extended back to lower. Without extrapolate the result is NaN.
					if (start <	0)
					{
						if (extrapolate)
						{
							start	= 0;
							
							if (start >= count)
								return 0;
						}

						else
							return double.NaN;
					}


					{
						bool

							active	= true;


						if (breaks != null && !breaks[start])
							active		= false;


						int first	= start;


						// If the start sample is masked, the walk steps back to the nearest
						// unmasked sample to anchor the first segment. If every sample down to 0
						// is masked, the first stretch is inactive.
						if (mask != null)
						{
							int	index	= start;


							while (true)
							{
								bool skip	= mask[index];


								if (!skip) break;


								if (skip)
								{
									if (index <= 0)
									{
										active	= false;
										break;
									}

									index--;
								}
							}
							first = index;
						}


						double

							segmentX	= x[first],
							segmentY	= y[first],
							from	= lower;


						// Each included sample closes a segment that starts at the anchor
						// (segmentX, segmentY). Masked samples are skipped, so the line spans
						// across them.
						int next = start;
						
						while (true)
						{
							next++;


							// The data ran out before reaching upper, so the partial area counts
							// only when extrapolating.
							if (next >= x.s)
								return extrapolate ? (reversed ? -area : area) : double.NaN;


							bool include	= true;


							// Here a sample counts only when mask[next] is false, which matches
							// the mask test in the unsorted path.
							if (mask != null && mask[next])
								include		= false;


							if (include)
							{
								double

									nextX	= x[next],
									nextY	= y[next],
									fromX	= from,
									fromY;


								// Value at the segment's left end, interpolated on the line
								// through the anchor and this sample when from is lower rather
								// than the anchor itself.
								if (from != segmentX)
									fromY		= segmentY + (nextY - segmentY) * (fromX - segmentX) / (nextX - segmentX);

								else
									fromY		= segmentY;


								double

									toX	= nextX,
									toY	= nextY;


								// Clip the right end to upper on the same line.
								if (nextX > upper)
								{
									toX	= upper;


									toY	= segmentY + (nextY - segmentY) * (toX - segmentX) / (nextX - segmentX);
								}


								// Inactive stretches, after a break or before any unmasked sample,
								// add nothing. Without extrapolate, an inactive gap of nonzero
								// width makes the result NaN.
								if (active)
									area	= area + (fromY + toY) * (toX - fromX) * 0.5;

								else if (!extrapolate && toX > fromX)
										return double.NaN;


								// Example: x = [0, 1, 2], y = [0, 2, 2], a = 0.5 and b = 1.5 give
								// 0.75 from [0.5, 1] plus 1.0 from [1, 1.5], a total of 1.75, and
								// the loop stops here.
								if (toX >= upper) break;


								segmentX	= nextX;
								segmentY	= nextY;
								from	= segmentX;


								// A stretch that ends at an included sample makes the next one
								// active, unless breaks[next] below turns it off.
								active		= true;
							}


							if (breaks != null)
								if (!breaks[next])
									active		= false;
						}
					}


					if (reversed)
						area = -area;
				}

				finally
				{
					// Clears the shared search so it does not keep the caller's vector; this also
					// runs on the early returns.
					search.SetValues (null);
				}

				return area;
			}
        }

        public static	double IntegrateUnmasked(double a, double b, Rn x, Rn y, bool sorted, bool extrapolate)
        {
			lock (typeof (CurveIntegrator))
				return Integrate (a, b, x, y, null, null, sorted, extrapolate);
        }

        /// <summary>
        /// True when values never decrease. Equal neighbours are allowed, and fewer than two values
        /// count as sorted.
        /// </summary>
        private static bool IsAscending(Rn values)
        {
            int	n	= values.s;

            if (n	< 2) return true;

            double	previous	= values[0];

            for (int	i	= 1; i < n; i++)
            {
                double	current	= values[i];

                if (current	< previous) return	false;

                previous = current;
            }

            return	true;
        }

        /// <summary>
        /// Takes the binary-search path only when x is non-decreasing, and always extrapolates
        /// beyond the data.
        /// </summary>
        public static	double IntegrateMasked(double a, double b, Rn x, Rn y, Rm mask, Rm breaks)
        {
			lock (typeof (CurveIntegrator))
			{
				bool

					sorted	= IsAscending (x);

   
				return	Integrate (a, b, x, y, mask, breaks, sorted, true);
			}
        }

        public static double IntegrateAll(double a, double b, Rn x, Rn y)
        {
			lock (typeof (CurveIntegrator))
				return IntegrateMasked (a, b, x, y, null, null);
        }
    }

    /// <summary>
    /// Computes standard errors of fitted parameters from the Hessian of the sum of squared
    /// residuals at the given parameters.
    /// </summary>
    public class LeastSquaresStatistics
    {
        private III residuals;

        private int	parameterCount;

        private LeastSquaresStatistics.SquaredResiduals sumOfSquares;

        private HessianCalculator hessianCalculator;

        internal static char[] Chars;


        public LeastSquaresStatistics (III residuals, double[] steps)
        {
            this.residuals = residuals;
            parameterCount = steps.Length;
            // The sum-of-squares adapter is the function whose Hessian the calculator takes, with
            // steps as the per-parameter step sizes.
            sumOfSquares = new LeastSquaresStatistics.SquaredResiduals (residuals);
            hessianCalculator = new HessianCalculator (sumOfSquares, steps);
        }

        public LeastSquaresStatistics.FitResult	Compute(double[] parameters)
        {
            double[][] hessian	= hessianCalculator.Compute (parameters);
            double[] values		= residuals.L (parameters);

            // Number of residuals minus number of parameters. It can be zero or negative, and
            // FitResult's variance check handles those cases.
            int degreesOfFreedom = values.Length - parameters.Length;


            double sum = sumOfSquares.ov (parameters);

            LeastSquaresStatistics.FitResult	result	= new LeastSquaresStatistics.FitResult (hessian, sum, degreesOfFreedom);


            return	result;
        }



        /// <summary>
        /// Turns the residual vector into a scalar function: the sum of squares of the array
        /// residuals.L returns.
        /// </summary>
        private sealed class SquaredResiduals : IYc
        {
            private III residuals;

            internal SquaredResiduals (III residuals)
            {
                this.residuals = residuals;
            }

            public double ov (double[] a)
            {
                double[] values	= residuals.L (a);

                double sum		= 0;

                for (int i = 0; i < values.Length; ++i)
                {
                    double	value	= values[i];

                    sum	+= value * value;
                }


                return	sum;
            }
        }

        public class FitResult
        {
            private double[][] hessian;

            private double sumOfSquares;

            private int degreesOfFreedom;

            private LeastSquaresStatistics.ErrorList standardErrors;


            internal FitResult (double[][] hessian, double sumOfSquares, int degreesOfFreedom)
            {
                // This is the calculator's shared array, so it changes if that calculator computes
                // again.
                this.hessian = hessian;
                this.sumOfSquares = sumOfSquares;
                this.degreesOfFreedom = degreesOfFreedom;



                DoubleEx[]	errors	= new DoubleEx[hessian.Length];


                for (int i = 0; i < errors.Length; ++i)
                {
                    // Diagonal entry times the residual sum of squares, divided by degrees of
                    // freedom. Example: hessian[i][i] = 0.5, a sum of 8 and 4 degrees of freedom
                    // give variance 1 and error 1. Zero degrees of freedom yields an infinite or
                    // NaN value, which, like a negative variance, stores DoubleEx.L.
                    double	variance	= (hessian[i][i] * sumOfSquares / degreesOfFreedom);


                    if (variance < 0 || System.Double.IsNaN (variance) || System.Double.IsInfinity (variance))
                        errors[i] = DoubleEx.L;

                    else
                        errors[i] = (DoubleEx) System.Math.Sqrt (variance);
                }



                standardErrors = new LeastSquaresStatistics.ErrorList (errors);
            }

            public double[][] Hessian
            {
                get { return hessian; }
            }

            public int DegreesOfFreedom
            {
                get { return degreesOfFreedom; }
            }

            public double SumOfSquares
            {
                get { return sumOfSquares; }
            }

            public LeastSquaresStatistics.ErrorList StandardErrors
            {
                get { return standardErrors; }
            }
        }

        public class ErrorList
        {
            private DoubleEx[] errors;

            internal static char[] Chars;

            /// <summary>
            /// IndexerName makes the indexer appear as Error to other .NET languages; the array is
            /// kept as passed.
            /// </summary>
            [System.Runtime.CompilerServices.IndexerName("Error")]
            public DoubleEx this[int i]
            {
                get { return errors[i]; }
            }


            internal ErrorList (DoubleEx[] errors)
            {
                this.errors = errors;
            }
        }
    }

    /// <summary>
    /// A function of x made of segments: each lookup finds the segment whose interval contains x
    /// and asks it for the value.
    /// </summary>
    public class PiecewiseFunction
    {
        protected PiecewiseFunction.Segment[] segments;

        private PiecewiseFunction.Segment lastSegment;


        public PiecewiseFunction ()
        {}

        public PiecewiseFunction (PiecewiseFunction.Segment[] segments)
        {
            this.segments = segments;
        }


        /// <summary>
        /// Ignores from and to and returns every segment. An override can return fewer, and a
        /// NumericException it throws is treated by FindSegment as no match.
        /// </summary>
        public PiecewiseFunction.Segment[] GetSegments (double from, double to)
        {
            return	this.segments;
        }


        /// <summary>
        /// Checks the last matching segment first, so repeated lookups within one segment skip the
        /// scan. Otherwise it scans the candidates in order and returns the first that contains x,
        /// or null. The lock keeps lastSegment consistent across threads. When segments is null, as
        /// the parameterless constructor leaves it, the base GetSegments returns null and the scan
        /// throws.
        /// </summary>
        public	PiecewiseFunction.Segment  FindSegment(double x)
        {
			lock (this)
			{
				if (lastSegment != null && lastSegment.Contains (x)) return lastSegment;


				try
				{
					PiecewiseFunction.Segment[]	candidates	= this.GetSegments (x, x);


					for (int	count	= candidates.Length, i = 0; i < count; i++)
					{
						PiecewiseFunction.Segment segment	= candidates[i];


						if (segment.Contains (x))
						{
							lastSegment = segment;

							return lastSegment;
						}
					}
				}

				catch (NumericException)
				{}


				return	null;
			}
        }


        /// <summary>
        /// Returns NaN when no segment contains x, including for NaN itself, since Contains never
        /// matches it.
        /// </summary>
        public virtual	double Evaluate(double x)
        {
            PiecewiseFunction.Segment
                segment	= this.FindSegment (x);


            if (segment != null)
                return segment.ValueAt (x);


            return	double.NaN;
        }

        public virtual	void BeginUpdate() {}

        public virtual	void EndUpdate() {}


        public abstract class Segment
        {
            protected double start, end;

            protected bool includeStart, includeEnd;

            protected bool marked;


            private double cachedX;

            private double cachedValue;

            private bool hasCache;


            public abstract double ValueAt(double x);



            public Segment () {}

            public Segment (double start, bool includeStart, double end, bool includeEnd)
            {
                this.start = start;
                this.includeStart = includeStart;

                this.end = end;
                this.includeEnd = includeEnd;
            }


            /// <summary>
            /// Tests the open interval, plus each endpoint whose include flag is set. Example: with
            /// start 0 included and end 1 excluded, 0 and 0.5 match but 1 does not.
            /// </summary>
            public bool Contains (double x)
            {
                if ((x > this.start && x < this.end) || this.includeStart && x == this.start || this.includeEnd && x == this.end)
                    return true;

                return false;
            }


            /// <summary>
            /// Writes the smaller of the values at from and to into range.W, the larger into
            /// range.e, and sets range.af. Only the two endpoints are evaluated, not the interior.
            /// The value at to is cached, so a call that starts where the previous one ended reuses
            /// it: calls (0, 1) then (1, 2) evaluate x = 1 once.
            /// </summary>
            public virtual void ComputeRange(double from, double to, Qs range)
			{
				lock (this)
				{
					double

						fromValue,
						toValue;


					if (this.hasCache && from == this.cachedX)
						fromValue	= this.cachedValue;

					else
						fromValue	= ValueAt (from);


					toValue	= ValueAt (to);


					range.af = true;

					if (fromValue < toValue)
					{
						range.W = fromValue;
						range.e = toValue;
					}

					else
					{
						range.W = toValue;
						range.e = fromValue;
					}


					this.hasCache	= true;
					this.cachedX	= to;
					this.cachedValue	= toValue;
				}
            }

            /// <summary>
            /// Same as ComputeRange, but into a new Qs.
            /// </summary>
            public	Qs GetRange (double from, double to)
            {
                Qs	range = new Qs ();

                this.ComputeRange (from, to, range);

                return range;
            }


            public double Start
            {
                get { return this.start; }
            }

            public bool StartOpen
            {
                get { return !this.includeStart; }
            }

            public double End
            {
                get { return this.end; }
            }

            public bool EndOpen
            {
                get { return !this.includeEnd; }
            }

            public bool IsMarked
            {
                get { return this.marked; }
            }
        }
    }

    /// <summary>
    /// Wraps a subclass's Compute as a PiecewiseFunction with a single segment, either unbounded or
    /// bounded by the constructor arguments.
    /// </summary>
    public abstract class FunctionCurve : PiecewiseFunction
    {
        public FunctionCurve ()
        {			
            this.segments = new PiecewiseFunction.Segment[1];

            // Both ends are open and infinite, so every finite x is contained, while the
            // infinities and NaN are not.
            this.segments[0] = new FunctionCurve.UnboundedSegment (this);
        }

        public FunctionCurve (double start, bool includeStart, double end, bool includeEnd)
        {			
            this.segments = new PiecewiseFunction.Segment[1];

            this.segments[0] = new FunctionCurve.FunctionSegment (this, start, includeStart, end, includeEnd);
        }

        protected abstract double Compute(double x);

        public override	double Evaluate(double x)
        {
            return	base.Evaluate (x);
        }


        private class FunctionSegment : PiecewiseFunction.Segment
        {
            private FunctionCurve owner;


            internal FunctionSegment (FunctionCurve owner, double start, bool includeStart, double end, bool includeEnd)
            {
                this.owner = owner;

                this.start = start;
                this.includeStart = includeStart;

                this.end = end;
                this.includeEnd = includeEnd;
            }


            /// <summary>
            /// Every value comes from the owner's Compute; the segment adds only the interval test.
            /// </summary>
            public override double ValueAt(double x)
            {
                return  this.owner.Compute (x);
            }
        }

        private sealed class UnboundedSegment : FunctionCurve.FunctionSegment
        {
            internal UnboundedSegment (FunctionCurve owner)
                : base (owner, System.Double.NegativeInfinity, false,
                        System.Double.PositiveInfinity, false)
            {
            }
        }
    }

    /// <summary>
    /// One-dimensional minimizer: Iterate brackets a minimum around point[0], and golden-section
    /// search narrows that bracket.
    /// </summary>
    public class GoldenSectionMinimizer : Minimizer
    {
		// (sqrt (5) - 1) / 2

		static readonly double

			Ratio = (System.Math.Sqrt (5) - 1) / 2;


		/// <summary>
		/// A single-element argument array reused for every evaluation, so an instance is not for
		/// concurrent use.
		/// </summary>
		double[] buffer = new double[1];


        public GoldenSectionMinimizer (IYc	function, double[] tolerances)
            : base (function, tolerances)
        {}

		/// <summary>
		/// A single tolerance makes the base dimension 1.
		/// </summary>
		public GoldenSectionMinimizer(IYc function, double tolerance) : this (function, new double[] {tolerance})
		{}


        private double EvaluateAt(double x)
        {
            buffer[0]	= x;

            return	function.ov (buffer);
        }

        /// <summary>
        /// Golden-section search on [lower, upper]. Each pass keeps the side holding the lower of
        /// the two interior values and shrinks the width by Ratio, about 0.618. Ratio squared
        /// equals 1 - Ratio, so the kept interior point lands exactly where the next interior point
        /// belongs, and each pass costs one evaluation. Example: on [0, 1] the points are 0.382 and
        /// 0.618, and width 1 falls below 0.001 after 15 passes. Returns the midpoint of the last
        /// two interior points.
        /// </summary>
        public	double Search(double lower, double upper)
        {
            double	left, right, width = upper - lower;

            left = upper - width * Ratio;
            right = lower + width * Ratio;


            double	leftValue, rightValue;


            leftValue	= this.EvaluateAt (left);
            rightValue	= this.EvaluateAt (right);


            do
            {
                // The minimum lies left of right, so right becomes the new upper, left becomes the
                // new right, and a new left is evaluated.
                if (leftValue < rightValue)
                {
                    upper = right;
                    right = left;
                    rightValue = leftValue;


                    width	= upper - lower;
                    left	= upper - width * Ratio;


                    leftValue	= this.EvaluateAt (left);
                }

                else
                {
                    // Mirror step: left becomes the new lower, right becomes the new left, and a
                    // new right is evaluated.
                    lower = left;
                    left = right;
                    leftValue = rightValue;


                    width	= upper - lower;
                    right	= lower + width * Ratio;


                    rightValue	= this.EvaluateAt (right);
                }
            }

            while (width > tolerances[0]);


            return	(left + right) / 2;
        }


        /// <summary>
        /// Steps outward from point[0] by 1000 times the tolerance, doubling the offset on each
        /// side until the function is higher there than at the start. It then searches that bracket
        /// and stores the result in point[0]. Returning false makes Minimize finish after one call.
        /// Example: tolerance 0.001 tries offsets 1, 2, 4 and so on.
        /// </summary>
        protected override bool	Iterate(double[] point)
        {
			double	start       = point[0];
			double	startValue  = this.EvaluateAt (start);

			double  tolerance   = tolerances[0];
			double  below       = tolerance * 1000;

			double	lowX, lowValue;

			while (true)
			{
				lowX = start - below;
				lowValue = this.EvaluateAt (lowX);

				if (lowValue > startValue) break;


				below *= 2;
			}


			double  above       = tolerance * 1000;
			double	highX, highValue;

			while (true)
			{
				highX = start + above;
				highValue = this.EvaluateAt (highX);

				if (highValue > startValue) break;


				above *= 2;
			}


			// These equal lowX and highX from the loops.
			double  lower       = start - below;
			double  upper       = start + above;

			double  minimum		= this.Search (lower, upper);


			point[0] = minimum;


			return	false;
        }
    }

    /// <summary>
    /// Binary search over values that must be non-decreasing, plus linear interpolation against a
    /// matching y vector.
    /// </summary>
    public class SortedSearch
    {
        private Rn values;


        public SortedSearch ()
        {}

        public SortedSearch (Rn values)
        {
            this.values = values;
        }

        public SortedSearch(double[] values) : this ((Rn) new RL (values))
        {}


        public void SetValues(Rn values)
        {
            this.values = values;
        }


        /// <summary>
        /// Returns the last index whose value is at or below x. It returns -1 when x is below the
        /// first value or values is empty, and the last index when x is at or above the last value.
        /// The loop keeps values[low] &lt;= x &lt; values[high] and stops when the two are
        /// adjacent. Example: values [1, 3, 5, 7] and x = 4 give middle 1 (3), which moves low to
        /// 1, then middle 2 (5), which moves high to 2; middle then equals low, and 1 is returned.
        /// With repeated values equal to x, the last of the run is found.
        /// </summary>
        public int Floor(double x)
        {
            int	low	= 0;

            int	high	= values.s - 1;


			if (high < 0)
                return -1;


            double	lowValue	= values[low];
            double	highValue	= values[high];


            if (x < lowValue)
                return -1;


            if (x >= highValue)
                return high;


			while (low < high)
			{
				int middle	= (low + high) >> 1;

				if (middle == low)
					return low;



				double	value	= values[middle];


				if (value > x)
				{
					high	= middle;
					highValue	= value;
				}

				else
				{
					low	= middle;
					lowValue	= value;
				}
			}


			return	low;
        }


        /// <summary>
        /// Returns the first index whose value is at or above x, or -1 past the end. An exact match
        /// returns Floor's index, which is the last of a run of equal values. Example: values [1,
        /// 3, 5] with x = 4 give Floor 1, then 2; x = 0 gives Floor -1, then 0.
        /// </summary>
        public int Ceiling(double x)
        {
            int	index	= Floor (x);

            if (index >= 0 && values[index] == x)
                return index;


            index++;


            if (index >= values.s)
                return -1;


            return index;
        }


        /// <summary>
        /// Linear interpolation of y at x. It returns the stored value at an exact sample, and NaN
        /// before the first sample or after the last. Example: values [0, 10], y [0, 100] and x =
        /// 2.5 give t = 0.25 and 25.
        /// </summary>
        public	double	Interpolate(Rn y, double x)
        {
            int index	= Floor (x);


            if (index < 0)
                return double.NaN;


            double

                x0	= values[index],
                y0	= y[index];


            // Floor guarantees x0 <= x, so this holds only at an exact sample, including x equal
            // to the last value.
            if (x <= x0) return y[index];


            if (index + 1 >= values.s)
                return double.NaN;


            double

                x1	= values[index + 1],
                y1	= y[index + 1];


            double	t	= (x - x0) / (x1 - x0);


            return	y0 + t * (y1 - y0);
        }

        /// <summary>
        /// Uses an instance from pool.uu() rather than a new one, and that instance keeps a
        /// reference to x after returning.
        /// </summary>
        public static	double	InterpolateValue(Rn x, Rn y, double value)
        {
            SortedSearch search = (SortedSearch) pool.uu ();

            search.SetValues (x);


            return	search.Interpolate (y, value);
        }

        /// <summary>
        /// These static helpers build a fresh SortedSearch on each call; the double[] overloads
        /// first wrap the array in RL.
        /// </summary>
        public static	int	FloorIndex(double	x, Rn	values)
        {
            SortedSearch search	= new SortedSearch (values);

            return	search.Floor (x);
        }

        public static	int	FloorIndex(double	x,	double[]	values)
        {
            RL	list	= new RL (values);


            return	FloorIndex (x, list);
        }

        /// <summary>
        /// Returns IntEx.L where Ceiling gives -1.
        /// </summary>
        public static	IntEx	CeilingIndex(double	x,	Rn	values)
        {
            SortedSearch	search		= new SortedSearch (values);

            int	index	= search.Ceiling (x);


            if (index<0)
                return IntEx.L;


            return	(IntEx) index;
        }

        public static	IntEx	CeilingIndex(double	x,	double[]	values)
        {
            RL list = new RL (values);


            return	SortedSearch.CeilingIndex (x, list);
        }


        private static ug pool = new ug(typeof(SortedSearch));
    }

    /// <summary>
    /// Tracks how the range [lower, upper] is covered by signed ranges. A doubly linked list
    /// between sentinel nodes at minus and plus infinity splits the range into adjacent pieces.
    /// Each piece holds count, the net of +1 and -1 ranges over it, and hits, the number of ranges
    /// that touched it. With requireHits set, as initialized, Update collects the pieces whose
    /// count is zero and that were hit at least once, so a positive range cancelled by a negative
    /// one appears in the results. Ranges are buffered as one pending range, and nodes are recycled
    /// from arrays.
    /// </summary>
    public class IntervalCoverage
    {
        /// <summary>
        /// Set by SetRange when to &lt; from; it flips the sign of every range applied.
        /// </summary>
        private bool	reversed;

        private double  lower, upper, pendingStart, pendingEnd;

        private bool	hasPending, pendingNegative;


        private bool	dirty;


        private int	resultCount, usedCount, freeCount;

        private bool requireHits = true;


        private SortedSearch search = new SortedSearch ();


        private IntervalCoverage.Node head = new IntervalCoverage.Node (),
                        tail = new IntervalCoverage.Node ();

        private IntervalCoverage.Node[]	results = new IntervalCoverage.Node[0],
							 nodes = new IntervalCoverage.Node[0],
							 freeNodes = new IntervalCoverage.Node[0];


        public IntervalCoverage (bool flag)
        {
            this.head.start = this.head.end = 
                System.Double.NegativeInfinity;

            this.tail.start = this.tail.end = 
                System.Double.PositiveInfinity;

            this.Reset ();
        }


        /// <summary>
        /// Takes a freed node first, then the next unused node in nodes. When nodes runs out, it
        /// grows to 2 * usedCount + 5 and is filled with new nodes: 0 to 5, then 15, then 35.
        /// </summary>
        private IntervalCoverage.Node AllocateNode()
        {
            if (this.freeCount > 0)
                return this.freeNodes[--this.freeCount];


            if (this.usedCount >= this.nodes.Length)
            {
                int size = 2 * this.usedCount + 5;


                IntervalCoverage.Node[]

                    grown	= new IntervalCoverage.Node[size];


                for (int i = 0; i < this.usedCount; ++i)
                    grown[i] = this.nodes[i];


                for (int i = this.usedCount; i < size; ++i)
                    grown[i] = new IntervalCoverage.Node ();


                this.nodes = grown;
            }


            return this.nodes[this.usedCount++];
        }

        /// <summary>
        /// Freed nodes are kept for reuse; when the array is full it is replaced by the one Hv.Uo
        /// returns.
        /// </summary>
        private void FreeNode(IntervalCoverage.Node node)
        {
            if (this.freeCount >= this.freeNodes.Length)
                this.freeNodes = (IntervalCoverage.Node[]) Hv.Uo (this.freeNodes);


            this.freeNodes[this.freeCount++] = node;
        }


        /// <summary>
        /// Joins node with its predecessor when both have the same count, the same hits (if
        /// requireHits) and adjoin. node takes over the predecessor's start, and the predecessor is
        /// freed, which keeps the list short.
        /// </summary>
        private void TryMerge(IntervalCoverage.Node node)
        {
            IntervalCoverage.Node previous = node.previous;

            if (previous.count == node.count)
            {
                if (!this.requireHits || previous.hits == node.hits)
                {
                    if (node.start == previous.end)
                    {
                        // merge ranges
                        node.previous = previous.previous; 

                        node.previous.next = node; 

                        node.start = previous.start;

                        FreeNode (previous);
                    }
                }
            }
        }

        /// <summary>
        /// Adds +1 (or -1 when negative) to count, and 1 to hits, over [from, to). It finds the
        /// first piece that ends after from and splits it at from. It then updates every piece that
        /// ends at or before to, and finally splits the piece that holds to. Example: one piece [0,
        /// 10) with count 0 and a range from 2 to 5 give [0, 2) 0, [2, 5) 1 and [5, 10) 0.
        /// </summary>
        private void ApplyRange(double from, double to, bool negative)
        {
            if (this.reversed)
                negative = !negative;


            int delta = negative ? -1 : 1;


            IntervalCoverage.Node node = this.head.next;

            while (node.end <= from)
                node = node.next;


            // split at from if necessary
            if (from > node.start)
            {
                // The new node takes the part before from and is linked in front of node.
                IntervalCoverage.Node split	= this.AllocateNode();

                split.CopyFrom (node);

                split.next = node;

                node.previous = split;

                split.previous.next = split;

                split.end = from;
                node.start = from;
            }


            while (to >= node.end)
            {
                node.count = node.count + delta;
                ++node.hits;
                

                IntervalCoverage.Node current	= node;

                node = node.next;

                this.TryMerge (current);
            }


            // split at to if necessary
            if (to > node.start)
            {
                // The new node takes the part from to onward and is linked after node, which keeps
                // the part the range covers.
                IntervalCoverage.Node split	= this.AllocateNode();
                
                split.CopyFrom (node);

                split.previous = node;

                node.next = split;

                split.next.previous = split;

                split.start = to;
                node.end = to;


                node.count	= node.count + delta;
                ++node.hits;
            }


            // The piece after the range may now equal its predecessor and merge with it.
            this.TryMerge (node);
        }


        private void FlushPending()
        {
            if (!this.hasPending) return;


            ApplyRange(this.pendingStart, this.pendingEnd, this.pendingNegative);


            this.hasPending = false;
        }

        /// <summary>
        /// Buffers a range, or extends the buffered one when both have the same sign and one starts
        /// where the other ends, so consecutive curve segments become one ApplyRange call: 0 to 1
        /// then 1 to 3 become 0 to 3. A range that cannot join flushes the buffer first.
        /// </summary>
        private void AddPending(double from, double to, bool negative)
        {
            this.dirty = true;

            bool	joined	= false;


            if (this.hasPending && negative == this.pendingNegative)
            {
                if (from == this.pendingEnd)
                {
                    this.pendingEnd = to;

                    joined		= true;
                }


                if (to == this.pendingStart)
                {
                    this.pendingStart = from;

                    joined		= true;
                }
            }


            if (!joined)
            {
                this.FlushPending ();


                this.pendingStart	= from;
                this.pendingEnd = to;
                this.pendingNegative = negative;


                this.hasPending = true;
            }
        }


        /// <summary>
        /// A range given backwards is turned round with the opposite sign, so it cancels a forward
        /// range over the same span. Parts outside [lower, upper] are cut off, and a range that
        /// lies outside or only touches the bounds is dropped.
        /// </summary>
        public void	AddRange(double from, double to, bool	negative)
        {
            if (from > to)
            {
                AddRange (to, from, !negative);
                return;
            }


            if (to <= this.lower) return;


            if (from >= this.upper) return;


            if (from < this.lower) from = this.lower;


            if (to > this.upper) to = this.upper;


            AddPending(from, to, negative);
        }


        /// <summary>
        /// Adds the ranges between consecutive samples of x, using the same mask and breaks rules
        /// as CurveIntegrator.Integrate. Unsorted input goes through AddRange, so steps backwards
        /// in x subtract. Sorted input must be non-decreasing and is walked from the sample at or
        /// below lower.
        /// </summary>
        public	void AddCurve(RK x, bool negative, Rb mask, Rb breaks, bool sorted)
        {
            int	count = x.s;


            if (mask != null && count != mask.s|| breaks != null && count != breaks.s)
                throw new NumericException ("Vectors must be of same size");


            if (!sorted)
            {
                bool

                    hasPrevious	= false;


                double	previous	= 0;

                bool	connected	= false;


                for (int i = 0; i < count; i++)
                {
                    // On this unsorted path include starts true, so when mask is null every sample
                    // is included.
                    bool include	= true;


                    if (mask != null)
                        include	= !mask[i];


                    if (include)
                    {
                        double	current	= x[i];


                        if (hasPrevious && connected)
                            AddRange (previous, current, negative);


                        previous		= current;


                        hasPrevious		= true;
                        connected		= true;
                    }


                    if (breaks != null && !breaks[i])
                        connected		= false;
                }


                return;
            }


            search.SetValues (x);


            int start	= search.Floor (this.lower);


            // Before the first sample the walk starts at 0; nothing is added when x is empty.
            if (start < 0)
            {
                start	= 0;

                if (start >= count) return;
            }


            bool	active	= true;


            if (breaks != null && !breaks[start])
                active		= false;


            int	first	= start;


            if (mask != null)
            {
                int index	= start;


                while (true)
                {
                    bool skip	= mask[index];


                    if (!skip) break;


                    if (skip)
                    {
                        if (index <= 0)
                        {
                            active	= false;
                            break;
                        }

                        index--;
                    }
                }
                first = index;
            }



            double

                lastX	= x[first],
                from	= this.lower;

            // Unlike Integrate, coverage starts no earlier than the first anchor sample.
            if (from < lastX) from = lastX;


            int next	= start;


            while (++next	< x.s)
            {
                bool	include	= true;

                if (mask != null && mask[next])
                    include		= false;


                if (include)
                {
                    double	nextX	= x[next],
                            rangeStart	= from,
                            rangeEnd	= nextX;


                    if (nextX > this.upper)
                        rangeEnd	= this.upper;


                    // Sorted ranges go directly to AddPending, without AddRange's reordering and
                    // clipping.
                    if (active)
                        AddPending(rangeStart, rangeEnd, negative);


                    // Stop once the upper bound is reached.
                    if (rangeEnd >= this.upper)
                        return;


                    lastX		= nextX;
                    from		= lastX;
                    active		= true;
                }


                if (breaks != null)
                    if (!breaks[next])
                        active		= false;
            }
        }

        /// <summary>
        /// These overloads without a sorted flag take the unsorted path.
        /// </summary>
        public	void	AddCurve(RK x, bool		negative, Rb mask, Rb		breaks)
        {
            this.AddCurve (x, negative, mask, breaks, false);
        }

        public	void AddCurve(RK x, bool negative, bool sorted)
        {
            this.AddCurve (x, negative, null, null, sorted);
        }

        public	void AddCurve(RK x, bool negative)
        {
            this.AddCurve (x, negative, null, null, false);
        }


        /// <summary>
        /// Starts over on a new range. Resetting the counts returns all nodes to the pools, and the
        /// pending range is dropped. A single piece [lower, upper] with zero count and hits then
        /// sits between the sentinels.
        /// </summary>
        public void SetRange(double	from, double	to)
        {
            this.reversed = to < from;


            this.lower = this.reversed ? to : from;
            this.upper = this.reversed ? from : to;


            this.usedCount = 0;
            this.freeCount = 0;


            this.hasPending = false;


            IntervalCoverage.Node node	= this.AllocateNode ();


            node.start = this.lower;
            node.end = this.upper;
            node.count = 0;
            node.hits = 0;

            node.previous = this.head;
            node.next = this.tail;


            this.head.next = node;
            this.tail.previous = node;


            this.dirty = true;
        }

        /// <summary>
        /// Covers the whole real line.
        /// </summary>
        public void Reset()
        {
            this.SetRange(System.Double.NegativeInfinity, System.Double.PositiveInfinity);
        }


        /// <summary>
        /// Flushes the pending range and rebuilds results from the list; nothing is done when
        /// nothing has changed since the last run.
        /// </summary>
        public void Update()
        {
            if (!this.dirty) return;


            if (this.hasPending)
                this.FlushPending ();


            this.resultCount	= 0;

            for (IntervalCoverage.Node node = this.head.next; (object) node != (object) this.tail; node = node.next)
            {
                // Pieces with zero net count qualify, but with requireHits only those that some
                // range touched, so untouched parts of the range are left out.
                bool	matches	= node.count == 0;


                if (this.requireHits)
                    matches	&= node.hits > 0;


                if (matches)
                {
                    if (this.resultCount >= this.results.Length)
                        this.results = (IntervalCoverage.Node[]) Hv.Uo (this.results);


                    this.results[this.resultCount++] = node;
                }
            }


            this.dirty = false;
        }

        public int GetCount()
        {
            // The getters rebuild lazily, and index must be below GetCount.
            if (this.dirty) this.Update ();

            return	this.resultCount;
        }

        public double	GetStart(int index)
        {
            if (this.dirty) this.Update ();

            return	this.results[index].start;
        }

        public double	GetEnd(int index)
        {
            if (	this.dirty) this.Update ();

            return	this.results[index].end;
        }


        private sealed class Node
        {
            internal IntervalCoverage.Node previous = null;

            internal double start;

            internal int count = 0;

            internal int hits = 0;

            internal double end;

            internal IntervalCoverage.Node next;


            /// <summary>
            /// Copies the links too; callers then relink the copy on one side.
            /// </summary>
            internal void CopyFrom (IntervalCoverage.Node other)
            {
                this.previous = other.previous;

                this.start	= other.start;
                this.count	= other.count;
                this.hits	= other.hits;
                this.end	= other.end;

                this.next	= other.next;
            }
        }
    }
}
