using System;

namespace GaltaVan.Threading
{
	/// <summary>
	/// Attempt to unify the synchronization context API for .Net and UWP.
	/// </summary>
	public interface ISyncContextEx
	{
		/// <summary>
		/// Both BeginInvoke forms return nothing, so completion cannot be observed through this
		/// interface.
		/// </summary>
		void BeginInvokeAlways(System.Action action);

		void BeginInvokeIfRequired(System.Action action);

		void Invoke(System.Action action);

		bool InvokeRequired { get; } 
	}
}
