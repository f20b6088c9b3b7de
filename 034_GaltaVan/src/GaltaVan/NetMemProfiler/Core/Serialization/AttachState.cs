using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization
{
	/// <summary>
	/// Serialized attach state. Its order matches GaltaVan.Profiler.AttachState, so renumbering
	/// breaks stored values.
	/// </summary>
	public enum AttachState
	{
		NotAttached, 

		AttachedUsingAPI, 

		AttachedUsingAttacher, 

		AttachFailed, 

		Unknown
	}
}
