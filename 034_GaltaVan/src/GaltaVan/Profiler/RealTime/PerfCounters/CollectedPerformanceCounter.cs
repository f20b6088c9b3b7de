using System.Collections.Generic;

namespace GaltaVan.Profiler.RealTime.PerfCounters
{
    /// <summary>
    /// A performance counter collected in a session, with the buffers of its values: one buffer
    /// for a single-instance counter, one per instance of a named-instance counter, and one per
    /// profiled process of a process counter.
    /// </summary>
    public class CollectedPerformanceCounter
    {
        private readonly List<IPerfCounterBuffer> buffers = new List<IPerfCounterBuffer>();

        internal CollectedPerformanceCounter(string path, PerformanceCounterInfo counterInfo)
        {
            this.Path = path;
            this.CounterInfo = counterInfo;
        }

        /// <summary>The counter path, without an instance.</summary>
        public string Path { get; }

        public PerformanceCounterInfo CounterInfo { get; }

        /// <summary>The buffer of a single-instance counter; null until it has one.</summary>
        public IPerfCounterBuffer SingleBuffer
        {
            get
            {
                lock (this.buffers)
                    return this.buffers.Count > 0 ? this.buffers[0] : null;
            }
        }

        public IPerfCounterBuffer[] GetBuffers()
        {
            lock (this.buffers)
                return this.buffers.ToArray();
        }

        /// <summary>The buffer of the named instance; null when the instance has none.</summary>
        public IPerfCounterBuffer GetInstanceBuffer(string instanceName)
        {
            lock (this.buffers)
                return this.buffers.Find(buffer => buffer.InstanceName == instanceName);
        }

        /// <summary>The buffer of the profiled process; null when the process has none.</summary>
        public IPerfCounterBuffer GetProcessBuffer(SessionProcessId processId)
        {
            lock (this.buffers)
                return this.buffers.Find(buffer => buffer.ProcessId.Equals(processId));
        }

        internal void AddBuffer(IPerfCounterBuffer buffer)
        {
            lock (this.buffers)
                this.buffers.Add(buffer);
        }
    }
}
