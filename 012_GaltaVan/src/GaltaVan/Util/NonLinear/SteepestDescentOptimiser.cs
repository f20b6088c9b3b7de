/*
 * Minimises a cost by steepest descent: each iterate call takes the negative gradient and scales
 * it to unit length measured in the per-parameter steps. It then searches along that direction
 * from a copy of x, trying distances 1, 2, 4 and so on, and keeps the one that lowers the cost
 * most. x moves only when that distance is above zero.
 */
using System;

namespace GaltaVan.Util.NonLinear {
	/// <summary>
	/// Optimiser moving along the scaled negative gradient with a doubling line search.
	/// </summary>
	public class SteepestDescentOptimiser : CostOptimiser {
		private double[] direction;
		private LineSearch lineSearch;

		public SteepestDescentOptimiser(ICostFunction costFunction, double[] steps) : base(costFunction, steps) {
			direction = new double[parameterCount];
			lineSearch = new LineSearch(this);
		}

		private bool computeDirection(double[] x, double[] gradient) {
			double sum = 0.0;
			for (int i = 0; i < parameterCount; i++) {
				double d = -gradient[i];
				double step = getStep(x, i);
				direction[i] = d;
				// Lengths are measured in step units: gradient (3, 4) with steps of 1 gives sum
				// 25, factor 0.2 and direction (-0.6, -0.8).
				double scaled = d / step;
				sum += scaled * scaled;
			}
			// A zero gradient gives no direction, so iterate returns false with x unchanged.
			if (sum == 0.0) {
				return false;
			}
			double factor = 1.0 / Math.Sqrt(sum);
			for (int i = 0; i < parameterCount; i++) {
				direction[i] *= factor;
			}
			return true;
		}

		protected override bool iterate(double[] x) {
			double[] gradient = computeGradient(x);
			if (!computeDirection(x, gradient)) {
				return false;
			}
			lineSearch.SetOrigin(x);
			double distance = lineSearch.FindStep(direction);
			if (distance == 0.0) {
				return false;
			}
			for (int i = 0; i < parameterCount; i++) {
				x[i] += direction[i] * distance;
			}
			return true;
		}

		private sealed class LineSearch {
			private SteepestDescentOptimiser owner;
			internal double[] trial;
			internal double[] origin;

			internal LineSearch(SteepestDescentOptimiser owner) {
				this.owner = owner;
				trial = new double[owner.parameterCount];
				origin = new double[owner.parameterCount];
			}

			private double evaluate(double[] direction, double distance) {
				for (int i = 0; i < owner.parameterCount; i++) {
					trial[i] = origin[i] + distance * direction[i];
				}
				return owner.costFunction.Evaluate(trial);
			}

			internal double FindStep(double[] direction) {
				double bestDistance = 0.0;
				double bestCost = evaluate(direction, 0.0);
				double distance = 1.0;
				while (true) {
					double cost = evaluate(direction, distance);
					// The first distance that fails to lower the cost ends the search; if 1
					// already fails, 0 is returned and iterate reports no progress.
					if (cost >= bestCost) {
						return bestDistance;
					}
					bestDistance = distance;
					bestCost = cost;
					distance *= 2.0;
				}
			}

			internal void SetOrigin(double[] x) {
				for (int i = 0; i < owner.parameterCount; i++) {
					origin[i] = x[i];
				}
			}
		}
	}
}
