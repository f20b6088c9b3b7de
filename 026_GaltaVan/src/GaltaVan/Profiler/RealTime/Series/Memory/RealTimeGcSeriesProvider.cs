/*
 * Builds one GC series per runtime group of a combined entry. The subclass picks each entry's
 * compressed buffer through GetBuffer, and ExpandedBuffers expands those buffers. Update refreshes
 * that expansion, and CreateDataSeries then hands each group's expanded buffers to the subclass to
 * make a series.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Collections;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.Profiler.RealTime.Series.Memory
{
	/// <summary>
	/// Builds GC series for one combined entry, one series for each runtime data group. GC buffers
	/// are indexed by GC sample, not by report, so they are expanded up to their own last sample.
	/// </summary>
	internal abstract class RealTimeGcSeriesProvider<TItem, TEntry> :
		RealTimeSeriesProvider<RuntimeRealTimeData, TEntry>
		where TItem : IEquatable<TItem>
		where TEntry : RealTimeDataEntry
	{
		protected abstract RealTimeSeries CreateDataSeries(RealTimePlotType plotType,
			ExpandedBuffersCollection<RuntimeRealTimeData, TEntry, TItem> expandedBuffers, bool connect);

		protected abstract CompressedBuffer<TItem> GetBuffer(TEntry entry);

		internal RealTimeGcSeriesProvider(CombinedRealTimeEntry<RuntimeRealTimeData, TEntry> combinedEntry, RealTimeSeriesCache cache)
			: base(combinedEntry, cache)
		{
			// GetBuffer is passed as a delegate, so the expansion reads whichever buffer the
			// subclass picks for each entry.
			ExpandedBuffers = new CombinedExpandedBuffers<RuntimeRealTimeData, TEntry, TItem>(combinedEntry, GetBuffer);
		}

		protected CombinedExpandedBuffers<RuntimeRealTimeData, TEntry, TItem> ExpandedBuffers { get; }

		public override bool Update()
		{
			// Listeners hear of new series only when the expansion changed, and the result lets
			// RealTimeTypeSource.Update combine providers with |=.
			if (ExpandedBuffers.UpdateExpansion())
			{
				RaiseAvailableSeriesChanged();
				return true;
			}

			return false;
		}

		public IReadOnlyList<RealTimeSeries> CreateDataSeries(RealTimePlotType plotType, bool connect)
		{
			CompactList<RealTimeEntriesReportGroup<RuntimeRealTimeData, TEntry>> groups = CombinedEntry.Groups;
			List<RealTimeSeries> result = new List<RealTimeSeries>();

			foreach (RealTimeEntriesReportGroup<RuntimeRealTimeData, TEntry> group in groups)
			{
				ExpandedBuffersCollection<RuntimeRealTimeData, TEntry, TItem> expandedBuffer = ExpandedBuffers.GetExpandedBuffers(group.RealTimeData, null, false);
				// Groups without expanded buffers add no series, so the list can be shorter than
				// the groups, or empty.
				if (expandedBuffer != null)
				{
					result.Add(CreateDataSeries(plotType, expandedBuffer, connect));
				}
			}

			return result;
		}
	}
}
