namespace k{
	/// <summary> 
	/// Selects the style of the date and time format strings
	/// </summary>
	public enum IIK{
		/// <summary>
		/// Style index used as the first dimension of timeFormatStrings.
		/// </summary>
		S,	
		A,	
		q,
		y
	}
}
