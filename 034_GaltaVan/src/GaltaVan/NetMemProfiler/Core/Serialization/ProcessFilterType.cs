/*
 * Serialized process filter mode, Include 0 and Exclude 1, matching
 * GaltaVan.Profiler.ProcessFilterType.
 */
using System.Xml.Serialization;

using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization
{
	public enum ProcessFilterType
	{
		Include, 
		Exclude,
	}
}
