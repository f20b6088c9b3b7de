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
    public partial class TypeInstance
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
        /// The number of garbage collections its runtime had performed when the instance was allocated.
        /// </summary>
        internal int AllocationGcCount
        {
            get { return this.allocationGcCount; }
        }

        /// <summary>
        /// The address of the instance in the heap, when the session included instance addresses.
        /// </summary>
        public ulong InstanceAddress { get; internal set; }

        /// <summary>
        /// The id of the AppDomain that holds the instance, when the session tracks AppDomains; 0 otherwise.
        /// </summary>
        public uint AppDomainId { get; internal set; }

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

        /// <summary>
        /// The instance was brought back after finalization (ReRegisterForFinalize).
        /// </summary>
        public bool IsResurrected
        {
            get { return (this.state & InstanceState.Resurrected) != 0; }
        }

        public int ReferencesCount
        {
            get { return this.references.Length; }
        }

        /// <summary>
        /// How many components of an array instance are in use (not null, not zero); null for
        /// other instances and for arrays whose components were not collected.
        /// </summary>
        public ArrayUsage? GetArrayUsage()
        {
            if (!this.ManagedType.IsArray)
                return null;
            object[] components = this.snapshot.GetFieldValues(this.instanceId);
            if (components == null)
                return null;

            int used = 0;
            foreach (object component in components)
            {
                if (component == null || (component is TypeInstanceId && (TypeInstanceId)component == TypeInstanceId.Empty))
                    continue;
                if (component.GetType().IsPrimitive && component.Equals(Activator.CreateInstance(component.GetType())))
                    continue;
                used++;
            }
            return new ArrayUsage(components.Length, used);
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
        /// At most <paramref name="maxCount"/> of the instances that reference this one; referrers
        /// that are not reachable only with IncludeUnreachable. <paramref name="truncated"/> tells
        /// whether more were left out.
        /// </summary>
        public TypeInstanceId[] GetReferrers(int maxCount, ReferencesOption option, out bool truncated)
        {
            var result = new List<TypeInstanceId>();
            truncated = false;
            foreach (TypeInstanceId referrerId in this.snapshot.GetReferrers(this.instanceId))
            {
                TypeInstance referrer = this.snapshot.GetTypeInstance(referrerId);
                if ((option & ReferencesOption.IncludeUnreachable) == 0 && (referrer == null || !referrer.IsReachable))
                    continue;
                if (result.Count == maxCount)
                {
                    truncated = true;
                    break;
                }
                result.Add(referrerId);
            }
            return result.ToArray();
        }

        /// <summary>
        /// The roots that hold this instance.
        /// </summary>
        public RootReferrer[] GetRootReferrers()
        {
            var roots = new List<RootReferrer>(this.snapshot.GetRootReferrers(this.instanceId.ToValue()));
            return roots.ToArray();
        }

        /// <summary>
        /// The roots that hold this instance and tell what they are (all but the Other kind).
        /// </summary>
        public RootReferrer[] GetIdentifiedRootReferrers()
        {
            return Array.FindAll(this.GetRootReferrers(), r => r.RootType != RootType.Other);
        }

        public int IdentifiedRootReferrersCount
        {
            get { return this.GetIdentifiedRootReferrers().Length; }
        }

        /// <summary>
        /// The fields of this instance (fields of its value type fields included) that hold a
        /// reference to <paramref name="targetId"/>; empty when no field values were collected.
        /// </summary>
        public StructuredField[] GetReferenceFieldsTo(TypeInstanceId targetId)
        {
            var fields = new List<StructuredField>();
            object[] values = this.snapshot.GetFieldValues(this.instanceId);
            if (values != null && !this.ManagedType.IsArray)
                AddReferenceFieldsTo(this.runtimeType, values, targetId, null, fields);
            return fields.ToArray();
        }

        private static void AddReferenceFieldsTo(RuntimeType type, object[] values, TypeInstanceId targetId,
            Func<StructuredField, StructuredField> outer, List<StructuredField> fields)
        {
            var typeFields = new List<TypeField>();
            for (RuntimeType t = type; t != null; t = t.BaseType)
                typeFields.InsertRange(0, t.GetInstanceFields());

            for (int i = 0; i < typeFields.Count && i < values.Length; i++)
            {
                TypeField field = typeFields[i];
                if (values[i] is TypeInstanceId && (TypeInstanceId)values[i] == targetId)
                {
                    var structuredField = new StructuredField(field, null);
                    fields.Add(outer != null ? outer(structuredField) : structuredField);
                }
                else if (values[i] is object[] && field.FieldType != null)
                {
                    // A value type field: its own fields are reached through it.
                    Func<StructuredField, StructuredField> nestedOuter = inner => new StructuredField(field, inner);
                    AddReferenceFieldsTo(field.FieldType, (object[])values[i], targetId,
                        outer != null ? (Func<StructuredField, StructuredField>)(inner => outer(nestedOuter(inner))) : nestedOuter, fields);
                }
            }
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
