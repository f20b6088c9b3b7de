namespace k{
	/// <summary> 
	/// Given a array, return a transform
	/// </summary>
	public interface IYc{
		/// <summary>
		/// Reduces the array to a single value.
		/// </summary>
		double ov(double[] values);
	}
}
