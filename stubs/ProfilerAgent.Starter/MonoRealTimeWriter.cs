// Stand-in for the native profiler agent (a CLR profiler that the profiled process loads; it is not in the
// tree), its part in the profiler's own process: the real-time figures of a program that runs under Mono's log
// profiler, kept in the profiler's own real-time buffers and written as the increments of the process' real-time
// data that the session reads (the layout that ProcessRealTimeData.ReadIncrement reads, as remote sessions deliver it). A report
// is taken each time the session asks: for the runtime a GC sample with the collections per generation when the log
// tells of new ones, and for its managed heap (one summary of all types) the allocations since the last report and
// the heap's size at its last resize. What the log doesn't tell (instance totals and live instances, undisposed
// instances, root references, bytes moved) is not reported, nor the process' own memory, which the runtime's
// real-time data has no place for.
using System.IO;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.ProfilerAgent
{
	internal sealed class MonoRealTimeWriter
	{
		/// <summary>The app domain that the runtime is told to be (the first domain's id).</summary>
		const uint AppDomainId = 1;

		/// <summary>The resource kind of the managed heap's summary.</summary>
		const uint ManagedHeapKind = 0;

		readonly string runtimeVersion;
		readonly TimeCollection reportTimes = new TimeCollection(0);
		readonly IndicesHistoryBuffer gcReportIndices = new IndicesHistoryBuffer(0);
		readonly IndicesHistoryBuffer fullGcReportIndices = new IndicesHistoryBuffer(0);
		readonly RealTimeRuntimeGcBuffer gcReports = new RealTimeRuntimeGcBuffer(0);
		readonly RealTimeRuntimeFullGcBuffer fullGcReports = new RealTimeRuntimeFullGcBuffer(0);
		readonly RealTimeDeltaBuffer heapDeltas = new RealTimeDeltaBuffer(0);
		readonly RealTimeTypeGcBuffer heapGcs = new RealTimeTypeGcBuffer(0);
		readonly RealTimeTypeFullGcBuffer heapFullGcs = new RealTimeTypeFullGcBuffer(0);
		int reportedGcs;
		long reportedAllocations;
		long reportedBytes;

		/// <param name="runtimeVersion">The runtime's version as a .NET version, as the snapshots name it.</param>
		public MonoRealTimeWriter(string runtimeVersion)
		{
			this.runtimeVersion = runtimeVersion;
		}

		/// <summary>Adds a report at <paramref name="time"/> (seconds since the session started) of what the log holds now.</summary>
		public void AddReport(double time, MonoLogReader log)
		{
			int report = this.reportTimes.TotalCount;
			this.reportTimes.Add(time);
			int gcs = log.GetGcCount(0) + log.GetGcCount(1) + log.GetGcCount(2);
			if (gcs != this.reportedGcs)
			{
				this.gcReportIndices.Add(report);
				this.gcReports.AddRuntimeStatsNotification(this.gcReports.ExpandedTotalCount, new RuntimeStatsNotification
				{
					Gen0GcCount = log.GetGcCount(0),
					Gen1GcCount = log.GetGcCount(1),
					Gen2GcCount = log.GetGcCount(2)
				});
				this.reportedGcs = gcs;
			}
			this.heapDeltas.SetItem(report, new RealTimeDeltaBufferItem((int)(log.AllocationCount - this.reportedAllocations),
				log.AllocatedBytes - this.reportedBytes, 0, log.HeapSize));
			this.reportedAllocations = log.AllocationCount;
			this.reportedBytes = log.AllocatedBytes;
		}

		/// <summary>
		/// Writes the reports from <paramref name="heldReports"/> on (those that the session doesn't hold yet), in
		/// the order that ProcessRealTimeData.ReadIncrement and RuntimeRealTimeData.ReadReports read them.
		/// </summary>
		public void Write(BinaryWriter writer, int heldReports)
		{
			this.reportTimes.Write(writer, true, heldReports);
			writer.Write(0); // no comments
			writer.Write(1); // one runtime
			writer.Write(this.runtimeVersion);
			writer.Write(AppDomainId);
			int heldGcs = RuntimeRealTimeData.FindStartIndex(this.gcReportIndices, heldReports);
			this.gcReportIndices.Write(writer, true, heldGcs);
			this.fullGcReportIndices.Write(writer, true, 0);
			this.reportTimes.Write(writer, true, heldReports);
			this.gcReports.Write(writer, true, heldGcs);
			this.fullGcReports.Write(writer, true, 0);
			writer.Write(0); // no type entries
			writer.Write(1); // the managed heap's summary
			writer.Write(ManagedHeapKind);
			this.heapDeltas.Write(writer, true, heldReports);
			this.heapGcs.Write(writer, true, heldGcs);
			this.heapFullGcs.Write(writer, true, 0);
			writer.Write(false); // no resources
		}
	}
}
