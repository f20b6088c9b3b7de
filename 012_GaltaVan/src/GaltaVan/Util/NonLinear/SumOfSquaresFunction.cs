/*
 * Turns residuals filled in by a subclass into a cost, their sum of squares, so a residual model
 * can be used wherever an ICostFunction is expected.
 */
namespace GaltaVan.Util.NonLinear {
	/// <summary>
	/// Cost function defined as the sum of squared residuals.
	/// </summary>
	public abstract class SumOfSquaresFunction : ICostFunction {
		private int residualCount;
		/// <summary>
		/// Allocated once with residualCount entries and reused, so after Evaluate it holds the
		/// residuals of the last x evaluated.
		/// </summary>
		protected double[] residuals;

		public abstract void ComputeResiduals(double[] x, double[] residuals);

		public SumOfSquaresFunction(int residualCount) {
			this.residualCount = residualCount;
			residuals = new double[residualCount];
		}

		public int GetResidualCount() {
			return residualCount;
		}

		public double Evaluate(double[] x) {
			ComputeResiduals(x, residuals);
			double sum = 0.0;
			int i = residuals.Length;
			while ((i = i - 1) >= 0) {
				double r = residuals[i];
				sum += r * r;
			}
			return sum;
		}
	}
}
