using System;

namespace GaltaVan.Threading
{
	/// <summary>
	/// Specifies common flags for async operations.
	/// </summary>
    [Flags()]
    public enum OpFlags
    {
        
        /// <summary>
        /// Flags combine; for example, AllowCancel | KnownProgress = 3. None means neither is set.
        /// </summary>
        None = 0,

		/// <summary>
		/// Specifies that the async operation allows cancellation.
		/// </summary>
		AllowCancel = 1,

		/// <summary>
		/// Specifies that it's known how much of the operation has been completed.
		/// </summary>
		KnownProgress = 2,
	}
}
