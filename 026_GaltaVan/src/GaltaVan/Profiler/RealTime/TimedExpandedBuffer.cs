/*
 * Pairs an expanded buffer with the collection of report times and expands it up to the latest
 * report. UpdateExpansion works under SyncRoot and raises ExpandedDataChanged after the lock is
 * released, so handlers never run while holding it.
 */
using System;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Collections;

namespace GaltaVan.Profiler.RealTime
{
	public sealed class TimedExpandedBuffer<TY> : ExpandedBufferBase
		where TY : IEquatable<TY>
	{
		public TimeCollection ReportTimes;

		public ExpandedBuffer<TY> ExpandedBuffer;

		public object SyncRoot { get; } = new object();

    public event RealTimeSeriesChangeTypeEventHandler ExpandedDataChanged;

    public TimedExpandedBuffer(ExpandedBuffer<TY> buffer, TimeCollection reportTimes)
    {
      this.ExpandedBuffer = buffer;
      this.ReportTimes = reportTimes;
    }

		/// <summary>
		/// Uses the same last-report index as UpdateExpansion, e.g. TotalCount 5 gives index 4, but
		/// it is read without taking SyncRoot.
		/// </summary>
		public bool IsExpansionUpdated => ExpandedBuffer.IsExpansionUpdated(this.ReportTimes.TotalCount - 1);

    public override BufferModification UpdateExpansion()
    {
      BufferModification changeType;
      lock (this.SyncRoot)
			{
				changeType = ExpandedBuffer.UpdateExpansion(this.ReportTimes.TotalCount - 1);
			}

      // No event is raised for None. Appended is mapped directly, and every other change is
      // reported as Changed.
      if (changeType != BufferModification.None)
				ExpandedDataChanged?.Invoke(this,
					RealTimeSeriesChangeTypeEventArgs.FromChangeType(
						changeType == BufferModification.Appended ? RealTimeSeriesChangeType.Appended : RealTimeSeriesChangeType.Changed));

      return changeType;
    }
  }
}
