using System;
using System.Collections.Generic;
using System.Linq;

using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Builds the rows of a native memory tree from memory entries: one top row per memory group
    /// (managed, unmanaged, code, system, profiler data, other) and below it one row per memory
    /// type, each with the summed size of its entries.
    /// </summary>
    internal class UnmanagedMemoryTreeBuilder2
    {
        private readonly MemoryEntry[] entries;
        private readonly bool physical;
        private readonly bool isProfiledProcess;

        public UnmanagedMemoryTreeBuilder2(MemoryEntry[] entries, bool physical, bool isProfiledProcess)
        {
            this.entries = entries;
            this.physical = physical;
            this.isProfiledProcess = isProfiledProcess;
            this.Nodes = new List<UnmanagedMemoryTreeNode>();
        }

        public IList<UnmanagedMemoryTreeNode> Nodes { get; private set; }

        /// <summary>
        /// Empty groups and types are left out. Profiler data is shown only for a profiled
        /// process, and reserved or free memory only in the committed (non-physical) tree. With
        /// sortBySize the largest rows come first.
        /// </summary>
        public void Build(bool sortBySize)
        {
            var groups = new Dictionary<string, Dictionary<MemoryType, long>>();
            var groupOrder = new List<string>();
            foreach (MemoryEntry entry in this.entries)
            {
                string group = GetGroup(entry.Type);
                if (group == null)
                    continue;

                Dictionary<MemoryType, long> types;
                if (!groups.TryGetValue(group, out types))
                {
                    types = new Dictionary<MemoryType, long>();
                    groups.Add(group, types);
                    groupOrder.Add(group);
                }

                long size;
                types.TryGetValue(entry.Type, out size);
                types[entry.Type] = size + entry.Size;
            }

            var nodes = new List<UnmanagedMemoryTreeNode>();
            foreach (string group in groupOrder)
            {
                var children = groups[group]
                    .Select(t => new UnmanagedMemoryTreeNode(t.Key.ToString(), null) { Size = t.Value })
                    .ToList();
                if (sortBySize)
                    children.Sort((a, b) => b.Size.CompareTo(a.Size));

                nodes.Add(new UnmanagedMemoryTreeNode(group, children) { Size = children.Sum(c => c.Size) });
            }

            if (sortBySize)
                nodes.Sort((a, b) => b.Size.CompareTo(a.Size));
            this.Nodes = nodes;
        }

        private string GetGroup(MemoryType type)
        {
            switch (type)
            {
                case MemoryType.ProfilerData:
                case MemoryType.ProfilerInducedData:
                    return this.isProfiledProcess ? "Profiler data" : null;
                case MemoryType.Reserved:
                case MemoryType.Gen0Reserved:
                case MemoryType.Gen1Reserved:
                case MemoryType.Gen2Reserved:
                case MemoryType.LargeReserved:
                case MemoryType.ManagedReserved:
                case MemoryType.PinnedReserved:
                case MemoryType.Free:
                case MemoryType.FreeOrReserved:
                    return this.physical ? null : "Reserved and free memory";
                case MemoryType.UnmanagedHeapRegion:
                case MemoryType.UnmanagedData:
                case MemoryType.UnmanagedHeapData:
                case MemoryType.UnmanagedHeapOverhead:
                case MemoryType.UnmanagedThreadStack:
                case MemoryType.TrackedMemoryResource:
                case MemoryType.TrackedAssociatedMemoryResource:
                    return "Unmanaged memory";
                case MemoryType.Code:
                    return "Code";
                case MemoryType.System:
                case MemoryType.Unknown:
                    return "System and other";
                default:
                    // Generation heaps, managed overhead, JIT, runtime heap and managed stacks.
                    return ".NET managed memory";
            }
        }
    }
}
