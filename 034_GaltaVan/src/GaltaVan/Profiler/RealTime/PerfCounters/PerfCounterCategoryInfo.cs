using System;

namespace GaltaVan.Profiler.RealTime.PerfCounters
{
    /// <summary>
    /// A performance counter category. Key is the category name that counters are looked up by;
    /// Name is the name shown for it.
    /// </summary>
    [Serializable]
    public class PerfCounterCategoryInfo
    {
        public PerfCounterCategoryInfo(string key, string name, string help)
        {
            this.Key = key;
            this.Name = name;
            this.Help = help;
        }

        public string Key { get; private set; }

        public string Name { get; private set; }

        public string Help { get; private set; }
    }
}
