using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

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
