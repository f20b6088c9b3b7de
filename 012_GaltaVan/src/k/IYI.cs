namespace k{

	/// <summary> 
	/// Types of precision for nonlinear least squares fit.
	/// </summary>
	public enum IYI{
		/// <summary>
		/// Precision mode for a nonlinear fit.
		/// </summary>
		r,
		B,
		h
	}
}
