/*
 * Fits a LinearEquationSet by splitting the caller's parameters into linear and nonlinear ones.
 * examineLinearity sets each parameter once and watches the LinearParameter and NonLinearSnooper
 * setters to learn what it touches. A parameter whose Set reaches exactly one linear column is
 * solved directly by least squares inside LinOptEvaluator.evaluate on every evaluation. The rest
 * go to a NewtonRaphsonIterator driven by that same evaluator, so each Newton step re-solves the
 * linear part first. Residuals are also copied into any arrays registered with addEvaluationArray.
 */
using System;
using GaltaVan.Util;

namespace GaltaVan.Util.StdMath.Optimizer {

	public class LinearOptimizer : ParameterIterator {
		private class LinearParameter : ParameterSetter
		{
			private LinearOptimizer owner;
			private int index;

			internal LinearParameter(LinearOptimizer owner, int index)
			{
				this.owner = owner;
				this.index = index;
			}

			public void Set(double value) 
			{
				// Records the value first so the evaluators see it, whatever the linearity
				// outcome.
				owner.linearArguments[index] = value;

				if (!owner.isNonLinear)
				{
					// The first linear column reached during one parameter's Set marks it as a
					// candidate. A second one within the same Set means the parameter drives
					// several columns, and it is classed as nonlinear.
					if (owner.indexLinearParameter<0)
						owner.indexLinearParameter = index;
					else
					{
						owner.indexLinearParameter = -1; // not linear.
						owner.isNonLinear = true;
					}
				}
			}
		}

		private class NonLinearSnooper : ParameterSetter
		{
			private LinearOptimizer owner;
			private ParameterSetter setter;

			internal NonLinearSnooper(LinearOptimizer owner, ParameterSetter setter)
			{
				this.owner = owner;
				this.setter = setter;
			}

			public void Set(double value)
			{
				// Forwards the value and then marks the current parameter nonlinear, because any
				// setter not created by this optimizer is assumed to act nonlinearly.
				setter.Set(value);
				owner.isNonLinear = true;
				owner.indexLinearParameter = -1;
			}
		}

		/// <summary>
		/// Evaluates the equations of the linear optimizer when only 
		/// the non-linear parameters remains.
		/// </summary>
		class LinEvaluator : NonLinearEquationSet {
			private LinearOptimizer owner;
			private LinearEquationSet linearEquationSet;
			private int nEquations;
			private int equationWidth;
			private double[] tmpEval;

			internal LinEvaluator(LinearOptimizer owner, LinearEquationSet linearEquationSet) {
				this.owner = owner;
				this.linearEquationSet = linearEquationSet;
				nEquations = linearEquationSet.getNumEquations();
				equationWidth = linearEquationSet.getEquationWidth();
				tmpEval = new double[equationWidth];
			}

			public int getNumEquations() {
				return nEquations;
			}

			internal void updateOptimizedParameters() {
			}
            
			/// <summary>
			/// Returns rightSide minus the sum of coefficients times the current linearArguments
			/// for each equation, without solving for anything. getNonLinearEquationSet hands this
			/// out, so its results depend on whatever linear values were last set.
			/// </summary>
			public void evaluate(double[] nonLinearEval) {
				linearEquationSet.Update();
				for (int i=0;i<nEquations;i++) {
					double rightSide = linearEquationSet.getEquation(i,tmpEval);
					for (int j=0;j<equationWidth;j++) {
						double val = tmpEval[j];
						rightSide -= val * owner.linearArguments[j];
					}
					nonLinearEval[i] = rightSide;
				}
			}
		}

		/// <summary>
		/// Evaluates the equations of the linear optimizer when the non-linear part is solved.
		/// </summary>
		class LinOptEvaluator : NonLinearEquationSet
		{
			private LinearOptimizer owner;
			/// <summary>
			/// Internal so that getNonLinearEquationSet can build a LinEvaluator over the same
			/// equation set.
			/// </summary>
			internal LinearEquationSet linearEquationSet;
			private int nEquations;
			private int equationWidth;
			private bool[] isParameterOptimized;
			/// <summary>
			/// Coefficients of the optimized columns only, stored row by row with stride
			/// nOptimizedLinearParameters. It is sized for the worst case of
			/// nEquations*equationWidth.
			/// </summary>
			private double[] streamedEquationEvals;
			private double[] equationRightSides;
			private double[] tmpEval;
			private double[] tmpLine;

			private int leastSquareFitterSize = 0;
			private LeastSquareFitter leastSquareFitter = new LeastSquareFitter(0);

			internal LinOptEvaluator(LinearOptimizer owner, LinearEquationSet linearEquationSet) 
			{
				this.owner = owner;
				this.linearEquationSet = linearEquationSet;
				nEquations = linearEquationSet.getNumEquations();
				equationWidth = linearEquationSet.getEquationWidth();
				isParameterOptimized = new bool[equationWidth];
				streamedEquationEvals = new double[nEquations*equationWidth];
				equationRightSides = new double[nEquations];
				tmpEval = new double[equationWidth];
				tmpLine = new double[equationWidth];
			}

			public int getNumEquations() {
				return nEquations;
			}

			internal void updateOptimizedParameters() 
			{
				for (int i=0;i<equationWidth;i++) {
					isParameterOptimized[i] = false;
				}

				for (int i=0;i<owner.nOptimizedLinearParameters;i++) {
					isParameterOptimized[owner.indexOptimizedLinearParameters[i]] = true;
				}

				// The fitter is rebuilt only when the number of optimized linear parameters
				// changes; otherwise the existing one is reused through beginFit.
				if (leastSquareFitterSize != owner.nOptimizedLinearParameters) {
					leastSquareFitterSize = owner.nOptimizedLinearParameters;
					leastSquareFitter = new LeastSquareFitter(leastSquareFitterSize);
				}
			}
            
			public void evaluate(double[] nonLinearEval) 
			{
				linearEquationSet.Update();
				int streamIndex = 0;

				leastSquareFitter.beginFit();
				for (int i=0;i<nEquations;i++) 
				{
					double rightSide = linearEquationSet.getEquation(i,tmpEval);
					int lineIndex = 0;
					for (int j=0;j<equationWidth;j++) 
					{
						double val = tmpEval[j];
						// Optimized columns become unknowns of the fit in column order. For all
						// other columns the current argument value is known, so its term moves
						// into the right-hand side.
						if (isParameterOptimized[j]) 
						{
							tmpLine[lineIndex++] = val;
							streamedEquationEvals[streamIndex++] = val;
						} 
						else 
						{
							rightSide -= val * owner.linearArguments[j]; // already known
						}
					}              
					equationRightSides[i] = rightSide;
					leastSquareFitter.addLine(tmpLine,rightSide);
				}
			
				// Solve equations
				double[] tmp = leastSquareFitter.solve();

				// Set linear parameters
				for (int i=0;i<owner.nOptimizedLinearParameters;i++)	{
					// Goes through the caller's setters, which write linearArguments, so the
					// solved values stay in effect after evaluation.
					owner.optimizedLinearParameters[i].Set(tmp[i]);
				}

				int eqIndex = 0;
				for (int i=0;i<nEquations;i++) {
					double rightSide = equationRightSides[i];
					// Residual = reduced right side minus the fitted terms. With 3 equations and 2
					// optimized columns, eqIndex advances by 2 per equation and reaches 6.
					for (int j=0;j<owner.nOptimizedLinearParameters;j++) {
						rightSide -= streamedEquationEvals[eqIndex++] * tmp[j];
					}
					nonLinearEval[i] = rightSide;
				}

				for (int i=0;i<owner.evalArrays.Length;i++) {
					// Every registered output array receives the residuals, including
					// nonLinearEval itself when it is evalArrays[0], as Evaluate passes it.
					Array.Copy(nonLinearEval,0,owner.evalArrays[i],0,nEquations);
				}
            
			}
		}

		LinearParameter[] linearParameterSetters;
		ParameterSetter[] optimizedLinearParameters;
		int[] indexOptimizedLinearParameters;
		int nOptimizedLinearParameters;
		double[] linearArguments;
		bool isNonLinear;
		/// <summary>
		/// Built over linOptEvaluator, so each evaluation it requests solves the linear subproblem
		/// for the current nonlinear values.
		/// </summary>
		ParameterIterator nonlinearIterator;

		/// <summary>
		/// Grown only when a call has more parameters than before and reused otherwise;
		/// nNonlinearParameters says how many slots are live.
		/// </summary>
		ParameterSetter[] nonlinearParameters = new ParameterSetter[0];
		double[] nonlinearVector = new double[0];
		int nNonlinearParameters;

		/// <summary>
		/// Scratch flags set by the setters during examineLinearity: -1 means no linear column has
		/// been reached yet, or that more than one was.
		/// </summary>
		int indexLinearParameter;
		LinOptEvaluator linOptEvaluator;

		double[][] evalArrays = new double[0][];

		public LinearOptimizer(LinearEquationSet linearEquationSet) 
		{
			int width = linearEquationSet.getEquationWidth();
			optimizedLinearParameters = new ParameterSetter[width];
			indexOptimizedLinearParameters = new int[width];
			linearParameterSetters = new LinearParameter[width];
			for (int i=0;i<width;i++)
			{
				// One setter per equation column; index i writes linearArguments[i].
				linearParameterSetters[i] = new LinearParameter(this,i);
			}
			linearArguments = new double[width];
			linOptEvaluator = new LinOptEvaluator(this,linearEquationSet);
			nonlinearIterator = new NewtonRaphsonIterator(linOptEvaluator);
		}

		public int getNumLinearParameters() 
		{
			return linearParameterSetters.Length;
		}

		public ParameterSetter getParameterSetter(int index)
		{
			return linearParameterSetters[index];
		}

		internal bool isLinear(ParameterSetter parameterSetter) 
		{
			for (int i=0;i<linearParameterSetters.Length;i++)
				if (linearParameterSetters[i] == parameterSetter)
					return true;
			return false;
		}
    
		internal ParameterSetter wrapParameter(ParameterSetter parameterSetter) 
		{
			for (int i=0;i<linearParameterSetters.Length;i++)
				if (linearParameterSetters[i] == parameterSetter)
					return parameterSetter;
			// Setters created by this optimizer are returned unchanged; any other setter is
			// wrapped so that setting it flags nonlinearity.
			return new NonLinearSnooper(this,parameterSetter);
		}

		private void examineLinearity(ParameterSetter[] setters,
			double[] vector,int nParameters) 
		{
			if (nParameters > nonlinearParameters.Length) {
				nonlinearParameters = new ParameterSetter[nParameters];
				nonlinearVector = new double[nParameters];
			}
        
			nNonlinearParameters = 0;
			nOptimizedLinearParameters = 0;
			for (int i=0;i<nParameters;i++) 
			{
				// The flags are reset before each parameter so that each classification reflects
				// only that parameter's own Set call.
				indexLinearParameter = -1;
				isNonLinear = false;
				ParameterSetter setter = setters[i];
				setter.Set(vector[i]);

				if (indexLinearParameter >= 0 && !isNonLinear)
				{
					// Records both the setter, to write back the solved value, and its column, to
					// pick that coefficient out of each equation.
					optimizedLinearParameters[nOptimizedLinearParameters] = setter;
					indexOptimizedLinearParameters[nOptimizedLinearParameters] = indexLinearParameter;
					nOptimizedLinearParameters++;
				}
				else
				{
					nonlinearParameters[nNonlinearParameters] = setter;
					nonlinearVector[nNonlinearParameters] = vector[i];
					nNonlinearParameters++;
				}
			}
			// Must follow classification so that the evaluator's column mask and fitter size match
			// the new split.
			linOptEvaluator.updateOptimizedParameters();
		}

		public ParameterIteratorResponse iterate(ParameterSetter[] setters, double[] vector,
			int nParameters) 
		{
			// Only the nonlinear parameters are passed on; the linear ones are re-solved inside
			// each evaluation the iterator makes.
			examineLinearity(setters,vector,nParameters);
			// iterate over the nonlinear part till all is ok.
			return nonlinearIterator.iterate(nonlinearParameters,
				nonlinearVector,nNonlinearParameters);
		}

		public void Evaluate(ParameterSetter[] setters, double[] vector,
			int nParameters) 
		{
			examineLinearity(setters,vector,nParameters);
			// Writes into the first registered array when there is one; otherwise the residuals go
			// to a scratch array and reach no caller.
			double[] tmpEval = evalArrays.Length > 0 ? evalArrays[0] : new double[linOptEvaluator.getNumEquations()];
			linOptEvaluator.evaluate(tmpEval);
		}
    
		/// <summary>
		/// Adds an array for evaluation output. 
		/// The array must be of the same size as the number of equations in the linear
		/// equation set.
		/// </summary>
		public void addEvaluationArray(double[] eval) {
            evalArrays = (double[][])ArrayUtilities.Add(evalArrays,eval);
		}

		public void removeEvaluationArray(double[] eval) {
            evalArrays = (double[][])ArrayUtilities.Remove(evalArrays,eval);
		}

		public NonLinearEquationSet getNonLinearEquationSet() 
		{
			return new LinEvaluator(this, linOptEvaluator.linearEquationSet);
		}
	}
}
