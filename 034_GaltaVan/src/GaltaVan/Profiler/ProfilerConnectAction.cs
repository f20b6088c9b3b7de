using GaltaVan.Diagnostics;
using GaltaVan.Diagnostics.Trace;
using GaltaVan.Runtime;
using GaltaVan.Profiler.Common;

using System.Xml.Serialization;

namespace GaltaVan.Profiler
{
	/// <summary>
	/// What to do once the profiler is connected.
	/// </summary>
	public enum ProfilerConnectAction
	{
		None,

		RequestUrl,

		RunProgram,
	}
}
