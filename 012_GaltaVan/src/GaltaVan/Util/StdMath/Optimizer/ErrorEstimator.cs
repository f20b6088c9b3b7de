/*
 * Estimates the uncertainty of fitted parameters in a least-squares fit by numerical
 * differentiation. estimateError writes the solution into the parameter setters and builds the
 * matrix of second derivatives of the sum of squared residuals using nested central differences.
 * It then inverts and doubles that matrix to get a covariance matrix and evaluates chi-square at
 * the solution. ErrorEstimate turns these into per-parameter errors. Every evaluation works by
 * side effect: a parameter is set through ParameterSetter.Set, then the shared equation set fills
 * tmpEvalArray.
 */
using System;

namespace GaltaVan.Util.StdMath.Optimizer
{
	public class ErrorEstimator
	{
		public class ErrorEstimate {
			private ErrorEstimator owner;
			private double[][] covarianceMatrix;
			private double chisq;
			private int NDF;
			private double[] estimatedErrors;

			internal ErrorEstimate(ErrorEstimator owner, double[][] covarianceMatrix, double chisq) {
				this.owner = owner;
				this.covarianceMatrix = covarianceMatrix;
				this.chisq = chisq;
				// Degrees of freedom, the number of equations minus the number of parameters; for
				// example 10 equations and 3 parameters give 7. Equal counts give 0, and the
				// errors below become non-finite.
				this.NDF = owner.nonLinearEquationSet.getNumEquations() - owner.nParameters;
				
				this.estimatedErrors = new double[owner.nParameters];
				for(int i = 0; i < owner.nParameters; i++) {
					// For example, a covariance diagonal of 0.02, chisq 3.5 and NDF 7 give
					// sqrt(0.02 * 0.5) = 0.1.
					estimatedErrors[i] = Math.Sqrt(covarianceMatrix[i][i] * chisq / NDF);
				}
			}

			private int getIndexParameter(ParameterSetter parameter) {
				for(int i = 0; i < owner.nParameters; i++) {
					// Matches by reference, so only the setter instances passed to the constructor
					// are found; any other setter throws ArgumentException.
					if(owner.parameters[i] == parameter) {
						return i;
					}
				}
				throw new ArgumentException("Unknown parameter");
			}

			public double getCHISQ() {
				return chisq;
			}

			public double getEstimatedError(int indexParameter) {
				return estimatedErrors[indexParameter];
			}

			public double getEstimatedError(ParameterSetter parameter) {
				return getEstimatedError(getIndexParameter(parameter));
			}

			public double getCovariance(int indexParameter1, int indexParameter2) {
				return covarianceMatrix[indexParameter1][indexParameter2];
			}

			public double getCovariance(ParameterSetter parameter1, ParameterSetter parameter2) {
				return getCovariance(getIndexParameter(parameter1), getIndexParameter(parameter2));
			}

			public int getNDF() {
				return NDF;
			}
		}

		private ParameterSetter[] parameters;
		private int nParameters;
		private NonLinearEquationSet nonLinearEquationSet;
		/// <summary>
		/// Scratch buffer sized to the equation count and reused by every error evaluation.
		/// </summary>
		private double[] tmpEvalArray;
		private double[][] secDiffMatrix;

		public ErrorEstimator(NonLinearEquationSet nonLinearEquationSet, ParameterSetter[] parameters)
		{
			this.parameters = parameters;
			this.nParameters = parameters.Length;
			this.nonLinearEquationSet = nonLinearEquationSet;
			
			this.tmpEvalArray = new double[nonLinearEquationSet.getNumEquations()];
		
			this.secDiffMatrix = MatrixUtilities.createPrimitiveMatrix(nParameters, nParameters);
		}

		public ErrorEstimator(LinearOptimizer linearOptimizer, ParameterSetter[] parameters) : this(linearOptimizer.getNonLinearEquationSet(), parameters) {
		}

		/// <summary>
		/// Returns the sum of squared residuals for whatever values the parameters currently hold.
		/// </summary>
		private double evaluateError() {
			nonLinearEquationSet.evaluate(tmpEvalArray);

			double result = 0;
			for(int i = 0; i < tmpEvalArray.Length; i++) {
				double value = this.tmpEvalArray[i];
				result += value*value;
			}
			return result;
		}

		private double getStep(int indexParameter, double[] stateVector) {
			double parameterValue = stateVector[indexParameter];
			// The step is 0.1% of the value, for example 0.25 for a value of 250. A zero value
			// uses an absolute step of 0.001 so the later division by 2*step is not by zero. A
			// negative value gives a negative step, which the central-difference formula still
			// handles.
			if(parameterValue == 0) {
				return 0.001;
			}
			return parameterValue * 0.001;
		}

		private void setParameter(int indexParameter, double value, double[] stateVector) {
			this.parameters[indexParameter].Set(value);
			stateVector[indexParameter] = value;
		}

		private double calculateDerivative(int indexParameter, double[] stateVector) {
			double step = getStep(indexParameter, stateVector);
			double origValue = stateVector[indexParameter];
			// Central difference: evaluate at value+step and value-step, then restore the original
			// so later derivatives start from an unchanged state.
			this.setParameter(indexParameter, origValue + step, stateVector);
			double up = evaluateError();
			this.setParameter(indexParameter, origValue - step, stateVector);
			double down = evaluateError();
			this.setParameter(indexParameter, origValue, stateVector);

			return (up - down) / (2 * step);
		}

		/// <summary>
		/// Differentiates the first derivative again, shifting the second parameter. Each entry
		/// needs four error evaluations, so n parameters cost 4n^2 evaluations.
		/// </summary>
		private double calculateSecondDerivative(int indexParameter1, int indexParameter2, double[] stateVector) {
			double step = getStep(indexParameter2, stateVector);
			double origValue = stateVector[indexParameter2];
			this.setParameter(indexParameter2, origValue + step, stateVector);
			double up = this.calculateDerivative(indexParameter1, stateVector);
			this.setParameter(indexParameter2, origValue - step, stateVector);
			double down = this.calculateDerivative(indexParameter1, stateVector);
			this.setParameter(indexParameter2, origValue, stateVector);

			return (up - down) / (2 * step);
		}

		private double[][] calculateCovarianceMatrix(double[] solution) {
			double[][] resultMatrix = MatrixUtilities.createPrimitiveMatrix(nParameters, nParameters);

			for(int p1 = 0; p1 < nParameters; p1++) {
				for(int p2 = 0; p2 < nParameters; p2++) {
					resultMatrix[p1][p2] = calculateSecondDerivative(p1, p2, solution);
				}
			}

			double[][] covarianceMatrix = MatrixUtilities.createPrimitiveMatrix(nParameters, nParameters);
			// The matrix built above is the Hessian of the sum of squares, which is about twice
			// J^T J.
			MatrixUtilities.getThreadInstance().invert(resultMatrix, covarianceMatrix);
			for(int r = 0; r < nParameters; r++) {
				for(int c = 0; c < nParameters; c++) {
					// Because that Hessian is about 2 J^T J, the covariance (J^T J)^-1 equals
					// twice the inverted Hessian.
					covarianceMatrix[r][c] *= 2;
				}
			}
			return covarianceMatrix;
		}

		public ErrorEstimate estimateError(double[] solution) {
			int i;
			// The setters must hold the solution first, because each derivative shifts from the
			// values in solution and restores them afterwards.
			for(i = 0; i < nParameters; i ++) {
				parameters[i].Set(solution[i]);
			}
			
			double[][] covarianceMatrix = calculateCovarianceMatrix(solution);
			// Evaluated after the derivatives have restored every parameter, so chi-square is
			// taken at the solution itself.
			double chisq = evaluateError();
			return new ErrorEstimate(this, covarianceMatrix, chisq);
		}

	}
}
