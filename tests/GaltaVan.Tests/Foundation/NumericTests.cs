/*
 * Checks the numeric solvers: a root finder with numerical derivatives, a Newton optimiser stepped
 * by hand, a least squares optimiser and a range type. Each cost function has a known answer to
 * compare with: the root of x squared minus 2, or the minimum at 3 and -1.
 */
using System;
using GaltaVan.Util;
using GaltaVan.Util.NonLinear;
using Xunit;

namespace GaltaVan.Tests.Foundation
{
	public class NumericTests
	{
		private sealed class Square : IScalarFunction
		{
			public double Evaluate(double x) { return x * x - 2.0; }
		}

		private sealed class Bowl : SumOfSquaresFunction
		{
			public Bowl() : base(2) {}
			/// <summary>
			/// The residuals are zero only at x = (3, -1), so the sum of squares has its minimum
			/// there.
			/// </summary>
			public override void ComputeResiduals(double[] x, double[] r) { r[0] = x[0] - 3.0; r[1] = 2.0 * (x[1] + 1.0); }
		}

		private sealed class Descent : NewtonOptimiser
		{
			public Descent(ICostFunction f) : base(f, new[] { -1e-3, -1e-3 }) {}
			public bool Step(double[] x) { return iterate(x); }
		}

		[Fact]
		public void NewtonRaphsonFindsTheRootWithNumericalDerivatives()
		{
			Assert.Equal(Math.Sqrt(2.0), new NRStepFinder(20).searchRoot(new Square(), 1.0, 1e-6), 6);
		}

		[Fact]
		public void NewtonStepsApproachTheMinimumAndStopWhenNoLongerLower()
		{
			var x = new[] { 0.0, 0.0 };
			var optimiser = new Descent(new Bowl());
			int steps = 0;
			while (optimiser.Step(x) && steps < 100) steps++;
			Assert.InRange(steps, 1, 99);
			Assert.Equal(3.0, x[0], 3);
			Assert.Equal(-1.0, x[1], 3);
		}

		private sealed class Offset : IResidualFunction
		{
			public double[] ComputeResiduals(double[] p) { return new[] { p[0] - 3.0, p[1] + 1.0 }; }
		}

		[Fact]
		public void LeastSquaresRunReportsConvergenceAtTheMinimum()
		{
			var optimiser = new IRLSOptimiser(20);
			double[] p = optimiser.Optimise(new Offset(), new[] { 0.0, 0.0 }, new[] { 1e-3, 1e-3 });
			Assert.Equal(3.0, p[0], 9);
			Assert.Equal(-1.0, p[1], 9);
			Assert.True(optimiser.Converged);
		}

		[Fact]
		public void RangeBoundsAreInclusiveAndUndefinedBoundsOpen()
		{
			var closed = new DoubleRange(1.0, 5.0);
			Assert.True(closed.Contains(1.0) && closed.Contains(5.0));
			Assert.False(closed.Contains(5.0001));
			var open = new DoubleRange(DoubleEx.Undefined, 5.0);
			Assert.True(open.Contains(double.MinValue));
			Assert.Throws<InvalidOperationException>(() => open.Low.Value);
		}

		[Fact]
		public void NewtonInversionStopsWhereTheCurveIsFlat()
		{
			// The curve is flat around the start, so the slope there is zero.
			var solve = System.Threading.Tasks.Task.Run(() => global::Magnifier.NumericSolver.SolveNewton(x => Math.Max(x, 5.0), 6.0, 1.0, 0.1, 20));
			// Runs on a task with a timeout so that a solver that loops on the zero slope fails
			// the test instead of hanging it.
			Assert.True(solve.Wait(TimeSpan.FromSeconds(10)));
			Assert.Equal(1.0, solve.Result);
		}
	}
}
