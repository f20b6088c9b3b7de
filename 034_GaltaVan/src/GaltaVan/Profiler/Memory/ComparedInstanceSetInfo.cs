using System;
using System.Diagnostics;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Compared data of one set of instances (a type, a resource, ...) between the base snapshot
    /// and the compared snapshot. Instances of the compared snapshot are added, instances of the
    /// base snapshot are removed, so the delta is the change from the base snapshot.
    /// </summary>
    public abstract class ComparedInstanceSetInfo
    {
        private readonly string name;
        private readonly ComparedDataFlag infoFlags;

        private int liveInstances;
        private long liveBytes;
        private int deltaLiveInstances;
        private long deltaLiveBytes;

        protected ComparedInstanceSetInfo(string name, ComparedDataFlag infoFlags)
        {
            this.name = name;
            this.infoFlags = infoFlags;
        }

        public string Name
        {
            get { return this.name; }
        }

        public string FullName
        {
            get { return this.name; }
        }

        public ComparedDataFlag InfoFlags
        {
            get { return this.infoFlags; }
        }

        public int LiveInstancesCount
        {
            get { return this.liveInstances; }
        }

        public long LiveBytesCount
        {
            get { return this.liveBytes; }
        }

        public int DeltaLiveInstancesCount
        {
            get { return this.deltaLiveInstances; }
        }

        public long DeltaLiveBytesCount
        {
            get { return this.deltaLiveBytes; }
        }

        /// <summary>
        /// The live instances that are new to the compared snapshot, and the instances of the base
        /// snapshot that it no longer holds.
        /// </summary>
        public virtual int NewLiveInstancesCount
        {
            get { return this.newLiveInstances; }
        }

        public virtual int RemovedLiveInstancesCount
        {
            get { return this.removedLiveInstances; }
        }

        public virtual long NewBytesCount
        {
            get { return this.newLiveBytes; }
        }

        public virtual long RemovedBytesCount
        {
            get { return this.removedLiveBytes; }
        }

        private int newLiveInstances;
        private long newLiveBytes;
        private int removedLiveInstances;
        private long removedLiveBytes;

        /// <summary>
        /// Counts live instances (already added) that the base snapshot doesn't hold.
        /// </summary>
        internal void AddNewInstances(int nInstances, long instancesSize)
        {
            this.newLiveInstances += nInstances;
            this.newLiveBytes += instancesSize;
        }

        /// <summary>
        /// Counts base snapshot instances (already removed) that the compared snapshot doesn't hold.
        /// </summary>
        internal void AddRemovedInstances(int nInstances, long instancesSize)
        {
            this.removedLiveInstances += nInstances;
            this.removedLiveBytes += instancesSize;
        }

        /// <summary>
        /// The size of the largest and of the smallest live instance; null while the set has no
        /// single instance counted.
        /// </summary>
        public long? MaxSize
        {
            get { return this.sizedInstances > 0 ? this.maxSize : (long?)null; }
        }

        public long? MinSize
        {
            get { return this.sizedInstances > 0 ? this.minSize : (long?)null; }
        }

        /// <summary>
        /// The instances allocated between the two snapshots.
        /// </summary>
        public int AllocatedInstancesCount
        {
            get { return this.allocatedInstances; }
        }

        public long AllocatedBytesCount
        {
            get { return this.allocatedBytes; }
        }

        private int sizedInstances;
        private long maxSize;
        private long minSize;
        private int allocatedInstances;
        private long allocatedBytes;

        /// <summary>
        /// Counts the allocations made between the two snapshots.
        /// </summary>
        internal void AddAllocatedInstances(int nInstances, long instancesSize)
        {
            this.allocatedInstances += nInstances;
            this.allocatedBytes += instancesSize;
        }

        /// <summary>
        /// Adds instances of the compared snapshot.
        /// </summary>
        internal void AddResourceInstances(int nInstances, long instancesSize)
        {
            this.liveInstances += nInstances;
            this.liveBytes += instancesSize;
            // Single instances give the size range: one instance of 64 bytes sets min and max to 64.
            if (nInstances == 1)
            {
                if (this.sizedInstances == 0 || instancesSize > this.maxSize)
                    this.maxSize = instancesSize;
                if (this.sizedInstances == 0 || instancesSize < this.minSize)
                    this.minSize = instancesSize;
                this.sizedInstances++;
            }
            this.deltaLiveInstances += nInstances;
            this.deltaLiveBytes += instancesSize;
            this.ValidateFlags();
        }

        /// <summary>
        /// Removes instances of the base snapshot: they count against the delta only.
        /// </summary>
        internal void RemoveResourceInstances(int nInstances, long instancesSize)
        {
            this.deltaLiveInstances -= nInstances;
            this.deltaLiveBytes -= instancesSize;
            this.ValidateFlags();
        }

        [Conditional("DEBUG")]
        protected void ValidateFlags()
        {
            Debug.Assert(this.liveInstances >= 0 && this.liveBytes >= 0, "Negative live data in " + this.name);
        }
    }
}
