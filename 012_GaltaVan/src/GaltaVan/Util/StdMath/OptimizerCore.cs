/*
 * Base for numeric minimizers of a MinimizedFunction. A subclass supplies iterate, and optimize
 * calls it repeatedly on a copy of the guess until it returns false. The class provides
 * finite-difference first derivatives and a symmetric matrix of second derivatives. These use
 * per-parameter step lengths and are kept in reusable buffers that each call overwrites. After
 * iterating, the function is evaluated once more at the final parameters.
 */
using System.Threading;
using GaltaVan.Util.StdMath.MinPack;
using GaltaVan.Diagnostics;

namespace GaltaVan.Util.StdMath {
	/// <summary>
	/// Summary description for OptimizerCore.
	/// </summary>
	public abstract class OptimizerCore {
		internal MinimizedFunction function;
		internal double[] stepLengths;

		internal int nParameters;
		double[] tmpCoreParameters;
		double[][] secondDerivatives;
		double[] firstDerivatives;
		double[] tmpDiffParameters;
		double[] tmpDiff2Parameters;

		internal double relativeStepLengthGuideline = 1e-9;

		protected abstract bool iterate(double[] parameters);

		internal OptimizerCore(MinimizedFunction function, double[] stepLengths) {
			this.function = function;
			this.stepLengths = stepLengths;
			nParameters = stepLengths.Length;
			tmpCoreParameters = new double[nParameters];
			firstDerivatives = new double[nParameters];
			secondDerivatives = MatrixUtilities.createPrimitiveMatrix(nParameters, nParameters);
			tmpDiffParameters = new double[nParameters];
			tmpDiff2Parameters = new double[nParameters];
		}

		/// <summary>
		/// Uses the explicit step if it is non-zero, else 1e-9 times the parameter, else 1e-6; e.g.
		/// a parameter of 2000 with step 0 gives 2e-6.
		/// </summary>
		protected double getStepLength(double[] parameters, int index) {
			double stepLength = stepLengths[index];
			if (stepLength != 0) return stepLength;
			stepLength = parameters[index] * relativeStepLengthGuideline;
			if (stepLength != 0) return stepLength;
			return 1e-6;
		}

		/// <summary>
		/// Central difference (f(x+h) - f(x-h)) / 2h, taken on a copy in tmpCoreParameters, at a
		/// cost of two function evaluations.
		/// </summary>
		protected double evaluateDerivative(double[] parameters, int index) {
			for (int i=0; i<nParameters; i++) {
				tmpCoreParameters[i] = parameters[i];
			}
			double stepLength = getStepLength(parameters, index);
			tmpCoreParameters[index] = parameters[index] + stepLength;
			double fHigh = function.evaluate(tmpCoreParameters);
			tmpCoreParameters[index] = parameters[index] - stepLength;
			double fLow = function.evaluate(tmpCoreParameters);
			return (fHigh - fLow) / (2 * stepLength);
		}

		/// <summary>
		/// Differentiates the first derivative along index1, so each entry costs four evaluations.
		/// It needs its own buffer because evaluateDerivative overwrites tmpCoreParameters.
		/// </summary>
		protected double evaluateSecondDerivative(double[] parameters, int index1, int index2) {
			for (int i=0; i<nParameters; i++) {
				tmpDiff2Parameters[i] = parameters[i];
			}
			double stepLength = getStepLength(parameters, index1);
			tmpDiff2Parameters[index1] = parameters[index1] + stepLength;
			double fHigh = evaluateDerivative(tmpDiff2Parameters, index2);
			tmpDiff2Parameters[index1] = parameters[index1] - stepLength;
			double fLow = evaluateDerivative(tmpDiff2Parameters, index2);
			return (fHigh - fLow) / (2 * stepLength);
		}

		// This method evaluates the matrix containing the 2nd derivatives for each
		// of the parameters.
		//
		// As we expect that the hessian should be symetric, we only compute the 
		// (triangular) lower half of the matrix, and reuse the value for the 
		// symetric elements.
		internal protected double[][] evaluateSecondOrderDerivatives(double[] parameters) {
			// Fills n(n+1)/2 distinct entries, e.g. 6 for three parameters, which costs 24
			// function evaluations.
			for (int i=0; i<nParameters; i++) {
				for (int j=0; j<=i; j++) {
					double val = evaluateSecondDerivative(parameters, i, j);
					secondDerivatives[i][j] = val;
					secondDerivatives[j][i] = val; // diagonal is computed twice, doesn't matter
				}
			}
			return secondDerivatives;
		}

		internal protected double[] evaluateFirstOrderDerivatives(double[] parameters) {
			for (int i=0; i<nParameters; i++) {
				firstDerivatives[i] = evaluateDerivative(parameters, i);
			}
			return firstDerivatives;
		}

		public double[] optimize(double[] guess) {
			// Cloning leaves the caller's guess array untouched.
			double[] parameters = (double[])guess.Clone();
			try {
				while (iterate(parameters));
			} catch (ThreadInterruptedException e) {
				Unexpected.exception(e);
			}
			// A ThreadInterruptedException from this final evaluation is ignored.
			try {
				function.evaluate(parameters);
			} catch (ThreadInterruptedException) {
				// Do nothing this should be allqright
			}
			return parameters;
		}
	}
}
