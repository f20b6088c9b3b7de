using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace GaltaVan.Profiler.RealTime.Presenters
{
    /// <summary>
    /// A named real-time graph layout: its sources, its series categories with the series and
    /// groups shown in them, and the settings shared by all its series. Any edit below the layout raises its
    /// ItemChanged or ItemsChanged.
    /// </summary>
    public class RealTimePresentationLayout : RealTimePresentationItem, ISessionStorableItem
    {
        private string name;
        private bool sourcesExpanded = true;
        private bool settingsExpanded;

        public RealTimePresentationLayout(string name)
        {
            this.name = name;
            this.Settings = new RealTimePresentationSettings();
            this.AttachChild(this.Settings);
            this.Sources = this.CreateChildren(Enumerable.Empty<RealTimeSourceItem>());
            this.Categories = this.CreateChildren(Enumerable.Empty<RealTimeSeriesCategorySettings>());
        }

        private RealTimePresentationLayout(RealTimePresentationLayout other)
        {
            this.name = other.name;
            this.sourcesExpanded = other.sourcesExpanded;
            this.settingsExpanded = other.settingsExpanded;
            this.Settings = new RealTimePresentationSettings(other.Settings);
            this.AttachChild(this.Settings);
            this.Sources = this.CreateChildren(other.Sources.Select(s => new RealTimeSourceItem(s)));
            this.Categories = this.CreateChildren(other.Categories.Select(c => c.Clone()));
        }

        public string Name { get => this.name; set => this.SetValue(ref this.name, value, nameof(Name)); }

        /// <summary>
        /// A layout refers to no session data of its own, so it may be stored anywhere.
        /// </summary>
        public bool IsSessionSpecific => false;

        public bool SourcesExpanded { get => this.sourcesExpanded; set => this.SetValue(ref this.sourcesExpanded, value, nameof(SourcesExpanded)); }

        public bool SettingsExpanded { get => this.settingsExpanded; set => this.SetValue(ref this.settingsExpanded, value, nameof(SettingsExpanded)); }

        public RealTimePresentationSettings Settings { get; }

        public ObservableCollection<RealTimeSourceItem> Sources { get; }

        /// <summary>
        /// The first source marked as primary; null when there is none.
        /// </summary>
        public RealTimeSourceItem PrimarySource => this.Sources.FirstOrDefault(s => s.IsPrimary);

        public ObservableCollection<RealTimeSeriesCategorySettings> Categories { get; }

        /// <summary>
        /// The settings of every series and group of the layout, the series of a group following
        /// the group.
        /// </summary>
        public IEnumerable<RealTimeItemSettings> AllSeries
        {
            get
            {
                foreach (var category in this.Categories)
                {
                    foreach (var item in category.Items)
                    {
                        yield return item;
                        if (item is RealTimeSeriesGroup group)
                        {
                            foreach (var series in group.Series)
                                yield return series;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a deep copy, so that edits of the copy leave this layout as it is. Both the
        /// working copy of a layout (false) and a copy to store (true) copy everything.
        /// </summary>
        public RealTimePresentationLayout Clone(bool storedCopy)
        {
            return new RealTimePresentationLayout(this);
        }

        public override string ToString() => this.name;

        protected override IEnumerable<object> Values => new object[] { this.name, this.sourcesExpanded, this.settingsExpanded };

        protected override IEnumerable<RealTimePresentationItem> Children
            => new RealTimePresentationItem[] { this.Settings }.Concat(this.Sources).Concat(this.Categories);
    }
}
