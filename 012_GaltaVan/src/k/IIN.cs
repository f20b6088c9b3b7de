namespace k{
	/// <summary> 
	/// Time base for formatted output functions in <c>IIT</c>.
	/// </summary>
	public enum IIn{
		/// <summary>
		/// The order of the values is significant. Each value is used directly as an array index,
		/// and the class compares values with &lt; and moves between them with --.
		/// </summary>
		p = -1,
		n,
		M,
		V,
		e,
		d,
		R,
		S
	}
}
