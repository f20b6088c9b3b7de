/*
 * Defines three event argument classes, each holding one readonly value set by its constructor: a
 * session file path, a profiler guide and a profiling type.
 */
using System;
using GaltaVan.NetMemProfiler.Guides;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.Presenters
{
	public class SessionPathEventArgs : EventArgs
	{
		/// <summary>
		/// Stored as given, with no check for null or empty.
		/// </summary>
		public readonly string SessionFilePath;

		public SessionPathEventArgs(string sessionFilePath)
		{
			this.SessionFilePath = sessionFilePath;
		}
	}

	public class ProfilerGuideEventArgs : EventArgs
	{
		public readonly IProfilerGuide Guide;

		public ProfilerGuideEventArgs(IProfilerGuide guide)
		{
			this.Guide = guide;
		}
	}

	public class ProfilingTypeEventArgs : EventArgs
	{
		public readonly ProfilingType ProfilingType;

		public ProfilingTypeEventArgs(ProfilingType profilingType)
		{
			this.ProfilingType = profilingType;
		}
	}
}
