/*
 * Delegate taking a ProcessInfo, passed into ICustomProcessStarter start and launch calls.
 */
using GaltaVan.Diagnostics;

namespace GaltaVan.Profiler
{
	public delegate void ProcessInitializer(ProcessInfo procInfo);
}
