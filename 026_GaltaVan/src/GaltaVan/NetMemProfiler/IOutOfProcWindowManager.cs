using GaltaVan.Profiler.VsIntegration.OutOfProc;

namespace GaltaVan.NetMemProfiler
{
	/// <summary>
	/// The windows that the profiler shows inside the host's frames.
	/// </summary>
	internal interface IOutOfProcWindowManager
	{
		/// <summary>
		/// The window with the id, or null.
		/// </summary>
		OutOfProcWindow GetWindow(OutOfProcWindowId id);
	}
}
