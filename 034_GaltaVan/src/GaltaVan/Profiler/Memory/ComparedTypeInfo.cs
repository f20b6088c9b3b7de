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

        public int NewLiveInstancesCount
        {
            get { return this.newInstances.Count; }
        }

        public long NewLiveBytesCount
        {
            get { return this.newLiveBytes; }
        }

        public int RemovedLiveInstancesCount
        {
            get { return this.removedInstances.Count; }
        }

        public long RemovedLiveBytesCount
        {
            get { return this.removedLiveBytes; }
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
            if (instance.IsNew)
            {
                this.newInstances.Add(instance.InstanceId);
                this.newLiveBytes += instance.Size;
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
        }

        /// <summary>
        /// Counts an instance of the comparison snapshot that the primary snapshot still holds:
        /// it is neither new nor removed, but the delta is taken from the comparison snapshot.
        /// </summary>
        internal void AddRetainedInstance(TypeInstance comparisonInstance)
        {
            this.RemoveResourceInstances(1, comparisonInstance.Size);
        }
    }
}
