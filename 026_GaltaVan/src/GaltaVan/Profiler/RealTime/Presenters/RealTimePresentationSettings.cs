using System.Collections.Generic;
using System.ComponentModel;

namespace GaltaVan.Profiler.RealTime.Presenters
{
    /// <summary>
    /// The settings of a layout that apply to all its series: whether sources are shown up to
    /// their end times, and the default accumulation settings.
    /// </summary>
    public class RealTimePresentationSettings : RealTimePresentationItem
    {
        private bool useEndTimes;

        public RealTimePresentationSettings()
        {
            this.AccumulationSettings = new AccumulationSettings();
            // The settings instance is fixed for the object's lifetime, so this handler is hooked
            // once and never removed.
            this.AccumulationSettings.PropertyChanged += this.AccumulationSettings_PropertyChanged;
        }

        internal RealTimePresentationSettings(RealTimePresentationSettings other) : this()
        {
            this.useEndTimes = other.useEndTimes;
            // The property has no setter, so a copy takes over the values into its own instance
            // instead of sharing other's.
            this.AccumulationSettings.AveragingWindow = other.AccumulationSettings.AveragingWindow;
            this.AccumulationSettings.AccumulationInterval = other.AccumulationSettings.AccumulationInterval;
            this.AccumulationSettings.RecentDataAccumulationInterval = other.AccumulationSettings.RecentDataAccumulationInterval;
        }

        public bool UseEndTimes { get => this.useEndTimes; set => this.SetValue(ref this.useEndTimes, value, nameof(UseEndTimes)); }

        public AccumulationSettings AccumulationSettings { get; }

        protected override IEnumerable<object> Values => new object[]
        {
            this.useEndTimes, this.AccumulationSettings.AveragingWindow, this.AccumulationSettings.AccumulationInterval,
            this.AccumulationSettings.RecentDataAccumulationInterval
        };

        private void AccumulationSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnItemChanged();
        }
    }
}
