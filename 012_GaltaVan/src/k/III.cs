namespace k{
	/// <summary> 
	/// Apply some least squares function to a double array.
	/// </summary>
	public interface III{
		/// <summary>
		/// Takes the input values and returns the fitted result as a new array.
		/// </summary>
		double[] L(double[] values);
	}
}
