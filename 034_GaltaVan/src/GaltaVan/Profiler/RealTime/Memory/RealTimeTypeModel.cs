/*
 * Keeps the per-entry sample buffers for a real-time memory view, for both unmanaged resources and
 * per-type summaries. Each entry holds one or more delta buffers; these start with a zero sample
 * or empty, take new volatile samples, and are later rebased with SetIndexes or SetLinearBaseIndex
 * and compressed. Summary entries add up the last sample of each type entry into running totals. A
 * VolatileCleanUp call then appends those totals as one sample and zeroes them, so all Add calls
 * for a round must come before that cleanup. Snapshots are written with WriteSnapshot and read
 * back with ReadData, and CompressedSize and VolatileSize report storage as item count times a
 * fixed record size.
 */
namespace GaltaVan.Profiler.RealTime.Memory
{
   using System;

   using System.IO;


   using GaltaVan.Metadata.Native;

   public partial class RealTimeResourceEntry : RealTimeInstanceSetEntry
   {
      /// <summary>
      /// Sizes the buffer from expansionSize minus one and seeds it with an all-zero volatile
      /// sample, so LastItem exists before any real data is added.
      /// </summary>
      internal RealTimeResourceEntry(UnmanagedResource unmanagedResource, int expansionSize, RealTimeSourceId id)
         : base(id)
      {
         this.unmanagedResource = unmanagedResource;
         this.resourceDeltaBuffer = new RealTimeResourceDeltaBuffer(expansionSize - 1);
         this.resourceDeltaBuffer.AddVolatile(0, 0, 0, 0, 0, 0, 0, 0);
      }

      /// <summary>
      /// Builds an entry with an empty buffer and no seed sample, so LastItem should not be relied
      /// on until data has been read or added.
      /// </summary>
      internal RealTimeResourceEntry(RealTimeSourceId id, UnmanagedResource unmanagedResource)
         : base(id)
      {
         this.unmanagedResource = unmanagedResource;
         this.resourceDeltaBuffer = new RealTimeResourceDeltaBuffer(0);
      }

      /// <summary>
      /// Returns true when the buffer has at least as many expanded samples beyond
      /// typeTotalInstancesCount as the last item's ReportCount. For example, with
      /// ExpandedTotalCount 10 and typeTotalInstancesCount 7, volatileCount is 3. A last
      /// ReportCount of 2 gives true, and a ReportCount of 5 gives false.
      /// </summary>
      internal override bool IsCleanUp(
         int typeTotalInstancesCount, 
         int typeTotalBytesCount, 
         int associatedTotalInstancesCount)
      {
         int volatileCount = this.resourceDeltaBuffer.ExpandedTotalCount - typeTotalInstancesCount;

         // A zero or negative difference, or an empty expansion, means there is nothing volatile
         // to weigh, so the entry is kept.
         if (volatileCount > 0 && this.resourceDeltaBuffer.ExpandedCount > 0)
         {
            // Hack: Check that something has been sampled recently
            if (volatileCount >= this.resourceDeltaBuffer.LastItem.ReportCount)
            {
               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// Only the resource buffer's expanded total is set; callers pass the type's instance count
      /// here before calling IsCleanUp.
      /// </summary>
      internal void SetTotalInstancesExpandedCount(int totalInstancesCount)
      {
         this.resourceDeltaBuffer.ExpandedTotalCount = totalInstancesCount;
      }

      /// <summary>
      /// The delta buffer is read first because the remaining data follows it in the stream.
      /// </summary>
      internal void ReadData(ChunkedMemoryStream chunkedMemoryStream, bool useVolatile, int expansionSize)
      {
         this.resourceDeltaBuffer.Read(chunkedMemoryStream, useVolatile, expansionSize);
         // An expansion size under 1024 means extra trailing data follows. It is read here and not
         // stored, and an entry that has a resource has one more 64-bit value after it.
         if (expansionSize < 1024)
         {
            new LegacyResourceData(chunkedMemoryStream, expansionSize);
            if (this.unmanagedResource != null)
            {
               chunkedMemoryStream.ReadInt64();
            }
         }
      }

      /// <summary>
      /// When volatile data is written and the count is exactly one past LinearIndexBase, one
      /// sample is left out. For example, base 4 and count 5 writes 4.
      /// </summary>
      internal void WriteSnapshot(BinaryWriter bw, bool useVolatile, int expandedCount)
      {
         if (useVolatile && expandedCount == this.resourceDeltaBuffer.LinearIndexBase + 1)
         {
            expandedCount--;
         }

         this.resourceDeltaBuffer.Write(bw, useVolatile, expandedCount);
      }

      public UnmanagedResource Resource
      {
         get { return this.unmanagedResource; }
      }

      internal override int CompressedSize
      {
         get
         {
            // Each resource buffer item takes 52 bytes, so 3 compressed items report 156.
            return this.resourceDeltaBuffer.CompressedCount * 52;
         }
      }

      internal override int VolatileSize
      {
         get
         {
            return this.resourceDeltaBuffer.VolatileCount * 52;
         }
      }

      /// <summary>
      /// The linear base only moves forward, never back, and the buffer is compressed against the
      /// updated base.
      /// </summary>
      internal override void SetIndexes(int typeIndex, int typeGcIndex, int typeFullGcIndex)
      {
         if (this.resourceDeltaBuffer.LinearIndexBase < typeIndex)
         {
            this.resourceDeltaBuffer.LinearIndexBase = typeIndex;
         }
         this.resourceDeltaBuffer.Compress();
      }

      public RealTimeResourceDeltaBuffer DeltaBuffer
      {
         get { return this.resourceDeltaBuffer; }
      }

      /// <summary>
      /// Appends a copy of the last sample's instance, byte, associated instance and associated
      /// byte totals. The other four values are set to zero, which carries the totals forward
      /// without a new change.
      /// </summary>
      internal override void CopyVolatileSampleTo()
      {
         RealTimeResourceDeltaBufferItem lastItem = this.resourceDeltaBuffer.LastItem;
         this.resourceDeltaBuffer.AddVolatile(lastItem.TotalInstancesCount, lastItem.TotalBytesCount, 0, 0, 
            lastItem.TotalAssociatedInstancesCount, lastItem.TotalAssociatedBytesCount, 0, 0);
      }

      internal override void SetLinearBaseIndex(int linearIndexBase)
      {
         this.resourceDeltaBuffer.LinearIndexBase = linearIndexBase;
      }

      internal override void Compress()
      {
         this.resourceDeltaBuffer.Compress();
      }
   }

   public partial class RealTimeResourceSummaryEntry : RealTimeResourceEntry
   {
      /// <summary>
      /// A summary has no resource of its own and gets its seeded buffer through the base
      /// constructor.
      /// </summary>
      internal RealTimeResourceSummaryEntry(int expansionSize, RealTimeSourceId id)
         : base(null, expansionSize, id)
      {
      }

      internal RealTimeResourceSummaryEntry(RealTimeSourceId id)
         : base(id, null)
      {
      }

      /// <summary>
      /// Sums the last sample of one type entry into summaryAllocation. Call it once per type
      /// before VolatileCleanUp.
      /// </summary>
      internal void AddTypeVolatile(RealTimeResourceEntry typeEntry)
      {
         RealTimeResourceDeltaBufferItem zero = typeEntry.DeltaBuffer.LastItem;
         this.summaryAllocation.Add(zero);
      }

      /// <summary>
      /// Writes the summed sample into the buffer's last item, then resets the sum so the next
      /// round starts from zero.
      /// </summary>
      internal void VolatileCleanUp()
      {
         this.UpdateLastItem(ref this.summaryAllocation);
         this.summaryAllocation = default(RealTimeYieldsModel);
      }
   }

   public partial class RealTimeTypeSummaryEntry : RealTimeDataEntry
   {
      /// <summary>
      /// The delta buffer is sized and seeded with zeros at once. The GC and full-GC buffers start
      /// empty and are set up later by AddGcVolatile and AddFullGcVolatile.
      /// </summary>
      internal RealTimeTypeSummaryEntry(int expansionSize, RealTimeSourceId id)
         : base(id)
      {
         this.deltaBuffer = new RealTimeDeltaBuffer(expansionSize - 1);
         this.deltaBuffer.AddVolatile(0, 0, 0, 0);
         this.gcBuffer = new RealTimeTypeGcBuffer(0);
         this.fullGcBuffer = new RealTimeTypeFullGcBuffer(0);
      }

      internal RealTimeTypeSummaryEntry(RealTimeSourceId id)
         : base(id)
      {
         this.deltaBuffer = new RealTimeDeltaBuffer(0);
         this.gcBuffer = new RealTimeTypeGcBuffer(0);
         this.fullGcBuffer = new RealTimeTypeFullGcBuffer(0);
      }


      /// <summary>
      /// Reads and skips three header fields, then reads a count and that many association records.
      /// The records are not kept on the entry.
      /// </summary>
      private void ReadAssociated(ChunkedMemoryStream chunkedMemoryStream, int snapshotVersion)
      {
         chunkedMemoryStream.ReadInt32(); // snapshotVersion
         chunkedMemoryStream.ReadInt32(); // startRecvIndex
         chunkedMemoryStream.ReadInt64(); // linearIndex
         int associationCount = chunkedMemoryStream.ReadInt32();
         AssociatedData[] associationData = new AssociatedData[associationCount];

         for (int i = 0; i < associationData.Length; ++i)
         {
            associationData[i] = new AssociatedData(chunkedMemoryStream, snapshotVersion);
         }
      }

      private partial struct AssociatedData
      {
         internal AssociatedData(ChunkedMemoryStream chunkedMemoryStream, int snapshotVersion)
         {
            this.resourceId = chunkedMemoryStream.ReadInt32(); // resource
            // Version 659 and later read the stack id as unsigned; earlier versions read a signed
            // value and cast it to uint. Both take 4 bytes.
            if (snapshotVersion >= 659)
            {
               this.stackId = chunkedMemoryStream.ReadUInt32(); // stackId
            }
            else
            {
               this.stackId = (uint)chunkedMemoryStream.ReadInt32();
            }

            this.linearIndex = chunkedMemoryStream.ReadInt32(); // gcLinearIndex
            this.totalInst = chunkedMemoryStream.ReadInt32(); // totalInst
            this.totalSize = chunkedMemoryStream.ReadInt32(); // totalSize
            this.lifeTimeData = new LifeTimeData(chunkedMemoryStream); // lifeTimeData
         }
      }

      /// <summary>
      /// Applies the same recent-sample test as the resource entry to the delta, GC and full-GC
      /// buffers in that order, and returns true at the first buffer that passes.
      /// </summary>
      internal override bool IsCleanUp(int deltaTotalCount, 
         int gcTotalCount, int fullGcTotalCount)
      {
         int volatileCount = this.deltaBuffer.ExpandedTotalCount - deltaTotalCount;

         if (volatileCount > 0 && this.deltaBuffer.ExpandedCount > 0)
         {
            // Hack: Check that something has been sampled recently
            if (volatileCount >= this.deltaBuffer.LastItem.ReportCount)
            {
               return true;
            }
         }

         volatileCount = this.gcBuffer.ExpandedTotalCount - gcTotalCount;

         if (volatileCount > 0 && this.gcBuffer.ExpandedCount > 0)
         {
            // Hack: Check that something has been sampled recently
            if (volatileCount >= this.gcBuffer.LastItem.ReportCount)
            {
               return true;
            }
         }

         volatileCount = this.fullGcBuffer.ExpandedTotalCount - fullGcTotalCount;

         if (volatileCount > 0 && this.fullGcBuffer.ExpandedCount > 0)
         {
            // Hack: Check that something has been sampled recently
            if (volatileCount >= this.fullGcBuffer.LastItem.ReportCount)
            {
               return true;
            }
         }

         return false;
      }

      internal void SetTotalInstancesExpandedCount(GaltaVan.Profiler.RealTime.Memory.Objects.ProfileData.SnapshotHeader snapshotHeader)
      {
         this.deltaBuffer.ExpandedTotalCount = snapshotHeader.deltaCount;
         // The GC and full-GC totals are only set when those buffers already hold compressed data;
         // an empty buffer keeps its expanded total unchanged.
         if (this.gcBuffer.CompressedCount > 0)
         {
            this.gcBuffer.ExpandedTotalCount = snapshotHeader.gcCount;
         }
         if (this.fullGcBuffer.CompressedCount > 0)
         {
            this.fullGcBuffer.ExpandedTotalCount = snapshotHeader.fullGcCount;
         }
      }

      internal void ReadData(ChunkedMemoryStream chunkedMemoryStream, bool useVolatile, int expansionSize)
      {
         this.deltaBuffer.Read(chunkedMemoryStream, useVolatile, expansionSize);
         // Below 1024, association records follow the delta buffer instead of the GC and full-GC
         // buffers.
         if (expansionSize < 1024)
         {
            this.ReadAssociated(chunkedMemoryStream, expansionSize);
         }
         else
         {
            this.gcBuffer.Read(chunkedMemoryStream, useVolatile, expansionSize);
            this.fullGcBuffer.Read(chunkedMemoryStream, useVolatile, expansionSize);
         }
      }

      internal void WriteSnapshot(BinaryWriter bw, GaltaVan.Profiler.RealTime.Memory.Objects.ProfileData.SnapshotHeader snapshotHeader)
      {
         // With a header, all three buffers write volatile data up to the header's counts, and the
         // delta count drops by one when it is exactly one past the base. Without a header, each
         // buffer writes with volatile set to false and a count of zero.
         if (snapshotHeader != null)
         {
            int deltaCount = snapshotHeader.deltaCount;
            if (deltaCount == this.deltaBuffer.LinearIndexBase + 1)
            {
               deltaCount--;
            }

            this.deltaBuffer.Write(bw, true, deltaCount);
            this.gcBuffer.Write(bw, true, snapshotHeader.gcCount);
            this.fullGcBuffer.Write(bw, true, snapshotHeader.fullGcCount);
            return;
         }

         this.deltaBuffer.Write(bw, false, 0);
         this.gcBuffer.Write(bw, false, 0);
         this.fullGcBuffer.Write(bw, false, 0);
      }

      internal override int CompressedSize
      {
         get
         {
            // Per-item sizes are 28 bytes for delta, 12 for GC and 20 for full GC. For example, 3,
            // 2 and 1 items give 84 + 24 + 20 = 128.
            return this.deltaBuffer.CompressedCount * 28
               + this.gcBuffer.CompressedCount * 12
               + this.fullGcBuffer.CompressedCount * 20;
         }
      }

      internal override int VolatileSize
      {
         get
         {
            return this.deltaBuffer.VolatileCount * 28
                     + this.gcBuffer.VolatileCount * 12
                     + this.fullGcBuffer.VolatileCount * 20;
         }
      }

      /// <summary>
      /// Each buffer's base is raised on its own and never lowered. All three are compressed after
      /// the bases are set.
      /// </summary>
      internal override void SetIndexes(int typeIndex, int typeGcIndex, int typeFullGcIndex)
      {
         if (this.deltaBuffer.LinearIndexBase < typeIndex)
         {
            this.deltaBuffer.LinearIndexBase = typeIndex;
         }

         if (this.gcBuffer.LinearIndexBase < typeGcIndex)
         {
            this.gcBuffer.LinearIndexBase = typeGcIndex;
         }

         if (this.fullGcBuffer.LinearIndexBase < typeFullGcIndex)
         {
            this.fullGcBuffer.LinearIndexBase = typeFullGcIndex;
         }

         this.deltaBuffer.Compress();
         this.gcBuffer.Compress();
         this.fullGcBuffer.Compress();
      }

      public RealTimeDeltaBuffer DeltaBuffer
      {
         get { return this.deltaBuffer; }
      }

      public RealTimeTypeGcBuffer GcBuffer
      {
         get { return this.gcBuffer; }
      }

      public RealTimeTypeFullGcBuffer FullGcBuffer
      {
         get { return this.fullGcBuffer; }
      }

      internal void AddGcVolatile(int expansionSize)
      {
         // The GC buffer is sized and seeded with a zero sample only once, while it is still empty
         // and not reduced. Later calls do nothing.
         if (this.gcBuffer.ExpandedCount == 0 && !this.gcBuffer.IsReduced)
         {
            this.gcBuffer.SetExpansionSize(expansionSize - 1);
            this.gcBuffer.AddVolatile(0, 0);
         }
      }

      internal void AddFullGcVolatile(int expansionSize)
      {
         if (this.fullGcBuffer.ExpandedCount == 0 && !this.fullGcBuffer.IsReduced)
         {
            this.fullGcBuffer.SetExpansionSize(expansionSize - 1);
            this.fullGcBuffer.AddVolatile(0, 0, 0);
         }
      }

      internal void SetGcLinearBaseIndex(int gcLinearIndexBase)
      {
         // The GC base is left alone while the GC buffer has no expanded samples.
         if (this.gcBuffer.ExpandedTotalCount != 0)
         {
            this.gcBuffer.LinearIndexBase = gcLinearIndexBase;
         }
      }

      internal override void SetLinearBaseIndex(int linearIndexBase)
      {
         this.deltaBuffer.LinearIndexBase = linearIndexBase;
      }

      internal override void Compress()
      {
         this.deltaBuffer.Compress();
         this.gcBuffer.Compress();
         this.fullGcBuffer.Compress();
      }

      internal int LinearIndexBase
      {
         get { return this.deltaBuffer.LinearIndexBase; }
      }

      internal int GcLinearIndexBase
      {
         get { return this.gcBuffer.LinearIndexBase; }
      }

      /// <summary>
      /// Adds one type's latest delta sample to the running totals. These stay pending until
      /// VolatileCleanUp appends them.
      /// </summary>
      internal void AddVolatile(RealTimeTypeEntry typeEntry)
      {
         RealTimeDeltaBufferItem zero = typeEntry.DeltaBuffer.LastItem;
         this.totalInstances += zero.TotalInstancesCount;
         this.totalBytes += zero.TotalBytesCount;
         this.totalAge += zero.SumAge;
         this.totalLifeTime += zero.SumLifeTime;
      }

      internal void AddVolatileGc(RealTimeTypeEntry typeEntry)
      {
         RealTimeTypeGcBufferItem zero = typeEntry.GcBuffer.LastItem;
         this.gcUndisposedInstances += zero.UndisposedInstancesCount;
         this.gcFinalizedInstances += zero.FinalizedInstancesCount;
      }

      internal void AddVolatileFullGc(RealTimeTypeEntry typeEntry)
      {
         RealTimeTypeFullGcBufferItem zero = typeEntry.FullGcBuffer.LastItem;
         this.fullGcLiveInstances += zero.LiveInstancesCount;
         this.fullGcLiveBytes += zero.LiveBytesCount;
         this.fullGcSumAge += zero.SumAge;
      }

      /// <summary>
      /// Appends the pending totals as one new delta sample, then clears them for the next round.
      /// </summary>
      internal void VolatileCleanUp()
      {
         this.deltaBuffer.AddVolatile(this.totalInstances, this.totalBytes, this.totalAge, this.totalLifeTime);
         this.totalInstances = 0;
         this.totalBytes = 0;
         this.totalAge = 0;
         this.totalLifeTime = 0;
      }

      internal void VolatileCleanUpGc(int expansionSize)
      {
         // Makes sure the GC buffer has its seed sample before the summed sample is appended, so
         // the first real sample follows a zero baseline.
         this.AddGcVolatile(expansionSize);
         this.gcBuffer.AddVolatile(this.gcUndisposedInstances, this.gcFinalizedInstances);
         this.gcUndisposedInstances = 0;
         this.gcFinalizedInstances = 0;
      }

      internal void VolatileCleanUpFullGc(int expansionSize)
      {
         // Works like VolatileCleanUpGc but for the full-GC buffer: it seeds if needed, appends
         // live instances, live bytes and summed age, then clears them.
         this.AddFullGcVolatile(expansionSize);
         this.fullGcBuffer.AddVolatile(this.fullGcLiveInstances, this.fullGcLiveBytes, this.fullGcSumAge);
         this.fullGcLiveInstances = 0;
         this.fullGcLiveBytes = 0L;
         this.fullGcSumAge = 0;
      }
   }
}
