using System;
using System.IO;
using System.Linq;
using System.Threading;
using A;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.Runtime;
using GaltaVan.IO;

namespace GaltaVan.Profiler.RealTime
{
    /// <summary>
    /// The real-time data of a process of a remote session (NNS): what the session asks the agent
    /// for (the reports held per collected type and resource) and the reading of the increment
    /// the agent sends (a local session's agent sends the same, ProcessSession). The agent's wire format is not in the tree: the increment has a plain
    /// layout of ours, read by ReadIncrement: the report times (TimeCollection layout); a comment count and
    /// per comment its time in ticks and text; a runtime count and per runtime its version, app
    /// domain id and reports (RuntimeRealTimeData.ReadReports); then whether resource data
    /// follows and, if so, the resources (ResourceRealTimeData.ReadResources).
    /// </summary>
    public partial class ProcessRealTimeData
    {
        /// <summary>
        /// The number of reports held for the type: the fewest of its entries', 0 when it has none.
        /// Called under the read lock.
        /// </summary>
        internal int GetTypeReportCount(ManagedType type)
        {
            var counts = this.instanceSetEntries.OfType<RealTimeTypeEntry>().Where(e => e.Type == type).Select(e => e.DeltaBuffer.ExpandedTotalCount);
            return counts.Any() ? counts.Min() : 0;
        }

        /// <summary>
        /// The number of reports held for the resource: the fewest of its entries', 0 when it has
        /// none. Called under the read lock.
        /// </summary>
        internal int GetResourceReportCount(UnmanagedResource resource)
        {
            var counts = this.instanceSetEntries.OfType<RealTimeResourceEntry>().Where(e => e.Resource == resource).Select(e => e.DeltaBuffer.ExpandedTotalCount);
            return counts.Any() ? counts.Min() : 0;
        }

        /// <summary>
        /// Reads an increment (the layout above) into the data under the write lock. Types and
        /// resources met for the first time are added unresolved, to be named later.
        /// </summary>
        internal ProcessRealTimeUpdate ReadIncrement(BufferReader reader)
        {
            var changes = new ReportChanges();
            int reportCount;
            int commentCount;
            this.dataLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                reportCount = this.ReportTimes.TotalCount;
                commentCount = this.Comments.Count;
                this.ReportTimes.Read(reader, true, reportCount);
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    this.Comments.Add(new RealTimeComment(new TimeSpan(reader.ReadInt64()), reader.ReadString()));
                }

                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    var version = new Version(reader.ReadString());
                    uint appDomainId = reader.ReadUInt32();
                    ManagedRuntime runtime = this.GetRuntimes().Select(r => r.Runtime).FirstOrDefault(r => r.Version == version && r.AppDomainId == appDomainId)
                        ?? new ManagedRuntime(version) { AppDomainId = appDomainId };
                    this.GetRuntimeData(runtime).ReadReports(reader, true, reportCount, changes);
                }

                if (reader.ReadBoolean())
                {
                    if (this.ResourceRealTimeData == null)
                        throw new IOException("Resource real-time data of a process that doesn't track resources.");
                    this.ResourceRealTimeData.ReadResources(reader, true, reportCount, changes);
                }
            }
            finally
            {
                this.dataLock.ReleaseWriterLock();
            }

            return new ProcessRealTimeUpdate(this.ReportTimes.TotalCount - reportCount, this.Comments.Count - commentCount, changes.NewEntries);
        }

        /// <summary>
        /// Tells what ReadIncrement added: RealTimeCommentAdded when comments came, RealTimeDataUpdated (with
        /// the new entries) when reports or entries came.
        /// </summary>
        internal void NotifyIncrement(int newReports, int newComments, System.Collections.Generic.ICollection<RealTimeInstanceSetEntry> newEntries)
        {
            if (newComments > 0)
                this.RealTimeCommentAdded?.Invoke(this, EventArgs.Empty);
            if (newReports > 0 || newEntries.Count > 0)
                this.OnRealTimeDataUpdated(newEntries);
        }
    }
}
