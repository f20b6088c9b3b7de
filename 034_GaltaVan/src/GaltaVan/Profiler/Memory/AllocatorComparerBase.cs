/*
 * Builds ComparedAllocator statistics from profiler call stacks for the comparers derived from it.
 * A subclass brackets its work with EnterRead and LeaveRead, which enter the comparison's read
 * section at the version captured on construction and cache its primary session and process, and
 * it polls CheckCancelled through the shared token. For each call stack, AddFunctionAllocator and
 * AddChildAllocator count an instance's statistics into flat dictionaries keyed by function.
 * AddCallStack instead threads a whole stack into a compressed prefix tree, and MergeAllocators
 * folds one finished dictionary into another. AddStatistics decides which counters each
 * IncludeAllocations value reaches.
 */
using GaltaVan.Collections;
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
    internal abstract class AllocatorComparerBase
    {
        private ProfilerComparison comparison;
        /// <summary>
        /// Snapshot of comparison.Version taken once in the constructor and passed to every
        /// EnterRead, so all reads by this comparer name the same version.
        /// </summary>
        private object comparisonVersion;
        private bool avoidSkipping;
        private ProfilerSession? primarySession;
        private ProfiledProcess? primaryProcess;
        private TypeAndResourceFilter? filter;
        private OpInfoToken token;
        /// <summary>
        /// Maps the reused scratchNamespace to a NamespaceAllocator that can be kept as a key; the
        /// factory builds one from the key's Assembly and Namespace.
        /// </summary>
        private KeyedGrow<NamespaceAllocator> namespaceAllocators = new KeyedGrow<NamespaceAllocator>(k => new NamespaceAllocator(k.Assembly, k.Namespace));
        /// <summary>
        /// One instance overwritten by every AddParents call, so it may sit in parentList but has
        /// to be exchanged through namespaceAllocators before it is stored anywhere.
        /// </summary>
        private NamespaceAllocator scratchNamespace = new NamespaceAllocator(null, "");
        private KeyedGrow<SkipAllocator> skipAllocators = new KeyedGrow<SkipAllocator>(k => new SkipAllocator(k.Allocator));
        private List<object> parentList = new List<object>();
        #region Constructors
        internal AllocatorComparerBase(ProfilerComparison comparison, TypeAndResourceFilter filter, bool avoidSkipping,
            OpInfoToken token)
        {
            this.comparison = comparison;
            this.comparisonVersion = comparison.Version;
            this.filter = filter;
            this.avoidSkipping = avoidSkipping;
            this.token = token;
        }
        #endregion
        #region Protected methods
        protected ProfilerComparison Comparison
        {
            get { return comparison; }
        }

        protected ProfilerSession? PrimarySession
        {
            get { return primarySession; }
        }

        protected ProfiledProcess? PrimaryProcess
        {
            get { return primaryProcess; }
        }

        protected bool AvoidSkipping
        {
            get { return avoidSkipping; }
        }

        protected TypeAndResourceFilter? Filter
        {
            get { return filter; }
        }

        protected ITypeInstancesFilter? TypeFilter
        {
            get { return filter == null ? null : filter.TypeFilter; }
        }

        protected IResourceInstancesFilter ResourceFilter
        {
            get { return filter == null ? null : filter.ResourceFilter; }
        }

        protected OpInfoToken Token
        {
            get { return token; }
        }

        protected object ComparisonVersion
        {
            get { return comparisonVersion; }
        }

        /// <summary>
        /// Must be matched by LeaveRead, as CompareAllocators does in a finally block; the primary
        /// session and process are re-read on each entry.
        /// </summary>
        protected void EnterRead()
        {
            comparison.EnterRead(comparisonVersion);
            primarySession = comparison.PrimarySession;
            primaryProcess = comparison.PrimaryProcess;
        }

        protected void LeaveRead()
        {
            comparison.LeaveRead();
        }

        protected void CheckCancelled()
        {
            token.CheckCancelled();
        }

        /// <summary>
        /// Adds newDict's allocators into existing, key by key, descending into SubAllocators so a
        /// whole tree merges in one call.
        /// </summary>
        protected static void MergeAllocators<T>(
            Dictionary<T, ComparedAllocator> existing,
            Dictionary<T, ComparedAllocator> newDict)
        {
            foreach (var pair in newDict)
            {
                var comparedAllocator = pair.Value;
                // A key absent from existing takes newDict's allocator object itself, not a copy,
                // so later merges into existing also change that object.
                if (existing.TryGetValue(pair.Key, out var existingComparedAllocator))
                {
                    // Only allocators with the same call stack are combined; their current
                    // statistics are summed into the existing one.
                    if (ListHelper.AreEqual<object>(comparedAllocator.CallStack, existingComparedAllocator.CallStack))
                    {
                        existingComparedAllocator.CurrentStatistics
                            = existingComparedAllocator.CurrentStatistics.Add(comparedAllocator.CurrentStatistics);

                        // A limited allocator keeps only the merged current statistics; newDict's
                        // recursive totals and sub-allocators for it are not merged.
                        if (!existingComparedAllocator.IsLimited)
                        {
                            existingComparedAllocator.RecursiveStatistics
                                = existingComparedAllocator.RecursiveStatistics.Add(comparedAllocator.RecursiveStatistics);

                            MergeAllocators(existingComparedAllocator.SubAllocators, comparedAllocator.SubAllocators);
                        }
                    }
                    else
                        throw new NotImplementedException();
                }
                else
                    existing[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// Records function as a child in instanceSet, creating it flagged Added and IsRecursive on
        /// first sight; IncludeAllocations.Child means only CurrentStatistics grows.
        /// </summary>
        protected void AddChildAllocator(
            object function,
            CompactComparedInfo info,
            Dictionary<object, ComparedAllocator> instanceSet)
        {
            if (!instanceSet.TryGetValue(function, out ComparedAllocator? child))
            {
                child = new ComparedAllocator(function, ComparedObjectFlags.Added | ComparedObjectFlags.IsRecursive);
                instanceSet.Add(function, child);
            }

            AddStatistics(child, info, IncludeAllocations.Child);
        }

        /// <summary>
        /// Counts info against function in the top-level dictionary and returns that allocator, or
        /// null when the function was already counted for this call stack. With hideRecursion its
        /// groupings are counted too, each at most once per stack.
        /// </summary>
        protected ComparedAllocator? AddFunctionAllocator(
            FunctionBase function,
            bool isTruncatedFunction,
            bool hideRecursion,
            IncludeAllocations includeAllocations,
            CompactComparedInfo info,
            AllocatorState activeInstanceSet)
        {
            object key = function == null ? ProfilerComparison.TruncatedFrameAllocator : function;

            // ProcessInstances clears this set per stack, so a repeat means recursion. Example:
            // frames A, B, A count A and B, and the second A returns null without touching
            // statistics. With no set, every frame counts.
            if (activeInstanceSet.FunctionsProcessed != null)
            {
                if (!activeInstanceSet.FunctionsProcessed.Add(key))
                    return null;
            }

            // ParentCount is the flat top-level dictionary, so every function's allocator sits at
            // the root rather than under its caller.
            var parentInstanceSet = activeInstanceSet.ParentCount;
            ComparedAllocator comparedAllocator = GetComparedAllocator(key, parentInstanceSet,
                isTruncatedFunction);

            AddStatistics(comparedAllocator, info, includeAllocations);

            // Groupings share the flat dictionary with functions, so a method of type T in
            // namespace N of assembly S also credits S, N and T; the processed set keeps a type
            // with several methods on one stack from being counted twice.
            if (hideRecursion && function != null)
            {
                GetParents(function, parentList);
                foreach (object parentFunction in parentList)
                {
                    if (!activeInstanceSet.FunctionsProcessed.Contains(parentFunction))
                    {
                        object nonRecursiveParentFunction;
                        // The scratch namespace is overwritten on the next AddParents call, so the
                        // NamespaceAllocator from namespaceAllocators is used as the key in its
                        // place.
                        if (parentFunction is NamespaceAllocator namespaceAllocator)
                            nonRecursiveParentFunction = namespaceAllocators[namespaceAllocator];
                        else
                            nonRecursiveParentFunction = parentFunction;

                        if (activeInstanceSet.FunctionsProcessed.Add(nonRecursiveParentFunction))
                        {
                            var nonRecursiveParentComparedAllocator = GetComparedAllocator(nonRecursiveParentFunction, parentInstanceSet,
                                isTruncatedFunction);

                            AddStatistics(nonRecursiveParentComparedAllocator, info, includeAllocations);
                        }
                    }
                }
                parentList.Clear();
            }

            return comparedAllocator;
        }

        /// <summary>
        /// Threads one call stack into a prefix tree rooted at ParentCount, where each node's
        /// CallStack holds a run of frames so a chain without branches takes one node. Frames are
        /// read from the end of the list backwards; with recursive set, nodes are built or split
        /// but get no statistics. Example: a first stack read as C, B, A becomes one node [C, B,
        /// A]; a second read as C, B, D matches two frames, splits that node at 2, credits it
        /// Indirect, and continues at D in its SubAllocators.
        /// </summary>
        protected void AddCallStack(
            List<object> callStack,
            IncludeAllocations includeAllocations,
            bool recursive,
            CompactComparedInfo info,
            AllocatorState activeInstanceSet)
        {
            var parentInstanceSet = activeInstanceSet.ParentCount;
            ComparedAllocator comparedAllocator;

            int callStackCount = callStack.Count;
            int callStackIndex = 0;
            while (callStackIndex < callStackCount)
            {
                // The dictionary lookup matches the first frame of the run; CountMatchingFrames
                // checks the rest against the node's stored run.
                var key = GetCallStackItem(callStack, callStackIndex);
                if (parentInstanceSet.TryGetValue(key, out comparedAllocator))
                {
                    var matchingCallStack = comparedAllocator.CallStack;
                    int matchingCallStackCount = matchingCallStack.Count;

                    int matchCount = CountMatchingFrames(callStack, callStackIndex, matchingCallStack);
                    // leftCount is the number of frames not yet consumed; the node gets
                    // includeAllocations only when the stack ends exactly where its run ends,
                    // otherwise Indirect.
                    int leftCount = callStackCount - callStackIndex;
                    if (matchCount == matchingCallStackCount)
                    {
                        if (!recursive)
                        {
                            comparedAllocator.IsRecursive = false;
                            AddStatistics(comparedAllocator, info,
                               matchCount == leftCount ? includeAllocations : IncludeAllocations.Indirect);
                        }
                    }
                    else
                    {
                        // Partial match, but we have to split the current combined drill path
                        comparedAllocator.SplitCombinedCallStack(matchCount, false);

                        if (!recursive)
                        {
                            comparedAllocator.IsRecursive = false;
                            AddStatistics(comparedAllocator, info,
                                matchCount == leftCount ? includeAllocations : IncludeAllocations.Indirect);
                        }
                    }

                    parentInstanceSet = comparedAllocator.SubAllocators;
                    callStackIndex += matchCount;
                }
                else
                {
                    // No node starts with this frame, so the rest of the stack becomes one new
                    // node and the loop ends because callStackIndex reaches callStackCount.
                    comparedAllocator = new ComparedAllocator(ComparedObjectFlags.Added | (recursive ? ComparedObjectFlags.IsRecursive : 0));
                    var newCallStack = new CompactList<object>();
                    newCallStack.Add(key);
                    callStackIndex++;
                    for (; callStackIndex < callStackCount; callStackIndex++)
                    {
                        newCallStack.Add(GetCallStackItem(callStack, callStackIndex));
                    }
                    // We reached the end of call stack
                    comparedAllocator.CallStack = newCallStack;

                    if (!recursive)
                    {
                        comparedAllocator.IsRecursive = false;
                        AddStatistics(comparedAllocator, info, includeAllocations);
                    }
                    parentInstanceSet.Add(key, comparedAllocator);
                }
            }
        }

        /// <summary>
        /// Returns how many leading items of smallCallStack match the stack read backwards from
        /// callStackListIndex, capped at the shorter length; item 0 is skipped because the
        /// dictionary key already matched it. Items are compared by reference.
        /// </summary>
        private static int CountMatchingFrames(
            List<object> callStack,
            int callStackListIndex,
            CompactList<object> smallCallStack)
        {
            int maxCount = Math.Min(callStack.Count - callStackListIndex, smallCallStack.Count);
            for (int i = 1; i < maxCount; i++)
            {
                if (GetCallStackItem(callStack, callStackListIndex + i) != smallCallStack[i])
                    return i;
            }

            return maxCount;
        }

        /// <summary>
        /// Same count as CountMatchingFrames, but reads callStack forwards from callStackIndex and
        /// compares raw items with no null substitution.
        /// </summary>
        private static int CountMatchingItems(
            List<object> callStack,
            int callStackIndex,
            CompactList<object> comparisonCallStack)
        {
            int maxCount = Math.Min(callStack.Count - callStackIndex, comparisonCallStack.Count);
            for (int i = 1; i < maxCount; i++)
            {
                if (callStack[callStackIndex + i] != comparisonCallStack[i])
                    return i;
            }

            return maxCount;
        }

        /// <summary>
        /// Frame at reversed position callStackIndex, with a null frame replaced by
        /// TruncatedFrameAllocator so it can serve as a dictionary key.
        /// </summary>
        private static object GetCallStackItem(
            List<object> callStack,
            int callStackIndex)
        {
            var obj = GetCallStackIndex(callStack, callStackIndex);
            if (obj == null)
                return ProfilerComparison.TruncatedFrameAllocator;

            return obj;
        }

        /// <summary>
        /// Position 0 is the last element: in a list of 3, index 0 reads list[2] and index 2 reads
        /// list[0].
        /// </summary>
        private static T GetCallStackIndex<T>(List<T> list, int callStackIndex)
        {
            return list[list.Count - callStackIndex - 1];
        }

        /// <summary>
        /// Appends the groupings a function belongs to: assembly, namespace and type for managed
        /// methods and type functions, the assembly for a managed module function, otherwise the
        /// unmanaged module or MissingModuleAllocator.
        /// </summary>
        private void GetParents(FunctionBase function, List<object> parents)
        {
            switch (function)
            {
                case ManagedMethod managedMethod:
                    {
                        AddParents(managedMethod.DeclaringType, parents);
                        break;
                    }
                case TypeFunction typeFunction:
                    {
                        AddParents(typeFunction.Type, parents);
                        break;
                    }
                case ModuleFunction moduleFunction:
                    {
                        if (moduleFunction.Module is ManagedModule managedModule)
                        {
                            parents.Add(managedModule.Assembly ?? ProfilerComparison.MissingAssemblyAllocator);
                            break;
                        }
                        else if (function.Module is UnmanagedModule unmanagedModule)
                            parents.Add(unmanagedModule ?? ProfilerComparison.MissingModuleAllocator);
                        else
                            parents.Add(ProfilerComparison.MissingModuleAllocator);

                        break;
                    }
                default:
                    if (function.Module is UnmanagedModule otherUnmanagedModule)
                        parents.Add(otherUnmanagedModule ?? ProfilerComparison.MissingModuleAllocator);
                    else
                        parents.Add(ProfilerComparison.MissingModuleAllocator);
                    break;
            }
        }

        /// <summary>
        /// Always appends three items in order assembly, namespace, type; a null type yields the
        /// missing-assembly and missing-type sentinels around a namespace with no assembly.
        /// </summary>
        private void AddParents(ManagedType? managedType, List<object> parents)
        {
            ManagedAssembly? assembly = null;
            var ns = "";

            if (managedType != null)
            {
                assembly = managedType.Assembly;
                ns = managedType.Namespace;
            }

            parents.Add(assembly ?? ProfilerComparison.MissingAssemblyAllocator);
            scratchNamespace.SetNamespace(assembly, ns);
            parents.Add(scratchNamespace);
            parents.Add(managedType ?? ProfilerComparison.MissingTypeAllocator);
        }

        /// <summary>
        /// Every call adds info to CurrentStatistics; Direct and Indirect also add it to
        /// RecursiveStatistics, and Indirect sets HasIndirect. Example: one Direct and one Child
        /// add of the same info leave current at twice info and recursive at once.
        /// </summary>
        protected void AddStatistics(ComparedAllocator comparedAllocator, CompactComparedInfo info, IncludeAllocations includeAllocations)
        {
            comparedAllocator.CurrentStatistics = comparedAllocator.CurrentStatistics.Add(info);

            if (includeAllocations != IncludeAllocations.Child)
            {
                comparedAllocator.RecursiveStatistics = comparedAllocator.RecursiveStatistics.Add(info);
            }

            if (includeAllocations == IncludeAllocations.Indirect)
                comparedAllocator.HasIndirect = true;
        }

        protected void ProcessParentFunctions(
            FunctionBase function,
            bool isTruncatedFunction,
            bool hideRecursion,
            IncludeAllocations includeAllocations,
            bool skipChildFunctions,
            CompactComparedInfo info,
            HashSet<object> functionsProcessed,
            Dictionary<object, ComparedAllocator> instanceSet)
        {
        }

        /// <summary>
        /// Finds or creates function's allocator in instanceSet; new ones start flagged IsRecursive
        /// only, unlike AddChildAllocator's children, which are also Added.
        /// </summary>
        private ComparedAllocator GetComparedAllocator(
            object function,
            Dictionary<object, ComparedAllocator> instanceSet,
            bool isTruncated)
        {
            if (!instanceSet.TryGetValue(function, out var comparedAllocator))
            {
                comparedAllocator = new ComparedAllocator(function, ComparedObjectFlags.IsRecursive);
                instanceSet.Add(function, comparedAllocator);
            }

            if (isTruncated)
                comparedAllocator.Truncated = true;

            return comparedAllocator;
        }
        #endregion

        #region Protected Nested types

        /// <summary>
        /// Per-pass working state: FunctionsProcessed holds keys already credited for the current
        /// stack, ParentCount collects top-level allocators across all stacks of a pass, and
        /// CallStack is a reusable frame buffer.
        /// </summary>
        protected class AllocatorState
        {
            internal HashSet<object>? FunctionsProcessed = new HashSet<object>();
            internal Dictionary<object, ComparedAllocator> ParentCount = new Dictionary<object, ComparedAllocator>();
            internal List<ICallStackFrame> CallStack = new List<ICallStackFrame>();
        }

        /// <summary>
        /// Dictionary key that compares its wrapped object by reference rather than by the object's
        /// own Equals.
        /// </summary>
        private sealed class IdentityKey : IEquatable<IdentityKey>
        {
            private readonly object value;

            internal IdentityKey(object value)
            {
                this.value = value;
            }

            public object Value
            {
                get { return value; }
            }

            public bool Equals(IdentityKey other)
            {
                return other != null && other.value == value;
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as IdentityKey);
            }

            public override int GetHashCode()
            {
                return value.GetHashCode() + 660883023;
            }
        }
        #endregion
    }
}
