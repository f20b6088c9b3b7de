using System;
using System.Collections.Generic;

using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Runtime;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// A managed instance of a snapshot: its id, type, size, state, allocation call stack and the
    /// instances that it references.
    /// </summary>
    public class TypeInstance
    {
        private readonly InstanceSnapshot snapshot;
        private readonly TypeInstanceId instanceId;
        private readonly RuntimeType runtimeType;
        private readonly long size;
        private readonly InstanceState state;
        private readonly CallStack callStack;
        private readonly int allocationGcCount;
        private readonly TypeInstanceId[] references;

        public TypeInstance(InstanceSnapshot snapshot, TypeInstanceId instanceId, RuntimeType runtimeType, long size,
            InstanceState state, CallStack callStack, int allocationGcCount, TypeInstanceId[] references)
        {
            if (snapshot == null)
                throw new ArgumentNullException(nameof(snapshot));
            if (runtimeType == null)
                throw new ArgumentNullException(nameof(runtimeType));
            this.snapshot = snapshot;
            this.instanceId = instanceId;
            this.runtimeType = runtimeType;
            this.size = size;
            this.state = state;
            this.callStack = callStack;
            this.allocationGcCount = allocationGcCount;
            this.references = references ?? new TypeInstanceId[0];
        }

        public TypeInstanceId InstanceId
        {
            get { return this.instanceId; }
        }

        /// <summary>
        /// The snapshot that holds the instance.
        /// </summary>
        internal InstanceSnapshot Snapshot
        {
            get { return this.snapshot; }
        }

        public RuntimeType RuntimeType
        {
            get { return this.runtimeType; }
        }

        public ManagedType ManagedType
        {
            get { return this.runtimeType.ManagedType; }
        }

        public ManagedRuntime Runtime
        {
            get { return this.runtimeType.Runtime; }
        }

        public long Size
        {
            get { return this.size; }
        }

        public InstanceState State
        {
            get { return this.state; }
        }

        /// <summary>
        /// The call stack that allocated the instance; null when it is not known.
        /// </summary>
        public CallStack CallStack
        {
            get { return this.callStack; }
        }

        /// <summary>
        /// The address of the instance in the heap, when the session included instance addresses.
        /// </summary>
        public ulong InstanceAddress { get; internal set; }

        public bool IsValid
        {
            get { return this.instanceId.HasValue; }
        }

        public bool IsReachable
        {
            get { return (this.state & InstanceState.Reachable) != 0; }
        }

        /// <summary>
        /// The instance did not exist in the snapshot that it is compared with.
        /// </summary>
        public bool IsNew
        {
            get { return (this.state & InstanceState.New) != 0; }
        }

        public bool IsDisposed
        {
            get { return (this.state & InstanceState.Disposed) != 0; }
        }

        public bool IsMemoryLeak
        {
            get { return (this.state & InstanceState.MemoryLeak) != 0; }
        }

        public int ReferencesCount
        {
            get { return this.references.Length; }
        }

        /// <summary>
        /// The number of garbage collections that the instance has survived, given the number of
        /// collections performed by its runtime.
        /// </summary>
        public int GetAge(int gcCount)
        {
            return Math.Max(0, gcCount - this.allocationGcCount);
        }

        /// <summary>
        /// The instances referenced by this one; references to unreachable instances only with
        /// IncludeUnreachable.
        /// </summary>
        public TypeInstanceId[] GetReferences(ReferencesOption option)
        {
            if ((option & ReferencesOption.IncludeUnreachable) != 0)
                return (TypeInstanceId[])this.references.Clone();

            var result = new List<TypeInstanceId>(this.references.Length);
            foreach (TypeInstanceId referenceId in this.references)
            {
                TypeInstance reference = this.snapshot.GetTypeInstance(referenceId);
                if (reference != null && reference.IsReachable)
                    result.Add(referenceId);
            }
            return result.ToArray();
        }

        public int GetReferencesCount(ReferencesOption option)
        {
            return this.GetReferences(option).Length;
        }

        /// <summary>
        /// The number of instances that reference this one; referrers that are not reachable only
        /// with IncludeUnreachable.
        /// </summary>
        public int GetReferrersCount(ReferencesOption option)
        {
            int count = 0;
            foreach (TypeInstanceId referrerId in this.snapshot.GetReferrers(this.instanceId))
            {
                TypeInstance referrer = this.snapshot.GetTypeInstance(referrerId);
                if ((option & ReferencesOption.IncludeUnreachable) != 0 || (referrer != null && referrer.IsReachable))
                    count++;
            }
            return count;
        }

        public bool HasReachableReferrers
        {
            get { return this.GetReferrersCount(ReferencesOption.AllReachable) > 0; }
        }

        /// <summary>
        /// This instance with the given state, as seen from a comparison.
        /// </summary>
        internal TypeInstance WithState(InstanceState newState)
        {
            if (newState == this.state)
                return this;
            return new TypeInstance(this.snapshot, this.instanceId, this.runtimeType, this.size, newState,
                this.callStack, this.allocationGcCount, this.references) { InstanceAddress = this.InstanceAddress };
        }

        public override string ToString()
        {
            return this.runtimeType.FullName + " " + this.instanceId.ToString();
        }
    }
}
