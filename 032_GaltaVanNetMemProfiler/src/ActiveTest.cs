using System;

namespace GaltaVan.NetMemProfiler
{
	/// <summary>
	/// Helper struct that can be used within a using-block to indicate an active section for profiling.
	/// </summary>
	public struct ActiveTest : IDisposable
	{
		/// <summary>
		/// Indicates that the active test has ended.
		/// </summary>
		public void Dispose()
		{
			// Ends an unnamed test; the name passed to BeginTest is not repeated here.
			MemProfiler.EndTest();
		}
	}
}
