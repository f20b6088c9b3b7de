using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using GaltaVan.Metadata.Managed;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The compared snapshots: the primary snapshot and the snapshot it is compared with, the
    /// compared types and the instances of the primary snapshot as seen from the comparison.
    /// </summary>
    public partial class ProfilerComparison
    {
        private ProcessSnapshotHeader primarySnapshot = ProcessSnapshotHeader.Empty;
        private ProcessSnapshotHeader comparisonSnapshot = ProcessSnapshotHeader.Empty;
        private Dictionary<ManagedType, ComparedTypeInfo> comparedTypes = new Dictionary<ManagedType, ComparedTypeInfo>();
        private Dictionary<TypeInstanceId, TypeInstance> comparedInstances = new Dictionary<TypeInstanceId, TypeInstance>();
        private readonly ReferencesFilter referencesFilter = new ReferencesFilter();

        /// <summary>
        /// Raised through the EventInvoker when a comparison has moved to the snapshots of another
        /// process.
        /// </summary>
        public event EventHandler PrimaryProcessChanged;

        /// <summary>
        /// Raised through the EventInvoker when a comparison of other snapshots is done.
        /// </summary>
        public event EventHandler ComparedSnapshotsChanged;

        public ProcessSnapshotHeader PrimarySnapshot
        {
            get { return this.primarySnapshot; }
        }

        public ProcessSnapshotHeader ComparisonSnapshot
        {
            get { return this.comparisonSnapshot; }
        }

        /// <summary>
        /// Whether a snapshot is compared with another one, so that instances can be new or
        /// removed; false when a single snapshot is shown.
        /// </summary>
        public bool HasNewAndRemovedData
        {
            get { return !this.comparisonSnapshot.IsEmpty; }
        }

        public int LiveInstancesCount
        {
            get { return this.primarySnapshot.Instances.InstancesCount; }
        }

        public long LiveBytesCount
        {
            get { return this.primarySnapshot.Instances.TotalSize; }
        }

        public int ComparisonLiveInstancesCount
        {
            get { return this.comparisonSnapshot.Instances.InstancesCount; }
        }

        public long ComparisonLiveBytesCount
        {
            get { return this.comparisonSnapshot.Instances.TotalSize; }
        }

        /// <summary>
        /// The references that the analysers add to or hide from the heap of the compared snapshot.
        /// </summary>
        public ReferencesFilter ReferencesFilter
        {
            get { return this.referencesFilter; }
        }

        /// <summary>
        /// Compares <paramref name="primarySnapshot"/> with <paramref name="comparisonSnapshot"/>
        /// (ProcessSnapshotHeader.Empty to show a single snapshot): the instances of the primary
        /// snapshot that the comparison snapshot does not hold are new, the instances of the
        /// comparison snapshot that the primary snapshot does not hold are removed. Types are
        /// matched by their managed type. The compared data is replaced when the comparison is done.
        /// </summary>
        public async Task CompareSnapshotsAsync(ProcessSnapshotHeader primarySnapshot, ProcessSnapshotHeader comparisonSnapshot, OpInfoToken token)
        {
            if (primarySnapshot == null)
                throw new ArgumentNullException(nameof(primarySnapshot));
            if (comparisonSnapshot == null)
                comparisonSnapshot = ProcessSnapshotHeader.Empty;

            token.Start("Comparing snapshots", true);
            var types = new Dictionary<ManagedType, ComparedTypeInfo>();
            var instances = new Dictionary<TypeInstanceId, TypeInstance>();
            bool processChanged;
            Interlocked.Increment(ref this.modifyCount);
            try
            {
                await Task.Run(() => CompareSnapshots(primarySnapshot.Instances, comparisonSnapshot.Instances, types, instances, token), token.CancellationToken).ConfigureAwait(false);

                using (this.EnterWrite())
                {
                    processChanged = !primarySnapshot.SameProcess(this.primarySnapshot);
                    this.primarySnapshot = primarySnapshot;
                    this.comparisonSnapshot = comparisonSnapshot;
                    this.comparedTypes = types;
                    this.comparedInstances = instances;
                    this.NewVersion();
                }
            }
            finally
            {
                Interlocked.Decrement(ref this.modifyCount);
            }

            this.OnVersionChanged();
            if (processChanged)
                this.eventInvoker.RaiseEvent(this.PrimaryProcessChanged, this, EventArgs.Empty);
            this.eventInvoker.RaiseEvent(this.ComparedSnapshotsChanged, this, EventArgs.Empty);
        }

        private static void CompareSnapshots(InstanceSnapshot primary, InstanceSnapshot comparison,
            Dictionary<ManagedType, ComparedTypeInfo> types, Dictionary<TypeInstanceId, TypeInstance> instances, OpInfoToken token)
        {
            foreach (TypeInstance instance in primary.Instances)
            {
                token.CheckCancelled();
                TypeInstance comparedInstance = comparison.Contains(instance.InstanceId)
                    ? instance.WithState(instance.State & ~InstanceState.New)
                    : instance.WithState(instance.State | InstanceState.New);
                instances.Add(comparedInstance.InstanceId, comparedInstance);
                GetComparedType(types, instance.ManagedType).AddLiveInstance(comparedInstance);
            }

            foreach (TypeInstance instance in comparison.Instances)
            {
                token.CheckCancelled();
                ComparedTypeInfo typeInfo = GetComparedType(types, instance.ManagedType);
                if (primary.Contains(instance.InstanceId))
                    typeInfo.AddRetainedInstance(instance);
                else
                    typeInfo.AddRemovedInstance(instance);
            }
        }

        private static ComparedTypeInfo GetComparedType(Dictionary<ManagedType, ComparedTypeInfo> types, ManagedType type)
        {
            ComparedTypeInfo typeInfo;
            if (!types.TryGetValue(type, out typeInfo))
            {
                typeInfo = new ComparedTypeInfo(type);
                types.Add(type, typeInfo);
            }
            return typeInfo;
        }

        /// <summary>
        /// The compared types of the last comparison.
        /// </summary>
        public ComparedTypeInfo[] GetComparedTypes()
        {
            using (this.EnterRead())
            {
                var result = new ComparedTypeInfo[this.comparedTypes.Count];
                this.comparedTypes.Values.CopyTo(result, 0);
                return result;
            }
        }

        /// <summary>
        /// The compared data of the given type; null when neither snapshot holds instances of it.
        /// </summary>
        public ComparedTypeInfo GetComparedType(ManagedType type)
        {
            using (this.EnterRead())
            {
                ComparedTypeInfo typeInfo;
                this.comparedTypes.TryGetValue(type, out typeInfo);
                return typeInfo;
            }
        }

        /// <summary>
        /// The instance of the primary snapshot with the given id, its New state set when the
        /// comparison snapshot does not hold it; null when the primary snapshot holds no such
        /// instance.
        /// </summary>
        public TypeInstance GetTypeInstance(TypeInstanceId instanceId)
        {
            using (this.EnterRead())
            {
                TypeInstance instance;
                this.comparedInstances.TryGetValue(instanceId, out instance);
                return instance;
            }
        }

        /// <summary>
        /// The resource instance of the primary snapshot with the given id; null when the primary
        /// snapshot holds no such instance.
        /// </summary>
        public ResourceTracker.ResourceInstanceBase GetResourceInstance(ResourceTracker.ResourceInstanceId instanceId)
        {
            return this.primarySnapshot.Instances.GetResourceInstance(instanceId);
        }

        /// <summary>
        /// Access to the data of the instance of the primary snapshot with the given id.
        /// </summary>
        public TypeInstanceAccessor GetTypeInstanceAccessor(TypeInstanceId instanceId)
        {
            return new TypeInstanceAccessor(instanceId, this.GetTypeInstance(instanceId));
        }
    }
}
