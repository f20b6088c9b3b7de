/*
 * Serialized attach type with the same names and order as GaltaVan.Profiler.AttachType, so values
 * 0 to 2 match.
 */
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization
{
	public enum AttachType
	{
		UsingAPI,

		NoAPI,

		ApiAttachOnly,
	}
}
