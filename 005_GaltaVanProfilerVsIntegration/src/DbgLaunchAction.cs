/*
 * Lists the debug-engine choices that StartedProcessInfo.LaunchAction can hold.
 */
using System.Reflection;

namespace GaltaVan.Profiler.VsIntegration
{
	[Obfuscation]
	public enum DbgLaunchAction
	{
		None,
		UseProfilerDbgEngine,
		UseProfilerDbgEngineWithHost,
		UseStdDbgEngine
	}
}
