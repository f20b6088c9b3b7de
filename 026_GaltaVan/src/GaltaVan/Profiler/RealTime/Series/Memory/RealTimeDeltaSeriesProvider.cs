/*
 * Builds delta-based series for a combined real-time entry: the constructor wraps the entry in
 * combined expanded buffers that read each entry's compressed buffer through GetBuffer, Update
 * advances their expansion, and CreateDataSeries makes one series per report group through the
 * abstract overload.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.RealTime;

namespace GaltaVan.Profiler.RealTime.Series.Memory
{
	abstract class RealTimeDeltaSeriesProvider<TRealTimeData, TItem, TEntry> :
		RealTimeSeriesProvider<TRealTimeData, TEntry>
		where TRealTimeData : RealTimeDataBase
		where TItem : IEquatable<TItem>
		where TEntry : RealTimeDataEntry
	{
		public abstract RealTimeSeries CreateDataSeries(RealTimePlotType plotType,
			ExpandedBuffersCollection<TRealTimeData, TEntry, TItem> expandedBuffers);

		protected abstract CompressedBuffer<TItem> GetBuffer(TEntry entry);

		internal RealTimeDeltaSeriesProvider(CombinedRealTimeEntry<TRealTimeData, TEntry> combinedEntry, RealTimeSeriesCache cache)
			: base(combinedEntry, cache)
		{
			// GetBuffer is passed as a delegate, which binds to the subclass's override.
			ExpandedBuffers = new CombinedExpandedBuffers<TRealTimeData, TEntry, TItem>(combinedEntry, GetBuffer);
		}

		protected CombinedExpandedBuffers<TRealTimeData, TEntry, TItem> ExpandedBuffers { get; }

		/// <summary>
		/// AvailableSeriesChanged is raised only when the expansion actually changed, and the
		/// return value reports the same result.
		/// </summary>
		public override bool Update()
		{
			bool isExpansionUpdated = ExpandedBuffers.UpdateExpansion();
			if (isExpansionUpdated)
			{
				RaiseAvailableSeriesChanged();

				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Report groups whose expanded buffers come back null are skipped, so the list may be
		/// empty.
		/// </summary>
		public IReadOnlyList<RealTimeSeries> CreateDataSeries(RealTimePlotType plotType)
		{
			CompactList<RealTimeEntriesReportGroup<TRealTimeData, TEntry>> groups = CombinedEntry.Groups;
			List<RealTimeSeries> result = new List<RealTimeSeries>();

			foreach (RealTimeEntriesReportGroup<TRealTimeData, TEntry> group in groups)
			{
				ExpandedBuffersCollection<TRealTimeData, TEntry, TItem> expandedBuffer = ExpandedBuffers.GetExpandedBuffers(group.RealTimeData, null, true);
				if (expandedBuffer != null)
				{
					result.Add(CreateDataSeries(plotType, expandedBuffer));
				}
			}

			return result;
		}
	}
}
