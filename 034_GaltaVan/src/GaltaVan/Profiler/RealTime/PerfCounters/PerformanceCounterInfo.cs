using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace GaltaVan.Profiler.RealTime.PerfCounters
{
    /// <summary>
    /// Describes one performance counter: its path, category, name and type, how it is
    /// instanced, and the instance names known for it. Passed to remote clients, hence
    /// serializable.
    /// </summary>
    [Serializable]
    public class PerformanceCounterInfo
    {
        /// <summary>
        /// Copies counterInfo under the given path with the instance names seen for it.
        /// </summary>
        public PerformanceCounterInfo(string path, PerformanceCounterInfo counterInfo, IEnumerable<string> instanceNames)
        {
            this.Path = path;
            this.Category = counterInfo.Category;
            this.Name = counterInfo.Name;
            this.CounterType = counterInfo.CounterType;
            this.InstanceType = counterInfo.InstanceType;
            this.ProcessIdCounterName = counterInfo.ProcessIdCounterName;
            this.InstanceNames = instanceNames != null ? instanceNames.ToArray() : null;
        }

        public string Path { get; private set; }

        public string Category { get; private set; }

        public string Name { get; private set; }

        public PerformanceCounterType CounterType { get; private set; }

        public PerfCounterInstanceType InstanceType { get; private set; }

        /// <summary>
        /// Name of the counter in the same category that gives the process id of each instance;
        /// null or empty when instances cannot be mapped to processes.
        /// </summary>
        public string ProcessIdCounterName { get; private set; }

        public string[] InstanceNames { get; private set; }
    }
}
