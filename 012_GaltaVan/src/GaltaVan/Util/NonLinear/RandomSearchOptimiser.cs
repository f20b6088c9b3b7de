/*
 * Minimises a cost by random sampling: each iterate call draws trials points in a box around x,
 * keeps the cheapest and writes it back into x. The static Minimise methods call iterate on the
 * calling thread until another thread interrupts it. They then evaluate the cost once more at the
 * result.
 */
using System;
using System.Threading;

namespace GaltaVan.Util.NonLinear {
	/// <summary>
	/// Optimiser that samples random points around the current point and keeps the best one.
	/// A positive step is relative to the parameter value, a negative one is absolute.
	/// </summary>
	public class RandomSearchOptimiser : CostOptimiser {
		private int trials;
		private bool acceptFirst;
		private double[] best;
		private double[] trial;
		private double spread = 10.0;
		/// <summary>
		/// A fixed seed gives the same sequence of samples on each run.
		/// </summary>
		private Random rng = new Random(892341);

		public RandomSearchOptimiser(ICostFunction costFunction, double[] steps, int trials) : base(costFunction, steps) {
			this.trials = trials;
			int n = steps.Length;
			best = new double[n];
			trial = new double[n];
		}

		protected override bool iterate(double[] x) {
			int n = x.Length;
			for (int i = 0; i < n; i++) {
				best[i] = x[i];
			}
			double bestCost = 0.0;
			if (!acceptFirst) {
				bestCost = costFunction.Evaluate(x);
			}
			bool improved = false;
			for (int t = 0; t < trials; t++) {
				for (int i = 0; i < n; i++) {
					double step = steps[i];
					// The sample's half-width is spread times range: step 0.01 at x=5 gives range
					// 0.05, so the sample lies within 5 ± 0.5; step -0.2 gives range 0.2, so it
					// lies within x ± 2.
					double range = step > 0.0 ? x[i] * step : -step;
					trial[i] = x[i] + spread * range * (rng.NextDouble() * 2.0 - 1.0);
				}
				double cost = costFunction.Evaluate(trial);
				if (cost < bestCost) {
					improved = true;
				}
				// With acceptFirst the first sample is taken whatever its cost, because bestCost
				// was never evaluated at x; later samples must beat it.
				if (cost < bestCost || t == 0 && acceptFirst) {
					bestCost = cost;
					for (int i = 0; i < n; i++) {
						best[i] = trial[i];
					}
				}
			}
			for (int i = 0; i < n; i++) {
				x[i] = best[i];
			}
			return improved;
		}

		/// <summary>
		/// Keeps searching until the calling thread is interrupted.
		/// </summary>
		public static bool Minimise(ICostFunction costFunction, double[] x, double[] steps, int trials) {
			RandomSearchOptimiser optimiser = new RandomSearchOptimiser(costFunction, steps, trials);
			optimiser.acceptFirst = true;
			try {
				while (true) {
					optimiser.iterate(x);
					// Sleeping gives a point where an interrupt from Thread.Interrupt is delivered
					// as ThreadInterruptedException, which ends the loop.
					Thread.Sleep(0);
				}
			}
			catch (ThreadInterruptedException) {
			}
			try {
				costFunction.Evaluate(x);
			}
			catch (ThreadInterruptedException) {
			}
			return true;
		}

		public static bool Minimise(ICostFunction costFunction, double[] x, double step, double trials) {
			int n = x.Length;
			double[] steps = new double[n];
			for (int i = 0; i < n; i++) {
				steps[i] = step;
			}
			return Minimise(costFunction, x, steps, (int) trials);
		}
	}
}
