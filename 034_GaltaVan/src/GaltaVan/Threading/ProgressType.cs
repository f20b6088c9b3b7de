namespace GaltaVan.Threading
{
	/// <summary>
	/// Specifies what type of estimated progress is used for an operation.
	/// </summary>
    public enum ProgressType
    {
		/// <summary>
		/// The progress is unknown.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// The progress is known, i.e. the total amount the async operation has been calculated.
		/// </summary>
		Known = 1,

		/// <summary>
		/// The progress has been estimated.
		/// </summary>
		Estimated = 2,

		/// <summary>
		/// The async operation is waiting for user interaction.
		/// </summary>
		WaitingForUser = 3
	}
}
