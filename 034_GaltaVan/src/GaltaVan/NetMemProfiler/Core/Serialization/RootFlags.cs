/*
 * Serialized root flags whose bit values match GaltaVan.Profiler.Memory.RootFlags, except that
 * Dependent (0x10) and the Flags attribute are absent.
 */
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization
{
    public enum RootFlags
	{
		None = 0,

		Pinning = 0x01,

		WeakRef = 0x02,

		Interior = 0x04,

		RefCounted = 0x08,

		Unknown = 0x80
	}
}
