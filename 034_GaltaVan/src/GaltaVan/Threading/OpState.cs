namespace GaltaVan.Threading
{
	/// <summary>
	/// Specifies an async operations current state.
	/// </summary>
    public enum OpState
    {
        
        /// <summary>
        /// This is zero, so a default OpState reads as NotStarted.
        /// </summary>
        NotStarted = 0,

		/// <summary>
		/// The async operation is running.
		/// </summary>
		Started,

		/// <summary>
		/// The async operation has finished, i.e. completed an error state.
		/// </summary>
		Finished
	}
}
