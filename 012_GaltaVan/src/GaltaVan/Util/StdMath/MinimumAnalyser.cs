/*
 * Evaluates a fitted parameter set of a least-squares problem. SummedFunction turns the residual
 * vector into its sum of squares, and the covariance calculator works on that sum with the given
 * step lengths. AnalyseMinimum combines the covariance matrix, the sum and the degrees of freedom
 * into an Analysis with one standard error per parameter.
 */
using System;

namespace GaltaVan.Util.StdMath
{
	public class MinimumAnalyser
	{
		private SummedFunction summedFunction;
		private CovarianceCalculator covarianceCalculator;
		private MultiParameterFunction function;
		int nParameters;

		private class SummedFunction : MinimizedFunction
		{
			MultiParameterFunction function;

			internal SummedFunction( MultiParameterFunction function )
			{
				this.function = function;
			}
		
			/// <summary>
			/// Sums the squared residuals over only the first Count entries of Array: residuals 1,
			/// -2 and 3 give 14.
			/// </summary>
			public double evaluate(double[] parameters)
			{
				ErrorVector errVec = function.evaluate(parameters);

				double[] errors = errVec.Array;
				int nElements = errVec.Count;
				double res = 0;
				for( int i = 0; i < nElements; i++ )
				{
					double err = errors[i];
					res += err*err;
				}

				return res;
			}
			
		}

		public MinimumAnalyser( MultiParameterFunction function, double[] stepLengths )
		{
			this.function = function;
			this.nParameters = stepLengths.Length;
			summedFunction = new SummedFunction(function);
			covarianceCalculator = new CovarianceCalculator( summedFunction, stepLengths );
		}

		/// <summary>
		/// Analyses how well the parameters mimize the sum of square deviations.
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public Analysis AnalyseMinimum(double[] parameters)
		{
			double[][] covMat = covarianceCalculator.calculateCovarianceMatrix(parameters);
			
			ErrorVector residuals = function.evaluate(parameters);
			// Degrees of freedom are the residual count minus the parameter count; for example, 10
			// residuals and 3 parameters give 7.
			int nDF = residuals.Count - parameters.Length;

			double sqErrSum = summedFunction.evaluate(parameters);
			Analysis analysis = new Analysis( covMat, sqErrSum, nDF );

			return analysis;
		}
	
		public class Analysis
		{
			private double[][] covMat;
			private double sqErrSum;
			private int nDF;
			private DoubleExArray errorsArray;

			internal Analysis(double[][] covMat, double sqErrSum, int nDF)
			{
				this.covMat = covMat;
				this.sqErrSum = sqErrSum;
				this.nDF = nDF;

				DoubleEx[] errors = new DoubleEx[covMat.Length];
				for(int i = 0; i < errors.Length; i++)
				{
					// The standard error is sqrt(covariance diagonal * sqErrSum / nDF); for
					// example, 0.5 * 14 / 7 = 1 gives 1. Negative, NaN or infinite squares, such
					// as those from an nDF of zero, become DoubleEx.Undefined.
					double squareError = covMat[i][i] * sqErrSum / nDF;
					if( squareError < 0 || Double.IsNaN( squareError) || Double.IsInfinity(squareError))
					{
						errors[i] = DoubleEx.Undefined;
					}
					else
						errors[i] = (DoubleEx)Math.Sqrt(squareError);
				}

				errorsArray = new DoubleExArray( errors );
			}

			public double[][] CovarianceMatrix
			{
				get{return covMat;}
			}

			public int NDF
			{
				get{return nDF;}
			}

			public double SquareErrSum
			{
				get{return sqErrSum;}
			}

			public DoubleExArray Errors
			{
				get{return errorsArray;}
			}
		}

		public class DoubleExArray
		{
			DoubleEx[] values;

			internal DoubleExArray( DoubleEx[] values )
			{
				this.values = values;
			}

			public DoubleEx this[int index]
			{
				get {return values[index];}
			}
		}
	}
}
