using System;

using JetBrains.Annotations;

namespace GaltaVan.NetMemProfiler
{
	/// <summary>
	/// Provides heap memory usage data.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	public class MemoryUsage
	{
		/// <summary>
		/// Primary snapshot; its id must be strictly greater than the comparison snapshot's id.
		/// </summary>
		MemSnapshot snapshot;
		/// <summary>
		/// Older snapshot to compare against; a null argument is replaced by MemSnapshot.Empty, so
		/// this field is never null.
		/// </summary>
		MemSnapshot comparisonSnapshot;

		/// <summary>
		/// Initializes a new instance of the <see cref="MemoryUsage"/> class.
		/// </summary>
		/// <param name="snapshot">The snapshot from which to read.</param>
		/// <param name="comparisonSnapshot">The snapshot to use for comparison. Must be older than the first snapshot.</param>
		internal MemoryUsage( MemSnapshot snapshot, MemSnapshot comparisonSnapshot )
		{
			if (snapshot == null)
				throw new ArgumentNullException("snapshot");

			// A missing comparison snapshot means comparing against the empty snapshot, so callers
			// may pass null for "since the start".
			if (comparisonSnapshot == null)
				comparisonSnapshot = MemSnapshot.Empty;

			// Ids act as an age order, so equal ids are rejected too; comparing a snapshot with
			// itself throws here.
			if (snapshot.SnapshotId <= comparisonSnapshot.SnapshotId)
				throw new InvalidOperationException("Comparison snapshot must be older than primary snapshot.");

			this.snapshot = snapshot;
			this.comparisonSnapshot = comparisonSnapshot;
			// Run once at construction so a disposed snapshot is rejected before any query is
			// made.
			this.CheckDisposed();
		}

		void CheckDisposed()
		{
			// Both snapshots must stay alive for the whole life of this object, because every
			// query reads both ids.
			if (this.snapshot.IsDisposed || this.comparisonSnapshot.IsDisposed)
				throw new InvalidOperationException("Cannot retrieve memory usage from a disposed snapshot.");
		}

		/// <summary>
		/// Gets allocation information from this snapshot based on a specific <see cref="TypeSet"/>. 
		/// </summary>
		/// <param name="typeSet">A <see cref="TypeSet"/> that specifies the required types.</param>
		/// <returns>An <see cref="AllocationsInfo"/> object, or <c>null</c> 
		/// if memory profiling is inactive.</returns>
		public AllocationsInfo GetAllocationsInfo( TypeSet typeSet )
		{
			// Checked on every call because either snapshot can be disposed after construction.
			this.CheckDisposed();

			// The native type set is released by the using block even when the query throws or
			// returns early.
			using (ProfilerTypeSet assertionTypeSet = ProfilerTypeSet.Create(
				typeSet ?? TypeSet.All))
			{
				AllocationsData data;
				// A false result means the profiler gave no data, and the method then returns null
				// rather than zero counts.
				if (UnsafeNativeMethods.GetAllocationsData(assertionTypeSet.TypeSetId,
					this.snapshot.SnapshotId, this.comparisonSnapshot.SnapshotId, out data))
				{
					// The field order differs from the constructor order: bytes come from
					// m_nAllocatedBytes while the instance counts come from the int fields.
					return new AllocationsInfo(data.nAllocatedInstances,
						data.m_nAllocatedBytes, data.nFinalizedInstances,
						data.nUndisposedInstances);
				}
			}

			return null;
		}

		/// <summary>
		/// Gets allocation information from this snapshot on a specific <see cref="System.Type"/>.
		/// </summary>
		/// <param name="type">The <see cref="System.Type"/> in question.</param>
		/// <param name="includeSubClasses">If <c>false</c>, only the specified type is considered. If <c>true</c>, 
		/// also <paramref name="type"/>'s subtypes are included in the result.</param>
		/// <returns>An <see cref="AllocationsInfo"/> object, or <c>null</c> 
		/// if memory profiling is inactive.</returns>
		public AllocationsInfo GetAllocationsInfo( [NotNull] Type type, bool includeSubClasses = false )
		{
			// Builds a one-entry set; a null type throws ArgumentNullException when the Entry is
			// created.
			return this.GetAllocationsInfo( TypeSet.Empty.Add(type, includeSubClasses) );
		}
		
		/// <summary>
		/// Gets total allocation information since this snapshot was taken.
		/// </summary>
		/// <returns>An <see cref="AllocationsInfo"/> object, or <c>null</c> 
		/// if memory profiling is inactive.</returns>
		public AllocationsInfo GetAllocationsInfo()
		{
			return this.GetAllocationsInfo(TypeSet.All);
		}

		/// <summary>
		/// Gets information about surviving instances from this snapshot based on a specific <see cref="TypeSet"/>. 
		/// </summary>
		/// <param name="typeSet">A <see cref="TypeSet"/> that specifies the required types.</param>
		/// <returns>An <see cref="InstancesInfo"/> object, or <c>null</c>
		/// if memory profiling is inactive.</returns>
		public InstancesInfo GetLiveInstancesInfo( TypeSet typeSet )
		{
			// Checked on every call because either snapshot can be disposed after construction.
			this.CheckDisposed();

			using (ProfilerTypeSet assertionTypeSet = ProfilerTypeSet.Create(
				typeSet ?? TypeSet.All ))
			{
				LiveInstancesData data;
				// A false result means no data was produced, and the method returns null.
				if (UnsafeNativeMethods.GetLiveInstancesData(assertionTypeSet.TypeSetId,
					this.snapshot.SnapshotId, this.comparisonSnapshot.SnapshotId, out data))
				{
					// The native struct stores counts and bytes interleaved, so the fields are
					// named one by one to match the constructor's order.
					return new InstancesInfo(data.m_nInstances,
					data.m_nBytes, data.m_nNewInstances, data.m_nNewBytes);
				}
			}
			return null;
		}

		/// <summary>
		/// Gets information about surviving instances from this snapshot of a specific <see cref="System.Type"/>.
		/// </summary>
		/// <param name="type">The <see cref="System.Type"/> in question.</param>
		/// <param name="includeSubClasses">If <c>false</c>, only the specidied type is considered. If <c>true</c>, 
		/// also <paramref name="type"/>'s subtypes are included in the result.</param>
		/// <returns>An <see cref="InstancesInfo"/> object, or <c>null</c>
		/// if memory profiling is inactive.</returns>
		public InstancesInfo GetLiveInstancesInfo( [NotNull] Type type, bool includeSubClasses = false )
		{
			return this.GetLiveInstancesInfo(TypeSet.Empty.Add(type, includeSubClasses));
		}

		/// <summary>
		/// Gets information about total surviving instances.
		/// </summary>
		/// <returns>An <see cref="InstancesInfo"/> object, or <c>null</c>
		/// if memory profiling is inactive.</returns>
		public InstancesInfo GetLiveInstancesInfo()
		{
			return this.GetLiveInstancesInfo(TypeSet.All);
		}
	}
}
