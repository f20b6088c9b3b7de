/*
 * Builds, once per retriever, the array of call stacks for a profiler comparison, merging type
 * allocation entries and unmanaged resource entries that share the same constructed call stack.
 * GetCallStacks triggers EnsureComparedCallStacksInitialized, which takes the comparison's read
 * lock, rejects the work if the comparison version differs from the one captured at construction,
 * and declares expected progress before calling the collectors. Type entries from the snapshot map
 * and, when the filter asks for it, from individual instances go into one shared dictionary keyed
 * by ConstructedCallStack, while resource entries use a dictionary of their own. Each collector
 * loop checks cancellation through the operation token and increases progress as it goes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security;
using System.ServiceModel;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ComparisonHelpers;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Threading;

using GaltaVan.Diagnostics;

namespace A
{
    /// <summary>
    /// Summary description for ComparedCallStacksRetriever.
    /// </summary>
    internal class ComparedCallStacksRetriever
    {
        // ReSharper disable once InconsistentNaming
        private static readonly GaltaVan.Diagnostics.ILogger s_logger = GaltaVan.Diagnostics.LoggerManager.GetLogger("A.TCT");
        // ReSharper disable once InconsistentNaming
        private static readonly GaltaVan.Diagnostics.ILogger Performance = GaltaVan.Diagnostics.LoggerManager.GetLogger("$Performance.GaltaVan.Profiler.Memory.ComparisonHelpers.ComparedCallStacksRetriever");

        private readonly ProfilerComparison _comparison;
        /// <summary>
        /// Captured by the caller and compared with _comparison.Version before any work, so a
        /// comparison changed after construction makes initialization throw.
        /// </summary>
        private readonly object _version;
        private readonly ProfilerSession _session;
        private readonly ProfiledProcess _process;
        private readonly XU _instancesData;
        private readonly XU _resourcesData;
        private readonly TypeAndResourceFilter _instancesFilter;
        /// <summary>
        /// _maxDepth and _visibilityLevel are passed unchanged to every call stack construction in
        /// all three collectors.
        /// </summary>
        private readonly int _maxDepth;
        private readonly FunctionVisibilityLevel _visibilityLevel;
        /// <summary>
        /// Set from the comparison during initialization and handed to each ComparedTypeCallStack
        /// created afterwards; resource stacks take their flags from a separate call instead.
        /// </summary>
        private ComparedDataFlag _comparedDataFlag;
        private readonly OpInfoToken _opInfoToken;
        /// <summary>
        /// Null until the first successful build; afterwards the same array is returned by each
        /// GetCallStacks call.
        /// </summary>
        private ComparedInstanceSetCallStack[] _callStacks;

        /// <summary>
        /// Session and process come from the comparison's primary side; the filter, depth and
        /// visibility stay fixed for the lifetime of the retriever.
        /// </summary>
        internal ComparedCallStacksRetriever(ProfilerComparison comparison, object version, TypeAndResourceFilter instancesFilter, int maxDepth, FunctionVisibilityLevel visibilityLevel, OpInfoToken opInfoToken)
        {
            _comparison = comparison;
            _version = version;
            _session = comparison.PrimarySession;
            _process = comparison.PrimaryProcess;
            _instancesData = comparison.QO;
            _resourcesData = comparison.JO;
            _opInfoToken = opInfoToken;
            _instancesFilter = instancesFilter;
            _maxDepth = maxDepth;
            _visibilityLevel = visibilityLevel;
        }

        /// <summary>
        /// Calculate call stacks.
        /// </summary>
        private void EnsureComparedCallStacksInitialized()
        {
            if (_callStacks != null) return;

            var instancesFilter = _instancesFilter.TypeFilter;
            var resourcesFilter = _instancesFilter.ResourceFilter;

            // BeginFiltering here is paired with EndFiltering in the finally block, so the filter
            // is used only between the two calls.
            if (instancesFilter != null)
                instancesFilter.BeginFiltering();

            // The read lock covers the version check and every pass over BO, NO and the instances,
            // and is released in the finally block even when cancellation throws.
            _comparison.EnterRead();
            try
            {
                if (_comparison.Version != _version)
                    throw new InvalidOperationException("Comparison has changed since operation started.");

                ThrowIfCancelled();

                // Expected progress is declared up front: BO.Count when type allocations are
                // wanted and NO.Count when resource allocations are wanted, under the same
                // conditions that run the collectors below.
                if (instancesFilter == null || instancesFilter.AllocationsIncluded != IncludeAllocations.None)
                    _opInfoToken.AddToExpectedTotalProgress(_comparison.BO.Count);

                if (resourcesFilter == null || resourcesFilter.AllocationsIncluded)
                    _opInfoToken.AddToExpectedTotalProgress(_comparison.NO.Count);

                _comparedDataFlag = _comparison.RE(instancesFilter, true);

                // With no type filter both Direct and Indirect allocations count; otherwise the
                // filter's flags are taken as an int so they can be compared with combined enum
                // values.
                int includes = instancesFilter != null ? (int) instancesFilter.AllocationsIncluded : (int) (IncludeAllocations.Direct | IncludeAllocations.Indirect);

                int count = 0;
                Dictionary<ConstructedCallStack, ComparedTypeCallStack> snapshotCallStacks = new Dictionary<ConstructedCallStack, ComparedTypeCallStack>();

                if (includes != (int) IncludeAllocations.None)
                    GetSnapshotTypeCallStacks(instancesFilter, snapshotCallStacks);

                // A null filter yields Direct|Indirect above, so the left test short-circuits
                // before instancesFilter is dereferenced. For example, a filter whose
                // AllocationsIncluded is Direct alone and that includes any instance runs both
                // collectors, and instance stacks merge into the same dictionary entries as the
                // snapshot stacks.
                if (includes != (int) (IncludeAllocations.Direct | IncludeAllocations.Indirect) && instancesFilter.IsAnyInstanceIncluded)
                    GetAvailableTypeCallStacks(instancesFilter, snapshotCallStacks);

                // This is the number of distinct type call stacks, not the number of entries read.
                count += snapshotCallStacks.Count;

                ComparedResourceCallStack[] originalResourceCallStacks = null;

                if (resourcesFilter == null || resourcesFilter.AllocationsIncluded)
                {
                    originalResourceCallStacks =
                        GetResourceCallStacks(resourcesFilter);
                    count += originalResourceCallStacks.Length;
                }

                // Type call stacks fill the front of the array and resource call stacks follow
                // them, so the result has no gaps.
                _callStacks = new ComparedInstanceSetCallStack[count];

                int index = 0;
                HDT.P<ComparedTypeCallStack>(snapshotCallStacks.Values).CopyTo(_callStacks, index);
                index += snapshotCallStacks.Count;

                if (originalResourceCallStacks != null)
                    originalResourceCallStacks.CopyTo(_callStacks, index);
            }
            finally
            {
                if (instancesFilter != null)
                    instancesFilter.EndFiltering();
                // Released after EndFiltering; every exit from the try block, including a version
                // mismatch or cancellation, passes through here.
                _comparison.LeaveRead();
            }
        }

        private void GetSnapshotTypeCallStacks(
            ITypeInstancesFilter instancesFilter, 
            IDictionary<ConstructedCallStack, ComparedTypeCallStack> callstackDict)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // With no primary process nothing is added and the dictionary is left as it was.
            if (_process == null) return;

            bool snapShotGc = _instancesData.GE.SnapshotGC;
            bool trackHeapUtilization = _session.TrackHeapUtilization;

            // One CallStack and one ConstructedCallStack are reused for every entry; only the
            // value returned by MakeReadOnly is ever kept as a dictionary key.
            CallStack callStackData = new CallStack(_process);
            ConstructedCallStack tempCallStack = new ConstructedCallStack();
            foreach (
                KeyValuePair<TypeCallStackKey, CompactComparedInfo> kvp in _comparison.BO)
            {
                ThrowIfCancelled();

                ManagedTypeId typeId = kvp.Key.L;


                CallStackId callStackId = kvp.Key.O;
                // Entries without a call stack are skipped before progress is increased.
                if (callStackId == CallStackId.Empty)
                    continue;
                callStackData.SetCallStackId(callStackId);
                CompactComparedInfo data = kvp.Value;

                ManagedType type = _process.GetManagedType(typeId);

                // The filter's IsAllocationIncluded result is reinterpreted as
                // PartialTypeCallStackFlags through int; a null filter includes both Direct and
                // Indirect, and a result of None leaves the entry out.
                PartialTypeCallStackFlags includeFlags =
                    (PartialTypeCallStackFlags)(instancesFilter != null ? (int) instancesFilter.IsAllocationIncluded(type, callStackData, data) : (int) (IncludeAllocations.Direct | IncludeAllocations.Indirect));

                if (includeFlags != PartialTypeCallStackFlags.None)
                {
                    tempCallStack.H(callStackData, _maxDepth, _visibilityLevel, _visibilityLevel, false);

                    ComparedTypeCallStack compCallStack;
                    // The lookup uses the reused tempCallStack; on a miss the value from
                    // MakeReadOnly becomes the stored key, and the new ComparedTypeCallStack is
                    // constructed with the type of the first entry that produced this stack.
                    if (!callstackDict.TryGetValue(tempCallStack, out compCallStack))
                    {
                        ConstructedCallStack csKeyRef = tempCallStack.MakeReadOnly();
                        compCallStack = new ComparedTypeCallStack(csKeyRef, type, _comparedDataFlag);
                        callstackDict.Add(csKeyRef, compCallStack);
                    }

                    // Both calls run for every included entry, whether its stack was new or
                    // already present.
                    compCallStack.ST(data, includeFlags);

                    compCallStack.OT(type);
                }
                _opInfoToken.IncreaseProgress();
            }

            stopwatch.Stop();
            // Logs the count of all entries in BO, skipped and excluded ones included, with the
            // elapsed time.
            Performance.Info(string.Format("GetTypeCallStacks, snapshot callstacks: {0}, elapsed time: {1}", _comparison.BO.Count, stopwatch.Elapsed));
        }

        /// <summary>
        /// Adds a stack for each instance the filter enumerates, building a fresh
        /// ConstructedCallStack per instance through Create instead of reusing one.
        /// </summary>
        private void GetAvailableTypeCallStacks(
            ITypeInstancesFilter instancesFilter, 
            Dictionary<ConstructedCallStack, ComparedTypeCallStack> compCallStacks)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            if (_session == null) return;

            bool snapShotGc = _instancesData.GE.SnapshotGC;
            bool trackHeapUtilization = _session.TrackHeapUtilization;

            foreach (
                TypeInstanceId type in _comparison.EnumInstances(instancesFilter, false))
            {
                ThrowIfCancelled();
                TypeInstanceAccessor info = _comparison.GetTypeInstanceAccessor(type);

                CallStackId callStackId = info.N;
                // Instances without an allocation call stack are skipped.
                if (callStackId == CallStackId.Empty) continue;
                CallStack callStack = _process.BE(callStackId);

                var managedType = _process.GetManagedType(info.TypeId);

                ConstructedCallStack tempCallStack = ConstructedCallStack.Create(callStack, _maxDepth, _visibilityLevel, false);

                ComparedTypeCallStack compCallStack;
                if (!compCallStacks.TryGetValue(tempCallStack, out compCallStack))
                {
                    // The read-only value replaces tempCallStack before it is used both as the key
                    // and as the stack of the new entry.
                    tempCallStack = tempCallStack.MakeReadOnly();
                    compCallStack = new ComparedTypeCallStack(tempCallStack, managedType, _comparedDataFlag);
                    compCallStacks.Add(tempCallStack, compCallStack);
                }

                compCallStack.FT(info);

                compCallStack.OT(managedType);

                _opInfoToken.IncreaseProgress();
            }

            stopwatch.Stop();
            Performance.Info(string.Format("GetTypeCallStacks, snapshot callstacks: {0}, elapsed time: {1}", _comparison.BO.Count, stopwatch.Elapsed));
        }

        /// <summary>
        /// Calculates a list of resource call stacks.
        /// </summary>
        private ComparedResourceCallStack[] GetResourceCallStacks(IResourceInstancesFilter resourcesFilter)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            if (_session == null) return new ComparedResourceCallStack[0];

            CallStack callStack = new CallStack(_process);
            // Starts with a capacity of 1000; being separate from the type dictionary, a resource
            // stack never merges with a type stack even when their frames match.
            Dictionary<ConstructedCallStack, ComparedResourceCallStack> callStackDict = new Dictionary<ConstructedCallStack, ComparedResourceCallStack>(1000);
            ConstructedCallStack tempCallStack = new ConstructedCallStack();
            foreach (KeyValuePair<OCT, CompactComparedInfo> kvp in _comparison.NO)
            {
                ThrowIfCancelled();

                uint unmanagedTypeId = kvp.Key.N;
                UnmanagedResource resource = _process.GetUnmanagedResource(unmanagedTypeId);

                CallStackId callStackId = kvp.Key.O;
                if (callStackId == CallStackId.Empty)
                    continue;

                callStack.SetCallStackId(callStackId);
                CompactComparedInfo data = kvp.Value;

                // A null filter includes every resource entry; the filter sees the CallStack that
                // was just pointed at callStackId.
                if (resourcesFilter != null && !resourcesFilter.IsAllocationIncluded(resource, callStack, kvp.Value))
                    continue;

                int allocationCount = data.AllocatedInstancesCount;
                long allocationBytes = data.AllocatedBytesCount;

                tempCallStack.H(callStack, _maxDepth, _visibilityLevel, _visibilityLevel, false);
                ComparedResourceCallStack compCallStack;
                // TryGetValue leaves compCallStack null on a miss, which the check below treats as
                // a new stack.
                callStackDict.TryGetValue(tempCallStack, out compCallStack);
                if (compCallStack == null)
                {
                    // Flags are fetched from the comparison for each new resource stack, whereas
                    // type stacks share _comparedDataFlag.
                    ComparedDataFlag flags = _comparison.UE();
                    ConstructedCallStack readOnlyCallStack = tempCallStack.MakeReadOnly();
                    compCallStack = new ComparedResourceCallStack(readOnlyCallStack, resource,
                        callStack.CallContext, flags);
                    callStackDict.Add(readOnlyCallStack, compCallStack);
                }

                // Live, new-live and allocation counts and bytes from the entry are passed for
                // every entry, including ones that hit an existing stack.
                compCallStack.ET(data.LiveInstancesCount, data.NewLiveInstancesCount,
                    data.LiveBytesCount, data.NewLiveBytesCount, allocationCount, allocationBytes);

                compCallStack.LT(callStack.CallContext);

                compCallStack.NT(resource);

                _opInfoToken.IncreaseProgress();
            }

            stopwatch.Stop();
            Performance.Info(string.Format("GetResourceCallStacks, snapshot callstacks: {0}, elapsed time: {1}",
                _comparison.NO.Count, stopwatch.Elapsed));

            // The array follows the dictionary's enumeration order; with no session an empty array
            // is returned above.
            ComparedResourceCallStack[] retVal = new ComparedResourceCallStack[callStackDict.Values.Count];
            callStackDict.Values.CopyTo(retVal, 0);

            return retVal;
        }

        /// <summary>
        /// Builds on first use; if building throws before _callStacks is assigned, the field stays
        /// null and a later call starts over.
        /// </summary>
        internal ComparedInstanceSetCallStack[] GetCallStacks()
        {
            if (_callStacks == null)
                EnsureComparedCallStacksInitialized();

            return _callStacks;
        }

        /// <summary>
        /// Called at the top of each collector loop iteration, so a cancelled operation stops
        /// between entries.
        /// </summary>
        private void ThrowIfCancelled()
        {
            _opInfoToken.CheckCancelled();
        }
    }
}
