/*
 * Builds a per-function summary of compared allocations by walking the primary process's
 * allocation callstacks, first for managed types and then for unmanaged resources, and crediting
 * each visible frame's allocator in a dictionary keyed by function or grouping object. Execute
 * takes the comparison read lock, which also loads the process the Proceed methods need, so those
 * methods may only run between EnterComparison and LeaveComparison. Each Proceed method turns its
 * filter into a common callback and hands off to ProceedCallstacks. ProceedCallstacks fills a
 * private worker context and then merges it into the shared result. Once both passes are done,
 * every allocator resolves its recursion through one shared pool.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory.ComparisonHelpers;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Turns comparison callstacks into function-level allocators. For each frame, the visibility
    /// level decides whether the frame gets its own allocator, and the collapse level decides
    /// whether it becomes the caller key used for alias entries.
    /// </summary>
    internal class CallstackComparedAbstractBuilder : ComparisonAbstractBuilder
    {
        /// <summary>
        /// Frames that pass IsIncluded at this level (with the flag false) are credited through
        /// ProcessFunction.
        /// </summary>
        private readonly FunctionVisibilityLevel visibilityLevel;

        /// <summary>
        /// Passed to ProcessFunction so each credited frame also credits its assembly, namespace
        /// and type groupings, or its module.
        /// </summary>
        private bool includeNamespaces;

        /// <summary>
        /// Frames that pass IsIncluded at this level (with the flag true) become lastFunction, the
        /// callee key recorded in the next included frame's child allocations. Frames that fail it
        /// are folded into a SkipAllocator key.
        /// </summary>
        private FunctionVisibilityLevel collapseLevel;

        /// <summary>
        /// aliasCallstack reaches the base as its preserveRecursion flag, which later selects the
        /// set of unmanaged-resource callstacks that is read.
        /// </summary>
        internal CallstackComparedAbstractBuilder(Memory.ProfilerComparison comparison, object version, FunctionVisibilityLevel visibilityLevel, FunctionVisibilityLevel collapseLevel, bool includeNamespaces, bool aliasCallstack, TypeAndResourceFilter filter, OpInfoToken execToken)
            : base(comparison, filter, aliasCallstack, execToken)
        {
            this.includeNamespaces = includeNamespaces;
            this.collapseLevel = collapseLevel;
            this.visibilityLevel = visibilityLevel;
        }

        internal static readonly object ThreadAllocatorLock = new object();

        public System.Collections.Generic.IDictionary<object, ComparedAllocator> Execute()
        {
            // Must run before anything reads Process, because EnterComparison is where the process
            // is loaded. It sits outside the try, so LeaveComparison only runs once a read has
            // been entered.
            EnterComparison();
            try
            {
                CheckCancelled();

                ITypeInstancesFilter typeFilter = TypeInstanceFilter;
                IResourceInstancesFilter rf = UnmanagedResourceFilter;
                var functionAllocators = new Dictionary<Object, ComparedAllocator>(1000);

                // The progress target is one step per callstack entry, and ProceedCallstacks
                // reports one step for each entry it visits, whether or not the filter keeps it.
                Execution.AddToExpectedTotalProgress(Comparison.TypeCallstacks.Count + Comparison.UnmanagedResourceCallstacks.Count);

                // A pass is skipped only when its filter exists and reports that no allocations
                // are included; a null filter means everything is included.
                if (typeFilter == null || typeFilter.AllocationsIncluded != AllocationsIncluded.None)
                {
                    ProceedTypeCallstacksSimpleMT(typeFilter, functionAllocators);
                }

                if (rf == null || rf.AllocationsIncluded)
                {
                    ProceedUnmanagedResourceCallstacksSimpleMT(rf, functionAllocators);
                }

                // Runs after both passes have merged into functionAllocators, so each allocator is
                // processed once with the results of both passes; one pool serves all of them.
                LargeObjectPool<CompactComparedInfo> recursionPool = new LargeObjectPool<CompactComparedInfo>(null);
                foreach (ComparedAllocator ta in functionAllocators.Values)
                {
                    ta.ProcessRecursion(recursionPool);
                }

                return functionAllocators;
            }
            finally
            {
                LeaveComparison();
            }
        }

        private void ProceedTypeCallstacksSimpleMT(ITypeInstancesFilter filter, Dictionary<Object, ComparedAllocator> functionAllocators)
        {
            ProfiledProcess process = this.Process;

            if (process != null)
            {
                // A single CallStack view is rebound to each entry's id inside the callback,
                // rather than a new one being created per entry.
                var profFunctionCache = new CallStack(process);

                // Left null when there is no filter, which ProceedCallstacks treats as including
                // every flag.
                Func<TypeCallStackKey, CallStackId, CompactComparedInfo, PartialTypeCallStackFlags> includeFunc = null;
                if (filter != null)
                    includeFunc = (key, callStack, val) =>
                    {
                        ManagedType type = process.GetManagedType(key.AllocatedType);
                        profFunctionCache.SetCallStackId(callStack);
                        return filter.IsAllocationIncluded(type, profFunctionCache, val);
                    };

                ProceedCallstacks(includeFunc, Comparison.TypeCallstacks, functionAllocators);
            }
        }

        private void ProceedUnmanagedResourceCallstacksSimpleMT(IResourceInstancesFilter filter, Dictionary<Object, ComparedAllocator> functionAllocators)
        {
            ProfiledProcess process = this.Process;
            if (process != null)
            {
                var profFunctionCache = new CallStack(process);

                // The resource filter answers yes or no, so its answer is widened to the flags
                // form: false becomes None and true becomes All.
                Func<UnmanagedResourceCallstackKey, CallStackId, CompactComparedInfo, PartialTypeCallStackFlags> includeFunc = null;
                if (filter != null)
                    includeFunc = (key, callStack, val) =>
                    {
                        UnmanagedResource resource = process.GetUnmanagedResource(key.ResourceID);
                        profFunctionCache.SetCallStackId(callStack);
                        if (!filter.IsAllocationIncluded(resource, profFunctionCache, val))
                            return PartialTypeCallStackFlags.None;
                        return PartialTypeCallStackFlags.All;
                    };

                // PreserveRecursion chooses which callstack set the comparison returns.
                ProceedCallstacks(includeFunc, Comparison.GetUnmanagedResourceCallstacks(PreserveRecursion), functionAllocators);
            }
        }

        /// <summary>
        /// Credits each callstack the filter keeps into a private WorkerContext, then merges that
        /// context into functionAllocators at the end. The filter's flags are only tested against
        /// None, so any other value is handled like All.
        /// </summary>
        private void ProceedCallstacks<TKey>(Func<TKey, CallStackId, CompactComparedInfo, PartialTypeCallStackFlags> filter, IEnumerable<KeyValuePair<TKey, CompactComparedInfo>> callstacks, Dictionary<Object, ComparedAllocator> functionAllocators)
            where TKey : ICallStackKey
        {
            WorkerContext context = new WorkerContext();
            // Maps each SkipAllocator built around the last parent function to the object used as
            // its alias key.
            LargeObjectPool<SkipAllocator> skipFunctionProvider = new LargeObjectPool<SkipAllocator>(null);
            ProfiledProcess process = this.Process;

            if (process != null)
            {
                WritableGUIDWeakKeyDictionary<CallTreeNode> callTreeNodes = process.CreatedCallTreeNodes;

                foreach (var entry in callstacks)
                {
                    CheckCancelled();

                    CompactComparedInfo value = entry.Value;
                    CallStackId callid = entry.Key.CallStackId;

                    PartialTypeCallStackFlags flags = filter != null ? filter(entry.Key, callid, value) : PartialTypeCallStackFlags.All;
                    if (flags != PartialTypeCallStackFlags.None)
                    {
                        List<ICallStackFrame> callstackCopy = context.callstackCopy;
                        callstackCopy.Clear();
                        // Frames are copied into the context's reused list, so one entry's frames
                        // stay valid only until the next entry clears the list.
                        process.GetCallStackFrames(callTreeNodes[callid.GetCallTreeNodeID()], callstackCopy);

                        int callstackLength = callstackCopy.Count;

                        if (callstackLength > 0)
                        {
                            // functionPath is reset for each callstack, so ProcessFunction credits
                            // each function and each grouping at most once per callstack, however
                            // often it recurs in it.
                            context.functionPath.Clear();

                            // Only the frame at index 0 is credited as Direct; the assignment at
                            // the end of the loop makes every later frame Child.
                            IncludeAllocations include = IncludeAllocations.Direct;

                            FunctionBase lastFunction = null;
                            bool skipFunction = false;

                            ComparedAllocator lastAlloc = null;
                            // Example with frames [Alloc, Helper, Main], all passing both levels:
                            // Alloc is credited Direct and gets no alias. Helper is credited
                            // Child, Alloc is added under Helper's child allocations, and Alloc
                            // gets HasCaller. Main aliases Helper the same way and, being last,
                            // becomes IsEntry. If Helper failed the collapse level, Main's alias
                            // key would be the pooled SkipAllocator around Alloc.
                            for (int i = 0; i < callstackLength; i++)
                            {
                                FunctionBase f = callstackCopy[i].Function;

                                bool function = FunctionVisibilityHelper.IsIncluded(f, visibilityLevel, false);
                                bool parent = FunctionVisibilityHelper.IsIncluded(f, collapseLevel, true);

                                // If function should be included in output, add it to the current function allocations
                                if (function)
                                {
                                    bool truncated = f.IsTruncated;
                                    ComparedAllocator ta = this.ProcessFunction(f, truncated, includeNamespaces, include, value, context);

                                    // A null result means the function was already credited
                                    // earlier in this callstack, so the HasCaller and alias
                                    // bookkeeping are skipped for this frame.
                                    if (ta != null)
                                    {
                                        if (lastAlloc != null)
                                            lastAlloc.HasCaller = true;
                                        lastAlloc = ta;

                                        // Only create the alias at the first included function
                                        if (lastFunction != null || skipFunction)
                                        {
                                            // Check if parent was included
                                            // Note that the parent function may not have been included e.g. if an anonymous method is called, as generated anon. methods are skipped
                                            Object key;
                                            if (!skipFunction)
                                                key = lastFunction;
                                            else
                                                key = skipFunctionProvider[new SkipAllocator(lastFunction)];

                                            // The alias entry goes into the current frame's child
                                            // allocations and is credited as Child, so it adds to
                                            // BytesAndHits but not to totals.
                                            base.AddAliasFunction(key, value, ta.TotalChildAllocations);
                                        }
                                    }
                                }


                                // This update also runs for frames that were not credited, so a
                                // frame hidden at the visibility level can still serve as the next
                                // alias key.
                                if (parent)
                                {
                                    lastFunction = f;
                                    skipFunction = false;
                                }
                                else
                                    skipFunction = true;

                                include = IncludeAllocations.Child;
                            }

                            // The last allocator credited in the walk becomes the entry point of
                            // this callstack.
                            if (lastAlloc != null)
                                lastAlloc.IsEntry = true;
                        }
                    }

                    Execution.IncreaseProgress();
                }

                // Results gathered in the worker context are added to the shared dictionary only
                // once, after all entries have been walked.
                MergeDictionaries(functionAllocators, context.functionAllocators);
            }
        }
    }
}
