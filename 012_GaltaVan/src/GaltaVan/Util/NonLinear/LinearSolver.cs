using System;

namespace GaltaVan.Util.NonLinear {
	/// <summary>
	/// Solves square linear systems by Gaussian elimination with partial pivoting.
	/// </summary>
	public sealed class LinearSolver {
		private static readonly LinearSolver instance = new LinearSolver();

		private LinearSolver() {
		}

		public static LinearSolver GetInstance() {
			return instance;
		}

		/// <summary>
		/// Solves matrix * result = vector; the inputs are left unchanged. Returns false when the
		/// matrix is singular.
		/// </summary>
		public bool Solve(double[][] matrix, double[] vector, double[] result) {
			int n = vector.Length;
			double[][] a = new double[n][];
			for (int i = 0; i < n; i++) {
				a[i] = new double[n + 1];
				Array.Copy(matrix[i], a[i], n);
				a[i][n] = vector[i];
			}
			for (int col = 0; col < n; col++) {
				int pivot = col;
				for (int row = col + 1; row < n; row++) {
					if (Math.Abs(a[row][col]) > Math.Abs(a[pivot][col]))
						pivot = row;
				}
				if (a[pivot][col] == 0.0)
					return false;
				double[] tmp = a[col]; a[col] = a[pivot]; a[pivot] = tmp;
				for (int row = col + 1; row < n; row++) {
					double f = a[row][col] / a[col][col];
					for (int k = col; k <= n; k++)
						a[row][k] -= f * a[col][k];
				}
			}
			for (int row = n - 1; row >= 0; row--) {
				double sum = a[row][n];
				for (int k = row + 1; k < n; k++)
					sum -= a[row][k] * result[k];
				result[row] = sum / a[row][row];
			}
			return true;
		}
	}
}
