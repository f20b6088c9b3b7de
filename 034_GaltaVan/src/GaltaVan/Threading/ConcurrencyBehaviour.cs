using System;

namespace GaltaVan.Threading
{
	/// <summary>
	/// Specifies how an async operation should deal with multiple simultaneous operation.
	/// </summary>
    public enum ConcurrencyBehaviour
    {

		/// <summary>
		/// Specfies that an Exception should be thrown when an attempt is made to start
		/// an async operation while another is already executing.
		/// </summary>
		ThrowException,

		/// <summary>
		/// Specifies that the starting thread should be have until there are no other simultanous
		/// asynchronous operations, at which point the new operation should be started.
		/// </summary>
		WaitForFinished
	}
}
