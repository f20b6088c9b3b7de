/*
 * Groups root nodes of a collapsed root graph into one node and keeps seven per-kind tallies in
 * step with its membership. AddInternal and RemoveInternal change a tally only after the base
 * class accepts the add or remove, and both map RootType and, for GC handles, RootFlags to the
 * same tally. The read side derives everything from the tallies: per-kind counts, the number of
 * non-zero kinds, and the single kind when only one is present. BackReferenceType instead walks
 * the member ids through the base graph, and CopyForRoot carries the tallies into a node for
 * another graph.
 */
using System;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.Profiler.Memory.Graph
{
    /// <summary>
    /// Collapsed node for roots that tallies how many of its member roots fall into each root kind;
    /// the tallies are kept in step by AddInternal (add) and RemoveInternal (remove) and cleared by ClearInternal.
    /// </summary>
    public class RootCollapsedGraphNode<T> : CollapsedGraphNode<T> where T : IEquatable<T>
    {
        /// <summary>
        /// Each tally stays equal to the number of member roots mapped to it, as long as nodes join
        /// and leave only through AddInternal and RemoveInternal. Local, Argument and Method roots
        /// share methodsCount, and GC handles are split three ways by their flags.
        /// </summary>
        private int finalizerQueuesCount;
        private int gcHandlesCount;
        private int methodsCount;
        private int otherRootsCount;
        private int refCountedGcHandlesCount;
        private int staticFieldsCount;
        private int weakGcHandlesCount;

        internal RootCollapsedGraphNode(GraphNodeId nodeId, CollapsedRootGraph<T> graph) : base(nodeId, graph)
        {
        }

        /// <summary>
        /// Copy constructor used by CopyForRoot; all seven tallies must be copied or the clone would report
        /// different root kinds than the source.
        /// </summary>
        private RootCollapsedGraphNode(RootCollapsedGraphNode<T> source, CollapsedRootGraph<T> graph) : base(source, graph)
        {
            this.methodsCount = source.methodsCount;
            this.staticFieldsCount = source.staticFieldsCount;
            this.gcHandlesCount = source.gcHandlesCount;
            this.refCountedGcHandlesCount = source.refCountedGcHandlesCount;
            this.weakGcHandlesCount = source.weakGcHandlesCount;
            this.otherRootsCount = source.otherRootsCount;
            this.finalizerQueuesCount = source.finalizerQueuesCount;
        }

        public int FinalizerQueuesCount
        {
            get
            {
                return this.finalizerQueuesCount;
            }
        }

        public int GcHandlesCount
        {
            get
            {
                return this.gcHandlesCount;
            }
        }

        public int MethodsCount
        {
            get
            {
                return this.methodsCount;
            }
        }

        public int OtherRootsCount
        {
            get
            {
                return this.otherRootsCount;
            }
        }

        public int RefCountedGcHandlesCount
        {
            get
            {
                return this.refCountedGcHandlesCount;
            }
        }

        /// <summary>
        /// Counts kinds rather than roots: with methodsCount 4 and gcHandlesCount 1 the result is
        /// 2. Plain and ref-counted GC handles count as separate kinds here, although
        /// GetRootTypeCount(GCHandle, false) adds them together.
        /// </summary>
        public int RootTypesCount
        {
            get
            {
                int count = 0;
                if (this.methodsCount > 0)
                {
                    count++;
                }
                if (this.staticFieldsCount > 0)
                {
                    count++;
                }
                if (this.gcHandlesCount > 0)
                {
                    count++;
                }
                if (this.weakGcHandlesCount > 0)
                {
                    count++;
                }
                if (this.refCountedGcHandlesCount > 0)
                {
                    count++;
                }
                if (this.otherRootsCount > 0)
                {
                    count++;
                }
                if (this.finalizerQueuesCount > 0)
                {
                    count++;
                }
                return count;
            }
        }

        public int StaticFieldsCount
        {
            get
            {
                return this.staticFieldsCount;
            }
        }

        public int WeakGcHandlesCount
        {
            get
            {
                return this.weakGcHandlesCount;
            }
        }

        /// <summary>
        /// Returns the one root kind when exactly one tally is non-zero; returns NoneOrMixed both when no
        /// tally is non-zero and as soon as a second kind is found, so NoneOrMixed means "none or mixed".
        /// </summary>
        internal A.CollapsedRootKind SingleRootKind
        {
            get
            {
                // NoneOrMixed doubles as "nothing seen yet"; each later check relies on this to tell a first
                // kind from a second.
                A.CollapsedRootKind rootKind = A.CollapsedRootKind.NoneOrMixed;
                // Example: with methodsCount 2 and gcHandlesCount 1, this sets Methods; the GC
                // handle check then finds a kind already set and returns NoneOrMixed.
                if (this.methodsCount > 0)
                {
                    rootKind = A.CollapsedRootKind.Methods;
                }
                if (this.staticFieldsCount > 0)
                {
                    if (rootKind == A.CollapsedRootKind.NoneOrMixed)
                    {
                        rootKind = A.CollapsedRootKind.StaticFields;
                    }
                    else
                    {
                        return A.CollapsedRootKind.NoneOrMixed;
                    }
                }
                if (this.gcHandlesCount > 0)
                {
                    if (rootKind == A.CollapsedRootKind.NoneOrMixed)
                    {
                        rootKind = A.CollapsedRootKind.GcHandles;
                    }
                    else
                    {
                        return A.CollapsedRootKind.NoneOrMixed;
                    }
                }
                if (this.refCountedGcHandlesCount > 0)
                {
                    if (rootKind == A.CollapsedRootKind.NoneOrMixed)
                    {
                        rootKind = A.CollapsedRootKind.RefCountedGcHandles;
                    }
                    else
                    {
                        return A.CollapsedRootKind.NoneOrMixed;
                    }
                }
                if (this.weakGcHandlesCount > 0)
                {
                    if (rootKind == A.CollapsedRootKind.NoneOrMixed)
                    {
                        rootKind = A.CollapsedRootKind.WeakGcHandles;
                    }
                    else
                    {
                        return A.CollapsedRootKind.NoneOrMixed;
                    }
                }
                if (this.otherRootsCount > 0)
                {
                    if (rootKind == A.CollapsedRootKind.NoneOrMixed)
                    {
                        rootKind = A.CollapsedRootKind.OtherRoots;
                    }
                    else
                    {
                        return A.CollapsedRootKind.NoneOrMixed;
                    }
                }
                if (this.finalizerQueuesCount > 0)
                {
                    if (rootKind == A.CollapsedRootKind.NoneOrMixed)
                    {
                        rootKind = A.CollapsedRootKind.FinalizerQueues;
                    }
                    else
                    {
                        return A.CollapsedRootKind.NoneOrMixed;
                    }
                }
                return rootKind;
            }
        }

        /// <summary>
        /// Maps a RootType back to the tally AddInternal fills for it. Local, Argument and Method
        /// all return the shared methodsCount, so asking for Local with 2 locals and 3 arguments
        /// gives 5.
        /// </summary>
        public int GetRootTypeCount(RootType rootType, bool isWeak)
        {
            // Only GC handles have a weak tally, so any weak query for another kind returns 0
            // before the switch. This also means a weak query with an unlisted type returns 0
            // instead of throwing.
            if (isWeak && rootType != RootType.GCHandle)
            {
                return 0;
            }

            switch (rootType)
            {
                case RootType.Local:
                case RootType.Argument:
                case RootType.Method:
                    return this.methodsCount;
                case RootType.Finalizer:
                    return this.finalizerQueuesCount;
                case RootType.StaticField:
                    return this.staticFieldsCount;
                case RootType.Other:
                    return this.otherRootsCount;
                // A non-weak GC handle query merges plain and ref-counted handles: 3 plain and 2
                // ref-counted give 5.
                case RootType.GCHandle:
                    if (isWeak)
                        return this.weakGcHandlesCount;
                    else
                        return this.gcHandlesCount + this.refCountedGcHandlesCount;
                // Any RootType not listed above, asked with isWeak false, throws
                // ArgumentException.
                default:
                    throw new ArgumentException();
            }
        }

        internal override bool AddInternal(SingleGraphNode<T> node)
        {
            var rootGraphNode = node as RootGraphNode<T>;

            // Non-root nodes are refused without calling the base, and when the base rejects the
            // node no tally moves, so the tallies follow actual membership. A root whose RootType
            // matches no case below is still added and true is returned, but it changes no tally
            // and so does not show in any count.
            if (rootGraphNode != null && base.AddInternal(node))
            {
                // Must classify exactly as RemoveInternal does, otherwise removing a node would decrement a
                // different tally than adding it incremented.
                switch (rootGraphNode.Root.RootType)
                {
                    case RootType.Local:
                    case RootType.Argument:
                    case RootType.Method:
                        this.methodsCount++;
                        break;
                    case RootType.Finalizer:
                        this.finalizerQueuesCount++;
                        break;
                    case RootType.StaticField:
                        this.staticFieldsCount++;
                        break;
                    case RootType.Other:
                        this.otherRootsCount++;
                        break;
                    case RootType.GCHandle:
                        var rootFlags = rootGraphNode.Root.RootFlags;
                        // WeakRef is tested first, so a handle flagged with both WeakRef and
                        // RefCounted counts only as weak.
                        if ((rootFlags & RootFlags.WeakRef) != RootFlags.None)
                        {
                            this.weakGcHandlesCount++;
                        }
                        else if ((rootFlags & RootFlags.RefCounted) != RootFlags.None)
                        {
                            this.refCountedGcHandlesCount++;
                        }
                        else
                        {
                            this.gcHandlesCount++;
                        }
                        break;
                }
                return true;
            }
            return false;
        }

        internal override void ClearInternal()
        {
            base.ClearInternal();
            base.AddTypeRefs(GraphElementType.RootReferrer, base.NonShortestRootPathLevel);
            // Resetting all seven tallies leaves RootTypesCount at 0 and SingleRootKind at
            // NoneOrMixed until roots are added again.
            this.methodsCount = 0;
            this.staticFieldsCount = 0;
            this.gcHandlesCount = 0;
            this.refCountedGcHandlesCount = 0;
            this.weakGcHandlesCount = 0;
            this.otherRootsCount = 0;
            this.finalizerQueuesCount = 0;
        }

        /// <summary>
        /// The kind of reference by which all the member roots hold their instances, as
        /// CollapsedInstanceRootGraph.GetReferenceType gives it for one root; None when the
        /// members differ or there are none.
        /// </summary>
        internal BackReferenceType BackReferenceType
        {
            get
            {
                // With no member nodes the loop never runs and None is returned.
                BackReferenceType referenceType = BackReferenceType.None;
                bool first = true;
                foreach (GraphNodeId nodeId in this.Nodes)
                {
                    // Member ids are resolved through BaseGraph. An id that is not a RootGraphNode
                    // there counts as None, so any other member with a non-None kind then makes
                    // the whole result None.
                    var rootNode = this.BaseGraph.GetNode(nodeId) as RootGraphNode<T>;
                    BackReferenceType nodeType = rootNode != null ? CollapsedInstanceRootGraph.GetReferenceType(rootNode.Root) : BackReferenceType.None;
                    // The first member sets the expected kind, and the first mismatch after it
                    // ends the walk. Example: kinds X, X, Y give None at the third member, while
                    // X, X give X.
                    if (first)
                        referenceType = nodeType;
                    else if (nodeType != referenceType)
                        return BackReferenceType.None;
                    first = false;
                }
                return referenceType;
            }
        }

        /// <summary>
        /// The private copy constructor attaches the clone to the given graph but keeps this node's
        /// tallies, so the counts and SingleRootKind read the same on both.
        /// </summary>
        internal override CollapsedGraphNode<T> CopyForRoot(CollapsedRootGraph<T> graph)
        {
            return new RootCollapsedGraphNode<T>(this, graph);
        }

        /// <summary>
        /// Reverse of AddInternal; tallies only change when the base actually removes the node, so a failed
        /// removal cannot drive a count below its true value.
        /// </summary>
        internal override bool RemoveInternal(SingleGraphNode<T> node)
        {
            RootGraphNode<T> rootGraphNode = node as RootGraphNode<T>;
            // Non-root nodes are refused here as in AddInternal. Because both switches list the
            // same cases, a tally is decremented only for a root type that AddInternal would have
            // incremented.
            if (rootGraphNode != null && base.RemoveInternal(node))
            {
                switch (rootGraphNode.Root.RootType)
                {
                    case RootType.Local:
                    case RootType.Argument:
                    case RootType.Method:
                        this.methodsCount--;
                        break;
                    case RootType.Finalizer:
                        this.finalizerQueuesCount--;
                        break;
                    case RootType.StaticField:
                        this.staticFieldsCount--;
                        break;
                    case RootType.Other:
                        this.otherRootsCount--;
                        break;
                    case RootType.GCHandle:
                        var rootFlags = rootGraphNode.Root.RootFlags;
                        // Same flag precedence as AddInternal so the decrement hits the tally that was
                        // incremented.
                        if ((rootFlags & RootFlags.WeakRef) != RootFlags.None)
                        {
                            this.weakGcHandlesCount--;
                        }
                        else if ((rootFlags & RootFlags.RefCounted) != RootFlags.None)
                        {
                            this.refCountedGcHandlesCount--;
                        }
                        else
                        {
                            this.gcHandlesCount--;
                        }
                        break;
                }
                return true;
            }
            return false;
        }
    }
}
