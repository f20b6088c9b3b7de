/*
 * Holds the out-parameter layouts that GetLiveInstancesData and GetAllocationsData fill.
 * MemoryUsage copies them into InstancesInfo and AllocationsInfo.
 */
namespace GaltaVan.NetMemProfiler {
    /// <summary>
    /// The struct has sequential layout, so the field order is the native layout and must not
    /// change.
    /// </summary>
    internal struct LiveInstancesData
    {
        internal int				m_nInstances;
		internal int                m_nNewInstances;
		internal long               m_nBytes;
		internal long				m_nNewBytes;
	} //struct LiveInstancesData

    internal struct AllocationsData
    {
        internal long				m_nAllocatedBytes;
        internal int				nAllocatedInstances;
		internal int				nUndisposedInstances;
		internal int				nFinalizedInstances;
	} //struct AllocationsData
	public enum AssertionsThread
	{
		Caller,
		All,
	}
} //namespace
