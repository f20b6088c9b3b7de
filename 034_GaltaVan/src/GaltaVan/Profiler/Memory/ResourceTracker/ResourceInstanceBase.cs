using System;
using System.Collections.Generic;

using GaltaVan.Metadata.Native;

namespace GaltaVan.Profiler.Memory.ResourceTracker
{
    /// <summary>
    /// An instance of an unmanaged resource (a handle, a block of native memory, ...) tracked by
    /// the resource tracker. An instance can be nested in an outer instance, e.g. a memory block
    /// of a heap.
    /// </summary>
    public abstract partial class ResourceInstanceBase
    {
        private readonly ResourceInstanceId instanceId;
        private readonly UnmanagedResource resource;
        private readonly ulong unmanagedInstanceId;
        private readonly long size;
        private readonly CallStack callStack;
        private readonly ResourceInstanceId outerInstanceId;
        private List<ResourceInstanceId> innerInstances;
        private bool isNew;
        private byte[] argumentData;

        protected ResourceInstanceBase(ResourceInstanceId instanceId, UnmanagedResource resource, ulong unmanagedInstanceId,
            long size, CallStack callStack, ResourceInstanceId outerInstanceId)
        {
            this.instanceId = instanceId;
            this.resource = resource;
            this.unmanagedInstanceId = unmanagedInstanceId;
            this.size = size;
            this.callStack = callStack;
            this.outerInstanceId = outerInstanceId;
        }

        public ResourceInstanceId InstanceId
        {
            get { return this.instanceId; }
        }

        public UnmanagedResource Resource
        {
            get { return this.resource; }
        }

        /// <summary>
        /// The identifier of the instance in the profiled process, e.g. the handle value or the
        /// address of the memory block.
        /// </summary>
        public ulong UnmanagedInstanceId
        {
            get { return this.unmanagedInstanceId; }
        }

        public long Size
        {
            get { return this.size; }
        }

        /// <summary>
        /// The call stack that allocated the instance; null when it is not known.
        /// </summary>
        public CallStack CallStack
        {
            get { return this.callStack; }
        }

        /// <summary>
        /// The call stack that allocated the instance, in the given process; null when it is not known.
        /// </summary>
        public CallStack GetCallStack(ProfiledProcess process)
        {
            if (this.callStack == null || process == null)
                return this.callStack;
            CallStack processCallStack = new CallStack(process);
            processCallStack.SetCallStackId(this.callStack.CallStackId);
            return processCallStack;
        }

        /// <summary>
        /// The stored values of the creation function's parameters that are marked
        /// StoreWithResource, in declaration order; empty when none were stored.
        /// </summary>
        public byte[] GetArgumentData()
        {
            return this.argumentData ?? new byte[0];
        }

        internal void SetArgumentData(byte[] argumentData)
        {
            this.argumentData = argumentData;
        }

        /// <summary>
        /// The instance this one is nested in; Empty when it is not nested.
        /// </summary>
        public ResourceInstanceId OuterInstanceId
        {
            get { return this.outerInstanceId; }
        }

        /// <summary>
        /// The instance did not exist in the snapshot that it is compared with.
        /// </summary>
        public bool IsNew
        {
            get { return this.isNew; }
        }

        internal void SetIsNew(bool isNew)
        {
            this.isNew = isNew;
        }

        internal void AddInnerInstance(ResourceInstanceBase innerInstance)
        {
            if (this.innerInstances == null)
                this.innerInstances = new List<ResourceInstanceId>();
            this.innerInstances.Add(innerInstance.InstanceId);
        }

        /// <summary>
        /// The instances nested in this one.
        /// </summary>
        public ResourceInstanceId[] GetNestedInstances()
        {
            return this.innerInstances != null ? this.innerInstances.ToArray() : new ResourceInstanceId[0];
        }

        public override string ToString()
        {
            return this.resource.ResourceName + " " + this.instanceId.ToString();
        }
    }
}
