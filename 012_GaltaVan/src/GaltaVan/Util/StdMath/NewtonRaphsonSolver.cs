/*
 * Finds a root of a one-variable function by Newton iteration, either as a fixed number of full
 * steps or as a damped variant that only accepts steps lowering |f|. Callers may pass f together
 * with its derivative, a function object, or a delegate. The delegate is adapted into a function
 * object, and a function object into an evaluator that estimates the derivative by a central
 * difference of width dh. The iteration count is fixed at construction and used by every call.
 */
using System;

namespace GaltaVan.Util.StdMath
{

	/// <summary>This is a singe-parameter equation solver </summary>
	public class NewtonRaphsonSolver
	{
		private int nIterations;

		public NewtonRaphsonSolver(int nIterations)
		{
			this.nIterations = nIterations;
		}

		/// <summary>
		/// Runs exactly nIterations full Newton steps with no convergence test; e.g. f(x)=x²−2 from
		/// guess 1 gives f=−1, f'=2, so the next guess is 1.5.
		/// </summary>
		public double solve(NewtonEvaluator evaluator, double guess)
		{
			for (int i = 0; i < nIterations; i++)
			{
				NewtonEvaluation ev = evaluator.evaluate(guess);
				guess -= ev.fn / ev.dFndX;
			}
			return guess;
		}

		public double SolveCarefully(NewtonEvaluator evaluator, double guess)
		{
			double bestValue = guess;
			double bestRes = System.Double.PositiveInfinity;
			NewtonEvaluation ev = null;
			for (int i = 0; i < nIterations; i++)
			{
				if (ev == null)
				{
					ev = evaluator.evaluate(bestValue);
					bestRes = System.Math.Abs(ev.fn);
				}
				double delta = -ev.fn / ev.dFndX;
				double factor = 1;
				bool didStep = false;
				// Tries the Newton step scaled by 1, 0.1, 0.01, … for up to 32 tries and keeps the
				// first point whose |f| beats the best so far; ev then holds that point's
				// evaluation for the next outer step.
				for (int j = 0; j < 32; j++)
				{
					double newVal2 = bestValue + factor * delta;
					ev = evaluator.evaluate(newVal2);
					double absEval2 = System.Math.Abs(ev.fn);
					if (absEval2 < bestRes)
					{
						didStep = true;
						bestRes = absEval2;
						bestValue = newVal2;
						break;
					}
					factor *= 1.0 / 10;
				}
				if (!didStep)
				{
					// The result is discarded; the call only leaves the evaluator last evaluated
					// at bestValue rather than at a rejected trial point. A zero derivative gives
					// an infinite or NaN delta whose comparisons fail, so it also ends here.
					evaluator.evaluate(bestValue);
					return bestValue;
				}
			}
			return bestValue;
		}

		public double solve(SingleParameterFunction evaluator, double guess, double dh)
		{
			WrappedEvaluator e = new WrappedEvaluator(evaluator, dh);
			return solve(e, guess);
		}
		public double SolveCarefully(SingleParameterFunction evaluator, double guess, double dh)
		{
			WrappedEvaluator e = new WrappedEvaluator(evaluator, dh);
			return SolveCarefully(e, guess);
		}

		public double solve(SingleParameterEvaluator evaluator, double guess, double dh)
		{
			WrappedSingleParameterEvaluator e = new WrappedSingleParameterEvaluator(evaluator);
			return solve(e, guess, dh);
		}
		public double SolveCarefully(SingleParameterEvaluator evaluator, double guess, double dh)
		{
			WrappedSingleParameterEvaluator e = new WrappedSingleParameterEvaluator(evaluator);
			return SolveCarefully(e, guess, dh);
		}

		private class WrappedSingleParameterEvaluator : SingleParameterFunction
		{
			readonly SingleParameterEvaluator m_evaluator;

			internal WrappedSingleParameterEvaluator(SingleParameterEvaluator evaluator)
			{
				m_evaluator = evaluator;
			}
			public double evaluate(double x)
			{
				return m_evaluator(x);
			}
		}

		public class WrappedEvaluator : NewtonEvaluator
		{
			private SingleParameterFunction evaluator;
			private double dh;
			private NewtonEvaluation tmpEvaluation = new NewtonEvaluation();
			public WrappedEvaluator(SingleParameterFunction evaluator,
									  double dh)
			{
				this.evaluator = evaluator;
				this.dh = dh;
			}

			/// <summary>
			/// Makes three function calls per evaluation and returns the same NewtonEvaluation
			/// object each time, so a result is overwritten by the next call. Example f=x², x=3,
			/// dh=0.1: (9.61−8.41)/0.2 = 6.
			/// </summary>
			public NewtonEvaluation evaluate(double x)
			{
				tmpEvaluation.fn = evaluator.evaluate(x);
				tmpEvaluation.dFndX =
					(evaluator.evaluate(x + dh) - evaluator.evaluate(x - dh))
					/ (2 * dh);
				return tmpEvaluation;
			}
		}

	}
}
