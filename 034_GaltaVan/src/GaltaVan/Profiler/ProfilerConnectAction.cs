/*
 * Action on profiler connect: None 0, RequestUrl 1, RunProgram 2.
 */
using GaltaVan.Diagnostics;

using System.Xml.Serialization;

namespace GaltaVan.Profiler
{
	public enum ProfilerConnectAction
	{
		None,

		RequestUrl,

		RunProgram,
	}
}
