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
	/// Preset profiling levels. Custom means individual settings are used instead of a preset.
	/// </summary>
	public enum ProfilingLevel
	{
		VeryLow,

		Low,

		Medium,

		High,

		Custom,
	}
}
