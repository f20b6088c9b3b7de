namespace GaltaVan.Util.NonLinear {
	/// <summary>
	/// Performs a search for a root of a one-dimensional function
	/// using a fixed number of Newton-Raphson steps.
	/// </summary>
	public class NRStepFinder {
		private int stopIteration;

		public NRStepFinder(int stopIteration) {
			this.stopIteration = stopIteration;
		}

		public double searchRoot(IValueDerivativeFunction f, double x0) {
			for (int ii=0; ii<stopIteration; ii++) {
				ValueDerivativePair vd = f.Evaluate(x0);
				// A zero derivative gives infinity or NaN. There is no convergence test; exactly
				// stopIteration steps are taken.
				x0 -= vd.Value / vd.Derivative;
			}
			return x0;
		}

		public double searchRoot(IScalarFunction f, double x0, double epsilon) {
			NumericalDerivative fd = new NumericalDerivative(f, epsilon);
			return searchRoot(fd, x0);
		}

		/// <summary>
		/// Supplies the derivative of a function estimated by central differences.
		/// </summary>
		public class NumericalDerivative : IValueDerivativeFunction {
			private IScalarFunction function;
			private double epsilon;
			/// <summary>
			/// One instance is reused, so a returned pair is overwritten by the next Evaluate call.
			/// </summary>
			private ValueDerivativePair result = new ValueDerivativePair();

			public NumericalDerivative(IScalarFunction function, double epsilon) {
				this.function = function;
				this.epsilon = epsilon;
			}

			public ValueDerivativePair Evaluate(double x) {
				result.Value = function.Evaluate(x);
				// Costs three function evaluations per point.
				result.Derivative = (function.Evaluate(x + epsilon) - function.Evaluate(x - epsilon)) / (2.0 * epsilon);
				return result;
			}
		}
	}
}
