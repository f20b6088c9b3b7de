/*
 * Keeps a list of annotation series in step with a list the caller supplies. It hooks each newly
 * added series into the series updater and its change events, and unhooks each removed one. Every
 * trigger goes through ScheduleUpdate: a change to the list, a data update on a series, or a
 * property change on its info. ScheduleUpdate posts at most one pending call to UpdateAnnotations
 * through the sync context. Subclasses implement UpdateAnnotations to turn the current series list
 * into annotations.
 */
using GaltaVan.MemProfiler.RealTime.Series;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace GaltaVan.Profiler.RealTime.Presenters
{
    internal abstract class AnnotationsBuilder
    {
        private readonly GaltaVan.MemProfiler.RealTime.Series.RealTimeSeriesUpdater seriesUpdater;
        private readonly ISyncContextEx syncContext;

        private readonly List<AnnotationSeriesInfo> annotationSeries = new List<AnnotationSeriesInfo>();
        /// <summary>
        /// Set while a rebuild is posted but not yet started, so a burst of events collapses into
        /// one UpdateAnnotations call; read and written only under syncRoot.
        /// </summary>
        bool hasPendingUpdate;
        private readonly object syncRoot = new object();

        protected AnnotationsBuilder(GaltaVan.MemProfiler.RealTime.Series.RealTimeSeriesUpdater seriesUpdater, GaltaVan.Threading.ISyncContextEx syncContext)
        {
            GaltaVan.Diagnostics.ArgumentChecker.NotNull(seriesUpdater, nameof(seriesUpdater));
            GaltaVan.Diagnostics.ArgumentChecker.NotNull(syncContext, nameof(syncContext));

            this.seriesUpdater = seriesUpdater;
            this.syncContext = syncContext;
        }

        /// <summary>
        /// Membership is tested with Contains on both lists. For example, with old [A, B] and new
        /// [B, C], C is hooked up, A is unhooked, the list becomes [B, C], and one update is
        /// scheduled.
        /// </summary>
        internal void UpdateAnnotationSeries(IReadOnlyList<AnnotationSeriesInfo> newAnnotationSeries)
        {
            bool seriesAdded = false;
            foreach(AnnotationSeriesInfo series in newAnnotationSeries)
            {
                if(!this.annotationSeries.Contains(series))
                {
                    this.OnSeriesAdded(series);
                    seriesAdded = true;
                }
            }

            foreach (AnnotationSeriesInfo series in this.annotationSeries)
            {
                if (!newAnnotationSeries.Contains(series))
                {
                    this.OnSeriesRemoved(series);
                    // The flag marks any change, so a removal alone also replaces the list and
                    // schedules an update.
                    seriesAdded = true;
                }
            }

            if(seriesAdded)
            {
                // The stored list is replaced with the new one as given, taking its order.
                this.annotationSeries.Clear();
                this.annotationSeries.AddRange(newAnnotationSeries);

                this.ScheduleUpdate();
            }
        }

        public IReadOnlyList<AnnotationSeriesInfo> AnnotationSeries => this.annotationSeries;

        private void ScheduleUpdate()
        {
            bool invoke = false;
            // The flag is tested and set under the lock, so when events race only one of them
            // posts the rebuild.
            lock (this.syncRoot)
            {
                if(!this.hasPendingUpdate)
                {
                    invoke = true;
                    this.hasPendingUpdate = true;
                }
            }
            if (invoke)
            {
                // The rebuild is handed to the sync context instead of running on the thread that
                // raised the event.
                this.syncContext.BeginInvokeAlways(() =>
                {
                    lock (this.syncRoot)
                    {
                        // The flag is cleared before the rebuild runs, so an event arriving during
                        // UpdateAnnotations schedules one more pass instead of being lost.
                        this.hasPendingUpdate = false;
                    }

                    this.UpdateAnnotations();
                });
            }
        }

        private void OnSeriesAdded(AnnotationSeriesInfo seriesInfo)
        {
            this.seriesUpdater.Add(seriesInfo.AnnotationSeries);
            seriesInfo.AnnotationSeries.DataUpdated += this.AnnotationSeries_DataUpdated;
            seriesInfo.PropertyChanged += this.SeriesInfo_PropertyChanged;
        }

        private void OnSeriesRemoved(AnnotationSeriesInfo seriesInfo)
        {
            this.seriesUpdater.Remove(seriesInfo.AnnotationSeries);

            seriesInfo.AnnotationSeries.DataUpdated -= this.AnnotationSeries_DataUpdated;
            seriesInfo.PropertyChanged -= this.SeriesInfo_PropertyChanged;
        }

        private void AnnotationSeries_DataUpdated(object sender, EventArgs e)
        {
            this.ScheduleUpdate();
        }

        private void SeriesInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.ScheduleUpdate();
        }

        /// <summary>
        /// Called only from the delegate posted by ScheduleUpdate; it reads AnnotationSeries to
        /// rebuild everything.
        /// </summary>
        protected abstract void UpdateAnnotations();
    }

}
