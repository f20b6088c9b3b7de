/*
 * Damped Newton-style optimizer step: iterate solves the second-derivative matrix against the
 * first-derivative vector and moves the parameters half that step against it. The move is kept
 * only if the function value drops.
 */
namespace GaltaVan.Util.StdMath
{
	public class QuadraticOptimizer : OptimizerCore
	{
		private double[] sampleParameters;
		private double[] tmpStepResult;
		private double ooDamping = 0.5;

		public QuadraticOptimizer(MinimizedFunction function, double [] stepLengths) : 
			base(function, stepLengths)
		{
			sampleParameters = new double[nParameters];
			tmpStepResult = new double[nParameters];
		}

		protected override bool iterate(double [] parameters)
		{
            double f0 = function.evaluate(parameters);

			double[][] J = evaluateSecondOrderDerivatives(parameters);
			double[] L = evaluateFirstOrderDerivatives(parameters);

			if(!MatrixUtilities.getThreadInstance().solve(J, L, tmpStepResult)) {
				return false;
			}

			// Step
			int i;
			for(i=0; i<nParameters; i++) {
                sampleParameters[i] = parameters[i] - tmpStepResult[i] * ooDamping;
			}

		    double f1 = function.evaluate(sampleParameters);
			
			// Returns false and leaves parameters unchanged when the damped step does not strictly
			// lower the function value.
			if(f1>=f0) {
				return false;
			} else {
				for(int j=0; j<nParameters; j++) {
					parameters[j] = sampleParameters[j];
				}			
			}

			return true;
		}
	}
}
