namespace GaltaVan.Util.NonLinear {
	/// <summary>
	/// Base of the optimisers that minimise an <see cref="ICostFunction"/>. Each parameter has a
	/// step for the numerical derivatives: a positive step is relative to the parameter value, a
	/// negative one is absolute.
	/// </summary>
	public abstract class CostOptimiser {
		protected ICostFunction costFunction;
		protected double[] steps;
		protected int parameterCount;

		protected CostOptimiser(ICostFunction costFunction, double[] steps) {
			this.costFunction = costFunction;
			this.steps = steps;
			this.parameterCount = steps.Length;
		}

		/// <summary>
		/// Takes one step from x, updating x in place. Returns false when no step lowered the cost.
		/// </summary>
		protected abstract bool iterate(double[] x);

		protected double getStep(double[] x, int index) {
			double step = steps[index];
			return step > 0.0 ? x[index] * step : -step;
		}

		/// <summary>
		/// Gradient by central differences.
		/// </summary>
		protected double[] computeGradient(double[] x) {
			double[] gradient = new double[parameterCount];
			double[] p = (double[])x.Clone();
			for (int i = 0; i < parameterCount; i++) {
				double h = getStep(x, i);
				p[i] = x[i] + h;
				double up = costFunction.Evaluate(p);
				p[i] = x[i] - h;
				double down = costFunction.Evaluate(p);
				p[i] = x[i];
				gradient[i] = (up - down) / (2.0 * h);
			}
			return gradient;
		}

		/// <summary>
		/// Matrix of second derivatives by central differences.
		/// </summary>
		protected double[][] computeHessian(double[] x) {
			double[][] hessian = new double[parameterCount][];
			double[] p = (double[])x.Clone();
			double f0 = costFunction.Evaluate(x);
			for (int i = 0; i < parameterCount; i++) {
				hessian[i] = new double[parameterCount];
			}
			for (int i = 0; i < parameterCount; i++) {
				double hi = getStep(x, i);
				p[i] = x[i] + hi;
				double up = costFunction.Evaluate(p);
				p[i] = x[i] - hi;
				double down = costFunction.Evaluate(p);
				p[i] = x[i];
				hessian[i][i] = (up - 2.0 * f0 + down) / (hi * hi);
				for (int j = 0; j < i; j++) {
					double hj = getStep(x, j);
					p[i] = x[i] + hi; p[j] = x[j] + hj;
					double pp = costFunction.Evaluate(p);
					p[j] = x[j] - hj;
					double pm = costFunction.Evaluate(p);
					p[i] = x[i] - hi;
					double mm = costFunction.Evaluate(p);
					p[j] = x[j] + hj;
					double mp = costFunction.Evaluate(p);
					p[i] = x[i]; p[j] = x[j];
					hessian[i][j] = hessian[j][i] = (pp - pm - mp + mm) / (4.0 * hi * hj);
				}
			}
			return hessian;
		}
	}
}
