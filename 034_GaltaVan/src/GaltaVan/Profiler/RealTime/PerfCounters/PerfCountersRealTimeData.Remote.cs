using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using A;
using GaltaVan.IO;

namespace GaltaVan.Profiler.RealTime.PerfCounters
{
    /// <summary>
    /// The performance counters of a remote session (NNS): the collected counters that the agent
    /// lists with each session sync, and the values that its real-time service sends. The agent's
    /// wire format is not in the tree: the values stream has a plain layout of ours, read by ReadIncrementalData:
    /// the report times (TimeCollection layout), a buffer count, and per buffer its id, process
    /// number, counter path and instance name (empty for none) followed by its values
    /// (CompressedBuffer layout).
    /// </summary>
    public partial class PerfCountersRealTimeData
    {
        /// <summary>
        /// Adds the counters of data that are not collected yet (the counter just added remotely).
        /// </summary>
        internal void AddCollectedCounters(CollectedPerformanceCounterData data)
        {
            foreach (PerformanceCounterInfo info in data.Counters ?? new PerformanceCounterInfo[0])
            {
                bool known;
                using (this.EnterRead())
                    known = this.collectedCounters.Any(c => c.Path == info.Path);
                if (!known)
                {
                    this.dataLock.AcquireWriterLock(Timeout.Infinite);
                    try
                    {
                        this.collectedCounters.Add(new CollectedPerformanceCounter(info.Path, info));
                    }
                    finally
                    {
                        this.dataLock.ReleaseWriterLock();
                    }
                    this.CollectedCountersChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Makes the collected counters those that data lists: the others are dropped, the new ones
        /// added; CollectedCountersChanged is raised once when anything changed.
        /// </summary>
        internal void SetCollectedCounters(CollectedPerformanceCounterData data)
        {
            PerformanceCounterInfo[] infos = data != null && data.Counters != null ? data.Counters : new PerformanceCounterInfo[0];
            bool changed = false;
            this.dataLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                changed = this.collectedCounters.RemoveAll(c => !infos.Any(i => i.Path == c.Path)) > 0;
                foreach (PerformanceCounterInfo info in infos)
                {
                    if (!this.collectedCounters.Any(c => c.Path == info.Path))
                    {
                        this.collectedCounters.Add(new CollectedPerformanceCounter(info.Path, info));
                        changed = true;
                    }
                }
            }
            finally
            {
                this.dataLock.ReleaseWriterLock();
            }

            if (changed)
                this.CollectedCountersChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The buffers of the collected counters with the number of reports each holds; called
        /// under the read lock.
        /// </summary>
        internal CollectedCounterBufferInfo[] GetCollectedCounterBuffers()
        {
            var buffers = new List<CollectedCounterBufferInfo>();
            foreach (CollectedPerformanceCounter counter in this.collectedCounters)
            {
                foreach (IPerfCounterBuffer buffer in counter.GetBuffers())
                {
                    var values = buffer as PerfCounterBuffer;
                    buffers.Add(new CollectedCounterBufferInfo(buffer.BufferId, values != null ? values.ExpandedTotalCount : 0));
                }
            }

            return buffers.ToArray();
        }

        /// <summary>
        /// Reads the new report times and counter values that the agent sent (the layout above).
        /// A buffer of a counter that is not collected is read and dropped; a new buffer of a
        /// collected counter is added, and AvailableBuffersChanged raised.
        /// </summary>
        internal void ReadIncrementalData(BufferReader reader)
        {
            bool buffersAdded = false;
            this.dataLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                this.ReportTimes.Read(reader, true, this.ReportTimes.TotalCount);
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    var bufferId = new BufferId(reader.ReadInt32());
                    var processId = new SessionProcessId(reader.ReadInt32());
                    string counterPath = reader.ReadString();
                    string instanceName = reader.ReadString();
                    CollectedPerformanceCounter counter = this.collectedCounters.Find(c => c.Path == counterPath);
                    PerfCounterBuffer buffer = counter != null
                        ? counter.GetBuffers().OfType<PerfCounterBuffer>().FirstOrDefault(b => b.BufferId == bufferId)
                        : null;
                    if (buffer == null)
                    {
                        buffer = new PerfCounterBuffer(bufferId, processId, instanceName.Length > 0 ? instanceName : null, 0);
                        if (counter != null)
                        {
                            counter.AddBuffer(buffer);
                            buffersAdded = true;
                        }
                    }

                    buffer.Read(reader, true, buffer.ExpandedTotalCount);
                }
            }
            finally
            {
                this.dataLock.ReleaseWriterLock();
            }

            if (buffersAdded)
                this.AvailableBuffersChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Tells that counter values have been added (after ReadIncrementalData).
        /// </summary>
        internal void OnRealTimeDataUpdated()
        {
            this.RealTimeDataUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
