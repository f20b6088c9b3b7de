using System;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Compared data of the instances of one type allocated by one call stack, with the counts
    /// that only managed instances have (disposal, finalization, generations, ...).
    /// </summary>
    public class ComparedTypeCallStack : ComparedInstanceSetCallStack
    {
        private readonly ManagedType type;
        private readonly ComparedDataFlag infoFlags;

        public ComparedTypeCallStack(ConstructedCallStack callStack, ManagedType type, ComparedDataFlag infoFlags)
            : base(callStack)
        {
            this.type = type;
            this.infoFlags = infoFlags;
        }

        /// <summary>
        /// The compared data that the comparison holds.
        /// </summary>
        public ComparedDataFlag InfoFlags
        {
            get { return this.infoFlags; }
        }

        public ManagedType Type
        {
            get { return this.type; }
        }

        public int DeltaUndisposedInstancesCount
        {
            get { return this.Info.DeltaUndisposedInstancesCount; }
        }

        public int UnreachableInstancesCount
        {
            get { return this.Info.UnreachableInstancesCount; }
        }

        public long UnreachableBytesCount
        {
            get { return this.Info.UnreachableBytesCount; }
        }

        public int PeakInstancesCount
        {
            get { return this.Info.PeakInstancesCount; }
        }

        public long PeakBytesCount
        {
            get { return this.Info.PeakBytesCount; }
        }

        public int CollectedInstancesCount
        {
            get { return this.Info.CollectedInstancesCount; }
        }

        public long CollectedBytesCount
        {
            get { return this.Info.CollectedBytesCount; }
        }
    }
}
