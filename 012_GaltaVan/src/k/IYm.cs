namespace k{
	/// <summary> 
	/// A function that takes on a single argument.
	/// </summary>
	/// <remarks> 
	/// It's only designed for C1 type functions.
	/// </remarks>
	public interface IYm{
		/// <summary>
		/// Evaluates the function at x using the given parameter vector.
		/// </summary>
		double g(double x,double[] parameters);
	}
}
