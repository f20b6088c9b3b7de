/*
 * Describes one plottable real-time series, adding to the common item description its unit
 * strings, label text, ordering and inclusion defaults, and an optional owning group. Both
 * constructors call InitFullName only after Group is assigned, because the full names are built
 * from the group's name together with this series' own names.
 */
using GaltaVan.Profiler.Presenters;
using GaltaVan.Profiler.RealTime.Series;

namespace GaltaVan.Profiler.RealTime.Series
{
    public class RealTimeSeriesDescription : RealTimeItemDescription
    {
        public RealTimeSeriesDescription(RealTimeSeriesDescriptionData data) : base(data)
        {
            this.Unit = data.Unit;
            this.UnitPerTimeUnit = data.UnitPerTimeUnit;
            // The label is the name with a trailing colon, formatted with the profiler culture:
            // the name "Allocations" gives "Allocations:".
            this.LabelText = string.Format( ProfilerCultureInfo.CurrentCulture, "{0}:", data.Name);
            this.Priority = data.Priority;
            this.Group = data.Group;
            this.DefaultIncluded = data.DefaultIncluded;
            // Group and the base-class names must already be set, because InitFullName reads them.
            this.InitFullName();
            this.IsDefault = data.IsDefault;
            this.DefaultAxisOrder = data.DefaultAxisOrder;
        }
                
        /// <summary>
        /// defaultColorIndex has no default value here, so every caller has to pass it, even if
        /// only as null.
        /// </summary>
        public RealTimeSeriesDescription(RealTimeSeriesFactory factory, string seriesKey, string categoryKey,
            string name, SeriesValueType valueType, string colorPaletteKey, int? defaultColorIndex,
            bool defaultIncluded = false, RealTimeGroupDescription group = null, string longName = null, string unit = null, string namePerTimeUnit = null, 
            string unitPerTimeUnit = null,
            string displayFormat = null, NumericScaling allowedPrefix = NumericScaling.Normal, bool hasContinuosData = true, bool hasDiscreteData = false,
            int priority = 0, int defaultAxisOrder = 0, bool beginGroup = false) 
            : base(factory, seriesKey, categoryKey, name, longName, colorPaletteKey, namePerTimeUnit, allowedPrefix, valueType, hasContinuosData, hasDiscreteData, 
                defaultColorIndex, displayFormat)
        {
            this.Unit = unit;
            this.UnitPerTimeUnit = unitPerTimeUnit;
            this.LabelText = string.Format( ProfilerCultureInfo.CurrentCulture, "{0}:", name);
            this.Priority = priority;
            this.Group = group;
            this.DefaultIncluded = defaultIncluded;
            this.DefaultAxisOrder = defaultAxisOrder;
            this.InitFullName();
        }

        /// <summary>
        /// For a grouped series, both names are wrapped in the group's name: group "Memory" and
        /// name "Allocations" give "Memory (Allocations)". Without a group, they equal Name and
        /// NamePerTimeUnit unchanged.
        /// </summary>
        private void InitFullName()
        {
            if (this.Group != null)
            {
                this.FullName = string.Format(ProfilerCultureInfo.CurrentCulture , "{0} ({1})", this.Group.Name, this.Name);
                this.FullNamePerTimeUnit = string.Format(ProfilerCultureInfo.CurrentCulture, "{0} ({1})",
                    this.Group.Name, this.NamePerTimeUnit);
            } else
            {
                this.FullName = this.Name;
                this.FullNamePerTimeUnit = this.NamePerTimeUnit;
            }
        }

        /// <summary>
        /// The setter is private because only InitFullName assigns it, during construction.
        /// </summary>
        public string FullName { get; private set; }
        /// <summary>
        /// E.g. with grouping, the NameNamePerTimeUnit should look like: GROUPNAME (SERIESNAME)
        /// </summary>
        public string FullNamePerTimeUnit { get; private set; }


        public string Unit { get; }

        /// <summary>
        /// How the unit should be displayed. For example Allocal rate should be displayed with unit 1/s and an other unit with KiB/s
        /// </summary>
        public string UnitPerTimeUnit { get; }

        /// <summary>
        /// The protected setter lets derived descriptions replace the label after construction.
        /// </summary>
        public string LabelText { get; protected set; }
        public int Priority { get; }
        public bool DefaultIncluded { get; }
        public bool IsDefault { get; }
        public int DefaultAxisOrder { get; }
        
        public RealTimeGroupDescription Group { get; }
        public override string ToString() => this.Name;
    }


    public class RealTimeSeriesDescriptionData : RealTimeItemDescriptionData
    {
        public string Unit;
        public string UnitPerTimeUnit;
        public string LabelText;
        public int Priority;
        public bool DefaultIncluded;
        public bool IsDefault;
        public int DefaultAxisOrder;
        
        /// <summary>
        /// Assigned to Group before InitFullName runs, so it decides the FullName prefix.
        /// </summary>
        public RealTimeGroupDescription Group;
    }
}
