using GaltaVan.Metadata.Managed;
using System.Collections.Generic;
using GaltaVan.Profiler.RealTime.Memory;

namespace A {
    /// <summary>
    /// Holds state gathered over one interval. The collections are readonly references, but their
    /// contents change. Because they are HashSets, adding a value that is already present has no
    /// effect.
    /// </summary>
    internal class RealTimeIntervalState {
        //
        // Summary:
        //     Controls the dirty state of the runtime: True if new object types (classes) were
        //     encountered, false if no new object types were encountered.
        internal bool A;
        //
        // Summary:
        //     Controls the dirty state of the runtime: True if specific types were moved/relocated
        //     during the interval, false otherwise.
        internal bool R;
        //
        // Summary:
        //     Flag to determine if new instances were created
        internal bool W;
        //
        // Summary:
        //     Unloaded Types which are unloaded by GC.
        internal readonly ICollection<ManagedTypeId> C = new HashSet<ManagedTypeId>();
        internal readonly ICollection<uint> H = new HashSet<uint>();
        //
        // Summary:
        //     Collected Instances which have the Addresses on which they were collected.
        internal readonly ICollection<RealTimeInstanceSetEntry> N = new HashSet<RealTimeInstanceSetEntry>();
    }
}
