using System;

namespace GaltaVan.Profiler.RealTime.PerfCounters
{
    /// <summary>
    /// One instance of a performance counter: the instance path, the counter it belongs to and
    /// the instance name.
    /// </summary>
    [Serializable]
    public class PerformanceCounterInstanceInfo
    {
        public PerformanceCounterInstanceInfo(string instancePath, PerformanceCounterInfo counterInfo, string instance)
        {
            this.InstancePath = instancePath;
            this.CounterInfo = counterInfo;
            this.Instance = instance;
        }

        public string InstancePath { get; private set; }

        public PerformanceCounterInfo CounterInfo { get; private set; }

        public string Instance { get; private set; }
    }
}
