/*
 * Presents a sum over several per-GC buffers as one timed series of doubles, with one sample per
 * expanded GC index. Subclasses supply GetValueFromItem to turn a buffer item into a number, and
 * the base adds that number across all buffers. Each sample's time comes from the report index and
 * report time tables. Change notifications from the buffer collection are forwarded until release,
 * and UpdateCore refreshes the expansion.
 */
using System;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.Profiler.RealTime.Series.Memory
{
	internal abstract class RealTimeGcSeries<TEntry, T> : TimedRealTimeSeries<double>
		where TEntry : RealTimeDataEntry
		where T : IEquatable<T>
	{
		private readonly HistoryBuffer<int> reportIndices;
		private TimeCollection reportTimes;

		protected abstract double GetValueFromItem( ref T item );

		internal RealTimeGcSeries( RealTimePlotType type,
			ExpandedBuffersCollection<RuntimeRealTimeData, TEntry, T> gcBuffers,
			TimeCollection reportTimes,
			HistoryBuffer<int> reportIndices,
			bool connect, RealTimeSeriesLock seriesLock ) : base( seriesLock )
		{
			Type = type;
			GcBuffers = gcBuffers;
			this.reportIndices = reportIndices;
			this.reportTimes = reportTimes;
			Connect = connect;
			// The collection's event keeps a reference to this series until OnReleased detaches
			// the handler.
			GcBuffers.ExpandedDataChanged += GcBuffers_ExpandedDataChanged;
		}

		/// <summary>
		/// Uses the collection's own report times and a lock tied to its real-time data.
		/// </summary>
		internal RealTimeGcSeries( RealTimePlotType type,
			ExpandedBuffersCollection<RuntimeRealTimeData, TEntry, T> gcBuffers,
			HistoryBuffer<int> reportIndices,
			bool connect )
			: this( type, gcBuffers, gcBuffers.ReportTimes, reportIndices, connect, new RealTimeSourceSeriesLock( gcBuffers.RealTimeData ) )
		{
		}

		public RealTimePlotType Type { get; }

		public override int UpdatedCount
		{
			get
			{
				return GcBuffers.MaxExpandedItemCount;
			}
		}

		public override bool IsUpdated
		{
			get
			{
				return base.IsUpdated && GcBuffers.IsExpansionUpdated;
			}
		}

		public bool Connect { get; }

		internal ExpandedBuffersCollection<RuntimeRealTimeData, TEntry, T> GcBuffers { get; }

		protected override void OnReleased()
		{
			GcBuffers.ExpandedDataChanged -= GcBuffers_ExpandedDataChanged;

			base.OnReleased();
		}

		private void GcBuffers_ExpandedDataChanged( object sender, RealTimeSeriesChangeTypeEventArgs e )
		{
			this.RaiseDataChanged( e.ChangeType );
		}

		protected override bool UpdateCore( bool allowStopOnPendingWrite )
		{
			GcBuffers.UpdateExpansion();
			// Values before the start are reported only when the buffers are not reduced.
			HasValueBeforeStart = !GcBuffers.IsReduced;
			return true;
		}

		public override TimedSample<double> GetUpdatedSample( int index )
		{
			double value = 0;

			var gcBuffers = GcBuffers;
			// Sample indexes are relative to the collection's lowest expanded index: with
			// MinExpandedIndex 10, index 3 reads GC 13 from each buffer.
			int gcIndex = index + gcBuffers.MinExpandedIndex;
			for( int i = 0; i < GcBuffers.Count; i++ )
			{
				var buffer = GcBuffers[i];
				// A buffer whose data starts after gcIndex adds nothing if it is not reduced,
				// while a reduced one makes the whole sample NaN and ends the loop.
				if( gcIndex < buffer.MinExpandedIndex )
				{
					if( !buffer.IsReduced )
						continue;
					value = double.NaN;
					break;
				}

				T item = buffer[gcIndex];
				value += GetValueFromItem( ref item );
			}

			// The GC sample's report comes from the report indices, which hold one report per GC sample.
			int reportIndex = reportIndices[gcBuffers.GetReportIndexFromExpandedIndex( gcIndex )];
			return new TimedSample<double>( reportTimes[reportIndex], value );
		}

		public override double GetUpdatedTimeStamp( int index )
		{
			var gcBuffers = GcBuffers;
			int reportIndex = reportIndices[gcBuffers.GetReportIndexFromExpandedIndex( index + gcBuffers.MinExpandedIndex )];
			return reportTimes[reportIndex];
		}

		/// <summary>
		/// Step interpolation: a value holds until the next GC sample.
		/// </summary>
		public override double GetInterpolatedValue( double time, TimedSample<double> lowSample, TimedSample<double> highSample )
		{
			return lowSample.Value;
		}
	}
}
