/*
 * Serialized choice of when to send a profiler session: Never 0, WhenFailed 1, Always 2.
 */
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization
{
	public enum SendProfilerSession
	{
		Never, WhenFailed, Always
	}
}
