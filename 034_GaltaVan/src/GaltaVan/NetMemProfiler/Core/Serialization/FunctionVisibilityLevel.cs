using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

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
