/*
 * Turns expanded delta buffers into a plotted time series: each sample adds up one value per
 * buffer at the same expanded index and takes its time from the report time that index maps to.
 * The base class holds the buffers, forwards their change events as DataChanged and unsubscribes
 * when released; the abstract series classes leave GetValueFromItem to their subclasses.
 */
using System;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.RealTime;

namespace GaltaVan.Profiler.RealTime.Series.Memory
{
	public abstract class RealTimeDeltaSeries<TRealTimeData, TEntry, T> : RealTimeDeltaSeriesBase<TRealTimeData, TEntry, T, double>
		where TRealTimeData : RealTimeDataBase
		where TEntry : RealTimeDataEntry
		where T : IEquatable<T>
	{
		internal RealTimeDeltaSeries(RealTimePlotType type, ExpandedBuffersCollection<TRealTimeData, TEntry, T> deltaBuffers)
			: base(type, deltaBuffers, deltaBuffers.ReportTimes, new RealTimeSourceSeriesLock(deltaBuffers.RealTimeData))
		{
		}

		/// <summary>
		/// The index is relative to the collection's MinExpandedIndex. E.g. with min 10 and index 2
		/// the expanded index is 12; a buffer starting at 5 adds its value at 12, a buffer starting
		/// at 15 is skipped, but if that buffer has been reduced the whole sample becomes NaN.
		/// </summary>
		public override TimedSample<double> GetUpdatedSample(int index)
		{
			ExpandedBuffersCollection<TRealTimeData, TEntry, T> deltaBuffers = DeltaBuffers;

			int expandedIndex = index + deltaBuffers.MinExpandedIndex;

			double deltaValue = 0.0;
			for (int i = 0; i < deltaBuffers.Count; i++)
			{
				ExpandedBuffer<T> memProfDeltaBuffer = deltaBuffers[i];
				if (expandedIndex < memProfDeltaBuffer.MinExpandedIndex)
				{
					// The expanded index is lower than the buffers current min index, so it has been truncated => set NaN
					if (memProfDeltaBuffer.IsReduced)
					{
						deltaValue = Double.NaN;
						break;
					}
					else
					{
						continue;
					}
				}

				T memProfDelta = memProfDeltaBuffer[expandedIndex];
				deltaValue = deltaValue + GetValueFromItem(ref memProfDelta);
			}

			int reportIndex = deltaBuffers.GetReportIndexFromExpandedIndex(expandedIndex);

			return new TimedSample<double>(reportTimes[reportIndex], deltaValue);
		}

		public override double GetInterpolatedValue(double time,
		  TimedSample<double> lowSample, TimedSample<double> highSample)
		{
			return TimedRealTimeSeriesExtensions.GetInterpolatedValue(time, lowSample, highSample);
		}
	}

	public abstract class RealTimeDeltaSeriesBase<TRealTimeData, TEntry, T, TY> : TimedRealTimeSeries<TY>
		where TRealTimeData : RealTimeDataBase
		where TEntry : RealTimeDataEntry
		where T : IEquatable<T>
	{
		protected readonly TimeCollection reportTimes;

		internal RealTimeDeltaSeriesBase(
			RealTimePlotType type,
			ExpandedBuffersCollection<TRealTimeData, TEntry, T> deltaBuffers,
			TimeCollection reportTimes,
			RealTimeSeriesLock  seriesLock)
			: base(seriesLock)
		{
			this.DeltaBuffers = deltaBuffers;
			this.Type = type;

			this.reportTimes = reportTimes;

			DeltaBuffers.ExpandedDataChanged += DeltaBuffers_ExpandedDataChanged;
		}

		private void DeltaBuffers_ExpandedDataChanged(object sender, RealTimeSeriesChangeTypeEventArgs e)
		{
			RaiseDataChanged(e.ChangeType);
		}

		public RealTimePlotType Type { get; }

		/// <summary>
		/// The count follows the longest expanded buffer in the collection.
		/// </summary>
		public override int UpdatedCount => DeltaBuffers.MaxExpandedItemCount;

		internal ExpandedBuffersCollection<TRealTimeData, TEntry, T> DeltaBuffers { get; }

		/// <summary>
		/// Reports not updated while the buffers' expansion is pending, even if the base says it
		/// is.
		/// </summary>
		public override Boolean IsUpdated => base.IsUpdated && this.DeltaBuffers.IsExpansionUpdated;

		/// <summary>
		/// Brings the expansion up to date and always reports success; HasValueBeforeStart stays
		/// true only while the buffers haven't been reduced.
		/// </summary>
		protected override bool UpdateCore(bool allowStopOnPendingWrite)
		{
			if (!DeltaBuffers.IsExpansionUpdated)
			{
				Debug.BreakFunc();
			}

			DeltaBuffers.UpdateExpansion();
			this.HasValueBeforeStart = !this.DeltaBuffers.IsReduced;

			return true;
		}

		protected abstract double GetValueFromItem(ref T item);

		/// <summary>
		/// Uses the same index mapping as GetUpdatedSample, so timestamps and samples line up.
		/// </summary>
		public override double GetUpdatedTimeStamp(int index)
		{
			ExpandedBuffersCollection<TRealTimeData, TEntry, T> deltaBuffers = DeltaBuffers;

			int expandedIndex = index + deltaBuffers.MinExpandedIndex;

			int reportIndex = deltaBuffers.GetReportIndexFromExpandedIndex(expandedIndex);

			return reportTimes[reportIndex];
		}

		/// <summary>
		/// Removing the handler ends the buffers' reference to this series through the event, so it
		/// no longer receives change notifications.
		/// </summary>
		protected override void OnReleased()
		{
			DeltaBuffers.ExpandedDataChanged -= DeltaBuffers_ExpandedDataChanged;

			base.OnReleased();
		}
	}
}
