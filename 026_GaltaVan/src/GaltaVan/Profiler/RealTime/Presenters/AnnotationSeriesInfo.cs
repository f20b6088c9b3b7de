/*
 * Wraps a string-valued timed series together with its axis ids, a color, a tag and a secondary
 * flag, and raises change notifications when the color or the flag changes. Construction takes one
 * reference on the series. AddRef, Release and Dispose all forward to the series, so the series'
 * reference count follows the wrapper's lifetime.
 */
using GaltaVan.Profiler.RealTime.Series;
using System;
using System.Windows.Media;

namespace GaltaVan.Profiler.RealTime.Presenters
{
    public class AnnotationSeriesInfo : ComponentModel.ObservableBase, ComponentModel.IRefCounted, IDisposable
    {
        public AnnotationSeriesInfo(
            TimedRealTimeSeries<string> annotationSeries,
            string xAxisId,
            string yAxisId,
            Color color,
            object tag)
        {
            this.AnnotationSeries = annotationSeries;
            this.Color = color;
            this.Tag = tag;
            this.XAxisId = xAxisId;
            this.YAxisId = yAxisId;

            // Each constructed instance holds one reference, which must be balanced by one Release
            // or Dispose call.
            annotationSeries.AddRef();
        }

        public TimedRealTimeSeries<string> AnnotationSeries { get; }
        public string XAxisId { get; }
        public string YAxisId { get; }

        private Color color;

        public Color Color
        {
            get => this.color;
            set
            {
                // Setting the same value again returns early, so no notification is raised.
                if (this.color != value)
                {
                    this.color = value;
                    this.RaisePropertyChanged(nameof(this.Color));
                }
            }
        }

        private bool isSecondary;

        public bool IsSecondary
        {
            get => this.isSecondary;
            set
            {
                if (this.isSecondary != value)
                {
                    this.isSecondary = value;
                    this.RaisePropertyChanged(nameof(this.IsSecondary));
                }
            }
        }

        public object Tag { get; }

        public void AddRef()
        {
            this.AnnotationSeries.AddRef();
        }

        /// <summary>
        /// This explicit implementation drops the result of the series' Release.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.AnnotationSeries.Release();
        }

        public bool Release()
        {
            // Passes back whatever the series reports from its own Release.
            return this.AnnotationSeries.Release();
        }
    }
}
