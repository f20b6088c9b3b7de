using System;
using System.Collections.Generic;

using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Read access to the data of an instance of the compared snapshot; an accessor of an id that
    /// the snapshot does not hold has no instance data.
    /// </summary>
    public partial struct TypeInstanceAccessor
    {
        private readonly TypeInstanceId instanceId;
        private readonly TypeInstance instance;

        public TypeInstanceAccessor(TypeInstanceId instanceId, TypeInstance instance)
        {
            this.instanceId = instanceId;
            this.instance = instance;
        }

        public TypeInstanceId InstanceId
        {
            get { return this.instanceId; }
        }

        public bool HasInstanceData
        {
            get { return this.instance != null; }
        }

        public RuntimeTypeId TypeId
        {
            get { return this.instance != null ? this.instance.RuntimeType.Id : default(RuntimeTypeId); }
        }

        /// <summary>
        /// The id of the AppDomain that holds the instance; 0 when AppDomains are not tracked.
        /// </summary>
        public uint AppDomainId
        {
            get { return this.instance != null ? this.instance.AppDomainId : 0; }
        }

        public long Size
        {
            get { return this.instance != null ? this.instance.Size : 0; }
        }

        public InstanceState State
        {
            get { return this.instance != null ? this.instance.State : 0; }
        }

        public bool IsNew
        {
            get { return (this.State & InstanceState.New) != 0; }
        }

        public bool IsDisposed
        {
            get { return (this.State & InstanceState.Disposed) != 0; }
        }

        public bool IsReachable
        {
            get { return (this.State & InstanceState.Reachable) != 0; }
        }

        public bool IsMemoryLeak
        {
            get { return (this.State & InstanceState.MemoryLeak) != 0; }
        }

        /// <summary>
        /// The array usage of the instance; null without instance data or for other instances.
        /// </summary>
        public ArrayUsage? GetArrayUsage()
        {
            return this.instance != null ? this.instance.GetArrayUsage() : null;
        }

        /// <summary>
        /// The id of the call stack that allocated the instance; the default id when it is not known.
        /// </summary>
        public CallStackId CreatedByCallStackId
        {
            get { return this.instance != null && this.instance.CallStack != null ? this.instance.CallStack.CallStackId : default(CallStackId); }
        }

        /// <summary>
        /// The instances referenced by this one, with the references that the filter hides left
        /// out and the ones it adds included; references to unreachable instances are left out.
        /// </summary>
        public IEnumerable<TypeInstanceId> GetReferences(ReferencesFilter filter)
        {
            var references = new List<TypeInstanceId>();
            if (this.instance == null)
                return references;

            foreach (TypeInstanceId toId in this.instance.GetReferences(ReferencesOption.AllReachable))
            {
                if (filter == null || !filter.IsReferenceHidden(this.instanceId, toId))
                    references.Add(toId);
            }
            return references;
        }

        /// <summary>
        /// The GCHandle pseudo-instances referenced by this one (such as the handle of a weak
        /// reference), whether their targets are alive or not, less those the filter hides.
        /// </summary>
        public IEnumerable<TypeInstanceId> HandleReferences(ReferencesFilter filter)
        {
            var handles = new List<TypeInstanceId>();
            if (this.instance == null)
                return handles;

            foreach (TypeInstanceId toId in this.instance.GetReferences(ReferencesOption.All))
            {
                TypeInstance handle = this.instance.Snapshot.GetTypeInstance(toId);
                if (handle != null && handle.RuntimeType.IsGCHandlePseudoType
                    && (filter == null || !filter.IsReferenceHidden(this.instanceId, toId)))
                    handles.Add(toId);
            }
            return handles;
        }

        /// <summary>
        /// The address of the instance in the heap; 0 when it is not known.
        /// </summary>
        public ulong GetAddress()
        {
            return this.instance != null ? this.instance.InstanceAddress : 0;
        }

        /// <summary>
        /// Every instance reachable from this one (not the instance itself) through the references
        /// that the filter doesn't hide.
        /// </summary>
        public IEnumerable<TypeInstanceId> ReachableInstances(ReferencesFilter filter)
        {
            var reachable = new HashSet<TypeInstanceId>();
            if (this.instance == null)
                return reachable;

            var pending = new Stack<TypeInstanceId>();
            pending.Push(this.instanceId);
            while (pending.Count > 0)
            {
                TypeInstanceId fromId = pending.Pop();
                TypeInstance from = this.instance.Snapshot.GetTypeInstance(fromId);
                if (from == null)
                    continue;
                foreach (TypeInstanceId toId in new TypeInstanceAccessor(fromId, from).GetReferences(filter))
                {
                    if (toId != this.instanceId && reachable.Add(toId))
                        pending.Push(toId);
                }
            }
            return reachable;
        }

        /// <summary>
        /// The instances held by this one: those reachable from it that can't be reached from a
        /// strong root or from a reachable instance outside them without passing through it.
        /// </summary>
        public IEnumerable<TypeInstanceId> HeldInstances(ReferencesFilter filter)
        {
            var reachable = (HashSet<TypeInstanceId>)this.ReachableInstances(filter);
            if (reachable.Count == 0)
                return reachable;

            // The instances also held from elsewhere: entered from outside, or rooted themselves,
            // and all that they reach without passing through this instance.
            InstanceSnapshot snapshot = this.instance.Snapshot;
            var heldElsewhere = new HashSet<TypeInstanceId>();
            var pending = new Stack<TypeInstanceId>();
            foreach (TypeInstanceId id in reachable)
            {
                bool entered = false;
                foreach (RootReferrer root in snapshot.GetRootReferrers(id.ToValue()))
                    entered |= !root.IsWeak;
                foreach (TypeInstanceId referrerId in snapshot.GetReferrers(id))
                {
                    TypeInstance referrer = snapshot.GetTypeInstance(referrerId);
                    entered |= referrerId != this.instanceId && !reachable.Contains(referrerId)
                        && referrer != null && referrer.IsReachable
                        && (filter == null || !filter.IsReferenceHidden(referrerId, id));
                }
                if (entered && heldElsewhere.Add(id))
                    pending.Push(id);
            }

            while (pending.Count > 0)
            {
                TypeInstanceId fromId = pending.Pop();
                foreach (TypeInstanceId toId in new TypeInstanceAccessor(fromId, snapshot.GetTypeInstance(fromId)).GetReferences(filter))
                {
                    if (reachable.Contains(toId) && heldElsewhere.Add(toId))
                        pending.Push(toId);
                }
            }

            reachable.ExceptWith(heldElsewhere);
            return reachable;
        }
    }
}
