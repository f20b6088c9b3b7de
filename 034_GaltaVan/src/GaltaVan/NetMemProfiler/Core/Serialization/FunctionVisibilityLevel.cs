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
	/// Serialized visibility level. Its order matches GaltaVan.Profiler.FunctionVisibilityLevel, so
	/// appending is the only change that keeps existing values.
	/// </summary>
	public enum FunctionVisibilityLevel
	{
		Source,

		JustMyCode,

		ExternalPublic,

		ExternalPrivate,

		All,
	}
}
