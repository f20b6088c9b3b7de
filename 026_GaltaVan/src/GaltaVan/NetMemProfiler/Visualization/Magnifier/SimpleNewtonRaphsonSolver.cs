/*
 * Finds an x at which a scalar function equals a target value by Newton–Raphson, using a
 * central-difference slope and halving each step until it no longer increases the error.
 */
namespace GaltaVan.NetMemProfiler.Visualization.Magnifier
{
	using System;

	class SimpleNewtonRaphsonSolver
	{
		public SimpleNewtonRaphsonSolver()
		{
		}

		internal static double EvaluateSlope( ScalarFunction fn, double x, double dx )
		{
			double xlow = fn(x - dx);
			double xhigh = fn(x + dx);
			// Central difference, e.g. fn = x², x = 3, dx = 0.1 gives (9.61 - 8.41) / 0.2 = 6.
			double slope = (xhigh - xlow) / (2 * dx);
			return slope;
		}

		internal static double Solve( ScalarFunction fn, double y, double xGuess, double dx, int numIterations )
		{
			double x = xGuess;

			// Runs at most 10 iterations, stopping early on an exact hit or an unusable step.
			const int maxIter = 10;
			for ( int i = 0; i < maxIter; ++i )
			{
				double x_fn = fn(x);
				double slope = EvaluateSlope(fn, x, dx);
				double y_error = x_fn - y;
				if ( y_error == 0 )
					break;
				double stepStart = -y_error / slope;
				// A zero slope makes the step infinite or NaN; the current x is then returned
				// unchanged.
				if ( double.IsNaN(stepStart) || double.IsInfinity(stepStart) )
					break;

				double step = stepStart;

				double origError = Math.Abs(y_error);

				// Dampen steps until error is smaller, to prevent way-overshoot
				while ( Math.Abs(fn(x + step) - y) > origError )
				{
					step *= 0.5;
				}

				double xNew = x + step;

				x = xNew;
			}

			return x;
		}
	}
}
