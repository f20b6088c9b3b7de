using System;
using System.Diagnostics.CodeAnalysis;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Represents a recursive call tree.
    /// </summary>
    public class ComparedCallTree
    {
        /// <summary>
        /// The arrays are kept as given, not copied, so later changes by the caller show through
        /// both properties.
        /// </summary>
        internal ComparedCallTree(ComparedAllocator[] callees, ComparedAllocator[] callers)
        {
            Callees = callees;
            Callers = callers;
        }

        /// <summary>
        /// Gets array of the methods that call this method.
        /// </summary>
        public ComparedAllocator[] Callers { get; private set; }

        /// <summary>
        /// Gets array of the methods that this method calls.
        /// </summary>
        public ComparedAllocator[] Callees { get; private set; }
    }
}
