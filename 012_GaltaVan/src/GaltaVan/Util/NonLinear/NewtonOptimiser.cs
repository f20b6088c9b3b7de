/*
 * Minimises a cost with one damped Newton step per iterate call: it solves the Hessian system
 * against the gradient, moves half of that solution downhill, and keeps the move only if the cost
 * drops.
 */
namespace GaltaVan.Util.NonLinear {
	/// <summary>
	/// Optimiser taking half Newton steps, accepted only when they lower the cost.
	/// </summary>
	public class NewtonOptimiser : CostOptimiser {
		private double[] trial;
		private double[] newtonStep;
		private double damping = 0.5;

		public NewtonOptimiser(ICostFunction costFunction, double[] steps) : base(costFunction, steps) {
			trial = new double[parameterCount];
			newtonStep = new double[parameterCount];
		}

		protected override bool iterate(double[] x) {
			double cost = costFunction.Evaluate(x);
			double[][] hessian = computeHessian(x);
			double[] gradient = computeGradient(x);
			if (!LinearSolver.GetInstance().Solve(hessian, gradient, newtonStep)) {
				return false;
			}
			for (int i = 0; i < parameterCount; i++) {
				trial[i] = x[i] - newtonStep[i] * damping;
			}
			double trialCost = costFunction.Evaluate(trial);
			// A cost that does not drop, an equal one included, returns false and leaves x as it
			// was.
			if (trialCost >= cost) {
				return false;
			}
			for (int i = 0; i < parameterCount; i++) {
				x[i] = trial[i];
			}
			return true;
		}
	}
}
