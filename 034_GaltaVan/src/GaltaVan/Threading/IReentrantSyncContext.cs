using System;

namespace GaltaVan.Threading
{
	/// <summary>
	/// This adds reentrant dispatch to ISyncContextEx. When PendingReentrantCallEvent is set,
	/// CheckReentrantCall must run for the pending reentrant calls to be handled. It throws while
	/// earlier non-reentrant calls are still pending.
	/// </summary>
	public interface IReentrantSyncContext : ISyncContextEx
	{
		/// <summary>
		/// Tries to run the delegate without blocking.
		/// </summary>
		/// <param name="action">The delegate to call.</param>
		/// <returns>True if the delegate was called, otherwise false (if the method would block).</returns>
		bool TryInvokeNonBlocking(Action action);

		/// <summary>
		/// Calls an action non-reentrant asynchronously, i.e. any reentrant invokation will occur
		/// before the delegate has been called.
		/// </summary>
		/// <param name="action">A delegate that should be called non-reentrant.</param>
		void BeginInvokeNonBlocking(Action action);

		/// <summary>
		/// Calls an action allowing it to performe reentrant invokations asynchronously.
		/// </summary>
		/// <param name="action">A delegate that should be called in a reentrant way.</param>
		void BeginInvokeReentrant(Action action);

		/// <summary>
		/// Gets a wait handle that event is set when a new reentrant call is made to the synchronization context.
		/// </summary>
		System.Threading.WaitHandle PendingReentrantCallEvent { get; }

		/// <summary>
		/// Must be called to handle pending reentrant calls.
		/// </summary>
		/// <exception cref="InvalidReentrancyException">
		/// Thrown if there are pending non-reentrant calls to the sync context, that must be handled before
		/// the pending reentrant calls.
		/// </exception>
		void CheckReentrantCall();
	}
}
