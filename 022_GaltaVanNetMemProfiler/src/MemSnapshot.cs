using System;

namespace GaltaVan.NetMemProfiler {
    /// <summary>
    /// A snapshot of the memory usage.
    /// </summary>
    /// <remarks>
    /// If the snapshot is disposed (that is, <see cref="MemSnapshot.Dispose"/> is called or if the
    /// snapshot was taken by <see cref="MemProfiler.MemSnapshot(bool)"/> and another snapshot has been taken),
    /// calling <see cref="MemoryUsage.GetMemoryUsage(MemSnapshot)"/> will cause an exception.
    /// </remarks>
    public class MemSnapshot : IDisposable {
        /// <summary>
        /// An empty snapshot is used when no profiling occurs or when a snapshot failed for some reason.
        /// </summary>
        /// <remarks>
        /// Methods like <see cref="MemoryUsage.GetMemoryUsage(MemSnapshot)"/> will always return <c>null</c> if the supplied snapshot is empty.
        /// </remarks>
        public static readonly MemSnapshot Empty = new MemSnapshot(0);

        /// <summary>
        /// Id 0 marks an empty snapshot: it owns no native snapshot, IsValid is false and it is
        /// never released.
        /// </summary>
        private const int EmptySnapshotId = 0;
        //
        // If the mProfId field is set to 0 then the snapshot is empty

        private const int ReleasedSnapshotId = -1;
        //
        // If the mProfId field is set to -1 then the snapshot is already
        // released and should not be used for calculations anymore.

        int snapshotId = EmptySnapshotId;

        /// <summary>
        /// Created with id 0 and filled in later by Init, so the object exists before the native
        /// capture and can be cleaned up once it has an id.
        /// </summary>
        internal MemSnapshot() { }

        internal MemSnapshot(int snapshotId) {
            Init(snapshotId);
        }

        /// <summary>
        /// Only positive ids own a native snapshot; an empty one gives up its finalizer, leaving
        /// nothing to release.
        /// </summary>
        internal void Init(int snapshotId) {
            this.snapshotId = snapshotId;

            if (snapshotId == EmptySnapshotId) {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Finalizer releases the native snapshot if Dispose was never called; only ids above 0 are
        /// released, so Empty and released snapshots are skipped.
        /// </summary>
        ~MemSnapshot() {
            //
            // Don't call methods that may allocate memory - might
            // case OutOfMemoryExceptions.
            //

            if (snapshotId > 0) {
                UnsafeNativeMethods.ReleaseSnapShot(snapshotId);
                // Marks the object released so a later Dispose call cannot release the same id
                // twice.
                snapshotId = ReleasedSnapshotId;
            }
        }

        /// <summary>
        /// The unique id of the snapshot, can be used with unmanaged applications that subscribe
        /// to mem profiler generated events.
        /// </summary>
        internal int SnapshotId {
            get { return snapshotId; }
        }

        /// <summary>
        /// A value indicating if the snapshot is <see cref="MemSnapshot.Dispose()">disposed</see>.
        /// </summary>
        /// <remarks>
        /// If the snapshot is taken by <see cref="MemProfiler.FullSnapshot(bool)"/> and another snapshot is
        /// taker using the same method, then the first snapshot is disposed automatically.
        /// <para><c>true</c> is returned if the snapshot has been <see cref="IDisposable">disposed</see> or
        /// if the snapshot has been released internally.</para>
        /// </remarks>
        public bool IsDisposed {
            // True only after an explicit release; an empty snapshot is not disposed, it is just
            // empty.
            get { return SnapshotId == ReleasedSnapshotId; }
        }

        /// <summary>
        /// A value indicating if the snapshot is {<see cref="MemSnapshot.Empty"/>}.
        /// </summary>
        /// <remarks>
        /// If no profiler is profiling the current process then the snapshot
        /// returned by, for instance, <see cref="MemProfiler.FullSnapshot()"/> will
        /// be set to {<see cref="MemSnapshot.Empty"/>}, to indicate that no snapshot was taken.
        /// </remarks>
        public bool IsEmpty {
            get { return snapshotId == EmptySnapshotId; }
        }

        internal bool IsValid {
            // Positive ids only: both empty (0) and released (-1) snapshots are invalid for
            // comparisons.
            get { return snapshotId > 0; }
        }

        /// <summary>
        /// Disposes the resources used by this <see cref="MemSnapshot"/>.
        /// </summary>
        public void Dispose() {
            // Idempotent: the second call sees -1 and does nothing, and Empty (0) is never
            // released.
            if (snapshotId > 0) {
                UnsafeNativeMethods.ReleaseSnapShot(snapshotId);
                snapshotId = ReleasedSnapshotId;
                // The native snapshot is already released, so the finalizer has nothing left to
                // do.
                GC.SuppressFinalize(this);
            }
        }
    }

    /// <summary>
    /// Information about the current amount of allocations done since when the snapshots were taken.
    /// </summary>
    /// <seealso cref="MemoryUsage.GetAllocationsInfo(TypeSet)"/>
    public class AllocationsInfo {
        /// <summary>
        /// Instance counts arrive from the native side as int and are widened to long; finalized
        /// and undisposed counts stay int.
        /// </summary>
        internal AllocationsInfo(long nAllocatedInstances, long nAllocatedBytes, int nFinalizedInstances, int nUndisposedInstances) {
            this.AllocatedInstancesCount = nAllocatedInstances;
            this.AllocatedBytesCount = nAllocatedBytes;
            this.FinalizedInstancesCount = nFinalizedInstances;
            this.UndisposedInstancesCount = nUndisposedInstances;
        }

        /// <summary>
        /// Gets the total number of allocated instances since the <see cref="MemoryUsage.GetAllocationsInfo(TypeSet)"/> baseline snapshot.
        /// </summary>
        public long AllocatedInstancesCount { get; }

        /// <summary>
        /// Gets the total amount of memory (in bytes) allocated since the <see cref="MemoryUsage.GetAllocationsInfo(TypeSet)"/> baseline snapshot.
        /// </summary>
        public long AllocatedBytesCount { get; }

        /// <summary>
        /// Gets the number of allocated instances, which had their finalizers called, since the
        /// <see cref="MemoryUsage.GetAllocationsInfo(TypeSet)"/> baseline snapshot.
        /// <para> This number is not including any instances that might have been garbage collected without the finalizer being
        /// called. This type of behavior might occur if the GC does not need to free the instance to satisfy the
        /// memory constraints. This type of behaviour is only seen during
        /// [Log off / system shutdown and in some more rare cases cases].</para>
        /// </summary>
        public int FinalizedInstancesCount { get; }

        /// <summary>
        /// Gets the number of instances alive, which hasn't been garbage collected yet (and therefore done proper disposal)
        /// since the <see cref="MemoryUsage.GetAllocationsInfo(TypeSet)"/> baseline snapshot.
        /// </summary>
        public int UndisposedInstancesCount { get; }
    }

    /// <summary>
    /// Wraps a native type-set handle for one query; it must be disposed so the native set is
    /// released. Being a struct, a copy shares the handle, and disposing one copy does not zero the
    /// other.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    struct ProfilerTypeSet : IDisposable {
        private ProfilerTypeSet(IntPtr typeSetId) {
            this.TypeSetId = typeSetId;
        }

        internal IntPtr TypeSetId { get; private set; }


        /// <summary>
        /// Builds the native type set in entry order, so Add and Subtract entries are applied in
        /// the order the user chained them.
        /// </summary>
        internal static ProfilerTypeSet Create(TypeSet typeSet) {
            IntPtr typeSetId = UnsafeNativeMethods.CreateAssertionTypeSet(typeSet.IncludeAll);

            foreach (TypeSet.Entry entry in typeSet.GetEntries()) {
                // Only closed types pass a runtime handle; open generic definitions and name-only
                // entries go by name.
                bool hasTypeRef = entry.m_type != null && !entry.m_type.ContainsGenericParameters;
                if (hasTypeRef) {
                    IntPtr typeRef = entry.m_type.TypeHandle.Value;
                    UnsafeNativeMethods.AddAssertionTypeSetEntry(typeSetId, entry.m_entryType,
                        typeRef, entry.m_includeSubClasses);
                } else {
                    //
                    // "User Type"
                    //
                    string typeName;
                    bool usesRegEx;

                    // An open generic Type is passed as an exact name built to match the
                    // profiler's own type naming, so no regular expression is used.
                    if (entry.m_type != null) {
                        usesRegEx = false;
                        // Create a type name like that output by the profiler api
                        typeName = TypeNameBuilder.GetTypeString(entry.m_type);
                    } else {
                        // Entries given only as a string are matched as a regular expression on
                        // the native side, so characters like '.' or '+' in the name act as
                        // pattern syntax.
                        usesRegEx = true;
                        typeName = entry.m_typeName;
                    }

                    UnsafeNativeMethods.AddAssertionTypeSetEntryUserType(typeSetId,
                        entry.m_entryType, typeName, usesRegEx, entry.m_includeSubClasses);
                }
            }

            return new ProfilerTypeSet(typeSetId);
        }

        #region IDisposable Members

        public void Dispose() {
            // Zeroing the handle after release makes Dispose idempotent on this copy.
            if (TypeSetId != IntPtr.Zero) {
                UnsafeNativeMethods.ReleaseAssertionTypeSet(TypeSetId);
                TypeSetId = IntPtr.Zero;
            }
        }

        #endregion
    }

    /// <summary>
    /// Information about the current instances (or a select subset thereof) of the program.
    /// </summary>
    /// <seealso cref="MemoryUsage.GetLiveInstances(TypeSet)"/>
    public class InstancesInformation {
        /// <summary>
        /// Instance counts are int and byte counts long, matching LiveInstancesData.
        /// </summary>
        internal InstancesInformation(int nInstances, long nBytes, int nNewInstances, long nNewBytes) {
            this.InstancesCount = nInstances;
            this.BytesCount = nBytes;
            this.NewInstancesCount = nNewInstances;
            this.NewBytesCount = nNewBytes;
        }

        /// <summary>
        /// Gets the total number of instances allocated since baseline snapshot.
        /// </summary>
        public int InstancesCount { get; }

        /// <summary>
        /// Gets the total number of bytes allocated for the instances since baseline snapshot.
        /// </summary>
        public long BytesCount { get; }

        /// <summary>
        /// Gets the number of instances that was instantiated since the last snapshot was taken.
        /// </summary>
        public int NewInstancesCount { get; }

        /// <summary>
        /// Gets the number of bytes allocated for the new instances.
        /// </summary>
        public long NewBytesCount { get; }
    }

    /// <summary>
    /// An information class that can be used to retrieve the current state of the program.
    /// </summary>
    /// <remarks>The <see cref="MemoryUsage"/> instances are returned by <see cref="MemProfiler.GetMemoryUsage()"/> and the overloaded versions of that method.</remarks>
    [System.Security.SecuritySafeCritical]
    public class MemoryUsage {
        MemSnapshot snapshot;
        MemSnapshot comparisonSnapshot;

        /// <summary>
        /// Orders the checks so a null base becomes Empty before the disposed and ordering tests
        /// run.
        /// </summary>
        internal MemoryUsage(MemSnapshot snapshot, MemSnapshot comparisonSnapshot) {
            if (snapshot == null) {
                throw new ArgumentNullException("snapshot");
            }

            if (comparisonSnapshot == null) {
                comparisonSnapshot = MemSnapshot.Empty;
            }

            if (snapshot.IsDisposed || comparisonSnapshot.IsDisposed) {
                throw new InvalidOperationException("Cannot retrieve memory usage from a disposed snapshot.");
            }

            // Snapshot ids grow with each capture, so the base must have a smaller id than the
            // current snapshot. For example, current 7 against base 3 passes, while current 3
            // against base 7 or 3 against 3 throws; Empty (0) always passes as base.
            if (snapshot.SnapshotId <= comparisonSnapshot.SnapshotId) {
                throw new InvalidOperationException("Cannot retrieve memory usage from a disposed snapshot.");
            }

            this.snapshot = snapshot;
            this.comparisonSnapshot = comparisonSnapshot;
        }

        /// <summary> 
        /// <para> Retrieves the CLR allocations information for a set of types </para> 
        /// <para> The memory profiler will perform a snapshot of the current memory containing information memory
        /// allocations, the number of undisposed objects, etc. </para>		 
        /// <para> If another snapshot has already been made, the current snaphot will be compared to that 
        /// snapshot. </para> 
        /// <para> Otherwise the fast snapshot returned by <see cref="MemProfiler.FullSnapshot"/> SHOULD have been performed 
        /// for comparing.</para> 
        /// <para> This function may allocate memory, so the numbers should be read again if it is essential 
        /// that the number are exact. </para> 
        /// </summary>
        /// <param name="typeSet">Types to monitor, pass null to monitor all types.</param>
        /// <returns>Process wide allocation information for a set of types, or null if the objects are no longer valid (disposed).</returns>
        /// <exception cref="InvalidOperationException">If this instance is no longer valid.</exception>
        /// <exception cref="ArgumentNullException"><i>typeSet</i> is <c>null</c>.</exception>
        public AllocationsInfo GetAllocationsInfo(TypeSet typeSet) {
            // A null type set means all types. The native type set lives only for this query and
            // is released by the using block, even when the native call fails.
            using (ProfilerTypeSet profilerTypeSet = ProfilerTypeSet.Create(typeSet ?? TypeSet.All)) {
                AllocationsData allocData;
                // A false result from the native side gives null, not an exception.
                if (UnsafeNativeMethods.GetAllocationsData(profilerTypeSet.TypeSetId,
                    snapshot.SnapshotId, comparisonSnapshot.SnapshotId, out allocData)) {
                    return new AllocationsInfo(allocData.nAllocatedInstances, allocData.m_nAllocatedBytes,
                        allocData.nFinalizedInstances, allocData.nUndisposedInstances);
                }
            }

            return null;
        }

        /// <summary> <para> Retrieves the CLR allocations information for a type (or all derived types). </para> 
        /// <para> The memory profiler will perform a "snapshot" of the current memory containing information memory
        /// allocations, the number of undisposed objects, etc. </para> <para> If another snapshot has already been
        /// taken, the current snaphot will be compared to that snapshot. </para> <para> Otherwise the fast snapshot
        /// returned by <see cref="MemProfiler.FullSnapshot"/> SHOULD have been performed for comparing.</para> 
        /// <para> This function may allocate memory, so the numbers should be read again if it is essential 
        /// that the number are exact. </para> </summary> 
        /// <param name="type">Type to monitor.</param> 
        /// <param name="includeSubClasses">Specifies whether instances of derived classes of the specified 
        /// type should be included.</param> 
        /// <returns>Process wide allocation information for the type, or null if the objects are no longer valid (disposed).</returns> 
        /// <exception cref="InvalidOperationException">If this instance is no longer valid.</exception>
        /// <exception cref="ArgumentNullException"><i>type</i> is <c>null</c>.</exception>
        public AllocationsInfo GetAllocationsInfo(Type type, bool includeSubClasses = false) {
            // Entry throws ArgumentNullException for a null type before any native call.
            return GetAllocationsInfo(TypeSet.Empty.Add(type, includeSubClasses));
        }

        /// <summary> 
        /// <para> Retrieves the CLR allocations information for all types. </para> 
        /// <para> The memory profiler will perform a snapshot of the current memory containing 
        /// information memory allocations, the number of undisposed objects, etc. </para> 
        /// <para> If another snapshot has already been made, the current snaphot will be compared to that 
        /// snapshot. </para> 
        /// <para> Otherwise the fast snapshot returned by <see cref="MemProfiler.FullSnapshot"/> SHOULD have been performed for comparing.</para> 
        /// <para> This function may allocate memory, so the numbers should be read again if it is essential 
        /// that the number are exact. </para> 
        /// </summary>
        /// <returns>Process wide allocation information for all types, or null if the objects are no longer valid (disposed).</returns> 
        /// <exception cref="InvalidOperationException">If this instance is no longer valid.</exception>
        public AllocationsInfo GetAllocationsInfo() {
            return GetAllocationsInfo(TypeSet.All);
        }

        /// <summary>
        /// <para> Returns a list of instances contained in a specified snapshot for a set of types. A type is
        /// included in the list if it subtracts data from the snapshot that was performed before the current
        /// snapshot was taken. </para> <para> The memory profiler will perform a snapshot of the current memory
        /// containing information memory allocations, the number of undisposed objects, etc. </para> <para> If
        /// another snapshot has already been made, the current snaphot will be compared to that snapshot. </para>
        /// <para> Otherwise the fast snapshot returned by <see cref="MemProfiler.FullSnapshot"/> SHOULD have been
        /// performed for comparing.</para> <para> This function may allocate memory, so the numbers should be
        /// read again if it is essential that the number are exact. </para> </summary> <param
        /// name="typeSet">Types to monitor, pass null to monitor all types.</param>
        /// <returns>Process wide allocation information for all types, or null if the objects are no longer valid (disposed).</returns>
        /// <exception cref="InvalidOperationException">If this instance is no longer valid.</exception>
        public InstancesInformation GetLiveInstances(TypeSet typeSet) {
            // Same pattern as GetAllocationsInfo: a null set means all types, and the native set
            // is freed on every path.
            using (ProfilerTypeSet profilerTypeSet = ProfilerTypeSet.Create(typeSet ?? TypeSet.All)) {
                LiveInstancesData liveInstData;
                if (UnsafeNativeMethods.GetLiveInstancesData(profilerTypeSet.TypeSetId,
                    snapshot.SnapshotId, comparisonSnapshot.SnapshotId, out liveInstData)) {
                    return new InstancesInformation(liveInstData.m_nInstances,
                        liveInstData.m_nBytes, liveInstData.m_nNewInstances, liveInstData.m_nNewBytes);
                }
            }

            return null;
        }

        /// <summary>
        /// <para> Returns a list of instances contained in a specified snapshot for a type (or all derived types).
        /// A type is included in the list if it subtracts data from the snapshot that was performed before the
        /// current snapshot was taken. </para> <para> The memory profiler will perform a snapshot of the current
        /// memory containing information memory allocations, the number of undisposed objects, etc. </para>
        /// <para> If another snapshot has already been made, the current snaphot will be compared to that
        /// snapshot. </para> <para> Otherwise the fast snapshot returned by <see
        /// cref="MemProfiler.FullSnapshot"/> SHOULD have been performed for comparing.</para> <para> This
        /// function may allocate memory, so the numbers should be read again if it is essential that the number
        /// are exact. </para></summary> <param name="type">Type to monitor.</param> <param
        /// name="includeSubClasses">Specifies whether instances of derived classes of the specified type should
        /// be included.</param>
        /// <returns>Process wide instance information for the selected type, or null if the objects are no longer valid (disposed).</returns>
        /// <exception cref="InvalidOperationException">If this instance is no longer valid.</exception>
        /// <exception cref="ArgumentNullException"><i>type</i> is <c>null</c>.</exception>
        public InstancesInformation GetLiveInstances(Type type, bool includeSubClasses = false) {
            // A null type throws from the Entry constructor.
            return GetLiveInstances(TypeSet.Empty.Add(type, includeSubClasses));
        }

        /// <summary>
        /// <para> Returns a list of instances contained in a specified snapshot for all types. A type is included
        /// in the list if it subtracts data from the snapshot that was performed before the current snapshot was
        /// taken. </para> <para> The memory profiler will perform a snapshot of the current memory containing
        /// information memory allocations, the number of undisposed objects, etc. </para> <para> If another
        /// snapshot has already been made, the current snaphot will be compared to that snapshot. </para>
        /// <para> Otherwise the fast snapshot returned by <see cref="MemProfiler.FullSnapshot"/> SHOULD have been
        /// performed for comparing.</para> <para> This function may allocate memory, so the numbers should be
        /// read again if it is essential that the number are exact. </para> </summary>
        /// <returns>Process wide allocation information all types, or null if the objects are no longer valid (disposed).</returns>
        /// <exception cref="InvalidOperationException">If this instance is no longer valid.</exception>
        public InstancesInformation GetLiveInstances() {
            return GetLiveInstances(TypeSet.All);
        }
    }
}
