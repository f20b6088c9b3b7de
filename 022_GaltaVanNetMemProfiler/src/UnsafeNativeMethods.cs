using System.Security.Permissions;
using System.Security;

namespace GaltaVan.NetMemProfiler {
    /// <summary>
    /// Filled by the native call through an out parameter, so the field order and sizes must match
    /// the native layout.
    /// </summary>
    struct AllocationsData {
        internal long m_nAllocatedBytes;
        internal int nAllocatedInstances;
        internal int nUndisposedInstances;
        internal int nFinalizedInstances;
    }

    public enum AssertionsThread {
        //
        // The assertions are only done for the calling thread
        // 
        Caller = 0,

        //
        // Assertions are done for all program threads
        // 
        All = 1
    }


    /// <summary>
    /// Laid out to receive native data; the field order is significant for the out-parameter
    /// marshalling.
    /// </summary>
    struct LiveInstancesData {
        internal uint managedTypeNo; // No longer in the unmanaged structure

        internal int m_nInstances;
        internal int m_nNewInstances;
        internal long m_nBytes;
        internal long m_nNewBytes;
    }
}
