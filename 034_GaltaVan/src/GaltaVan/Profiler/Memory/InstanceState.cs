namespace GaltaVan.Profiler.Memory
{
	using System;
	using System.ComponentModel;

	/// <remarks>
    /// Be wary of adjusting/removing the fields above VERSION21
    /// The members and order is written directly into the snapshot
    /// </remarks>
    [Flags]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum InstanceState : ushort
    {
		/// <summary>
		/// Legacy value.
		/// </summary>
		HiddenOrObscured = 2,

        LargeOrGen1 = 4,
        Reachable = 8,

        /// <summary>
        /// This shares bit 16 with LegacyLarge, so ToString may print either name.
        /// </summary>
        LargeOrGen2 = 16,

		/// <summary>
		/// Large object (being replaced by <see cref="LargeOrGen2"/>
		/// </summary>
        LegacyLarge = 16,
       
        /// <summary>
        /// These are separate bits, so an instance can be Disposed, MemoryLeak and Finalized at
        /// once.
        /// </summary>
        Disposed = 32,
        MemoryLeak = 64,
        Finalized = 128,
       
        # region VERSION21
        /// <summary>
        /// Pinned is bit 0. It is stored in snapshots, so the value must not change.
        /// </summary>
        Pinned = 1,
        # endregion

		/// <summary>
		/// Indicates that the instance is on the pinned heap (which works like Vista+ large object heap, but for pinned instances)
		/// </summary>
        PinnedHeap = 1 << 11,

		/// <summary>
		/// Indicates that the instance has been resurrected during finalization.
		/// </summary>
        Resurrected = 1 << 12,

        /// <summary>
        /// Indicates a new instance
        /// </summary>
        New = 1 << 15,
    }
}
