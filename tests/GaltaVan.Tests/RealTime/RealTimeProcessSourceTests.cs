using System;
using System.Collections.Generic;
using System.Linq;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Profiler.RealTime.Series.Memory;
using GaltaVan.Profiler.Runtime;
using Xunit;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;

namespace GaltaVan.Tests.RealTime
{
    // The real-time job without the view: reports of a runtime go into the process' real-time
    // data, a process source (as a real-time source makes one) takes in its entries, and the
    // providers give the series the graphs plot, one per included runtime.
    public class RealTimeProcessSourceTests
    {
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

        public RealTimeProcessSourceTests()
        {
            this.type = this.process.AddUnitializedManagedType(new ManagedTypeId(7));
        }

        /// <summary>
        /// With 0 instances the report has no entry for the type at all.
        /// </summary>
        private GcDataEntry[] Update(int instances, int undisposed = 0)
        {
            if (instances == 0)
                return new GcDataEntry[0];
            return new[] { new GcDataEntry { TypeId = this.type.Id, instanceCount = instances, totalBytes = instances * 10, undisposedCount = undisposed } };
        }

        // As the report reader does: the process' report time, then each runtime's report of it
        // (instances of the type per runtime; 0 reports no type).
        private void Report(double seconds, params int[] instancesPerRuntime)
        {
            ProcessRealTimeData data = this.process.RealTimeData;
            data.ReportTimes.Add(seconds);
            // Takes at most two values, one for each of the two runtimes.
            ManagedRuntime[] runtimes = { this.runtime1, this.runtime2 };
            for (int i = 0; i < instancesPerRuntime.Length; i++)
            {
                data.GetRuntimeData(runtimes[i]).ApplyTypeDelta(
                    new TypeDeltaReport { Time = TimeSpan.FromSeconds(seconds), Entries = this.Update(instancesPerRuntime[i]) }, new List<RealTimeInstanceSetEntry>());
            }
        }

        // As the graph does: a series is updated, then read.
        private static TimedRealTimeSeries<double> Updated(RealTimeSeries series)
        {
            series.Update(false);
            return (TimedRealTimeSeries<double>)series;
        }

        private static double[][] Values(IEnumerable<RealTimeSeries> series)
        {
            return series.Select(s => Updated(s).Select(v => v.Value).ToArray()).ToArray();
        }

        [Fact]
        public void TypeDeltaReports_GiveTypeAndSummarySeries_AndLaterReportsAreTakenIn()
        {
            // A report with no entry for the type still gives a value of 0.
            this.Report(0, 0);
            this.Report(1, 3);
            // The source is made before the report at 2 s; source.Update takes that report in.
            var source = new RealTimeProcessSource(this.process, ManagedExecutionContextFilter.Empty, null);
            // These series are made before the later report and still show its value.
            IReadOnlyList<RealTimeSeries> typeSeries = source.GetTypeSource(this.type).DeltaSeriesProvider.CreateDataSeries(RealTimePlotType.TotalInstances);

            this.Report(2, 5);
            source.Update();

            // Instances 0, 3 and 5 fall at times 0, 1 and 2; at 10 bytes per instance the summary
            // bytes are 0, 30 and 50.
            Assert.Equal(new[] { new[] { 0d, 3d, 5d } }, Values(typeSeries));
            Assert.Equal(new[] { 0d, 1d, 2d }, ((TimedRealTimeSeries<double>)typeSeries[0]).Select(v => v.TimeStamp));
            Assert.Equal(new[] { new[] { 0d, 30d, 50d } }, Values(source.SummaryDeltaSeriesProvider.CreateDataSeries(RealTimePlotType.TotalBytes)));
        }

        [Fact]
        public void SeriesAreMadePerRuntime_AndTheFilterLeavesOutOtherRuntimes()
        {
            this.Report(0, 0, 0);
            this.Report(1, 3, 4);
            var source = new RealTimeProcessSource(this.process, ManagedExecutionContextFilter.Empty, null);

            // Two runtimes give two series.
            Assert.Equal(2, source.GetTypeSource(this.type).DeltaSeriesProvider.CreateDataSeries(RealTimePlotType.TotalInstances).Count);

            // Series made after the filter changes come only from runtime2, whose last value is 4.
            source.ExecutionContextFilter = new ManagedExecutionContextFilter(this.process, this.runtime2);
            IReadOnlyList<RealTimeSeries> series = source.GetTypeSource(this.type).DeltaSeriesProvider.CreateDataSeries(RealTimePlotType.TotalInstances);

            Assert.Equal(4d, Values(series).Single().Last());
        }

        // GC samples are stored per GC, so each value is timed by the report its GC came with.
        [Fact]
        public void GcSeries_AreTimedByTheReportOfEachGc()
        {
            ProcessRealTimeData data = this.process.RealTimeData;
            RuntimeRealTimeData runtimeData = data.GetRuntimeData(this.runtime1);
            this.Report(0, 0);
            this.Report(1, 3);
            this.Report(2, 3);
            // The time-5 report has no type delta; the snapshot at 5 s brings 3 instances, 2 of
            // them undisposed.
            data.ReportTimes.Add(5);
            runtimeData.ApplyTypeSnapshot(new TypeSnapshot { Time = TimeSpan.FromSeconds(5), Entries = this.Update(3, 2) }, new List<RealTimeInstanceSetEntry>());
            var source = new RealTimeProcessSource(this.process, ManagedExecutionContextFilter.Empty, null);

            // Only runtime1 has data, so there is a single series.
            var series = Updated(source.GetTypeSource(this.type).GcSeriesProvider.CreateDataSeries(RealTimePlotType.UndisposedInstances, true).Single());

            // The value is timed at 5 s, the snapshot's report, not at an earlier delta report.
            Assert.Equal(5d, series.Last().TimeStamp);
            Assert.Equal(2d, series.Last().Value);
        }
    }
}
