using System;
using System.IO;

using GaltaVan.Metadata.Native;

namespace GaltaVan.Profiler.RealTime.Memory
{
	/// <summary>
	/// Represents an entry (object group) in the real-time resource profiling data for summary reports.
	/// </summary>
	/// <remarks>
	/// Used by profiling components.
	/// </remarks>
	public class RealTimeResourceSummaryEntry : RealTimeResourceEntry
	{
		internal RealTimeResourceSummaryEntry(int customInitialCount, UnmanagedResourceEntry CurrentDataRef)
			: base(null, customInitialCount, CurrentDataRef)
		{
		}

		internal RealTimeResourceSummaryEntry(UnmanagedResourceEntry CurrentDataRef, BinaryReader reader, int dataVersion)
			: base(CurrentDataRef, null, reader, dataVersion)
		{
		}

		internal void DeltaInUnused(RealTimeResourceEntry delta)
		{
			RealTimeResourceDeltaBufferItem bufferItem = delta.DeltaBuffer.LastItem;
			this.currentData.DeltaInUnused(bufferItem);
		}

		internal void FlushDelta()
		{
			// Folds the last buffered delta of currentRef into the unused part of the current data
			// before the reference is cleared.
			DeltaInUnused(currentRef);

			// After the reset, the next flush works on the default value unless a new reference is
			// assigned first.
			currentRef = default(UnmanagedResourceEntry);
		}
	}
}
