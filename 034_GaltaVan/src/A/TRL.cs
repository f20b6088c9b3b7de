/*
 * Finds which call stacks in a profiler comparison match given function patterns, and gathers
 * their managed-type and unmanaged-resource allocation totals into one array. The static C and P
 * build call-stack predicates from function lists; P does so through a CallStackMatcher that
 * stores the patterns as a prefix tree and caches its answer per call stack id. An instance holds
 * one such predicate and the comparison version it was created for. F takes the comparison's read
 * lock, passes each matching allocation through an AllocationCollector to B or S, and flattens the
 * per-type and per-resource results, with type entries first.
 */
namespace A {
    using GaltaVan.Metadata;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.Metadata.Native;
    using GaltaVan.Profiler;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.ResourceTracker;
    using GaltaVan.Threading;
    using System;
    using System.Collections.Generic;

    class TRL {
        internal static readonly object L = new object();

        private static readonly GaltaVan.Diagnostics.ILogger Log = GaltaVan.Diagnostics.LoggerManager.GetLogger("A.TRL");

        private static readonly GaltaVan.Diagnostics.ILogger PerformanceLog = GaltaVan.Diagnostics.LoggerManager.GetLogger("$Performance.GaltaVan.Profiler.Memory.ComparisonHelpers.FunctionDetailsRetriever");

        private static readonly object TrueObject = true;

        private readonly ProfilerComparison comparison;

        /// <summary>
        /// Version snapshot from when the operation was set up. F compares it with the comparison's
        /// current Version by reference and refuses to run if the comparison has changed.
        /// </summary>
        private object comparisonVersion;

        private readonly System.Predicate<CallStack> callStackPredicate;

        /// <summary>
        /// Every entry built by B and S is labelled with this one stack, not with the stack of the
        /// individual allocation that was matched.
        /// </summary>
        private ConstructedCallStack constructedCallStack;

        private GaltaVan.Threading.OpInfoToken opToken;

        /// <summary>
        /// A null filter means neither type nor resource allocations are filtered.
        /// </summary>
        private TypeAndResourceFilter filter;

        /// <summary>
        /// Passed unchanged to the comparison's resource pass in F.
        /// </summary>
        private readonly bool resourceOption;

        /// <summary>
        /// Only the predicate is validated; the filter may be null, and the other arguments are
        /// stored as given.
        /// </summary>
        internal TRL(ProfilerComparison comparison, object comparisonVersion, TypeAndResourceFilter filter, bool resourceOption, ConstructedCallStack constructedCallStack, System.Predicate<CallStack> callStackPredicate, GaltaVan.Threading.OpInfoToken opToken) {
            ZX.L(callStackPredicate, "callStackPredicate");
            this.comparison = comparison;
            this.comparisonVersion = comparisonVersion;
            this.filter = filter;
            this.resourceOption = resourceOption;
            this.constructedCallStack = constructedCallStack;
            this.callStackPredicate = callStackPredicate;
            this.opToken = opToken;
        }

        /// <summary>
        /// Builds a predicate that runs QYL.J against each stack it is asked about and accepts the
        /// stack when at least one frame matched. The lambda captures the list returned by VBL.P,
        /// not the caller's list. Unlike CallStackMatcher, it does no caching.
        /// </summary>
        internal static System.Predicate<CallStack> C(ProfiledProcess process, IList<FunctionBase> functions, bool matchAllFunctions, IncludeAllocations includeAllocations, FunctionVisibilityLevel minimumFunctionVisibility, FunctionVisibilityLevel maximumFunctionVisibility) {
            uint[] functionIdArr;
            int i;

            ZX.L(functions, "functions");

            ZX.D(functions.Count == 0, "functions");

            functions = VBL.P(functions, false);

            functionIdArr = new uint[functions.Count];
            i = 0;
            foreach (FunctionBase function in functions) {
                ZX.L(functions, "functions");
                functionIdArr[i++] = function.QL;
            }

            return (CallStack callStack) => QYL.J(functions, matchAllFunctions, callStack, includeAllocations, minimumFunctionVisibility, maximumFunctionVisibility, process).MatchedFramesCount > 0;
        }

        /// <summary>
        /// Only callStacks is null-checked here. allocatingCallStacks must also be non-null,
        /// because the matcher reads it in every mode, either through AddRange or through Count.
        /// </summary>
        internal static VRL P(ProfiledProcess process, IList<IList<FunctionBase>> callStacks, IList<IList<FunctionBase>> allocatingCallStacks, FunctionBase allocatingBarrier, IncludeAllocations includeAllocations, FunctionVisibilityLevel functionVisibility) {
            ZX.L(callStacks, "baseCallStacks");

            return new CallStackMatcher(process, callStacks, allocatingCallStacks, allocatingBarrier, functionVisibility, includeAllocations);
        }

        /// <summary>
        /// Runs the type pass and then the resource pass over the comparison. It returns one entry
        /// per distinct managed type id and per distinct resource id that had a matching,
        /// filter-approved allocation.
        /// </summary>
        internal ComparedInstanceSetCallStack[] F() {
            this.comparison.EnterRead();
            try {
                AllocationCollector collector;

                collector = new AllocationCollector();
                collector.Owner = this;
                // The check runs while the read lock is held, so the version cannot change between
                // this check and the collection passes.
                if (this.comparison.Version != comparisonVersion) {
                    throw new System.InvalidOperationException("Comparison has changed since operation started.");
                }

                // The expected progress is registered before Start, and its size is the combined
                // count of the two comparison collections that the passes walk.
                opToken.AddToExpectedTotalProgress(this.comparison.TJ.Count + this.comparison.GJ.Count);
                opToken.Start("Retrieving method allocation details", true);

                collector.TypeCallStacks = new System.Collections.Generic.Dictionary<GaltaVan.Metadata.Managed.ManagedTypeId, GaltaVan.Profiler.Memory.ComparedTypeCallStack>();
                collector.TypeFilter = filter != null ? filter.TypeFilter : null;
                // AllocationsIncluded is a flags-style value: zero skips the whole type pass, and
                // the dictionary stays empty.
                if (collector.TypeFilter == null || collector.TypeFilter.AllocationsIncluded != 0) {
                    this.comparison.XQ(callStackPredicate, new GaltaVan.Profiler.Memory.ProfilerComparison.SUL(collector.AddTypeAllocation), opToken);
                }

                collector.ResourceCallStacks = new System.Collections.Generic.Dictionary<uint, GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceCallStack>();

                collector.ResourceFilter = filter != null ? filter.ResourceFilter : null;
                // Resource filters use a plain bool. With no filter, the resource pass always
                // runs.
                if (collector.ResourceFilter == null || collector.ResourceFilter.AllocationsIncluded) {
                    this.comparison.BQ(callStackPredicate, resourceOption, new GaltaVan.Profiler.Memory.ProfilerComparison.OUL(collector.AddResourceAllocation), opToken);
                }

                // Each dictionary holds at most one entry per key, so the sum sizes the array
                // exactly. For example, 3 types and 2 resources give 5 slots: indices 0–2 hold
                // types and 3–4 hold resources.
                GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack[] result = new GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack[collector.TypeCallStacks.Count + collector.ResourceCallStacks.Count];
                int index = 0;
                foreach (ComparedTypeCallStack typeCallStack in collector.TypeCallStacks.Values) {
                    result[index++] = typeCallStack;
                }

                foreach (ComparedResourceCallStack resourceCallStack in collector.ResourceCallStacks.Values) {
                    result[index++] = resourceCallStack;
                }
                
                return result;
            }
            finally {
                // The lock is released even when the version check, a callback or a cancellation
                // throws.
                this.comparison.LeaveRead();
            }
        }

        /// <summary>
        /// Get-or-create keyed by type id. The first allocation of a type creates the entry with a
        /// ZD(true) flag. Every call, including the first, merges its info through AL, so repeated
        /// calls for one type accumulate into one entry.
        /// </summary>
        private void B(ConstructedCallStack callStack, ManagedType managedType, CompactComparedInfo instanceSetInfo, System.Collections.Generic.Dictionary<GaltaVan.Metadata.Managed.ManagedTypeId, GaltaVan.Profiler.Memory.ComparedTypeCallStack> resultCallStacks) {
            GaltaVan.Profiler.Memory.ComparedTypeCallStack typeCallStack;

            if (!resultCallStacks.TryGetValue(managedType.Id, out typeCallStack)) {
                typeCallStack = new GaltaVan.Profiler.Memory.ComparedTypeCallStack(callStack, managedType, this.comparison.ZD(true));
                resultCallStacks.Add(managedType.Id, typeCallStack);
            }
            typeCallStack.AL(instanceSetInfo);
        }

        /// <summary>
        /// Same get-or-create pattern as B, keyed by resource.R. Counts are added through JL, and
        /// the call context and resource are passed on every call, not only when the entry is
        /// created.
        /// </summary>
        private void S(ConstructedCallStack callStack, UnmanagedResource resource, CallContext callContext, CompactComparedInfo instanceSetInfo, System.Collections.Generic.Dictionary<uint, GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceCallStack> resultCallStacks) {
            int allocatedInstancesCount;
            long allocatedBytesCount;

            allocatedInstancesCount = instanceSetInfo.AllocatedInstancesCount;
            allocatedBytesCount = instanceSetInfo.AllocatedBytesCount;

            // When the key is absent, TryGetValue leaves the out value null, which the next line
            // relies on.
            resultCallStacks.TryGetValue(resource.R, out ComparedResourceCallStack resourceCallStack);
            if (resourceCallStack == null) {

                ComparedDataFlag dataLoadedFlag = this.comparison.ND();
                resourceCallStack = new GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceCallStack(callStack, resource, callContext, dataLoadedFlag);
                resultCallStacks[resource.R] = resourceCallStack;
            }

            resourceCallStack.JL(instanceSetInfo.LiveInstancesCount, instanceSetInfo.NewLiveInstancesCount, instanceSetInfo.LiveBytesCount, instanceSetInfo.NewLiveBytesCount, allocatedInstancesCount, allocatedBytesCount);
            resourceCallStack.UL(callContext);
            resourceCallStack.GL(resource);
        }

        /// <summary>
        /// Defers to the operation token's cancellation check.
        /// </summary>
        private void O() {
            opToken.CheckCancelled();
        }

        /// <summary>
        /// Matches call stacks against function-sequence patterns stored as prefix trees. When any
        /// pattern is empty, every stack matches. Otherwise answers are memoised per call stack id
        /// in a thread-safe cache.
        /// </summary>
        private sealed class CallStackMatcher : VRL {
            
            private readonly GaltaVan.Profiler.ProfiledProcess process;
            
            private readonly GaltaVan.Profiler.FunctionVisibilityLevel functionVisibility;

            private readonly GaltaVan.Profiler.IncludeAllocations includeAllocations;

            /// <summary>
            /// Patterns tried from the top frame. It stays null in Child mode or when no base
            /// stacks were given.
            /// </summary>
            private readonly FunctionBranch baseBranches;
            
            /// <summary>
            /// Patterns tried at the top frame and at each outer frame up to the barrier.
            /// </summary>
            private readonly FunctionBranch allocatingBranches;

            private readonly GaltaVan.Metadata.FunctionBase allocatingBarrier;

            /// <summary>
            /// Set when a pattern list contains an empty stack, which matches everything and skips
            /// all tree walks.
            /// </summary>
            private readonly bool matchAll;

            /// <summary>
            /// Indexed by a call-tree node's T value to get that frame's function.
            /// </summary>
            private readonly HB<ICallStackFrame> frames;

            /// <summary>
            /// Not readonly so that R can swap in a fresh dictionary.
            /// </summary>
            private System.Collections.Concurrent.ConcurrentDictionary<GaltaVan.Profiler.CallStackId, bool> matchCache = new System.Collections.Concurrent.ConcurrentDictionary<GaltaVan.Profiler.CallStackId, bool>();

            /// <summary>
            /// Trie node. A child mapped to null marks the end of a pattern. Keys use reference
            /// equality, so distinct FunctionBase objects never share a branch even if Equals would
            /// treat them as equal.
            /// </summary>
            private class FunctionBranch {

                internal readonly System.Collections.Generic.Dictionary<GaltaVan.Metadata.FunctionBase, FunctionBranch> Children = new System.Collections.Generic.Dictionary<GaltaVan.Metadata.FunctionBase, FunctionBranch>(GaltaVan.Internal.Collections.ReferenceEqualityComparer<GaltaVan.Metadata.FunctionBase>.Comparer);
            }
            
            internal CallStackMatcher(ProfiledProcess process, IList<IList<FunctionBase>> callStacks, IList<IList<FunctionBase>> allocatingCallStacks, FunctionBase allocatingBarrier, FunctionVisibilityLevel functionVisibility, IncludeAllocations includeAllocations) {
                this.process = process;
                this.functionVisibility = functionVisibility;
                this.includeAllocations = includeAllocations;
                this.allocatingBarrier = allocatingBarrier;
                this.frames = process.HL;

                // In Child mode both lists go into a single allocating tree. If any stack in
                // either list is empty, everything matches and construction stops early.
                if (includeAllocations == GaltaVan.Profiler.IncludeAllocations.Child) {
                    var allStacks = new List<IList<FunctionBase>>(callStacks);
                    allStacks.AddRange(allocatingCallStacks);
                    this.allocatingBranches = CreateBranches(functionVisibility, allStacks);
                    if (this.allocatingBranches == null) {
                        this.matchAll = true;
                        return;
                    }
                }
                else {
                    // Otherwise each list gets its own tree only when non-empty. If both lists are
                    // empty, both trees stay null and M returns false for every stack.
                    if (callStacks.Count > 0) {
                        this.baseBranches = CreateBranches(functionVisibility, callStacks);
                        if (this.baseBranches == null) {
                            this.matchAll = true;
                        }
                    }

                    if (allocatingCallStacks.Count > 0) {
                        this.allocatingBranches = CreateBranches(functionVisibility, allocatingCallStacks);
                        if (this.allocatingBranches == null) {
                            this.matchAll = true;
                        }
                    }
                }
            }

            /// <summary>
            /// Inserts each pattern path from the root. A shorter pattern subsumes longer ones:
            /// after [A,B,C] comes root→A→B→C:null; adding [A,B] then sets A's child B to null,
            /// dropping C. Adding [A,B,C] after [A,B] stops at the null B, and nothing changes. Any
            /// empty pattern returns null, even after others were inserted.
            /// </summary>
            private FunctionBranch CreateBranches(FunctionVisibilityLevel functionVisibility, IList<IList<FunctionBase>> callStacks) {

                var root = new FunctionBranch();
                foreach (var callStack in callStacks) {
                    if (callStack.Count == 0)
                        return null;

                    var parentBranch = root;
                    FunctionBranch currentBranch = null;
                    FunctionBase leafFunction = null;
                    foreach (var function in callStack) {
                        var nextFunction = function;
                        // Null functions and those with GL set become the SkippedFrames wildcard.
                        if (nextFunction == null || nextFunction.GL) {
                            nextFunction = SpecialFunction.SkippedFrames;
                        }

                        FunctionBranch nextBranch;
                        // A null value found here means an existing shorter pattern already ends
                        // at this point. The loop then clears currentBranch so that nothing gets
                        // inserted.
                        if (!parentBranch.Children.TryGetValue(nextFunction, out nextBranch)) {
                            // The next function isn't already in the branch, so add it.
                            nextBranch = new FunctionBranch();
                            parentBranch.Children.Add(nextFunction, nextBranch);
                        }
                        else if (nextBranch == null) {
                            // Leaf node, matching complete
                            currentBranch = null;
                            break;
                        }

                        leafFunction = nextFunction;
                        currentBranch = parentBranch;
                        parentBranch = nextBranch;
                    }

                    // Ended in mid-branch, so insert a "leaf" node to match it up.
                    if (currentBranch != null)
                        currentBranch.Children[leafFunction] = null;
                }

                return root;
            }

            /// <summary>
            /// Walks outward from the top frame. At each frame it tries the base tree (only under
            /// the includeAllocations ordering check) and then the allocating tree. The walk stops
            /// at the first match, when there is no allocating tree, at the barrier function, or
            /// when frames run out.
            /// </summary>
            public bool M(CallStack callStack) {
                if (matchAll) return true;

                bool matches;
                // Stacks with the same id reuse the earlier answer without walking frames.
                if (matchCache.TryGetValue(callStack.B, out matches)) {
                    return matches;
                }

                var callTreeNode = callStack.TopNode;
                var alloc = this.baseBranches;
                var allocParent = this.allocatingBranches;
                var includeAlloc = GaltaVan.Profiler.IncludeAllocations.Direct;
                while (callTreeNode.HasFrame) {
                    var node = callTreeNode;
                    var function = this.frames[node.T].Function;
                    if (alloc != null && includeAlloc <= includeAllocations && CheckNode(callTreeNode, alloc)) {
                        matches = true; // Found full match
                        break;
                    }

                    // Without allocating patterns, only the top frame is ever checked against the
                    // base tree.
                    if (allocParent == null)
                        break;

                    if (CheckNode(callTreeNode, allocParent)) {
                        matches = true; // Found full match
                        break;
                    }

                    // The barrier frame is itself checked against both trees before the walk
                    // stops.
                    if (allocatingBarrier != null && allocatingBarrier == function)
                        break;

                    // After the top frame, base patterns apply only if includeAllocations is at
                    // least Child in the enum's order.
                    includeAlloc = GaltaVan.Profiler.IncludeAllocations.Child;

                    callTreeNode = this.process.EL(callTreeNode.R);
                }

                // Concurrent callers may compute the same id twice. TryAdd keeps the first stored
                // result, and both results come from the same walk logic.
                matchCache.TryAdd(callStack.B, matches);

                return matches;
            }

            /// <summary>
            /// Follows the tree downward while moving outward through frames. A frame with no
            /// matching child can be absorbed by a SkippedFrames child, which then swallows further
            /// unmatched frames until a real child matches. Reaching a null child means a full
            /// match; running out of frames means no match.
            /// </summary>
            private bool CheckNode(CallTreeNode start, FunctionBranch alloc) {
                if (alloc == null)
                    return true;

                FunctionBranch childAlloc;

                bool matches = false;
                var callTreeNode = start;
                var allocParent = alloc;
                bool skippedFrames = false;
                while (callTreeNode.HasFrame) {
                    var function = this.frames[callTreeNode.T].Function;

                    if (allocParent.Children.TryGetValue(function, out childAlloc)) {
                        allocParent = childAlloc;
                        skippedFrames = function == GaltaVan.Metadata.SpecialFunction.SkippedFrames;
                    }
                    else {
                        // When QYL.D is true for a frame that has no matching child, the match
                        // fails outright instead of being treated as a skippable frame.
                        if (QYL.D(function, this.functionVisibility, true))
                            break;

                        // The skipped-frames step is taken only once per run of unmatched frames.
                        // While already skipping, the frame is consumed without moving down the
                        // tree.
                        if (!skippedFrames) {
                            if (!allocParent.Children.TryGetValue(GaltaVan.Metadata.SpecialFunction.SkippedFrames, out childAlloc))
                                break;

                            skippedFrames = true;
                            allocParent = childAlloc;
                        }
                    }

                    // Advances before the leaf test, so a pattern that ends on the outermost frame
                    // still counts as a match.
                    callTreeNode = this.process.EL(callTreeNode.R);
                    if (allocParent == null) {
                        matches = true; // Found full match
                        break;
                    }
                }
                return matches;
            }

            /// <summary>
            /// Drops all cached answers. The barrier keeps the new dictionary's construction from
            /// being reordered after its publication to other threads.
            /// </summary>
            public void R() {
                var freshDict = new System.Collections.Concurrent.ConcurrentDictionary<GaltaVan.Profiler.CallStackId, bool>();
                System.Threading.Thread.MemoryBarrier();
                matchCache = freshDict;
            }
        }

        /// <summary>
        /// Holds the per-call state for F's two passes and routes each accepted allocation back to
        /// the owning TRL's B or S.
        /// </summary>
        private sealed class AllocationCollector {

            public GaltaVan.Profiler.Memory.ITypeInstancesFilter TypeFilter;

            public Dictionary<GaltaVan.Metadata.Managed.ManagedTypeId, GaltaVan.Profiler.Memory.ComparedTypeCallStack> TypeCallStacks;

            public IResourceInstancesFilter ResourceFilter;

            public Dictionary<uint, GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceCallStack> ResourceCallStacks;

            public TRL Owner;

            /// <summary>
            /// Without a filter, all flags are set. The filter's result only decides inclusion,
            /// because B receives the whole info record.
            /// </summary>
            internal void AddTypeAllocation(GaltaVan.Profiler.CallStack callStack, GaltaVan.Metadata.Managed.ManagedType type, GaltaVan.Profiler.Memory.CompactComparedInfo instanceSetInfo) {
                var flags = GaltaVan.Profiler.Memory.PartialTypeCallStackFlags.All;
                var filter = this.TypeFilter;
                if (filter != null)
                    flags = filter.IsAllocationIncluded(type, callStack, instanceSetInfo);

                if (flags != 0)
                    this.Owner.B(this.Owner.constructedCallStack, type, instanceSetInfo, this.TypeCallStacks);
            }

            /// <summary>
            /// The resource entry takes its call context from the allocation's own stack, but it is
            /// still labelled with the owner's constructed call stack.
            /// </summary>
            internal void AddResourceAllocation(CallStack callStack, UnmanagedResource resource, CompactComparedInfo instanceSetInfo) {

                var include = true;
                var filter = this.ResourceFilter;
                if (filter != null)
                    include = filter.IsAllocationIncluded(resource, callStack, instanceSetInfo);

                if (include)
                    this.Owner.S(this.Owner.constructedCallStack, resource, callStack.CallContext, instanceSetInfo, this.ResourceCallStacks);
            }
        }
    }
}
