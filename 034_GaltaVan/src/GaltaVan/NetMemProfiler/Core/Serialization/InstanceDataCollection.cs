/*
 * Serialized instance data policy, with names and order matching
 * GaltaVan.Profiler.Memory.InstanceDataCollection, values 0 to 3.
 */
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization
{
	public enum InstanceDataCollection
	{
		Always,

		AlwaysIfSizeLess,

		Never,

		NeverIfSizeGreater,
	}
}
