using System;

namespace GaltaVan.Util.StdMath
{
	/// <summary>
	/// This optimizer uses the golden boxing method. Starting at parameter[0]
	/// it steps in both directions until a minimum is boxed, and the golden
	/// section method is then applied until the interval is no wider than
	/// stepLength[0].
	/// </summary>
	public class GoldenOptimizer : OptimizerCore
	{
		/// <summary>
		/// With this ratio, one interior point of a shrunken interval coincides with an old
		/// interior point, so each step needs only one new evaluation.
		/// </summary>
		static private readonly double goldenSection = 
			(Math.Sqrt(5) - 1)/2; // about 0.618
		/// <summary>
		/// Reused for every evaluation to avoid allocating; this makes a single optimizer unsafe to
		/// use from several threads at once.
		/// </summary>
		private double[] sampleVector = new double[1];

		public GoldenOptimizer (MinimizedFunction function, double[] stepLengths) :
			base (function, stepLengths)
		{

		}

		public GoldenOptimizer (MinimizedFunction function, double stepLength) :
			this (function, new double[]{stepLength})
		{

		}

		private double evaluate(double parameter)
		{
			sampleVector[0] = parameter;
			return function.evaluate(sampleVector);
		}

		/// <summary>
		/// Find the minimum within an interval using the golden section method
		/// </summary>
		/// <param name="min">Lower end of the interval</param>
		/// <param name="max">Upper end of the interval</param>
		/// <return>the location of the minimum</return>
		public double findMinimum(double min, double max)
		{
			double d  = max - min;
			double c1 = max - d * goldenSection;
			double c2 = min + d * goldenSection;
			double f1 = this.evaluate(c1);
			double f2 = this.evaluate(c2);
			double prevD;

			do
			{
				prevD = d;
                // The minimum lies left of c2, so c2 becomes the new upper bound and c1 is reused
                // as the new c2.
                if (f1 < f2)  
				{
					max = c2;
					c2  = c1;
					f2  = f1;  
					d   = max - min;
					c1  = max - d * goldenSection;
					f1  = this.evaluate(c1);
				}
				else  
				{
					min = c1;
					c1  = c2;  
					f1  = f2;  
					d   = max - min;
					c2  = min + d * goldenSection;
					f2  = this.evaluate(c2);
				}
			}
			// Also ends once rounding stops the interval from shrinking, as it does far out
			// in the double range.
			while (d > stepLengths[0] && d < prevD);
			// Returns the midpoint of the two final interior points.
			return 0.5 * (c1 + c2);
		}

		protected override bool iterate(double [] parameters)
		{
			double start = parameters[0];
			double f0 = this.evaluate(start);
			double h = stepLengths[0];
			// Both searches start 1000 steps out and double each time; a function that never rises
			// above f0 in a direction is searched until a further step would overflow.
			double lowerStep = h*1000.0;
			double lowerF;
			double t;
			// step in the negative direction until the function increases
			while (true) {
				t = start - lowerStep;
				lowerF = evaluate(t);
				if (lowerF > f0 || double.IsInfinity(start - lowerStep*4.0))
					break;
				lowerStep*=2.0;
			}
			double upperStep = h*1000.0;
			double upperF;
			while (true) {
				t = start + upperStep;
				upperF = evaluate(t);
				if (upperF > f0 || double.IsInfinity(start + upperStep*4.0))
					break;
				upperStep*=2.0;
			}

			double x_lower = start - lowerStep;
			double x_upper = start + upperStep;
			double min = findMinimum(x_lower, x_upper);
			parameters[0] = min;
			// Returns false after one pass, with parameters[0] set to the minimum.
			return false;
		}
	}
}
