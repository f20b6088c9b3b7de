using System.Collections.Generic;
using System.ComponentModel;
using GaltaVan.Profiler.RealTime.Series;

namespace GaltaVan.Profiler.RealTime.Presenters
{
    /// <summary>
    /// The layout settings of one real-time item (a series or a group of series) of a factory:
    /// how it is presented and coloured, and its own accumulation settings when they override
    /// those of its group or layout.
    /// </summary>
    public abstract class RealTimeItemSettings : RealTimePresentationItem
    {
        private string color;
        private int? colorIndex;
        private SeriesPresentationType presentationType;
        private ValueSeriesPresentationStyle valueSeriesPresentationStyle;
        private int? axisOrder;
        private bool overrideAccumulationSettings;
        private AccumulationSettings accumulationSettings;
        private string displayFormat;

        protected RealTimeItemSettings(RealTimeSeriesFactoryId factoryId, string itemKey)
        {
            this.FactoryId = factoryId;
            this.ItemKey = itemKey;
            // This assigns through the property rather than the field, so the PropertyChanged
            // handler is hooked up and later changes to the settings mark this item changed.
            this.AccumulationSettings = new AccumulationSettings();
        }

        protected RealTimeItemSettings(RealTimeItemSettings other)
            : this(other.FactoryId, other.ItemKey)
        {
            this.color = other.color;
            this.colorIndex = other.colorIndex;
            this.presentationType = other.presentationType;
            this.valueSeriesPresentationStyle = other.valueSeriesPresentationStyle;
            this.axisOrder = other.axisOrder;
            this.overrideAccumulationSettings = other.overrideAccumulationSettings;
            // The three values are copied into the new instance's own AccumulationSettings rather
            // than sharing other's instance, so edits to a clone never reach the original.
            // Requires other to have non-null accumulation settings.
            this.accumulationSettings.AveragingWindow = other.accumulationSettings.AveragingWindow;
            this.accumulationSettings.AccumulationInterval = other.accumulationSettings.AccumulationInterval;
            this.accumulationSettings.RecentDataAccumulationInterval = other.accumulationSettings.RecentDataAccumulationInterval;
            this.displayFormat = other.displayFormat;
        }

        public RealTimeSeriesFactoryId FactoryId { get; }

        public string ItemKey { get; }

        public string Color { get => this.color; set => this.SetValue(ref this.color, value, nameof(Color)); }

        public int? ColorIndex { get => this.colorIndex; set => this.SetValue(ref this.colorIndex, value, nameof(ColorIndex)); }

        public SeriesPresentationType PresentationType
        {
            get => this.presentationType;
            set => this.SetValue(ref this.presentationType, value, nameof(PresentationType));
        }

        public ValueSeriesPresentationStyle ValueSeriesPresentationStyle
        {
            get => this.valueSeriesPresentationStyle;
            set => this.SetValue(ref this.valueSeriesPresentationStyle, value, nameof(ValueSeriesPresentationStyle));
        }

        public int? AxisOrder { get => this.axisOrder; set => this.SetValue(ref this.axisOrder, value, nameof(AxisOrder)); }

        public bool OverrideAccumulationSettings
        {
            get => this.overrideAccumulationSettings;
            set => this.SetValue(ref this.overrideAccumulationSettings, value, nameof(OverrideAccumulationSettings));
        }

        /// <summary>
        /// A change of any of its values counts as a change of this item.
        /// </summary>
        public AccumulationSettings AccumulationSettings
        {
            get => this.accumulationSettings;
            set
            {
                // Reference comparison: assigning the same instance again does nothing. The old
                // instance is unhooked so it no longer marks this item changed. Null is accepted
                // and leaves nothing hooked.
                if (this.accumulationSettings != value)
                {
                    if (this.accumulationSettings != null)
                        this.accumulationSettings.PropertyChanged -= this.AccumulationSettings_PropertyChanged;
                    this.accumulationSettings = value;
                    if (this.accumulationSettings != null)
                        this.accumulationSettings.PropertyChanged += this.AccumulationSettings_PropertyChanged;
                    this.RaisePropertyChanged(nameof(AccumulationSettings));
                    this.OnItemChanged();
                }
            }
        }

        public string DisplayFormat { get => this.displayFormat; set => this.SetValue(ref this.displayFormat, value, nameof(DisplayFormat)); }

        /// <summary>
        /// Gives an independent copy. Category settings use it to copy their items.
        /// </summary>
        internal abstract RealTimeItemSettings Clone();

        /// <summary>
        /// The accumulation values are listed instead of the instance, so distinct instances
        /// holding equal values give equal entries. Null settings give three null entries.
        /// </summary>
        protected override IEnumerable<object> Values => new object[]
        {
            this.FactoryId, this.ItemKey, this.color, this.colorIndex, this.presentationType,
            this.valueSeriesPresentationStyle, this.axisOrder, this.overrideAccumulationSettings,
            this.accumulationSettings?.AveragingWindow, this.accumulationSettings?.AccumulationInterval,
            this.accumulationSettings?.RecentDataAccumulationInterval, this.displayFormat
        };

        private void AccumulationSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnItemChanged();
        }
    }
}
