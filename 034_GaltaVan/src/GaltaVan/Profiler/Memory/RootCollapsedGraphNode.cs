/*
 * Represents a collapsed graph node made of GC root nodes and keeps counts of those roots by
 * category. Arguments, locals and method roots share one count. Finalizer, static field and other
 * roots each have their own, and GC handles are split into weak, ref-counted and plain. OP and On
 * change a count only when the base class accepts the add or remove. OZ zeroes every count along
 * with the base state, and OB copies them into a new node. RootTypesCount and GetRootTypeCount
 * read the counts back, per category or by RootType.
 */
using System;

using GaltaVan;

namespace GaltaVan.Profiler.Memory
{
    public class RootCollapsedGraphNode<TNodeId> : CollapsedGraphNode<TNodeId> where TNodeId : IEquatable<TNodeId>
    {
        /// <summary>
        /// Running counts that match the root nodes currently in this node; each is raised in OP
        /// and lowered in On.
        /// </summary>
        int methodsCount;
        int staticFieldsCount;
        int gcHandlesCount;
        int refCountedGcHandlesCount;
        int weakGcHandlesCount;
        int otherRootsCount;
        int finalizerQueuesCount;

        /// <summary>
        /// Copies every count; hasSubNodes is only passed on to the base copy.
        /// </summary>
        RootCollapsedGraphNode(RootCollapsedGraphNode<TNodeId> node, bool hasSubNodes) : base(node, hasSubNodes)
        {
            this.methodsCount = node.methodsCount;
            this.staticFieldsCount = node.staticFieldsCount;
            this.gcHandlesCount = node.gcHandlesCount;
            this.refCountedGcHandlesCount = node.refCountedGcHandlesCount;
            this.weakGcHandlesCount = node.weakGcHandlesCount;
            this.otherRootsCount = node.otherRootsCount;
            this.finalizerQueuesCount = node.finalizerQueuesCount;
        }

        internal RootCollapsedGraphNode()
        {
        }

        internal override CollapsedGraphNode<TNodeId> OB(bool hasSubNodes)
        {
            return new RootCollapsedGraphNode<TNodeId>(this, hasSubNodes);
        }

        /// <summary>
        /// Base state is reset first, then the counts are zeroed so they match an empty node.
        /// </summary>
        internal override void OZ()
        {
            base.OZ();
            this.methodsCount = 0;
            this.staticFieldsCount = 0;
            this.gcHandlesCount = 0;
            this.refCountedGcHandlesCount = 0;
            this.weakGcHandlesCount = 0;
            this.otherRootsCount = 0;
            this.finalizerQueuesCount = 0;
        }

        internal override bool OP(SingleGraphNode<TNodeId> node)
        {
            // The type test runs first, so base.OP is never called for a node that is not a
            // RootGraphNode, and such a node returns false with no count changed.
            if (node is RootGraphNode<TNodeId> rootNode && base.OP(node))
            {
                switch (rootNode.Root.RootType)
                {
                    case RootType.Argument:
                    case RootType.Local:
                    case RootType.Method:
                        methodsCount++;
                        break;
                    case RootType.Finalizer:
                        finalizerQueuesCount++;
                        break;
                    case RootType.StaticField:
                        staticFieldsCount++;
                        break;
                    case RootType.Other:
                        otherRootsCount++;
                        break;
                    case RootType.GCHandle:
                        // Weak takes precedence: a handle with both WeakRef and RefCounted set is
                        // counted once, as weak.
                        if ((rootNode.Root.RootFlags & RootFlags.WeakRef) != 0)
                            weakGcHandlesCount++;
                        else if ((rootNode.Root.RootFlags & RootFlags.RefCounted) != 0)
                            refCountedGcHandlesCount++;
                        else
                            gcHandlesCount++;
                        break;
                }

                return true;
            }

            return false;
        }

        internal override bool On(SingleGraphNode<TNodeId> node)
        {
            // Mirrors OP with the same category rules, so adding and then removing one root leaves
            // every count as it was.
            if (node is RootGraphNode<TNodeId> rootNode && base.On(node))
            {
                switch (rootNode.Root.RootType)
                {
                    case RootType.Argument:
                    case RootType.Local:
                    case RootType.Method:
                        methodsCount--;
                        break;
                    case RootType.Finalizer:
                        finalizerQueuesCount--;

                        break;
                    case RootType.StaticField:
                        staticFieldsCount--;
                        break;
                    case RootType.Other:
                        otherRootsCount--;
                        break;
                    case RootType.GCHandle:
                        if ((rootNode.Root.RootFlags & RootFlags.WeakRef) != 0)
                            weakGcHandlesCount--;
                        else if ((rootNode.Root.RootFlags & RootFlags.RefCounted) != 0)
                            refCountedGcHandlesCount--;
                        else
                            gcHandlesCount--;
                        break;
                }

                return true;
            }

            return false;
        }

        public int MethodsCount
        {
            get
            {
                return this.methodsCount;
            }
        }

        public int StaticFieldsCount
        {
            get
            {
                return this.staticFieldsCount;
            }
        }

        public int GcHandlesCount
        {
            get
            {
                return this.gcHandlesCount;
            }
        }

        public int RefCountedGcHandlesCount
        {
            get
            {
                return this.refCountedGcHandlesCount;
            }
        }

        public int WeakGcHandlesCount
        {
            get
            {
                return this.weakGcHandlesCount;
            }
        }

        public int OtherRootsCount
        {
            get
            {
                return this.otherRootsCount;
            }
        }

        public int FinalizerQueuesCount
        {
            get
            {
                return this.finalizerQueuesCount;
            }
        }

        /// <summary>
        /// Counts how many of the seven categories are non-zero; for example, methods 3, weak
        /// handles 1 and all others 0 give 2.
        /// </summary>
        public int RootTypesCount
        {
            get
            {
                int c = 0;
                if (this.methodsCount > 0)
                    c++;
                if (this.staticFieldsCount > 0)
                    c++;
                if (this.gcHandlesCount > 0)
                    c++;
                if (this.weakGcHandlesCount > 0)
                    c++;
                if (this.refCountedGcHandlesCount > 0)
                    c++;
                if (this.otherRootsCount > 0)
                    c++;
                if (this.finalizerQueuesCount > 0)
                    c++;
                return c;
            }
        }

        public int GetRootTypeCount(RootType rootType, bool isWeak)
        {
            // Only GC handles can be weak, so a weak query for any other root type returns 0.
            if (isWeak && rootType != RootType.GCHandle)
                return 0;

            switch (rootType)
            {
                case RootType.Argument:
                case RootType.Local:
                case RootType.Method:
                    return this.methodsCount;
                case RootType.Finalizer:
                    return this.finalizerQueuesCount;
                case RootType.StaticField:
                    return this.staticFieldsCount;
                case RootType.Other:
                    return this.otherRootsCount;
                case RootType.GCHandle:
                    // A non-weak query adds plain and ref-counted handles; for example, 2 plain
                    // and 1 ref-counted give 3.
                    return isWeak ? this.weakGcHandlesCount : this.gcHandlesCount + this.refCountedGcHandlesCount;
                default:
                    // Any RootType value not listed above throws ArgumentException.
                    throw new ArgumentException();
            }
        }
    }
}
