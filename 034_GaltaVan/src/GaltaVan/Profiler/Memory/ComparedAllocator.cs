using System.Collections.Generic;
using GaltaVan.Collections;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// A node of a compared allocator tree: a run of call stack frames (functions, types,
    /// namespaces, assemblies or modules, the first one being the allocator it is keyed by), the
    /// statistics of the allocations made through it and the allocators called below it.
    /// CurrentStatistics hold every allocation added, RecursiveStatistics those added as direct or
    /// indirect (not as a child's).
    /// </summary>
    public class ComparedAllocator
    {
        private CompactList<object> callStack;
        private Dictionary<object, ComparedAllocator> subAllocators = new Dictionary<object, ComparedAllocator>();

        internal ComparedAllocator(ComparedObjectFlags flags)
        {
            this.IsAdded = (flags & ComparedObjectFlags.Added) != 0;
            this.IsRecursive = (flags & ComparedObjectFlags.IsRecursive) != 0;
            this.CurrentStatistics = CompactComparedInfo.Empty;
            this.RecursiveStatistics = CompactComparedInfo.Empty;
        }

        internal ComparedAllocator(object allocator, ComparedObjectFlags flags)
            : this(flags)
        {
            this.callStack.Add(allocator);
        }

        /// <summary>
        /// The frames of this node, outermost first.
        /// </summary>
        public CompactList<object> CallStack
        {
            get { return this.callStack; }
            internal set { this.callStack = value; }
        }

        public IList<object> AllocatorsStack
        {
            get { return this.callStack; }
        }

        public Dictionary<object, ComparedAllocator> SubAllocators
        {
            get { return this.subAllocators; }
        }

        public CompactComparedInfo CurrentStatistics { get; set; }

        public CompactComparedInfo RecursiveStatistics { get; set; }

        /// <summary>
        /// True when the node was new in the comparison when it was created.
        /// </summary>
        public bool IsAdded { get; private set; }

        /// <summary>
        /// True while only recursive calls have reached this node.
        /// </summary>
        public bool IsRecursive { get; set; }

        /// <summary>
        /// True when some allocation was added through this node from a deeper frame.
        /// </summary>
        public bool HasIndirect { get; set; }

        /// <summary>
        /// True when a recorded call stack was cut off at this node.
        /// </summary>
        public bool Truncated { get; set; }

        /// <summary>
        /// True when the function was seen called by another one, and when it was seen as the
        /// outermost frame of a call stack.
        /// </summary>
        public bool HasCaller { get; set; }

        public bool IsEntry { get; set; }

        /// <summary>
        /// True when only this node's own statistics are kept (its recursive totals and children
        /// are not gathered), so a merge adds nothing below it. Nothing sets it in the comparers.
        /// </summary>
        public bool IsLimited { get; internal set; }

        /// <summary>
        /// Keeps the first <paramref name="length"/> frames in this node and moves the others, with
        /// the children, into a new child node. With <paramref name="moveStatistics"/> false both
        /// nodes keep the statistics gathered so far (each allocation counted went through both);
        /// with true they move to the new child and this node starts empty.
        /// </summary>
        internal void SplitCombinedCallStack(int length, bool moveStatistics)
        {
            int count = this.callStack.Count;
            if (length <= 0 || length >= count)
                return;

            ComparedAllocator tail = new ComparedAllocator(ComparedObjectFlags.None);
            for (int i = length; i < count; i++)
                tail.callStack.Add(this.callStack[i]);
            tail.subAllocators = this.subAllocators;
            tail.CurrentStatistics = this.CurrentStatistics;
            tail.RecursiveStatistics = this.RecursiveStatistics;
            tail.IsAdded = this.IsAdded;
            tail.IsRecursive = this.IsRecursive;
            tail.HasIndirect = this.HasIndirect;
            tail.Truncated = this.Truncated;

            CompactList<object> head = new CompactList<object>();
            for (int i = 0; i < length; i++)
                head.Add(this.callStack[i]);
            this.callStack = head;
            this.subAllocators = new Dictionary<object, ComparedAllocator>();
            this.subAllocators.Add(tail.callStack[0], tail);
            this.Truncated = false;
            if (moveStatistics)
            {
                this.CurrentStatistics = CompactComparedInfo.Empty;
                this.RecursiveStatistics = CompactComparedInfo.Empty;
            }
        }

        /// <summary>
        /// Replaces the statistics of this node and of the nodes below it by their shared equal
        /// objects from <paramref name="infoCache"/>, once all allocations have been added.
        /// </summary>
        internal void ProcessStatistics(KeyedGrow<CompactComparedInfo> infoCache)
        {
            this.CurrentStatistics = infoCache[this.CurrentStatistics];
            this.RecursiveStatistics = infoCache[this.RecursiveStatistics];
            foreach (ComparedAllocator subAllocator in this.subAllocators.Values)
                subAllocator.ProcessStatistics(infoCache);
        }
    }
}
