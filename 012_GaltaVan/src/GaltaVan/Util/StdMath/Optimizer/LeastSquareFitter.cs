using GaltaVan.Util.NonLinear;

namespace GaltaVan.Util.StdMath.Optimizer {
	/// <summary>
	/// Fits n unknowns to an overdetermined set of linear equations in the least squares sense. The
	/// equations are added one line at a time and summed into the normal equations.
	/// </summary>
	public class LeastSquareFitter {
		private readonly int n;
		private readonly double[][] normal;
		private readonly double[] rightSide;

		public LeastSquareFitter(int n) {
			this.n = n;
			normal = new double[n][];
			for (int i = 0; i < n; i++)
				normal[i] = new double[n];
			rightSide = new double[n];
		}

		/// <summary>
		/// Forgets the lines of the previous fit.
		/// </summary>
		public void beginFit() {
			for (int i = 0; i < n; i++) {
				for (int j = 0; j < n; j++)
					normal[i][j] = 0.0;
				rightSide[i] = 0.0;
			}
		}

		/// <summary>
		/// Adds the equation line[0]*x0 + ... + line[n-1]*x(n-1) = value.
		/// </summary>
		public void addLine(double[] line, double value) {
			for (int i = 0; i < n; i++) {
				for (int j = 0; j < n; j++)
					normal[i][j] += line[i] * line[j];
				rightSide[i] += line[i] * value;
			}
		}

		/// <summary>
		/// The unknowns that minimise the sum of squared residuals; NaN when they are not determined.
		/// </summary>
		public double[] solve() {
			double[] result = new double[n];
			if (!LinearSolver.GetInstance().Solve(normal, rightSide, result)) {
				for (int i = 0; i < n; i++)
					result[i] = double.NaN;
			}
			return result;
		}
	}
}
