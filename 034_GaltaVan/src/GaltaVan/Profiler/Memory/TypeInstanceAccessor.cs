using System;
using System.Collections.Generic;

using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Read access to the data of an instance of the compared snapshot; an accessor of an id that
    /// the snapshot does not hold has no instance data.
    /// </summary>
    public struct TypeInstanceAccessor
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

        /// <summary>
        /// The id of the call stack that allocated the instance; the default id when it is not known.
        /// </summary>
        public CallStackId CreatedByCallStackId
        {
            get { return this.instance != null && this.instance.CallStack != null ? this.instance.CallStack.B : default(CallStackId); }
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
    }
}
