/*
 * Turns each created, freed and included resource instance into per-function allocation statistics
 * by walking its call stack. CompareAllocators enters the comparison's read section, registers
 * expected progress, and feeds type and resource instances through ProcessInstances, each
 * optionally screened by a filter callback. ProcessInstances credits each visible frame via
 * AddFunctionAllocator, records the previous entry-visible frame as a child of the next credited
 * frame, and merges its per-pass dictionary into the shared result. CompareAllocators then lets
 * every top-level allocator process its statistics against one shared cache.
 */
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;
using System;
using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory
{
    internal class FunctionAllocatorComparer : AllocatorComparerBase
    {
        private readonly FunctionVisibilityLevel entryVisibility;
        private bool hideRecursion;
        private FunctionVisibilityLevel visibility;
        #region Constructors
        internal FunctionAllocatorComparer(ProfilerComparison comparison, object comparisonVersion,
            FunctionVisibilityLevel visibility, FunctionVisibilityLevel entryVisibility,
            bool hideRecursion, bool avoidSkipping, TypeAndResourceFilter filter, OpInfoToken token)
            : base(comparison, filter, avoidSkipping, token)
        {
            this.hideRecursion = hideRecursion;
            this.visibility = visibility;
            this.entryVisibility = entryVisibility;
        }
        #endregion
        #region Internal methods
        internal static readonly object SyncRoot = new object();
        /// <summary>
        /// Returns top-level allocators keyed by function or grouping; the read section entered by
        /// EnterRead is left in finally even on cancellation or error.
        /// </summary>
        public IDictionary<object, ComparedAllocator> CompareAllocators()
        {
            EnterRead();
            try
            {
                CheckCancelled();

                ITypeInstancesFilter typeFilter = TypeFilter;
                IResourceInstancesFilter resourceFilter = ResourceFilter;

                var result = new Dictionary<object, ComparedAllocator>(1000);

                // Expected progress counts created and freed instances; ProcessInstances reports
                // one step per instance it reads, whether or not the filter keeps it.
                Token.AddToExpectedTotalProgress(
                    Comparison.CreatedInstances.Count + Comparison.FreedInstances.Count);

                // With no filter everything is included; a type filter whose AllocationsIncluded
                // is None skips type instances entirely.
                if (typeFilter == null || typeFilter.AllocationsIncluded != AllocationKind.None)
                    AddTypeInstances(typeFilter, result);

                if (resourceFilter == null || resourceFilter.AllocationsIncluded)
                    AddResourceInstances(resourceFilter, result);

                var incInfoCache = new KeyedGrow<CompactComparedInfo>(null);
                foreach (ComparedAllocator comparedAllocator in result.Values)
                    comparedAllocator.ProcessStatistics(incInfoCache);

                return result;
            }
            finally
            {
                LeaveRead();
            }
        }

        private void AddTypeInstances(
            ITypeInstancesFilter typeFilter,
            Dictionary<object, ComparedAllocator> instanceSets)
        {
            var profiledProcess = PrimaryProcess;
            if (profiledProcess != null)
            {
                var callStack = new CallStack(profiledProcess);
                // Left null without a filter, in which case ProcessInstances keeps every instance.
                Func<ComparisonHelpers.TypeCallStackKey, CallStackId, CompactComparedInfo, PartialTypeCallStackFlags> preAddFunc = null;
                if (typeFilter != null)
                {
                    preAddFunc = (k, cs, info) =>
                    {
                        ManagedType type = profiledProcess.GetManagedType(k.Type);

                        // The single CallStack object is repointed at each instance's stack before
                        // the filter sees it, so it describes only the current instance during
                        // that call.
                        callStack.SetCallStackId(cs);
                        var flags = typeFilter.IsAllocationIncluded(type, callStack, info);
                        return flags;
                    };
                }

                // Created and freed instances go into the same dictionary; the second pass merges
                // into allocators the first created.
                ProcessInstances(preAddFunc, Comparison.CreatedInstances, instanceSets);
                ProcessInstances(preAddFunc, Comparison.FreedInstances, instanceSets);
            }
        }

        private void AddResourceInstances(
            IResourceInstancesFilter resourceFilter,
            Dictionary<object, ComparedAllocator> instanceSets)
        {
            var profiledProcess = PrimaryProcess;
            if (profiledProcess != null)
            {
                var callStack = new CallStack(profiledProcess);
                Func<ResourceCallStackKey, CallStackId, CompactComparedInfo, PartialTypeCallStackFlags> preAddFunc = null;
                if (resourceFilter != null)
                {
                    preAddFunc = (k, cs, info) =>
                    {
                        UnmanagedResource resource = profiledProcess.GetUnmanagedResource(k.Resource);

                        callStack.SetCallStackId(cs);
                        // A resource is all-or-nothing: the filter's bool becomes None or All
                        // flags.
                        if (resourceFilter.IsAllocationIncluded(resource, callStack, info) == false)
                            return PartialTypeCallStackFlags.None;
                        else
                        {
                            return PartialTypeCallStackFlags.All;
                        }
                    };
                }

                ProcessInstances(preAddFunc, Comparison.GetIncludedResources(AvoidSkipping), instanceSets);
            }
        }

        /// <summary>
        /// Walks each instance's frames from index 0 upwards. The first frame gets Direct and every
        /// later one Child, so with frames F0, F1, F2 all visible, F0 gets current and recursive
        /// statistics, F1 and F2 only current. F1 holds F0 as a child, F2 holds F1, F0 and F1 get
        /// HasCaller, and F2 ends as IsEntry. Allocators accumulate in typeState across all
        /// instances and are merged into instanceSets once at the end.
        /// </summary>
        private void ProcessInstances<T>(
            Func<T, CallStackId, CompactComparedInfo, PartialTypeCallStackFlags> preAddFunc,
            IEnumerable<KeyValuePair<T, CompactComparedInfo>> instances,
            Dictionary<object, ComparedAllocator> instanceSets)
            where T : PartialStackInstanceKey
        {
            var indirectTypeCache = new KeyedGrow<SkipAllocator>(null);

            var profiledProcess = PrimaryProcess;
            if (profiledProcess != null)
            {
                var callTreeNodes = profiledProcess.CallTreeNodes;

                var typeState = new AllocatorState();

                foreach (var pair in instances)
                {
                    CheckCancelled();

                    var info = pair.Value;
                    var instanceCallStackId = pair.Key.CallStack;

                    // No filter means All; None drops the instance but still counts its progress.
                    PartialTypeCallStackFlags flags = preAddFunc == null
                        ? PartialTypeCallStackFlags.All
                        : preAddFunc(pair.Key, instanceCallStackId, info);
                    if (flags != PartialTypeCallStackFlags.None)
                    {
                        var functions = typeState.CallStack;
                        functions.Clear();
                        // The frame list lives in typeState and is cleared and refilled for each
                        // instance.
                        profiledProcess.GetCombinedStackFramesReverse(
                            callTreeNodes[instanceCallStackId.GetId()], functions);
                        int functionCount = functions.Count;
                        if (functionCount > 0)
                        {
                            // Reset per stack, so recursion is detected only within one instance's
                            // frames.
                            typeState.FunctionsProcessed.Clear();
                            var includeAllocations = IncludeAllocations.Direct;
                            FunctionBase? lastIncludedFunction = null;
                            bool lastWasSkip = false;
                            ComparedAllocator? callerComparedAllocator = null;
                            for (int i = 0; i < functionCount; i++)
                            {
                                ICallStackFrame frame = functions[i];
                                var function = frame.Function;

                                // include decides whether a frame is credited; includeEntry
                                // decides whether it can become the child recorded by a later
                                // frame.
                                bool include = FunctionVisibilityHelper.ShouldInclude(function, visibility, false);
                                bool includeEntry = FunctionVisibilityHelper.ShouldInclude(function, entryVisibility, true);

                                if (include)
                                {
                                    bool isTruncatedMethod = function.IsTruncated;
                                    ComparedAllocator? comparedAllocator = AddFunctionAllocator(
                                        function, isTruncatedMethod, hideRecursion,
                                        includeAllocations, info, typeState);
                                    // Null means this function was already counted on this stack,
                                    // so it neither links a child nor becomes the new caller.
                                    if (comparedAllocator != null)
                                    {
                                        // Each newly credited allocator marks the one credited
                                        // before it as having a caller.
                                        if (callerComparedAllocator != null)
                                            callerComparedAllocator.HasCaller = true;

                                        callerComparedAllocator = comparedAllocator;

                                        if (lastIncludedFunction != null || lastWasSkip)
                                        {
                                            object parentObj;
                                            if (!lastWasSkip)
                                                parentObj = lastIncludedFunction;
                                            else
                                            {
                                                // Frames after lastIncludedFunction were not
                                                // entry-visible, so the child is a SkipAllocator
                                                // built on it, which may be null, instead of the
                                                // function itself.
                                                parentObj = indirectTypeCache[new SkipAllocator(lastIncludedFunction)];
                                            }
                                            var parentInstanceSet = comparedAllocator.SubAllocators;
                                            AddChildAllocator(parentObj, info, parentInstanceSet);
                                        }
                                    }
                                }

                                if (includeEntry)
                                {
                                    lastIncludedFunction = function;
                                    lastWasSkip = false;
                                }
                                else
                                    lastWasSkip = true;

                                // Applies to every frame after index 0, whether or not index 0 was
                                // visible, so a hidden first frame leaves no Direct credit.
                                includeAllocations = IncludeAllocations.Child;
                            }

                            // The last allocator credited on this stack is marked IsEntry.
                            if (callerComparedAllocator != null)
                                callerComparedAllocator.IsEntry = true;
                        }
                    }

                    Token.IncreaseProgress();
                }
                // Merges the allocators gathered over all instances into the caller's dictionary
                // once.
                MergeAllocators(instanceSets, typeState.ParentCount);
            }
        }
        #endregion
    }
}
