/*
 * Solves a nonlinear equation set for a group of parameters with MultiNewtonRaphsonSolver. The
 * Function class writes each trial vector through the ParameterSetter array and evaluates the
 * equations into the shared tmpEvalVec as the error. iterate builds the starting guess and
 * per-parameter steps, runs the solver, and copies the solution into the caller's vector only when
 * one is found and it differs from the guess. The guess, step and evaluation arrays are fields
 * reused across calls.
 */
using System;

namespace GaltaVan.Util.StdMath.Optimizer
{
	/// <summary>
	/// Summary description for NewtonRaphsonIterator.
	/// </summary>
	public class NewtonRaphsonIterator : ParameterIterator
	{
		private NonLinearEquationSet equationSet;
		private double[] tmpEvalVec;
		private double stepFactor = 1E-6;
        private double[] guessVec = new double[0];
        private double[] stepVec = new double[0];
		private MultiNewtonRaphsonSolver solver = new MultiNewtonRaphsonSolver(1);
		public NewtonRaphsonIterator(NonLinearEquationSet equationSet)
		{
			this.equationSet = equationSet;
			tmpEvalVec = new double[equationSet.getNumEquations()];
		}

        /// <summary>
        /// Reallocates only when the parameter count changes and copies just the first nParameters
        /// values.
        /// </summary>
        private double[] GetGuessVec(double[] vector, int nParameters)
        {
            if (guessVec.Length != nParameters)
            {
                guessVec = new double[nParameters];
            }
            Array.Copy(vector, 0, guessVec, 0, nParameters);
            return guessVec;
        }

        private double[] GetStepVec(double[] vector, int nParameters)
        {
            if (stepVec.Length != nParameters)
            {
                stepVec = new double[nParameters];
            }
            for (int i = 0; i < nParameters; i++)
            {
                double vi = vector[i];
                // The step is relative to the value, so 2.0 gives 2E-6; a zero value would give a
                // zero step, so it becomes 1E-10 instead.
                double step = vi * this.stepFactor;
                if (step == 0)
                {
                    step = 1E-10;
                }
                this.stepVec[i] = step;
            }
            return stepVec;
        }

        /// <summary>
        /// Compares over op1's length only.
        /// </summary>
        private static bool DoubleArrayEquals(double[] op1, double[] op2)
        {
            for (int i = 0; i < op1.Length; i++)
            {
                if (op1[i] != op2[i])
                {
                    return false;
                }
            }
            return true;
        }

		#region ParameterIterator Members

        public ParameterIteratorResponse iterate(ParameterSetter[] setters, double[] vector, int nParameters)
		{
			// With no parameters the equations are still evaluated once into tmpEvalVec before
			// failure is reported.
			if (nParameters == 0)
			{
				equationSet.evaluate(this.tmpEvalVec);
				return ParameterIteratorResponse.RESULT_FAILED;
			}
			Function f = new Function(this, setters, nParameters);
			double[] guessVec = GetGuessVec(vector, nParameters);
			double[] stepVec = GetStepVec(vector, nParameters);

			double[] result = this.solver.solve(f, guessVec, stepVec);
            if (result == null)
			{
				return ParameterIteratorResponse.RESULT_FAILED;
			}
            // A result identical to the guess counts as failure, leaving the caller's vector
            // unchanged.
            if (DoubleArrayEquals(result, guessVec))
            {
                return ParameterIteratorResponse.RESULT_FAILED;
            }
			Array.Copy(result, 0, vector, 0, nParameters);
			return ParameterIteratorResponse.RESULT_SUCCEEDED;
		}
		#endregion

		private class Function : MultiParameterFunction
		{
			NewtonRaphsonIterator owner;
			ParameterSetter[] setters;
			int nParameters;
            internal Function(NewtonRaphsonIterator owner, ParameterSetter[] setters, int nParameters)
            {
                this.owner = owner;
                this.setters = setters;
                this.nParameters = nParameters;
            }
			#region MultiParameterFunction Members

			/// <summary>
			/// Every evaluation overwrites tmpEvalVec and passes that same array to the new
			/// ErrorVector.
			/// </summary>
			public ErrorVector evaluate(Double[] parameters)
			{
				for (int i = 0; i < nParameters; i++)
				{
					setters[i].Set(parameters[i]);
				}
				owner.equationSet.evaluate(owner.tmpEvalVec);
                return new ErrorVector(owner.tmpEvalVec);
			}
			#endregion


		}
	}
}
