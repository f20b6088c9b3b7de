namespace GaltaVan.Util.StdMath {

	/// <summary>
	/// Contains all behaviour that is shared between 
	/// the different optimizers (minimizers and max likelihood maximizers).
	/// </summary>
	abstract class OptimizerCore : TernaryEvaluator {
		
		/// <summary>
		/// The function and step lengths go straight to TernaryEvaluator. Subclasses supply
		/// iterate, whose parameters must all be finite doubles.
		/// </summary>
		internal OptimizerCore(MinimizedFunction function, double[] stepLengths) : base(function, stepLengths) {
		}


		/// <summary>
		/// Iterates once in pursuit of a fit.
		/// This is typically called by subclasses
		/// which perform the job of an optimizer.
		/// </summary>
		/// <param name="parameters">
		/// The parameters around which to create the second order derivative table.<p></p>
		/// 
		/// Every parameter must be a finite double.
		/// </param>
		/// <exception cref="StepSizeTooSmallException">If the step lengths are too small for the underlying machine accuracy.</exception>
		/// <exception cref="ArithmeticException">If, during computations, division by zero or any other arithmetical error occured.</exception>
		/// <exception cref="ConvergenceException">If the iteration could not be continued for any reason.</exception>
		abstract protected bool iterate(double[] parameters);
	}
}
