using System.Collections.Generic;

namespace GaltaVan.Profiler.RealTime.Presenters
{
    /// <summary>
    /// How the real-time graph is drawn: the recent data graph and its share of the height, the
    /// time marker and the x-axis autoscale mode. A changed value raises ItemChanged.
    /// </summary>
    public class RealTimeGraphSettings : RealTimePresentationItem
    {
        private bool showRecentDataGraph;
        private bool timeMarkerVisible;
        private AxisAutoscale autoscale;
        private double recentGraphRelativeSize;

        public bool ShowRecentDataGraph
        {
            get => this.showRecentDataGraph;
            set => this.SetValue(ref this.showRecentDataGraph, value, nameof(ShowRecentDataGraph));
        }

        public bool TimeMarkerVisible
        {
            get => this.timeMarkerVisible;
            set => this.SetValue(ref this.timeMarkerVisible, value, nameof(TimeMarkerVisible));
        }

        public AxisAutoscale Autoscale
        {
            get => this.autoscale;
            set => this.SetValue(ref this.autoscale, value, nameof(Autoscale));
        }

        /// <summary>
        /// The part of the height given to the recent data graph; no range check here.
        /// </summary>
        public double RecentGraphRelativeSize
        {
            get => this.recentGraphRelativeSize;
            set => this.SetValue(ref this.recentGraphRelativeSize, value, nameof(RecentGraphRelativeSize));
        }

        protected override IEnumerable<object> Values => new object[]
        {
            this.showRecentDataGraph, this.timeMarkerVisible, this.autoscale, this.recentGraphRelativeSize
        };
    }
}
