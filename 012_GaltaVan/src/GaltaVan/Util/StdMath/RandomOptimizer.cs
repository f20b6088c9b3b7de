/*
 * Minimizes a function by random search: each iteration draws nSamples points scattered around the
 * current parameters and moves to the best of them. The static minimize method loops iterations
 * until the thread is interrupted, so it runs only as long as another thread allows.
 */
using System;

namespace GaltaVan.Util.StdMath
{
	public class RandomOptimizer : OptimizerCore
	{
		private double stepFactor = 10.0;
		private int nSamples;
		private Random random = new Random(892341);
		private bool acceptDegeneration;
		private double[] tmpBestPars;
		private double[] tmpCurrPars;
		
		public RandomOptimizer( MinimizedFunction minimFn, double[] sampleDeltas, int nSamples) : base( minimFn, sampleDeltas )
		{
			this.nSamples = nSamples;
			int nParameters = sampleDeltas.Length;
			tmpBestPars = new double[nParameters];
			tmpCurrPars = new double[nParameters];
		}

		protected override bool iterate(double[] parameters)
		{
			int nParameters = parameters.Length;
			
			for( int p = 0; p < nParameters; p++ )
			{
				tmpBestPars[p] = parameters[p];
			}

			double bestVal = 0;
			if( ! acceptDegeneration )
			{
				bestVal = function.evaluate( parameters );
			}

			bool foundBetter = false;
			for( int s = 0; s < nSamples; s++ )
			{
				for( int p = 0; p < nParameters; p++ )
				{
					double step = stepLengths[p];
					// A positive step is relative to the parameter and a negative step is
					// absolute. Step 0.1 at value 5 scatters within ±5 (10 * 0.5), and step -0.1
					// scatters within ±1.
					double pr = step > 0 ? parameters[p]*step : -step;
					tmpCurrPars[p] = parameters[p] + stepFactor * pr * (random.NextDouble()*2-1);
				}

				double val = function.evaluate( tmpCurrPars );
				if( val < bestVal )
					foundBetter = true;
			
				// With acceptDegeneration the first sample is always taken, so the parameters move
				// to the best sample even when it is worse than the starting point. Without it,
				// the parameters change only on improvement.
				if( val < bestVal || (s == 0 && acceptDegeneration))
				{
					bestVal = val;
					
					// Remember the best parameters found so far
					for( int p = 0; p < nParameters; p++ )
					{
						tmpBestPars[p] = tmpCurrPars[p];
					}
				}
			}

			// Copy the best parameters to output array
			for( int p = 0; p < nParameters; p++ )
			{
				parameters[p] = tmpBestPars[p];
			}

			return foundBetter;
		}

		public static bool minimize( MinimizedFunction minimFn, double[] parameters, double[] sampleDeltas, int nSamples )
		{
			RandomOptimizer optimizer = new RandomOptimizer(minimFn, sampleDeltas, nSamples );

			optimizer.acceptDegeneration = true;
			try
			{
				while(true)
				{
					optimizer.iterate( parameters );
					System.Threading.Thread.Sleep( 0 );
				}
			}
			catch( System.Threading.ThreadInterruptedException )
			{
				// Ignore
			}
			// Evaluates once more at the final parameters, ignoring another interrupt; the method
			// always returns true.
			try
			{
				minimFn.evaluate( parameters );
			}
			catch( System.Threading.ThreadInterruptedException )
			{
				// Ignore
			}

			return true;
		}

		public static bool minimize( MinimizedFunction minimFn, double[] parameters, double sampleDelta, double nSamples )
		{
			int nParameters = parameters.Length;

			double[] sampleDeltas = new double[nParameters];
			for( int p = 0; p < nParameters; p++ )
			{
				sampleDeltas[p] = sampleDelta;
			}

			// nSamples is truncated to an int.
			return minimize( minimFn, parameters, sampleDeltas, (int)nSamples );
		}
	}
}
