using System.Xml.Serialization;

using GaltaVan.ComponentModel;
using GaltaVan.ComponentModel.Composition;
using GaltaVan.Diagnostics;
using GaltaVan.Diagnostics.Trace;
using GaltaVan.Threading;
using GaltaVan.Threading.Jobs;
using GaltaVan.Threading.Tasks;

using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization
{
	/// <summary>
	/// Whether a process filter includes or excludes matching processes.
	/// </summary>
	public enum ProcessFilterType
	{
		Include, 
		Exclude,
	}
}
