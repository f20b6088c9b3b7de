/*
 * Builds a smooth step from 0 to 1. It tabulates the running sum of the bump exp(-1 / (1 - x²))
 * sampled across -1..1, scales the table so its last entry is 1, and linearly interpolates the
 * table when evaluating.
 */
namespace GaltaVan.NetMemProfiler.Visualization.Magnifier
{
	using System;

	class SmoothStepFunction
	{
		private readonly int m_numSamples;
		private readonly double[] m_stepEvals;

		internal SmoothStepFunction( int numSamples )
		{
			m_numSamples = numSamples;
			double[] bumpSums = CalculateBumpSums(numSamples);

			this.m_stepEvals = Normalize(bumpSums);
		}

		internal static double EvaluateSmoothBump( double x )
		{
			if ( (x <= -1) || (x >= 1) )
				return 0;

            double y = Math.Exp(-1 / (1 - x * x));
			if ( double.IsNaN(y) )
				return 0;
			return y;
		}

		private double[] CalculateBumpSums( int numSamples )
		{
			// Entry i holds the sum of the bumps at samples before i, so entry 0 is 0 and entry
			// numSamples is the total.
			double[] sumSamples = new double[numSamples + 1];
			double sum = 0;
			for ( int index = 0; index <= numSamples; ++index )
			{
				sumSamples[index] = sum;
				double x = -1 + 2.0 * index / numSamples;
				double bump = EvaluateSmoothBump(x);
				sum += bump;
			}

			return sumSamples;
		}

		private double[] Normalize( double[] bumpSums )
		{
			double[] normalized = new double[bumpSums.Length];
			// Dividing by the total makes the table run from 0 to 1.
			double factor = 1 / bumpSums[bumpSums.Length - 1];

			for ( int index = 0; index < normalized.Length; ++index )
			{
				normalized[index] = bumpSums[index] * factor;
			}

			return normalized;
		}

		internal double Evaluate( double x )
		{
			if ( x <= 0 )
				return 0;

			if ( x >= 1 )
				return 1;

			// E.g. numSamples 10 and x = 0.37 give index 3.7, 70% of the way from entry 3 to entry
			// 4; x < 1 keeps indexAbove inside the table.
			double index = x * m_numSamples;
			int indexBelow = (int)index;
			int indexAbove = indexBelow + 1;

			double normX = index - indexBelow;
			double below = m_stepEvals[indexBelow];
			double above = m_stepEvals[indexAbove];

			double step = below + normX * (above - below);

			return step;
		}
	}
}
