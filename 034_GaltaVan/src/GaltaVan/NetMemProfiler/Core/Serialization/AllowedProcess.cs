using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization
{
	/// <summary>
	/// The order here differs from GaltaVan.Profiler.AllowedProcess: FirstManaged is 0 here but 1
	/// there. Convert between the two by name, not by value.
	/// </summary>
	public enum AllowedProcess
	{
		FirstManaged,

		OnlyStarted,

		All,
	}
}
