/*
 * Serialized connect action, matching GaltaVan.Profiler.ProfilerConnectAction in names and order:
 * None 0, RequestUrl 1, RunProgram 2.
 */
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization
{
	public enum ProfilerConnectAction
	{
		None,

		RequestUrl,

		RunProgram,
	}
}
