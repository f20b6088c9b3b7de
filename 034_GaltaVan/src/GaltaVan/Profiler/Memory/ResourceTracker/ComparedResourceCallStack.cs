using System;
using GaltaVan.Metadata.Native;

namespace GaltaVan.Profiler.Memory.ResourceTracker
{
    /// <summary>
    /// Compared data of the instances of one unmanaged resource allocated by one call stack.
    /// </summary>
    public class ComparedResourceCallStack : ComparedInstanceSetCallStack
    {
        private readonly UnmanagedResource resource;
        private readonly CallContext callContext;
        private readonly ComparedDataFlag infoFlags;

        public ComparedResourceCallStack(ConstructedCallStack callStack, UnmanagedResource resource, CallContext callContext, ComparedDataFlag infoFlags)
            : base(callStack)
        {
            this.resource = resource;
            this.callContext = callContext;
            this.infoFlags = infoFlags;
        }

        /// <summary>
        /// The context (managed, native, ...) of the first allocation counted here.
        /// </summary>
        public CallContext CallContext
        {
            get { return this.callContext; }
        }

        public ComparedDataFlag InfoFlags
        {
            get { return this.infoFlags; }
        }

        public UnmanagedResource Resource
        {
            get { return this.resource; }
        }
    }
}
