namespace k{
	/// <summary> 
	/// Returns a unit at a time point
	/// </summary>
	public interface IID{
		/// <summary>
		/// Returns a unit for the given absolute time.
		/// </summary>
		IIv oU(double time);
	}
}
