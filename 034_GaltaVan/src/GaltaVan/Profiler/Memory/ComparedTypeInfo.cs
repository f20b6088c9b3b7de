using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Compared data of the instances of one managed type: the live instances of the primary
    /// snapshot, the ones that are new to it and the ones removed since the comparison snapshot.
    /// </summary>
    public class ComparedTypeInfo : ComparedInstanceSetInfo
    {
        private const ComparedDataFlag TypeDataFlags =
            ComparedDataFlag.LiveInstances | ComparedDataFlag.NewLiveInstances | ComparedDataFlag.RemovedLiveInstances | ComparedDataFlag.DeltaLiveInstances
            | ComparedDataFlag.LiveBytes | ComparedDataFlag.NewLiveBytes | ComparedDataFlag.RemovedLiveBytes | ComparedDataFlag.DeltaLiveBytes;

        private readonly ManagedType type;
        private readonly List<TypeInstanceId> newInstances = new List<TypeInstanceId>();
        private readonly List<TypeInstanceId> removedInstances = new List<TypeInstanceId>();
        private long newLiveBytes;
        private long removedLiveBytes;

        internal ComparedTypeInfo(ManagedType type)
            : base(type.FullName, TypeDataFlags)
        {
            this.type = type;
        }

        public ManagedType TypeInfo
        {
            get { return this.type; }
        }

        public override int NewLiveInstancesCount
        {
            get { return this.newInstances.Count; }
        }

        public long NewLiveBytesCount
        {
            get { return this.newLiveBytes; }
        }

        public override int RemovedLiveInstancesCount
        {
            get { return this.removedInstances.Count; }
        }

        public long RemovedLiveBytesCount
        {
            get { return this.removedLiveBytes; }
        }

        public override long NewBytesCount
        {
            get { return this.newLiveBytes; }
        }

        public override long RemovedBytesCount
        {
            get { return this.removedLiveBytes; }
        }

        /// <summary>
        /// Live disposed instances: all, the new ones, and the change from the base snapshot;
        /// the removed ones are the disposed instances of the base snapshot no longer held.
        /// </summary>
        public int DisposedInstancesCount => this.disposed.Live;
        public int NewDisposedInstancesCount => this.newDisposed;
        public int RemovedDisposedInstancesCount => this.removedDisposed;
        public int DeltaDisposedInstancesCount => this.disposed.Delta;

        /// <summary>
        /// Live instances of a disposable type that have not been disposed.
        /// </summary>
        public int UndisposedInstancesCount => this.undisposed.Live;
        public int DeltaUndisposedInstancesCount => this.undisposed.Delta;

        public int MemoryLeakInstancesCount => this.memoryLeaks.Live;
        public int DeltaMemoryLeakInstancesCount => this.memoryLeaks.Delta;

        /// <summary>
        /// Live instances that no root reaches.
        /// </summary>
        public int UnreachableInstancesCount => this.unreachableInstances;
        public long UnreachableBytesCount => this.unreachableBytes;

        // Finalizations, allocations per generation, peaks and collections are not in the
        // snapshots that this comparison reads: null means not collected. The held sizes are
        // null until the analysis has calculated them.
        public int? FinalizedInstancesCount => null;
        public int? DeltaFinalizedInstancesCount => null;
        public int? Gen0AllocsCount => null;
        public int? Gen1AllocsCount => null;
        public int? Gen2AllocsCount => null;
        public int? LargeAllocsCount => null;
        public int? PeakInstancesCount => null;
        public long? PeakBytesCount => null;
        public int? CollectedInstancesCount => null;
        public long? CollectedBytesCount => null;
        public int? HeldInstancesCount => this.heldSize?.InstancesCount;
        public long? HeldBytesCount => this.heldSize?.BytesCount;

        private ExtendedSize? heldSize;

        internal void SetHeldSize(ExtendedSize? size)
        {
            this.heldSize = size;
        }

        private struct StateCount
        {
            internal int Live;
            internal int Delta;
        }

        private StateCount disposed;
        private StateCount undisposed;
        private StateCount memoryLeaks;
        private int newDisposed;
        private int removedDisposed;
        private int unreachableInstances;
        private long unreachableBytes;

        /// <summary>
        /// Counts the states of an instance of the primary snapshot (sign 1) or of the base
        /// snapshot (sign -1, delta only).
        /// </summary>
        private void CountStates(TypeInstance instance, int sign)
        {
            bool undisposedInstance = this.type.IsDisposable && !instance.IsDisposed;
            if (sign > 0)
            {
                if (instance.IsDisposed) this.disposed.Live++;
                if (undisposedInstance) this.undisposed.Live++;
                if (instance.IsMemoryLeak) this.memoryLeaks.Live++;
                if (!instance.IsReachable)
                {
                    this.unreachableInstances++;
                    this.unreachableBytes += instance.Size;
                }
            }
            if (instance.IsDisposed) this.disposed.Delta += sign;
            if (undisposedInstance) this.undisposed.Delta += sign;
            if (instance.IsMemoryLeak) this.memoryLeaks.Delta += sign;
        }

        public ReadOnlyCollection<TypeInstanceId> NewInstances
        {
            get { return this.newInstances.AsReadOnly(); }
        }

        public ReadOnlyCollection<TypeInstanceId> RemovedInstances
        {
            get { return this.removedInstances.AsReadOnly(); }
        }

        /// <summary>
        /// Adds a live instance of the primary snapshot.
        /// </summary>
        internal void AddLiveInstance(TypeInstance instance)
        {
            this.AddResourceInstances(1, instance.Size);
            this.CountStates(instance, 1);
            if (instance.IsNew)
            {
                this.newInstances.Add(instance.InstanceId);
                this.newLiveBytes += instance.Size;
                if (instance.IsDisposed)
                    this.newDisposed++;
            }
        }

        /// <summary>
        /// Adds a live instance of the comparison snapshot that the primary snapshot no longer
        /// holds.
        /// </summary>
        internal void AddRemovedInstance(TypeInstance instance)
        {
            this.RemoveResourceInstances(1, instance.Size);
            this.removedInstances.Add(instance.InstanceId);
            this.removedLiveBytes += instance.Size;
            this.CountStates(instance, -1);
            if (instance.IsDisposed)
                this.removedDisposed++;
        }

        /// <summary>
        /// Counts an instance of the comparison snapshot that the primary snapshot still holds:
        /// it is neither new nor removed, but the delta is taken from the comparison snapshot.
        /// </summary>
        internal void AddRetainedInstance(TypeInstance comparisonInstance)
        {
            this.RemoveResourceInstances(1, comparisonInstance.Size);
            this.CountStates(comparisonInstance, -1);
        }
    }
}
