using System;
using GaltaVan.Util.StdMath.Optimizer;

namespace GaltaVan.Util.NonLinear {
	/// <summary>
	/// Performs a nonlinear downhill minimization of the sum of squared residuals of a function
	/// using an Iteratively Reweighted Least Square (IRLS) algorithm. The Jacobian is estimated
	/// by central differences and each step is damped until the cost no longer rises.
	/// </summary>
	public class IRLSOptimiser {
		private int maxIter;										/* Maximum iterations			*/
		private IResidualFunction function;						/* Function to be minimised		*/
		private double[] lastStep;								/* Last solved correction		*/
		private double[] current;								/* Current parameter vector		*/
		private int steps;											/* Steps taken					*/
		private bool bDone;											/* =True if optimisation is done*/
		private double lamda = 1;
		private ResidualVector costVec = new ResidualVector();
		private ResidualVector lowerCostVec = new ResidualVector();
		private ResidualVector upperCostVec = new ResidualVector();
		private ResidualVector[] jacobColumns = new ResidualVector[0];

		/// <summary>
		/// Creates a new IRLSOptimiser object.
		/// </summary>
		public IRLSOptimiser(int nind) {
			// The argument caps the number of outer iterations in Optimise; it is not a parameter
			// count.
			this.maxIter = nind;
		}
	
		public void setLamda(double l) {
			lamda = l;
		}

		public double lamda0 {
			get {
				return lamda;
			}
			set {
				lamda = value;
			}
		}

		public int MaxIterations {
			get {
				return maxIter;
			}
			set {
				maxIter=value;
			}
		}

		private void computeCostVector(double[] pVec, ResidualVector costVec) {
			double[] residuals = function.ComputeResiduals(pVec);
			if (residuals == null)
				throw new EvaluationFailedException();
			costVec.CopyFrom(residuals);
		}

		/// <summary>
		/// Central difference: column[i] = (r_i(p+e) - r_i(p-e)) / (2e). With e = 0.01 and
		/// residuals 3.02 and 2.98, the entry is 2.
		/// </summary>
		private void computeJacobianColumn(double[] pVec, int index, double epsilon, ResidualVector column) {
			double oldValue = pVec[index];
			try {
				pVec[index] = oldValue - epsilon;
				computeCostVector(pVec, lowerCostVec);
				pVec[index] = oldValue + epsilon;
				computeCostVector(pVec, upperCostVec);
			}
			finally {
				// Restores the parameter even when an evaluation fails, so the caller's vector is
				// left unchanged.
				pVec[index] = oldValue;
			}
			double[] lower = lowerCostVec.GetData();
			double[] upper = upperCostVec.GetData();
			int n = lower.Length;
			// The column keeps its buffer between calls, so jacob[j] aliases storage that is
			// overwritten on the next iteration.
			column.EnsureSize(n);
			double[] data = column.GetData();
			double factor = 1.0 / (2.0 * epsilon);
			for (int i=0; i<n; i++) {
				data[i] = (upper[i] - lower[i]) * factor;
			}
		}

		private double computeCost(ResidualVector costVec) {
			double[] data = costVec.GetData();
			double cost = 0;
			double tmp;

			for (int i=0; i<data.Length;i++) {
				tmp = data[i];
				cost += tmp*tmp;
			}

			return cost;
		}
		
		/// <summary>
		/// Start the optimiser, which minimises the sum of squared residuals of f by varying p.
		/// The epsilons give the difference used for each parameter when estimating the Jacobian.
		/// Returns the best parameter vector found.
		/// </summary>
		public double[] Optimise(IResidualFunction f, double[] p, double[] epsilons) {
			// Works on copies, so the caller's array is never modified.
			double[] pNew = (double[]) p.Clone();
			current = (double[]) p.Clone();
			function = f;
			int iDim = p.Length;
			LeastSquareFitter solver = new LeastSquareFitter(iDim);
			int i, j;

			// Column buffers are reused across calls while the parameter count stays the same.
			if (jacobColumns.Length != iDim) {
				jacobColumns = new ResidualVector[iDim];
				for (i = 0; i < iDim; i++) {
					jacobColumns[i] = new ResidualVector();
				}
			}
			double[][] jacob = new double[iDim][];
			double[] row = new double[iDim];
			steps = 0;
			bDone = false;

			try {
				computeCostVector(current, costVec);
			}
			catch (EvaluationFailedException) {
				// If the starting point cannot be evaluated, the input array itself is returned.
				return p;
			}
			double cost = computeCost(costVec);
			double[] residuals = costVec.GetData();

			for (int liIterations = 0; liIterations < maxIter; liIterations++) {
				try {
					for (j = 0; j < iDim; j++) {
						computeJacobianColumn(current, j, epsilons[j], jacobColumns[j]);
						jacob[j] = jacobColumns[j].GetData();
					}
				}
				catch (EvaluationFailedException) {
					// Refreshes costVec at the last accepted point before returning it.
					computeCostVector(current, costVec);
					return current;
				}

				int nResiduals = residuals.Length;
				solver.beginFit();
				for (i = 0; i < nResiduals; i++) {
					for (j = 0; j < iDim; j++)
						row[j] = jacob[j][i];
					// Each residual adds one linearised equation J·d = -r, so the solver gives the
					// Gauss-Newton correction.
					solver.addLine(row, -residuals[i]);
				}
				double[] correct = solver.solve();
				lastStep = correct;
				if (correct == null)
					return current;

				// Damping starts at lamda and is divided by 10 after each failed try, for at most
				// 32 tries. Starting from 1, the smallest factor is 1e-31.
				double l = lamda;
				bool b = false;
				for (int tries = 0; tries < 32 && !b; tries++) {
					try {
						for (j = 0; j < iDim; j++) 
							pNew[j] = current[j] + l * correct[j];
						computeCostVector(pNew, costVec);
						// residuals is replaced even on a rejected try. A later accepted try
						// overwrites it again, and if none is accepted the method returns.
						residuals = costVec.GetData();
						double c = computeCost(costVec);
						// A cost that does not rise is accepted, so an unchanged point is taken and
						// ends the run as converged. A failed evaluation counts as a rejected try.
						if (c <= cost) {
							b = true;
							cost = c;
						}
					}
					catch (EvaluationFailedException) {
					}
					if (!b)
						l *= 0.1;
				}

				if (!b) {
					computeCostVector(current, costVec);
					return current;
				}
				if (residuals == null)
					return null;

				bool unchanged = true;
				for (j = 0; j < iDim; j++) {
					if (current[j] != pNew[j]) {
						unchanged = false;
						break;
					}
				}
				// Convergence means the damped step left every parameter bit-for-bit unchanged.
				if (unchanged) {
					bDone = true;
					break;
				}

				for (j = 0; j < iDim; j++) {
					current[j] = pNew[j];
				}
				steps++;
			}

			// On reaching maxIter, pNew equals current, because the last accepted step was copied
			// into it.
			computeCostVector(pNew, costVec);
			return pNew;
		}

		public bool Converged {
			get {
				return bDone;
			}
		}

		public int Iterations {
			get {
				return steps;
			}
		}

		public OptimisationResult Solve(IResidualFunction f, double[] p, double[] epsilons) {
			double[] result = Optimise(f, p, epsilons);
			return new OptimisationResult(steps, bDone, result);
		}

		private sealed class ResidualVector {
			private double[] data;

			public void EnsureSize(int n) {
				if (data == null || data.Length != n) {
					data = new double[n];
				}
			}

			public void CopyFrom(double[] values) {
				EnsureSize(values.Length);
				Array.Copy(values, 0, data, 0, values.Length);
			}

			public double[] GetData() {
				return data;
			}
		}

		private sealed class EvaluationFailedException : Exception {
		}

		public struct OptimisationResult {
			private int iterations;
			private bool converged;
			private double[] parameters;

			internal OptimisationResult(int iterations, bool converged, double[] parameters) {
				this.iterations = iterations;
				this.converged = converged;
				this.parameters = parameters;
			}

			public int Iterations {
				get {
					return iterations;
				}
			}

			public bool Converged {
				get {
					return converged;
				}
			}

			public double[] Parameters {
				get {
					return parameters;
				}
			}
		}
	}
}
