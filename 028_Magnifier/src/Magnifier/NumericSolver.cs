/*
 * Numeric helpers that find the x at which a ScaleFunction reaches a target value, using a
 * central-difference slope and damped Newton steps.
 */
using System;

using System.Windows;
using System.Windows.Media.Media3D;

namespace Magnifier
{
	/// <summary>
	/// Contains funtions for numerial inversion.
	/// </summary>
	internal sealed class NumericSolver
	{
		/// <summary>
		/// The derivative of a function, using f'(x) = (f(x+delta) - f(x-delta))/(2*delta).
		/// </summary>
		/// <param name="function"></param>
		/// <param name="x">The x.</param>
		/// <param name="delta">The delta.</param>
		/// <returns></returns>
		static internal double CentralDifference(ScaleFunction function, double x, double delta)
		{
			double below = function(x - delta);
			double above = function(x + delta);
			double slope = (above - below) / (2.0 * delta);
			return slope;
		}

		/// <summary>
		/// Runs up to ten Newton steps starting from preset. A step that lands farther from the
		/// target is halved until it is no worse. Stops early on an exact hit or a zero or
		/// undefined slope, and returns the last t.
		/// </summary>
		static internal double SolveNewton(ScaleFunction function, double desiredSize, double preset, double deltax, Int32 maxIter)
		{
			double t, valx, difference, newdif, valdeltx;
			t = preset;
			for (int i = 0; i < 10; ++i)
			{
				valx = function(t);
				valdeltx = CentralDifference(function, t, deltax);
				difference = valx - desiredSize;
				if (difference == 0)
				{
					break;
				}
				double deltat = -difference / valdeltx;
				if (double.IsNaN(deltat) || double.IsInfinity(deltat))
				{
					break;
				}
				double posi2 = t + deltat;
				double absolutedif = Math.Abs(difference);
				while (true)
				{
					double newtx = function(posi2);
					double newdiff = newtx - desiredSize;
					newdif = Math.Abs(newdiff);
					if (newdif <= absolutedif)
						break;
					deltat *= 0.5;
					posi2 = t + deltat;
				}
				t = posi2;
			}
			return t;
		}
	}

}
