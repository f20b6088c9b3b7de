using System;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Compared data of the instances (or resource instances) allocated by one call stack.
    /// </summary>
    public class ComparedInstanceSetCallStack
    {
        /// <summary>
        /// The counts live in one CompactComparedInfo value. Each add returns an updated value,
        /// which replaces the field.
        /// </summary>
        private readonly ConstructedCallStack callStack;
        /// <summary>
        /// Starting from Empty means a call stack with nothing added reports zero for every count.
        /// </summary>
        private CompactComparedInfo info = CompactComparedInfo.Empty;

        public ComparedInstanceSetCallStack(ConstructedCallStack callStack)
        {
            this.callStack = callStack;
        }

        public ConstructedCallStack CallStack
        {
            get { return this.callStack; }
        }

        /// <summary>
        /// The counts added so far.
        /// </summary>
        internal CompactComparedInfo Info
        {
            get { return this.info; }
        }

        /// <summary>
        /// Instance counts are int and byte counts are long, as in CompactComparedInfo.
        /// </summary>
        public int LiveInstancesCount
        {
            get { return this.info.LiveInstancesCount; }
        }

        public long LiveBytesCount
        {
            get { return this.info.LiveBytesCount; }
        }

        public int NewLiveInstancesCount
        {
            get { return this.info.NewLiveInstancesCount; }
        }

        public long NewLiveBytesCount
        {
            get { return this.info.NewLiveBytesCount; }
        }

        public int AllocatedInstancesCount
        {
            get { return this.info.AllocatedInstancesCount; }
        }

        public long AllocatedBytesCount
        {
            get { return this.info.AllocatedBytesCount; }
        }

        public int DisposedInstancesCount
        {
            get { return this.info.DisposedInstancesCount; }
        }

        public int MemoryLeakInstancesCount
        {
            get { return this.info.MemoryLeakInstancesCount; }
        }

        public int Gen0AllocsCount
        {
            get { return this.info.Gen0AllocsCount; }
        }

        public int Gen1AllocsCount
        {
            get { return this.info.Gen1AllocsCount; }
        }

        public int Gen2AllocsCount
        {
            get { return this.info.Gen2AllocsCount; }
        }

        public int LargeAllocsCount
        {
            get { return this.info.LargeAllocsCount; }
        }

        /// <summary>
        /// Counts an instance of the compared snapshot that the call stack allocated.
        /// </summary>
        internal void AddInstance(InstanceState state, long size)
        {
            // This reads and then writes the field with no lock. Concurrent adds to one call stack
            // must be ordered by the caller.
            this.info = this.info.AddInstance(state, size);
        }

        /// <summary>
        /// Counts instances that the call stack allocated between the compared snapshots.
        /// </summary>
        internal void AddAllocatedInstances(int nAllocatedInstances, long nAllocatedBytes)
        {
            // Unlike AddInstance, this has no per-instance state. It only adds to the allocated
            // totals.
            this.info = this.info.AddAllocatedInstances(nAllocatedInstances, nAllocatedBytes);
        }
    }
}
