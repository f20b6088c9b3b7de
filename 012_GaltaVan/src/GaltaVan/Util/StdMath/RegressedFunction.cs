namespace GaltaVan.Util.StdMath {
	/// <summary>
	/// Summary description for RegressedFunction.
	/// </summary>
	public abstract class RegressedFunction : MinimizedFunction {
		private int nDatapoints;
        protected double[] eval;

		public RegressedFunction(int nDatapoints) {
			this.nDatapoints = nDatapoints;
            
            
			eval = new double[nDatapoints];

		}

        /// <summary>
        /// Evaluates all equations in the equation set - positions the evaluated values in the
        /// arrays provided. 
        /// </summary>
        public abstract void evaluateEquation(double[] parameters, double[] eval);

		public int getNumEquations() {
			return nDatapoints;
		}

		public double evaluate(double[] parameters) {
			this.evaluateEquation(parameters, eval);
			double val = 0;
			// Uses the whole eval buffer, so evaluateEquation must fill all nDatapoints entries.
			int i = eval.Length;

			while(--i >= 0) {
				double ei = eval[i];
				val += ei * ei;
			}
			return val;
		}
	}
}
