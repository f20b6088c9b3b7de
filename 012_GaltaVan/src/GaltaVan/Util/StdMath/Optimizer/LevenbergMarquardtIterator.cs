/*
 * Adapts a NonLinearEquationSet to MINPACK's lmdif least-squares routine as one step of a
 * parameter iteration. Each iterate call sizes the work buffers, points the nested evaluator at
 * the caller's parameter setters and runs lmdif from the given vector. It accepts the result only
 * if the sum of squared residuals dropped. Evaluating any point pushes its values into the
 * setters, so the last evaluation decides which values the model holds afterwards.
 */
using GaltaVan.Util.StdMath.MinPack;

namespace GaltaVan.Util.StdMath.Optimizer {
	/// <summary>
	/// An iterator class which utilises a Levenberg Marquardt Optimization algorithm.
	/// </summary>
	public class LevenbergMarquardtIterator : ParameterIterator {
		private int nEquations;
		private int nAllocatedParameters;

		double ftol = 1e-11;
		double xtol = 1e-11;
		double gtol = 1e-11;
		int maxfev;
		double epsfcn = 1e-12;
		double factor = 1.0;

		private FunctionEvaluator fcnFunction;
		private double[] initialVector = new double[0], x = new double[0], diag = new double[0];
		private double[] fjac = new double[0], qtf = new double[0], wa1 = new double[0];
		private double[] wa2 = new double[0], wa3 = new double[0];
		private double[] fvec;
		private double[] wa4;
		private int[] ipvt = new int[0];
		private int[] nfev = new int[1], iflag = new int[1], info = new int[1];

		public LevenbergMarquardtIterator(NonLinearEquationSet equationSet) {
			this.nEquations = equationSet.getNumEquations();

			// Residual buffers depend only on the equation count, so they are sized once here.
			this.fvec = new double[nEquations];
			this.wa4 = new double[nEquations];

			this.fcnFunction = new FunctionEvaluator(this, equationSet);
		}

		private void updateNumParameters(int nParameters) {
			// Recomputed on every call: 3 parameters allow 200 * 4 = 800 function evaluations.
			maxfev = 200 * (nParameters + 1);

			// Buffers only grow, so a later call with fewer parameters reuses the larger arrays;
			// fjac holds nParameters * nEquations entries.
			if (nParameters > this.nAllocatedParameters) {
				this.nAllocatedParameters = nParameters;
				initialVector = new double[nParameters];
				x = new double[nParameters];
				diag = new double[nParameters];
				fjac = new double[nParameters * nEquations];
				qtf = new double[nParameters];
				wa1 = new double[nParameters];
				wa2 = new double[nParameters];
				wa3 = new double[nParameters];
				ipvt = new int[nParameters];
			}
		}

		public ParameterIteratorResponse iterate(ParameterSetter[] setters, double[] vector, int nParameters) {
			updateNumParameters(nParameters);
			fcnFunction.updateParameters(setters, nParameters);
			
			int vectorLength = nParameters;
			int functionLength = nEquations;
			for (int i=0; i<vectorLength; i++) {
				initialVector[i] = x[i] = vector[i];
			}

			// evaluate the starting point, to compare the optimized result against it.
			double initial = fcnFunction.evaluate(x); 
			int ldfjac = functionLength;
			int mode = 1;
			int nprint = 1;
			info[0] = 0;

			lmdif.Lmdif(functionLength, vectorLength, x, fvec, ftol, xtol, gtol, maxfev, epsfcn, diag, mode, factor, nprint, info, nfev, fjac, ldfjac, ipvt, qtf, wa1, wa2, wa3, wa4, fcnFunction);
			double answer = fcnFunction.evaluate(x);

			// A result that is not strictly better, such as an equal residual sum, counts as
			// failure. Re-evaluating the start point writes its values back through the setters,
			// and the caller's vector is left unchanged.
			if(answer >= initial) {
				// optimization failed! reset parameters
				fcnFunction.evaluate(initialVector);
				return ParameterIteratorResponse.RESULT_FAILED;
			}

			for (int i=0; i<nParameters; i++) {
				vector[i] = x[i];
			}

			// In lmdif, info 5 means the maxfev evaluation limit was reached; that case returns
			// SUCCEEDED, and every other outcome returns DONE.
			if(info[0] == 5){
				return ParameterIteratorResponse.RESULT_SUCCEEDED;
			}
			return ParameterIteratorResponse.RESULT_DONE;
		}

		// This object wraps the function object passed in in the constructor
		// and wraps it in a fcn object that can be passed to the optimizer
		private class FunctionEvaluator : fcn {
			LevenbergMarquardtIterator owner;
			NonLinearEquationSet equationSet;
			int nParameters;
			ParameterSetter[] parameters;

			internal FunctionEvaluator(
				LevenbergMarquardtIterator owner, 
				NonLinearEquationSet equationSet
				) {
				this.owner = owner;
				this.equationSet = equationSet;
			}

			internal void updateParameters(ParameterSetter[] parameters, int nParameters) {
				this.nParameters = nParameters;
				this.parameters = parameters;
			}

			/// <summary>
			/// m, n and iflag are ignored, and 0 is always returned; the residuals land in the fvec
			/// array passed in.
			/// </summary>
			public int fcn(int m, int n, double[] x, double[] fvec, int[] iflag) {
				for (int i = 0; i < nParameters; i++) {
					parameters[i].Set(x[i]);
				}
				equationSet.evaluate(fvec);
				return 0;
			}

			/// <summary>
			/// Uses the owner's fvec as scratch, which overwrites any residuals lmdif left there,
			/// and returns the sum of their squares.
			/// </summary>
			internal double evaluate(double[] x) {
				fcn(owner.nEquations, nParameters, x, owner.fvec, owner.iflag);
				double revolution = 0;

				for (int i = 0; i < owner.nEquations; i++) {
					double fvec = owner.fvec[i];
					revolution += fvec * fvec;
				}

				return revolution;
			}
		}
	}
}
