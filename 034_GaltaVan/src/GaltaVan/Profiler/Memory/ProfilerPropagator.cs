/*
 * Declares an abstract set of notification handlers, each a void method, that a concrete subclass
 * must implement: comparison completion, progress, an added instance filter, a finished instance
 * comparison, a profiler object paired with an optional earlier one, and a client refresh. Four of
 * the six take an OpInfoToken, and the class holds no state and sets no call order.
 */
#pragma warning disable VSTHRD002 // Don't warn for synchronous waits
namespace GaltaVan.Profiler.Memory
{
    using DotNetProfiler.Common;
    using GaltaVan.Profiler.Memory.Analysis;
    using GaltaVan.Threading;
    using System;

    internal abstract class ProfilerPropagator
    {
        internal abstract void OnCompareComplete();

        internal abstract void OnProgress(OpInfoToken opInfo, long progress, bool isComplete);

        internal abstract void OnFilterAdded(TypeInstanceFilter filter, OpInfoToken opInfo);

        internal abstract void OnInstanceComparisonComplete(ProcessSnapshotHeader? newSnapshot, TypeInstanceInformation newTypeInfo, AsyncCompareProfilerOperation? compareOp, OpInfoToken opInfo);

        internal abstract void OnProfiling(ProfilerObject profiler, ProfilerObject? oldProfiler, OpInfoToken opInfo);

        internal abstract void OnRefreshClient(ActiveSession session, bool force);
    }
}
