using GaltaVan.ComponentModel;
using GaltaVan.ComponentModel.Composition;
using GaltaVan.Diagnostics;
using GaltaVan.Diagnostics.Trace;
using GaltaVan.Threading;
using GaltaVan.Threading.Jobs;
using GaltaVan.Threading.Tasks;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization
{
	/// <summary>
	/// Serialized form of the session state. Its member order matches
	/// GaltaVan.Profiler.ActiveSessionState.
	/// </summary>
	public enum ActiveSessionState
	{
		Idle,

		Starting,

		Running,

		Stopping,

		Stopped,
	}
}
