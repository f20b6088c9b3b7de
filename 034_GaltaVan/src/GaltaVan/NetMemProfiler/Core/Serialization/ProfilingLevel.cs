/*
 * Serialized profiling level, same order as GaltaVan.Profiler.ProfilingLevel: VeryLow 0 through
 * High 3, then Custom 4.
 */
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization
{
	public enum ProfilingLevel
	{
		VeryLow,

		Low,

		Medium,

		High,

		Custom,
	}
}
