/*
 * Keeps registered real-time series up to date on a background task. Registrations are
 * reference-counted: the first Add of a series subscribes to DataChanged, takes a reference and
 * queues an initial update, and the matching last Remove undoes all three. Change notifications
 * queue a series only once. A single RunUpdater task at a time, guarded by hasPendingUpdates and
 * syncRoot, drains the queue and updates each series under its read lock.
 */
namespace GaltaVan.MemProfiler.RealTime.Series
{
    using System;
    using System.Collections.Generic;

    using GaltaVan.Profiler.RealTime.Series;

    public class RealTimeSeriesUpdater
    {
        public RealTimeSeriesUpdater()
        {
        }

        /// <summary>
        /// Adding the same series twice and then removing it once leaves the count at 1 and the
        /// subscription in place.
        /// </summary>
        public void Add(RealTimeSeries series)
        {
            int currentCount;
            this.addedSeries.TryGetValue(series, out currentCount);

            if (currentCount == 0)
            {
                series.DataChanged += this.Series_DataChanged;
                series.AddRef();
            }

            this.addedSeries[series] = currentCount + 1;

            if (currentCount == 0)
            {
                this.QueueSeriesUpdate(series);
            }
        }

        /// <summary>
        /// Removing a series that was never added, or that has already been fully removed, throws
        /// InvalidOperationException.
        /// </summary>
        public void Remove(RealTimeSeries series)
        {
            int currentCount;
            if (this.addedSeries.TryGetValue(series, out currentCount))
            {
                if (currentCount == 1)
                {
                    series.DataChanged -= this.Series_DataChanged;
                    series.Release();
                    this.addedSeries.Remove(series);
                }
                else
                {
                    this.addedSeries[series] = currentCount - 1;
                }
            }
            else
            {
                throw new InvalidOperationException("Series not added.");
            }
        }
        
        private readonly Dictionary<RealTimeSeries, int> addedSeries = new Dictionary<RealTimeSeries, int>();

        private Queue<RealTimeSeries> pendingUpdateSeries = new Queue<RealTimeSeries>();

        private void Series_DataChanged(object sender, RealTimeSeriesChangeTypeEventArgs e)
        {
            this.QueueSeriesUpdate(sender);
        }

        private bool hasPendingUpdates;

        private object syncRoot = new object();

        /// <summary>
        /// A series already waiting in the queue is not queued again. Only the call that flips
        /// hasPendingUpdates from false to true starts a task, and it starts that task after
        /// leaving the lock.
        /// </summary>
        private void QueueSeriesUpdate(object sender)
        {
            bool triggerUpdater = false;
            lock (this.syncRoot)
            {
                RealTimeSeries series = (RealTimeSeries) sender;
                if (!this.pendingUpdateSeries.Contains(series))
                {
                    this.pendingUpdateSeries.Enqueue(series);
                    if (!this.hasPendingUpdates)
                    {
                        this.hasPendingUpdates = true;
                        triggerUpdater = true;
                    }
                }
            }

            if(triggerUpdater)
            {
                System.Threading.Tasks.Task.Run(() => this.RunUpdater());
            }
        }

        private void RunUpdater()
        {
            try
            {
                while (true)
                {
                    RealTimeSeries series;
                    lock (this.syncRoot)
                    {
                        if (this.pendingUpdateSeries.Count > 0)
                        {
                            series = this.pendingUpdateSeries.Dequeue();
                            // TryAddRef keeps the series alive for the duration of the update;
                            // when it fails, the series is skipped.
                            if (!series.TryAddRef())
                            {
                                series = null;
                            }
                        }
                        else
                        {
                            // The flag is cleared under the same lock that enqueues. A concurrent
                            // QueueSeriesUpdate therefore either adds to a queue this loop will
                            // still drain, or sees false and starts a new task.
                            this.hasPendingUpdates = false;
                            break;
                        }
                    }

                    if (series != null)
                    {
                        while (true)
                        {
                            using (var readLock = series.EnterRead())
                            {
                                // Update(true) is retried, re-entering the read lock each time,
                                // until it returns true.
                                if (series.Update(true))
                                {
                                    break;
                                }
                            }
                        }
                        series.Release();
                    }
                }
            }
            catch (Exception ex)
            {
                // After the exception is reported, a new task is started if series are still
                // queued, so their updates are not lost.
                Diagnostics.ExceptionManager.UnexpectedException(ex);

                bool restartUpdater;
                lock (this.syncRoot)
                {
                    this.hasPendingUpdates = this.pendingUpdateSeries.Count > 0;
                    restartUpdater = this.hasPendingUpdates;
                }

                if (restartUpdater)
                {
                    System.Threading.Tasks.Task.Run(() => this.RunUpdater());
                }
            }
        }
    }
}
