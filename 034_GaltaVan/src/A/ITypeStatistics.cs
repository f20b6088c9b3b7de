/*
 * Read-only statistics for one managed type: its id, a key, two count-and-size pairs and two
 * further Int32 values.
 */
using System;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Runtime;

namespace A {
    internal interface ITypeStatistics {
        ManagedTypeId TypeId {
            get;
        }

        UInt32 Key {
            get;
        }

        /// <summary>
        /// Counts are Int32 while the matching sizes are Int64, so a size can exceed
        /// Int32.MaxValue.
        /// </summary>
        Int32 CountA {
            get;
        }

        Int64 SizeA {
            get;
        }

        Int32 CountB {
            get;
        }

        Int64 SizeB {
            get;
        }

        Int32 ValueC { 
            get;
        }

        Int32 ValueD { 
            get;
        }
    }
}
