/*
 * Keeps a process-wide, ordered list of guides. The static constructor fills it with three
 * built-in guides before any member is used.
 */
using GaltaVan.NetMemProfiler.Presenters;
using System;
using System.Collections.Generic;

namespace GaltaVan.NetMemProfiler.Guides
{
    /// <summary>
    /// Manager for the profiler guides
    /// </summary>
    public static class ProfilerGuidesManager
    {
        static ProfilerGuidesManager()
        {
            m_registeredFactories = new List<IProfilerGuide>();

            RegisterDefaultGuides();
        }

        private static void RegisterDefaultGuides()
        {
            RegisterGuideFactory(new MemLeakGuide());
            RegisterGuideFactory(new OpPeakUsageGuide());
            RegisterGuideFactory(new ProcessPeakUsageGuide());
        }

        public static void RegisterGuideFactory(IProfilerGuide factory)
        {
            // List.Contains uses default equality, so registering the same instance again does
            // nothing.
            if (!m_registeredFactories.Contains(factory))
            {
                m_registeredFactories.Add(factory);
            }
        }

        public static IProfilerGuide[] GetRegisteredGuides()
        {
            // Returns a new array in registration order, so changing it leaves the registry
            // unchanged.
            return m_registeredFactories.ToArray();
        }

        private static List<IProfilerGuide> m_registeredFactories;
    }
}
