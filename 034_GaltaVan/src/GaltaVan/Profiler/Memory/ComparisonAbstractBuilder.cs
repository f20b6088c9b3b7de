/*
 * Provides shared machinery for turning compared allocation callstacks into tables and trees of
 * ComparedAllocator objects. A subclass calls EnterComparison to take a read lock on the
 * comparison and load its primary session and process, does its work, and then calls
 * LeaveComparison. Per-frame crediting goes through ProcessFunction, which finds or creates an
 * allocator in a WorkerContext, adds bytes and hits through SetAllocatorIncluded, and can also
 * credit assembly, namespace and type groupings. AddFastAllocators instead inserts a whole
 * callstack into a compressed prefix tree keyed by frame. MergeDictionaries folds one worker's
 * results into a destination dictionary, recursing into child allocations.
 */
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory.ComparisonHelpers;
using GaltaVan.Threading;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Holds the comparison, filter, execution token and lock state for one build.
    /// workerAllocatorList and workerNamespaceFunction are per-instance scratch objects written
    /// during ProcessFunction's namespace pass.
    /// </summary>
    internal abstract class ComparisonAbstractBuilder
    {
        private readonly Memory.ProfilerComparison comparison;

        /// <summary>
        /// Set from the comparison's Version and passed to EnterRead.
        /// </summary>
        private Object comparisonLock;

        /// <summary>
        /// session and profProcess stay null until EnterComparison runs.
        /// </summary>
        private ProfilerSession session;
        private ProfiledProcess profProcess;
        private TypeAndResourceFilter Filter;
        private readonly bool preserveRecursion;

        private readonly OpInfoToken ExecToken;

        /// <summary>
        /// The factory copies Assembly and Namespace into a new NamespaceAllocator, so the reused
        /// workerNamespaceFunction is never itself stored as a dictionary key.
        /// </summary>
        private readonly LargeObjectPool<NamespaceAllocator> NamespaceAllocators = new LargeObjectPool<NamespaceAllocator>(a => new NamespaceAllocator(a.Assembly, a.Namespace));

        /// <summary>
        /// Reset for each type in AddNamespaceCallStack, so its contents change from one call to
        /// the next.
        /// </summary>
        private readonly NamespaceAllocator workerNamespaceFunction = new NamespaceAllocator(null, "");

        private readonly LargeObjectPool<SkipAllocator> skipFunctionProvider = new LargeObjectPool<SkipAllocator>(f => new SkipAllocator(f.Allocator));

        /// <summary>
        /// Scratch list filled by AddNamespaceCallstack and cleared at the end of each namespace
        /// pass in ProcessFunction.
        /// </summary>
        private readonly List<Object> workerAllocatorList = new List<Object>();

        protected Memory.ProfilerComparison Comparison
        {
            get
            {
                return this.comparison;
            }
        }

        protected ProfilerSession Session
        {
            get
            {
                return this.session;
            }
        }

        /// <summary>
        /// Null before EnterComparison; the subclass checks it for null before walking callstacks.
        /// </summary>
        protected ProfiledProcess Process
        {
            get
            {
                return this.profProcess;
            }
        }

        protected bool PreserveRecursion
        {
            get
            {
                return preserveRecursion;
            }
        }

        protected TypeAndResourceFilter ComparisonFilter
        {
            get { return Filter; }
        }

        /// <summary>
        /// Null when no filter was given, which callers read as including everything.
        /// </summary>
        protected ITypeInstancesFilter TypeInstanceFilter
        {
            get
            {
                return Filter == null ? null : Filter.TypeFilter;
            }
        }

        protected IResourceInstancesFilter UnmanagedResourceFilter
        {
            get
            {
                return Filter == null ? null : Filter.ResourceFilter;
            }
        }

        protected OpInfoToken Execution
        {
            get { return ExecToken; }
        }

        protected Object ComparisonLock
        {
            get
            {
                return comparisonLock;
            }
        }

        /// <summary>
        /// comparison must be non-null, since its Version is read here.
        /// </summary>
        internal ComparisonAbstractBuilder(Memory.ProfilerComparison comparison, TypeAndResourceFilter filter, bool preserveRecursion, OpInfoToken execToken)
        {
            this.comparison = comparison;
            this.comparisonLock = comparison.Version;
            this.Filter = filter;
            this.preserveRecursion = preserveRecursion;
            ExecToken = execToken;
        }

        /// <summary>
        /// The read lock is entered before the primary session and process are read from the
        /// comparison.
        /// </summary>
        protected void EnterComparison()
        {
            this.comparison.EnterRead(this.comparisonLock);
            this.session = this.comparison.PrimarySession;
            this.profProcess = this.comparison.PrimaryProcess;
        }

        /// <summary>
        /// Pairs with EnterComparison; Execute calls it from a finally block.
        /// </summary>
        protected void LeaveComparison()
        {
            this.comparison.LeaveRead();
        }

        /// <summary>
        /// Delegates to the execution token; callers invoke it once per callstack entry, so
        /// cancellation is noticed between entries.
        /// </summary>
        protected void CheckCancelled()
        {
            ExecToken.CheckCancelled();
        }

        /// <summary>
        /// Key wrapper whose equality is reference equality on the wrapped object and whose hash is
        /// the wrapped object's hash plus a constant. An AliasRef never equals an object that is
        /// not an AliasRef.
        /// </summary>
        private sealed class AliasRef : IEquatable<AliasRef>
        {
            private readonly Object referenced;

            internal AliasRef(Object refd)
            {
                this.referenced = refd;
            }

            public Object Aliased
            {
                get { return referenced; }
            }

            public bool Equals(AliasRef other)
            {
                return other != null && other.referenced == this.referenced;
            }

            public override bool Equals(Object obj)
            {
                return Equals(obj as AliasRef);
            }

            public override int GetHashCode()
            {
                return (this.referenced.GetHashCode() + 660883023);
            }
        }

        /// <summary>
        /// Per-pass scratch: functionPath holds the objects already credited in the current
        /// callstack, functionAllocators collects the results, and callstackCopy is a reused frame
        /// buffer.
        /// </summary>
        protected class WorkerContext
        {
            internal HashSet<Object> functionPath = new HashSet<object>();
            internal Dictionary<Object, ComparedAllocator> functionAllocators = new Dictionary<object, ComparedAllocator>();
            internal List<ICallStackFrame> callstackCopy = new List<ICallStackFrame>();
        }

        /// <summary>
        /// Folds addedDict into destDict. A new key moves the added allocator object itself into
        /// destDict. An existing key must have an equal AllocatorChain: its BytesAndHits are summed
        /// and, unless the destination is limited, its totals are summed and its child allocations
        /// merged recursively. A differing chain throws NotImplementedException.
        /// </summary>
        protected static void MergeDictionaries<C>(Dictionary<C, ComparedAllocator> destDict, Dictionary<C, ComparedAllocator> addedDict)
        {
            foreach (KeyValuePair<C, ComparedAllocator> pair in addedDict)
            {
                ComparedAllocator add = pair.Value;

                ComparedAllocator dest;
                if (destDict.TryGetValue(pair.Key, out dest))
                {
                    // Merge with the alloc in the destination dictionary
                    // Check that the dest has the same allocator chain as add
                    if (ListHelper.Equals(add.AllocatorChain, dest.AllocatorChain))
                    {
                        dest.BytesAndHits = dest.BytesAndHits.Add(add.BytesAndHits);
                        // A limited destination keeps its own totals and children; only its
                        // BytesAndHits grows.
                        if (!dest.IsLimited)
                        {
                            dest.TotalBytesAndHits = dest.TotalBytesAndHits.Add(add.TotalBytesAndHits);

                            MergeDictionaries(dest.TotalChildAllocations, add.TotalChildAllocations);
                        }
                    }
                    else
                        throw new NotImplementedException();
                }
                else
                {
                    destDict[pair.Key] = pair.Value;
                }
            }
        }

        /// <summary>
        /// Finds or creates the allocator for parent in the given child dictionary and credits it
        /// as Child, which grows BytesAndHits only.
        /// </summary>
        protected void AddAliasFunction(Object parent, CompactComparedInfo cbtd, Dictionary<object, ComparedAllocator> callstack)
        {
            ComparedAllocator ta;
            if (!callstack.TryGetValue(parent, out ta))
            {
                ta = new ComparedAllocator(parent, ComparedAllocatorFlags.CallstackNode | ComparedAllocatorFlags.FunctionNode);
                callstack.Add(parent, ta);
            }

            SetAllocatorIncluded(ta, cbtd, IncludeAllocations.Child);
        }

        /// <summary>
        /// A null f maps to the truncated-frame marker. Otherwise the allocator is found or
        /// created, marked Truncated when alias is set, and credited with include.
        /// </summary>
        protected ComparedAllocator ProcessFunction(FunctionBase f, bool alias, bool includeNamespaces, IncludeAllocations include, CompactComparedInfo bytesAndHits, WorkerContext context)
        {
            Object value = f ?? ProfilerComparison.TruncatedFrameAllocator;
            // Add returns false when the value was already credited in this callstack, so a
            // recursive function is counted once and null is returned.
            if (context.functionPath != null && !context.functionPath.Add(value))
            {
                return null;
            }

            ComparedAllocator ta = GetComparedAllocator(value, context.functionAllocators, alias);

            SetAllocatorIncluded(ta, bytesAndHits, include);

            // Example: two frames whose methods are declared on the same type credit that type's
            // assembly, namespace and type only once, because each grouping enters functionPath on
            // first use.
            if (includeNamespaces)
            {
                AddNamespaceCallstack(f, workerAllocatorList);
                foreach (Object namespaceFunction in workerAllocatorList)
                {
                    if (!context.functionPath.Contains(namespaceFunction))
                    {
                        Object fn;
                        // NamespaceAllocator entries are the reused worker object, so they are
                        // swapped for the pooled instance before being used as a key.
                        if (namespaceFunction is NamespaceAllocator)
                            fn = NamespaceAllocators[(NamespaceAllocator)namespaceFunction];
                        else
                            fn = namespaceFunction;

                        if (context.functionPath.Add(fn))
                        {
                            ComparedAllocator ta2 = GetComparedAllocator(fn, context.functionAllocators, alias);

                            SetAllocatorIncluded(ta2, bytesAndHits, include);
                        }
                    }
                }
                // Cleared here so the next call starts with an empty list.
                workerAllocatorList.Clear();
            }

            return ta;
        }

        /// <summary>
        /// Inserts one callstack into a compressed prefix tree. Each node is keyed by its first
        /// frame, holds its chain of frames in AllocatorChain, and keeps its child nodes in
        /// TotalChildAllocations. Frames are read from the end of the list backward, and null
        /// frames become the truncated-frame marker.
        /// </summary>
        protected void AddFastAllocators(List<Object> callstack, IncludeAllocations include, bool aliasCallstack, CompactComparedInfo bytesAndHits, WorkerContext context)
        {
            Dictionary<object, ComparedAllocator> currentAllocations = context.functionAllocators;

            int callstackLength = callstack.Count;

            int i = 0;
            while (i < callstackLength)
            {
                Object f = GetNullCheckedCurrentValue(callstack, i);

                ComparedAllocator child;

                if (currentAllocations.TryGetValue(f, out child))
                {
                    CompactList<object> list = child.AllocatorChain;

                    // Example: a node with chain [A, B, C] and a stack read as A, B, D gives 2
                    // matches and 3 floating matches. The chain is cut to 2 with SetChainLength,
                    // the node is credited Indirect, and the walk continues at D inside the node's
                    // children.
                    int matches = CmpChainLength(callstack, i, list);
                    int floatingMatches = callstackLength - i;

                    if (matches == list.Count)
                    {
                        // With aliasCallstack set, nodes are built and split but never credited.
                        if (!aliasCallstack)
                        {
                            // Just add it normally
                            child.IsRecursive = false;
                            // A node gets the caller's include only when its chain reaches exactly
                            // to the end of this stack; a stack that runs past the node credits it
                            // Indirect.
                            SetAllocatorIncluded(child, bytesAndHits, matches == floatingMatches ? include : IncludeAllocations.Indirect);
                        }
                    }
                    else
                    {
                        child.SetChainLength(matches, false);

                        if (!aliasCallstack)
                        {
                            child.IsRecursive = false;
                            SetAllocatorIncluded(child, bytesAndHits, matches == floatingMatches ? include : IncludeAllocations.Indirect);
                        }
                    }

                    currentAllocations = child.TotalChildAllocations;
                    i += matches;
                }
                else
                {
                    // No node starts with this frame, so one new node takes all remaining frames
                    // as its chain; i then reaches the end and the outer loop stops.
                    child = new ComparedAllocator(ComparedAllocatorFlags.CallstackNode | (aliasCallstack ? ComparedAllocatorFlags.FunctionNode : 0));
                    CompactList<object> childCallstack = new CompactList<object>();
                    childCallstack.Add(f);
                    i++;
                    // Add the rest of the missing functions to the function list
                    while (i < callstackLength)
                    {
                        childCallstack.Add(GetNullCheckedCurrentValue(callstack, i));
                        i++;
                    }

                    child.AllocatorChain = childCallstack;
                    if (!aliasCallstack)
                    {
                        child.IsRecursive = false;
                        SetAllocatorIncluded(child, bytesAndHits, include);
                    }
                    currentAllocations.Add(f, child);
                }
            }
        }

        /// <summary>
        /// Returns how many leading entries of list match the stack read backward from offset, up
        /// to the shorter of the two lengths. Index 0 counts as matched because the caller found
        /// the node by that frame. Entries are compared by reference.
        /// </summary>
        private static int CmpChainLength(List<object> callstack, int offset, CompactList<object> list)
        {
            int floatingMatches = callstack.Count - offset;
            int maxMatches = Math.Min(floatingMatches, list.Count);
            // Checking offset = 0 is pointless
            for (int matches = 1; matches < maxMatches; matches++)
            {
                if (GetNullCheckedCurrentValue(callstack, offset + matches) != list[matches])
                {
                    return matches;
                }
            }

            return maxMatches;
        }

        /// <summary>
        /// Uses the same measure as CmpChainLength, but reads callstack[offset + matches] directly,
        /// without reversed indexing or null substitution.
        /// </summary>
        private static int CmpRawChainLength(List<object> callstack, int offset, CompactList<object> list)
        {
            int floatingMatches = callstack.Count - offset;
            int maxMatches = Math.Min(floatingMatches, list.Count);
            // Checking offset = 0 is pointless
            for (int matches = 1; matches < maxMatches; matches++)
            {
                if (callstack[offset + matches] != list[matches])
                {
                    return matches;
                }
            }

            return maxMatches;
        }

        /// <summary>
        /// Null frames become the truncated-frame marker so they can serve as Dictionary keys,
        /// which cannot be null.
        /// </summary>
        private static Object GetNullCheckedCurrentValue(List<object> list, int i)
        {
            Object f = GetCurrentValue(list, i);
            if (f == null)
            {
                f = ProfilerComparison.TruncatedFrameAllocator;
            }

            return f;
        }

        /// <summary>
        /// Reads the list from its end: with 3 items, i = 0 returns index 2 and i = 2 returns index
        /// 0.
        /// </summary>
        private static C GetCurrentValue<C>(List<C> list, int i)
        {
            C f = list[list.Count - i - 1];
            return f;
        }

        /// <summary>
        /// Appends the grouping objects for f. Managed methods and type functions add assembly,
        /// namespace and type; a function of a managed module adds its assembly; anything else adds
        /// the unmanaged module or the missing-module marker, and a null f gets the missing-module
        /// marker.
        /// </summary>
        private void AddNamespaceCallstack(FunctionBase f, List<Object> callstack)
        {
            ManagedMethod mm = f as ManagedMethod;
            if (mm != null)
            {
                AddNamespaceCallStack(mm.DeclaringType, callstack);
            }
            else
            {
                TypeFunction tf = f as TypeFunction;
                if (tf != null)
                {
                    AddNamespaceCallStack(tf.Type, callstack);
                }
                else
                {
                    ModuleFunction mf = f as ModuleFunction;

                    if (mf != null)
                    {
                        ManagedModule mm2 = mf.Module as ManagedModule;

                        if (mm2 != null)
                        {
                            callstack.Add(mm2.Assembly ?? ProfilerComparison.MissingAssemblyAllocator);
                            return;
                        }
                    }

                    // A module function whose module is not managed also reaches this branch.
                    UnmanagedModule um = f != null ? f.Module as UnmanagedModule : null;
                    callstack.Add(um ?? ProfilerComparison.MissingModuleAllocator);
                }

            }
        }

        /// <summary>
        /// Adds three entries in order: the assembly or missing-assembly marker, the reset worker
        /// namespace, and the type or missing-type marker. A null type gives a null assembly and an
        /// empty namespace.
        /// </summary>
        private void AddNamespaceCallStack(ManagedType mt, List<object> callstack)
        {
            ManagedAssembly ma = null;
            String ns = "";
            if (mt != null)
            {
                ma = mt.Assembly;
                ns = mt.Namespace;
            }

            callstack.Add(ma ?? ProfilerComparison.MissingAssemblyAllocator);
            workerNamespaceFunction.Reset(ma, ns);
            callstack.Add(workerNamespaceFunction);

            callstack.Add(mt ?? ProfilerComparison.MissingTypeAllocator);
        }

        /// <summary>
        /// BytesAndHits always grows; totals grow for Direct and Indirect but not for Child, and
        /// Indirect also sets HasIndirect.
        /// </summary>
        protected void SetAllocatorIncluded(ComparedAllocator alloc, CompactComparedInfo bytesAndHits, IncludeAllocations include)
        {
            alloc.BytesAndHits = alloc.BytesAndHits.Add(bytesAndHits);

            if (include != IncludeAllocations.Child)
            {
                alloc.TotalBytesAndHits = alloc.TotalBytesAndHits.Add(bytesAndHits);
            }

            if (include == IncludeAllocations.Indirect)
            {
                alloc.HasIndirect = true;
            }
        }

        protected void ProcessFunction(FunctionBase f, bool alias, bool includeNamespaces, IncludeAllocations include, bool addToCallstack, CompactComparedInfo bytesAndHits, HashSet<Object> offsetFunctionPath, Dictionary<Object, ComparedAllocator> dict)
        {
        }

        /// <summary>
        /// Finds or creates the allocator by value with the FunctionNode flag; alias only ever sets
        /// Truncated to true and never clears it.
        /// </summary>
        private ComparedAllocator GetComparedAllocator(Object value, Dictionary<Object, ComparedAllocator> dict, bool alias)
        {
            ComparedAllocator ta;
            if (!dict.TryGetValue(value, out ta))
            {
                ta = new ComparedAllocator(value, ComparedAllocatorFlags.FunctionNode);
                dict.Add(value, ta);
            }

            if (alias)
            {
                ta.Truncated = true;
            }

            return ta;
        }
    }
}
