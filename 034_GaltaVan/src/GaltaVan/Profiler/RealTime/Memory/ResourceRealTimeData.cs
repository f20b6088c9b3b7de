/*
 * Keeps the real-time history of one process's unmanaged resources, with one entry per resource
 * and kind pair and one summary per kind. ReadResources loads that state from a serialized stream,
 * and WriteData writes it framed the same way: a count, then resource id, kind id and report for
 * each entry, then a count, then kind id and report for each summary. ApplyReport applies a live
 * delta report. It updates or creates entries, pads the entries that were not reported, folds
 * every entry into its kind summary and recomputes the size totals. Rebase and ResetTotals shrink
 * or compact the buffers and recompute the totals, and the owner's ReportTimes serve as the shared
 * clock.
 */
namespace GaltaVan.Profiler.RealTime.Memory
{
    using A;
    using SessionFiles;
    using GaltaVan.Profiler.Runtime;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using GaltaVan.IO;

    public class ResourceRealTimeData : RealTimeDataBase
    {
        /// <summary>
        /// Both dictionaries start empty; the capacity of 250 only presizes the per-resource map.
        /// </summary>
        internal ResourceRealTimeData(ProcessRealTimeData data)
            : base(data)
        {
            this.resourceEntries = new Dictionary<ResourceKey, RealTimeResourceEntry>(250);
            this.summaryEntries = new Dictionary<uint, RealTimeResourceSummaryEntry>();
        }

        /// <summary>
        /// With initial false, both maps are replaced by fresh ones, so only entries present in
        /// this stream remain here. With initial true, existing entries are reused and read into
        /// again. Each entry and summary is aligned to the same report count, taken once before
        /// reading.
        /// </summary>
        internal void ReadResources(BufferReader reader, bool initial, int index, ReportChanges scanResult)
        {
            ProfiledProcess process = this.Owner.Process;

            int totalCount = this.AccumulatedReportTimes.TotalCount;

            int size = reader.ReadInt32();
            if (!initial)
            {
                this.resourceEntries = new Dictionary<ResourceKey, RealTimeResourceEntry>(size);
            }

            for (int i = 0; i < size; i++)
            {
                uint resourceId = reader.ReadUInt32();
                uint kindId = reader.ReadUInt32();
                // Resource kinds are looked up with a null runtime, whereas RuntimeRealTimeData
                // passes its own runtime.
                ResourceDescriptor kind = process.GetResourceDescriptor((ManagedRuntime)null, kindId);
                ResourceKey key = new ResourceKey(resourceId, kindId);
                RealTimeResourceEntry entry;
                if (!this.resourceEntries.TryGetValue(key, out entry))
                {
                    var resource = process.GetUnmanagedResource(resourceId);
                    // An id the process does not know is only tolerated while scanning. With a
                    // scanResult it is added as an uninitialized resource and reported back;
                    // without one, reading stops with an IOException.
                    if (resource == null)
                    {
                        if (scanResult != null)
                        {
                            resource = process.AddUnitializedUnmanagedResource(resourceId);
                            scanResult.NewResourceIds.Add(resourceId);
                        }
                        else
                        {
                            throw new IOException("Unknown real-time resourceId: " + resourceId);
                        }
                    }

                    entry = new RealTimeResourceEntry(kind, resource);
                    this.resourceEntries.Add(key, entry);

                    if (scanResult != null)
                    {
                        scanResult.NewEntries.Add(entry);
                    }

                    // The owner is told about an entry once, when it is first created here, not on
                    // every read.
                    this.Owner.AddInstanceSetEntry(entry);
                }

                entry.ReadReport(reader, initial, index);

                entry.SetExpandedTotalCount(totalCount);

                this.Owner.NoteResourceIdToUpdate(resourceId);
            }

            // Read summary data
            int summaryCount = reader.ReadInt32();
            // The summary section follows the same rule: a non-initial read starts from an empty
            // summary map.
            if (!initial)
            {
                this.summaryEntries = new Dictionary<uint, RealTimeResourceSummaryEntry>(summaryCount);
            }

            for (int s = 0; s < summaryCount; s++)
            {
                uint kindId = reader.ReadUInt32();
                ResourceDescriptor kind = process.GetResourceDescriptor((ManagedRuntime)null, kindId);
                RealTimeResourceSummaryEntry summaryEntry;
                if (!this.summaryEntries.TryGetValue(kindId, out summaryEntry))
                {
                    summaryEntry = new RealTimeResourceSummaryEntry(kind);
                    this.summaryEntries.Add(kindId, summaryEntry);
                    this.Owner.AddResourceSummaryEntry(summaryEntry);
                }

                summaryEntry.ReadReport(reader, initial, index);
                summaryEntry.SetExpandedTotalCount(totalCount);
            }
        }

        public ICollection<RealTimeResourceEntry> ResourceEntries
        {
            get { return this.resourceEntries.Values; }
        }

        public ICollection<RealTimeResourceSummaryEntry> SummaryEntries
        {
            get { return this.summaryEntries.Values; }
        }

        /// <summary>
        /// Summaries keyed by kind id; created on demand by GetSummaryEntry or while reading.
        /// </summary>
        Dictionary<uint, RealTimeResourceSummaryEntry> summaryEntries;

        /// <summary>
        /// Entries keyed by both resource id and kind id, so one resource can have several entries.
        /// </summary>
        Dictionary<ResourceKey, RealTimeResourceEntry> resourceEntries;

        /// <summary>
        /// ownedSum and inactiveSum add up CompressedSize, while activeTotal and inactiveTotal add
        /// up ExpandedSize. Owner.IsActiveEntry decides which pair an entry counts toward, and
        /// summaries always count as active.
        /// </summary>
        int ownedSum;
        int activeTotal;
        int inactiveSum;
        int inactiveTotal;

        /// <summary>
        /// The new report is taken to be the last slot of the owner's clock. For example,
        /// ReportTimes.TotalCount of 5 gives index 4, and new entries and summaries start there.
        /// </summary>
        internal void ApplyReport(ResourceDeltaReport snapshot, List<RealTimeInstanceSetEntry> newEntries)
        {
            int totalCount = this.Owner.ReportTimes.TotalCount;
            int index = totalCount - 1;

            int resourceCount = snapshot.Items.Length;
            for (int r = 0; r < resourceCount; r++)
            {
                ResourceDeltaItem resInfo = snapshot.Items[r];
                uint resourceId = resInfo.ResourceId;
                uint kindId = resInfo.KindId;
                this.Owner.NoteResourceIdToUpdate(kindId);

                var process = this.Owner.Process;

                RealTimeResourceEntry resourceEntry;
                ResourceKey key = new ResourceKey(resourceId, kindId);
                if (!this.resourceEntries.TryGetValue(key, out resourceEntry))
                {
                    // Unlike ReadResources without a scan result, an unknown resource id here is
                    // registered as uninitialized instead of failing.
                    var unmanagedResource = process.GetUnmanagedResource(resourceId) ?? process.AddUnitializedUnmanagedResource(resourceId);
                    var resourceKind = process.GetResourceDescriptor((ManagedRuntime)null, kindId);
                    resourceEntry = new RealTimeResourceEntry(unmanagedResource, index, resourceKind);
                    newEntries.Add(resourceEntry);
                    this.AddResourceEntry(resourceEntry);
                }

                resourceEntry.ApplyResourceDelta(ref resInfo);
            }

            // Totals are rebuilt over every entry, not only those named in this report.
            this.ownedSum = this.activeTotal = 0;
            this.inactiveSum = this.inactiveTotal = 0;
            foreach (RealTimeResourceEntry resourceEntry in this.resourceEntries.Values)
            {
                // Fill in missing history
                if (resourceEntry.DeltaBuffer.ExpandedTotalCount < totalCount)
                {
                    resourceEntry.AddCarriedItem();
                }

                ResourceDescriptor kind = ((RealTimeDataEntry)resourceEntry).ResourceKind;
                // Summaries only accumulate in this loop. FlushDelta runs in the next loop, after
                // every entry of the kind has been added in.
                RealTimeResourceSummaryEntry summaryEntry = this.GetSummaryEntry(index, kind);
                summaryEntry.AccumulateFrom(resourceEntry);

                if (this.Owner.IsActiveEntry(resourceEntry))
                {
                    this.ownedSum += resourceEntry.CompressedSize;
                    this.activeTotal += resourceEntry.ExpandedSize;
                }
                else
                {
                    this.inactiveSum += resourceEntry.CompressedSize;
                    this.inactiveTotal += resourceEntry.ExpandedSize;
                }
            }

            // Each summary is flushed once per report, and its size always counts as active.
            foreach (RealTimeResourceSummaryEntry summaryEntry in this.summaryEntries.Values)
            {
                summaryEntry.FlushDelta();

                this.ownedSum += summaryEntry.CompressedSize;
                this.activeTotal += summaryEntry.ExpandedSize;
            }

        }

        /// <summary>
        /// Creates and registers a summary with the owner the first time a kind id is seen,
        /// starting at the given report index.
        /// </summary>
        RealTimeResourceSummaryEntry GetSummaryEntry(int index, ResourceDescriptor kind)
        {
            uint kindId = kind.KindId;

            RealTimeResourceSummaryEntry summaryEntry;
            if (!this.summaryEntries.TryGetValue(kindId, out summaryEntry))
            {
                summaryEntry = new RealTimeResourceSummaryEntry(index, kind);
                this.summaryEntries.Add(kindId, summaryEntry);
                this.Owner.AddResourceSummaryEntry(summaryEntry);
            }
            return summaryEntry;
        }

        /// <summary>
        /// The indexer replaces any entry already stored under the same key instead of throwing.
        /// </summary>
        void AddResourceEntry(RealTimeResourceEntry resourceEntry)
        {
            this.Owner.AddInstanceSetEntry(resourceEntry);
            this.resourceEntries[new ResourceKey(resourceEntry.Resource.ResourceId, ((RealTimeDataEntry)resourceEntry).ResourceKind.KindId)] = resourceEntry;
        }

        /// <summary>
        /// The resource history has no timeline of its own; it reads the owner's report times.
        /// </summary>
        public override TimeCollection AccumulatedReportTimes
        {
            get { return this.Owner.ReportTimes; }
        }

        internal override int ActiveTotal
        {
            get { return this.activeTotal; }
        }

        internal override int InactiveTotal
        {
            get { return this.inactiveTotal; }
        }

        /// <summary>
        /// Summaries and active entries are trimmed to recentIndex, and inactive entries to
        /// finishedIndex. The two further Reduce arguments are 0 here. Only activeTotal and
        /// inactiveTotal are recomputed; the compressed sums keep their last values.
        /// </summary>
        internal override void Rebase(int recentIndex, int finishedIndex)
        {
            this.activeTotal = 0;
            this.inactiveTotal = 0;

            foreach (RealTimeResourceSummaryEntry summaryEntry in this.summaryEntries.Values)
            {
                summaryEntry.Reduce(recentIndex, 0, 0);
                this.activeTotal += summaryEntry.ExpandedSize;
            }

            foreach (RealTimeResourceEntry resEntry in this.resourceEntries.Values)
            {
                if (this.Owner.IsActiveEntry(resEntry))
                {
                    resEntry.Reduce(recentIndex, 0, 0);
                    this.activeTotal += resEntry.ExpandedSize;
                }
                else
                {
                    resEntry.Reduce(finishedIndex, 0, 0);
                    this.inactiveTotal += resEntry.ExpandedSize;
                }
            }
        }

        /// <summary>
        /// With finished true, summaries and active entries are compacted and activeTotal is
        /// rebuilt. With finished false, only inactive entries are compacted and inactiveTotal is
        /// rebuilt. The other total is left unchanged.
        /// </summary>
        internal override void ResetTotals(bool finished)
        {
            if (finished)
            {
                this.activeTotal = 0;
            }
            else
            {
                this.inactiveTotal = 0;
            }

            if (finished)
            {
                foreach (RealTimeResourceSummaryEntry summaryEntry in this.summaryEntries.Values)
                {
                    summaryEntry.Compact();
                    this.activeTotal += summaryEntry.ExpandedSize;
                }
            }

            foreach (RealTimeResourceEntry resEntry in this.resourceEntries.Values)
            {
                if (this.Owner.IsActiveEntry(resEntry) == finished)
                {
                    resEntry.Compact();
                    if (finished)
                    {
                        this.activeTotal += resEntry.ExpandedSize;
                    }
                    else
                    {
                        this.inactiveTotal += resEntry.ExpandedSize;
                    }
                }
            }
        }

        /// <summary>
        /// A non-current write emits every entry with index 0. A current write emits only entries
        /// whose resource id is a key of resActiveIndices, each with that key's index. The count is
        /// found in a first pass so that it equals the entries written. A null or empty map gives a
        /// count of 0 and skips the write loop, so TryGetValue is never reached on null. All
        /// summaries are written with resSetIndex.
        /// </summary>
        internal void WriteData(BinaryWriter writer, bool current, int resSetIndex, IDictionary<uint, int> resActiveIndices)
        {
            int resCount;
            if (current)
            {
                resCount = 0;
                if (resActiveIndices != null && resActiveIndices.Count > 0)
                {
                    foreach (var pair in this.resourceEntries)
                    {
                        if (resActiveIndices.ContainsKey(pair.Key.ResourceId))
                        {
                            resCount++;
                        }
                    }
                }
            }
            else
            {
                resCount = this.resourceEntries.Count;
            }
            writer.Write(resCount);
            if (resCount > 0)
            {
                foreach (var pair in this.resourceEntries)
                {
                    int resActiveIndex = 0;
                    // Short-circuit: when current is false, resActiveIndices is not consulted and
                    // resActiveIndex stays 0.
                    if (!current || resActiveIndices.TryGetValue(pair.Key.ResourceId, out resActiveIndex))
                    {
                        writer.Write(pair.Key.ResourceId);
                        writer.Write(pair.Key.KindId);
                        pair.Value.WriteReport(writer, current, resActiveIndex);
                    }
                }
            }

            var resSummaryCount = this.summaryEntries.Count;

            writer.Write(resSummaryCount);

            foreach (var summary in this.summaryEntries)
            {
                writer.Write(summary.Key);
                summary.Value.WriteReport(writer, current, resSetIndex);
            }
        }
    }
}
