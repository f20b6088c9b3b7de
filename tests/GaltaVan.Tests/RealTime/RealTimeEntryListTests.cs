using System;
using System.Collections.Generic;
using System.Linq;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.RealTime;
using GaltaVan.NetMemProfiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;
using Xunit;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;

namespace GaltaVan.Tests.RealTime
{
    // The real-time entry list of a local session: the entries of one type in several runtimes are
    // joined into one, unless the execution context filter leaves a runtime out.
    public class RealTimeEntryListTests
    {
        /// <summary>
        /// The process is built from a session with real-time collection on, and the tests read
        /// process.RealTimeData.
        /// </summary>
        private sealed class Session : ProfilerSession
        {
            public Session()
            {
                this.CollectRealTime = true;
            }
        }

        private readonly ProfiledProcess process = new ProfiledProcess(new Session(), new ProcessHeader(new Data.ProcessHeader(), true));
        private readonly ManagedRuntime runtime1 = new ManagedRuntime(new Version(4, 0));
        private readonly ManagedRuntime runtime2 = new ManagedRuntime(new Version(2, 0));
        private readonly ManagedType type;

        public RealTimeEntryListTests()
        {
            // Both runtimes' reports refer to this one ManagedType.
            this.type = this.process.AddUnitializedManagedType(new ManagedTypeId(7));
        }

        /// <summary>
        /// Adds one report time, then a type delta in each runtime at 10 bytes per instance. For
        /// example, Report(1, 3, 4) gives 3 instances and 30 bytes in runtime1, and 4 instances and
        /// 40 bytes in runtime2.
        /// </summary>
        private void Report(double seconds, int instances1, int instances2)
        {
            ProcessRealTimeData data = this.process.RealTimeData;
            data.ReportTimes.Add(seconds);
            var runtimes = new[] { this.runtime1, this.runtime2 };
            var instances = new[] { instances1, instances2 };
            for (int i = 0; i < 2; i++)
            {
                var update = new[] { new GcDataEntry { TypeId = this.type.Id, instanceCount = instances[i], totalBytes = instances[i] * 10 } };
                data.GetRuntimeData(runtimes[i]).ApplyTypeDelta(
                    new TypeDeltaReport { Time = TimeSpan.FromSeconds(seconds), Entries = update }, new List<RealTimeInstanceSetEntry>());
            }
        }

        private AggregatedRealTimeTypeData Entry(ManagedExecutionContextFilter filter)
        {
            var provider = new LocalRealTimeEntryProvider(this.process.RealTimeData, filter);
            // Result waits for the task synchronously.
            return provider.GetLastEntriesAsync(0, 1, 0, false, OpInfoToken.Empty).Result.TypeEntries.Single();
        }

        [Fact]
        public void TypeEntriesOfTwoRuntimes_AreJoined_AndTheFilterLeavesOutARuntime()
        {
            this.Report(0, 1, 1);
            this.Report(1, 3, 4);

            // Joined, the last report gives 3 + 4 = 7; filtered to runtime2 it gives 4.
            Assert.Equal(7, Entry(ManagedExecutionContextFilter.Empty).TotalInstancesCount);
            Assert.Equal(4, Entry(new ManagedExecutionContextFilter(this.process, this.runtime2)).TotalInstancesCount);
        }

        [Fact]
        public void AllocationRate_CountsOnlyTheReportsOfTheAveragingTime()
        {
            ProcessRealTimeData data = this.process.RealTimeData;
            // Three reports one second apart, with 10, 20 and 30 allocations.
            for (int seconds = 0; seconds < 3; seconds++)
            {
                data.ReportTimes.Add(seconds);
                var update = new[] { new GcDataEntry { TypeId = this.type.Id, referenceCount = 10 * (seconds + 1), referenceBytes = 100 * (seconds + 1) } };
                data.GetRuntimeData(this.runtime1).ApplyTypeDelta(
                    new TypeDeltaReport { Time = TimeSpan.FromSeconds(seconds), Entries = update }, new List<RealTimeInstanceSetEntry>());
            }

            // Averaged over the last second, only the 30 allocations of the last report count.
            Assert.Equal(30, Entry(ManagedExecutionContextFilter.Empty).AllocsPerSec);
        }

        [Fact]
        public void CombinedList_HasOneEntryForTheTypeOfBothRuntimes()
        {
            this.Report(0, 1, 1);
            this.Report(1, 3, 4);
            var combined = new CombinedRealTimeDataProvider();

            combined.SetProcessAndFilter(this.process, ManagedExecutionContextFilter.Empty);

            // The type appears once, not once per runtime.
            var entry = (AggregatedRealTimeTypeEntry)Assert.Single(combined.AllCombinedEntries);
            Assert.Same(this.type, entry.Type);
        }
    }
}
