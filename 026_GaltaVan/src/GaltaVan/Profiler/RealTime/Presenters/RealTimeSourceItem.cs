/*
 * Holds one layout source's inclusion, primary flag and start and end time markers. Each setter
 * goes through SetValue, so a change raises ItemChanged up through the layout, and Values lets
 * Matches compare two sources part by part.
 */
using System.Collections.Generic;

namespace GaltaVan.Profiler.RealTime.Presenters
{
    /// <summary>
    /// A source of a layout: which data it shows, whether it is included in the graph, whether
    /// it is the primary source, and the time markers its data is shown from and up to.
    /// </summary>
    public class RealTimeSourceItem : RealTimePresentationItem
    {
        private bool isIncluded;
        /// <summary>
        /// New sources start as primary, and the layout's PrimarySource returns the first source
        /// marked primary, so with several sources the list order decides.
        /// </summary>
        private bool isPrimary = true;
        private TimeOffsetInfo originTime;
        private TimeOffsetInfo endTime;

        public RealTimeSourceItem(RealTimeSourceReference sourceReference, bool isIncluded)
        {
            this.SourceReference = sourceReference;
            this.isIncluded = isIncluded;
        }

        /// <summary>
        /// The layout's copy constructor uses this. Fields are set directly rather than through
        /// properties, so copying raises no change events.
        /// </summary>
        internal RealTimeSourceItem(RealTimeSourceItem other)
            : this(other.SourceReference, other.isIncluded)
        {
            this.isPrimary = other.isPrimary;
            this.originTime = other.originTime;
            this.endTime = other.endTime;
        }

        public RealTimeSourceReference SourceReference { get; }

        public bool IsIncluded { get => this.isIncluded; set => this.SetValue(ref this.isIncluded, value, nameof(IsIncluded)); }

        public bool IsPrimary { get => this.isPrimary; set => this.SetValue(ref this.isPrimary, value, nameof(IsPrimary)); }

        public TimeOffsetInfo OriginTime { get => this.originTime; set => this.SetValue(ref this.originTime, value, nameof(OriginTime)); }

        public TimeOffsetInfo EndTime { get => this.endTime; set => this.SetValue(ref this.endTime, value, nameof(EndTime)); }

        /// <summary>
        /// Time markers enter as their four parts, so two sources with separate but equal markers
        /// still match. A null marker contributes four nulls.
        /// </summary>
        protected override IEnumerable<object> Values => new object[]
        {
            this.SourceReference, this.isIncluded, this.isPrimary,
            this.originTime?.Category, this.originTime?.CategoryIndex, this.originTime?.Text, this.originTime?.TextIndex,
            this.endTime?.Category, this.endTime?.CategoryIndex, this.endTime?.Text, this.endTime?.TextIndex
        };
    }
}
