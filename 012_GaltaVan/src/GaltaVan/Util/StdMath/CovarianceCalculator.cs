using System;

namespace GaltaVan.Util.StdMath {

		/// <summary>
		/// Contains the necessary functions in order to provide calculation
		/// of a covariance matrix from a user-defined function.
		/// </summary>
		/// <remarks>
		/// This class should be used by the minimizer to determine the
		/// error matrix.
		/// </remarks>
		public class CovarianceCalculator {
			/// <remarks>
			/// This evaluator holds all necessary state fields in order to retrieve
			/// a covariance matrix.
			/// </remarks>
			class Evaluator : OptimizerCore {

				internal Evaluator(MinimizedFunction function, double[] stepLengths) : base(function, stepLengths) {
				}

				/// <remarks>
				/// Dummy empty function.
				/// </remarks>
				protected override bool iterate(double[] parameters) {
					// This never takes an optimisation step; the evaluator exists only to supply
					// second-order derivatives.
					return false;
				}
		
			}
			
		private Evaluator evaluator;
		internal double[][] covarianceMatrix;

		public CovarianceCalculator(MinimizedFunction function, double[] stepLengths) {
			evaluator = new Evaluator(function, stepLengths);
			int nParameters = evaluator.nParameters;
			// The matrix is allocated once, and every call overwrites and returns this same array,
			// so an earlier result changes after a later call.
			covarianceMatrix = MatrixUtilities.createPrimitiveMatrix(nParameters, nParameters);
		}
		
		/// <summary>
		/// Calculates the covariance matrix depending on a particular parameter set. The
		/// parameter set is the one that was given as an argument during construction.
		/// 
		/// @param parameters
		///	The parameters around which to create the second order derivative table.
		/// 
		///	Every parameter must be a finite double.
		/// 
		/// @return
		///	The covariance matrix at (fittedParameters, stepLengths)
		/// 
		/// @throws StepSizeTooSmallException
		///	If the step lengths are too small for the underlying machine accuracy.
		/// @throws ArithmeticException
		///	If division by zero occurred.
		/// @throws ConvergenceException
		///	If the covariance matrix is singular.
		/// </summary>
		public double[][] calculateCovarianceMatrix(double[] parameters) {
			double[][] hessianCovarianceMatrix = evaluator.evaluateSecondOrderDerivatives(parameters);
			MatrixUtilities.getThreadInstance().invert(hessianCovarianceMatrix, covarianceMatrix);
			
			// The loops use parameters.Length while the matrix has nParameters rows, so a longer
			// parameter array runs out of range.
			int nParameters = parameters.Length;
			//Cern: Covariance matrix is twice the inverse of HessianMatrix.
			for (int i = 0; i < nParameters; i++) {
				for (int j = 0; j < nParameters; j++) {
					// For example, an inverse-Hessian diagonal entry of 0.5 gives a variance of
					// 1.0.
					covarianceMatrix[i][j] *= 2.0;
				}
			}
			
			return covarianceMatrix;
		}
	}
}
