/*
 * Represents a group of real-time series in the view model tree, showing an aggregate of its child
 * series view models and pushing edits down to them. Reads of inclusion, axis order, presentation
 * type and style return the children's common value. They return a fallback when the children
 * disagree, and the group's own settings when there are no children. Writes store into the
 * settings and then copy the value to each child that accepts it. A shared updating flag keeps
 * inclusion changes from bouncing between the group and its children: while it is set, child
 * notifications are ignored and a recomputed group value is not pushed back down.
 */
using DevExpress.Mvvm.DataAnnotations;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Util;
using System;
using System.Collections.Specialized;
using System.Reflection;

namespace GaltaVan.Profiler.RealTime.ViewModels
{
    public class RealTimeGroupViewModel : RealTimeItemViewModel
    {
        /// <summary>
        /// Cached inclusion state: true or false when all children agree, null when they are mixed;
        /// with no children it mirrors GroupSettings.IsIncluded.
        /// </summary>
        private bool? isIncluded;
        /// <summary>
        /// Set while the group writes inclusion to its children or recomputes its own; both the
        /// IsIncluded setter and NotifySeriesPropertyChanged check it to avoid reentrant updates.
        /// </summary>
        private bool updating;

        /// <summary>
        /// The constructor is protected, so this factory is the public way to build one;
        /// ViewModelSource.Create builds a DevExpress POCO view model from the constructor
        /// expression.
        /// </summary>
        public static RealTimeGroupViewModel Create(RealTimeGroupDescription groupDescription, RealTimeSeriesGroup settings, RealTimeSeriesCategorySettings category)
        {
            return DevExpress.Mvvm.POCO.ViewModelSource.Create(() => new RealTimeGroupViewModel(groupDescription, settings, category));
        }

        protected RealTimeGroupViewModel(RealTimeGroupDescription groupDescription, RealTimeSeriesGroup settings, RealTimeSeriesCategorySettings category)
            : base(groupDescription, settings, category)
        {
            this.UpdateLabelText();
            // Every change to the child list recomputes the aggregate inclusion state.
            this.ChildItems.CollectionChanged += this.ChildItems_CollectionChanged;
            // ChildItems is still empty at this point, so this loads IsIncluded from
            // GroupSettings.IsIncluded.
            this.UpdateIsIncluded();
        }

        private void ChildItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.UpdateIsIncluded();
        }

        public RealTimeSeriesGroup GroupSettings
        {
            get { return (RealTimeSeriesGroup)this.Settings; }
        }

        public new RealTimeGroupDescription Description
        {
            get { return (RealTimeGroupDescription)base.Description; }
        }

        public override bool? IsIncluded
        {
            get { return this.isIncluded; }
            set
            {
                if (this.isIncluded != value)
                {
                    this.isIncluded = value;
                    // Only a group with no children keeps inclusion in its own settings; otherwise
                    // a set value is passed down to the children and is not stored.
                    if (this.ChildItems.Count == 0)
                        this.GroupSettings.IsIncluded = value;
                    else if (!this.updating && value.HasValue)
                    {
                        // A null (mixed) value, or one set while updating, is only cached here;
                        // otherwise the flag makes NotifySeriesPropertyChanged ignore the
                        // children's resulting notifications, so no partial state is recomputed
                        // mid-loop, and finally clears it even if a child setter throws.
                        this.updating = true;
                        try
                        {
                            foreach (var child in this.ChildItems)
                            {
                                child.IsIncluded = value;
                            }
                        }
                        finally
                        {
                            this.updating = false;
                        }
                    }
                    this.RaisePropertyChanged(nameof(this.IsIncluded));
                }
            }
        }

        public override ValueSeriesPresentationStyle ValueSeriesPresentationStyle
        {
            get
            {
                // With no children this is the settings value; otherwise it is the children's
                // shared style, or the enum value for int 0 when they differ, since 0 is
                // GetProperty's default for int.
                return (ValueSeriesPresentationStyle)this.GetProperty((int)this.Settings.ValueSeriesPresentationStyle,
                    vm => (int)vm.ValueSeriesPresentationStyle);
            }
            set
            {
                if (this.Settings.ValueSeriesPresentationStyle != value)
                {
                    this.Settings.ValueSeriesPresentationStyle = value;
                    // None is stored on the group but not copied; other styles go only to children
                    // whose presentation type and continuous or discrete data allow them, so some
                    // children may keep another style and the getter then reports the fallback.
                    if (value != ValueSeriesPresentationStyle.None)
                    {
                        foreach (var vm in this.ChildItems)
                        {
                            var desc = vm.Description;
                            if (RealTimeSeriesCommon.IsValidPresentationStyles(vm.PresentationType, desc.HasContinuousData, desc.HasDiscreteData, value))
                                vm.ValueSeriesPresentationStyle = value;
                        }
                    }
                    this.RaisePropertyChanged(nameof(this.ValueSeriesPresentationStyle));
                }
            }
        }

        public override int? AxisOrder
        {
            get
            {
                // Uses the nullable overload, so differing children give null: orders 2 and 2 read
                // as 2, orders 2 and 3 read as null.
                return this.GetProperty(
                    this.Settings.AxisOrder,
                    vm => vm.AxisOrder);
            }
            set
            {
                if (this.Settings.AxisOrder != value)
                {
                    this.Settings.AxisOrder = value;
                    // The lifted comparison is false for null, so null and negative orders are
                    // stored on the group only and children keep theirs.
                    if (value >= 0)
                    {
                        foreach (var vm in this.ChildItems)
                        {
                            vm.AxisOrder = value;
                        }
                    }
                    this.RaisePropertyChanged(nameof(this.AxisOrder));
                }
            }
        }

        public override SeriesPresentationType PresentationType
        {
            get
            {
                return (SeriesPresentationType)this.GetProperty((int)this.Settings.PresentationType,
                    vm => (int)vm.PresentationType);
            }
            set
            {
                if (this.Settings.PresentationType != value)
                {
                    this.Settings.PresentationType = value;
                    // None is stored but not copied; other types go only to children whose value
                    // type accepts them per IsValidPresentationType.
                    if (value != SeriesPresentationType.None)
                    {
                        foreach (var vm in this.ChildItems)
                        {

                            if (RealTimeSeriesCommon.IsValidPresentationType(vm.Description.ValueType, value))
                                vm.PresentationType = value;
                        }
                        this.RaisePropertyChanged(nameof(this.PresentationType));
                    }
                }
            }
        }

        protected override void OnSettingsPropertyChanged(string propertyName)
        {
            base.OnSettingsPropertyChanged(propertyName);

            switch (propertyName)
            {
                // Children resolve their palette from the group's ActualColor, so a group color
                // change clears each child's cached color.
                case nameof(this.GroupSettings.Color):
                    foreach (var child in this.ChildItems)
                    {
                        child.UpdateColor();
                    }
                    break;
            }
        }

        internal override void UpdateLabelText()
        {
            var groupDesc = this.Description;

            // Uses the current PresentationType, which is aggregated from the children, so the
            // label follows their shared type.
            string labelText = RealTimeSeriesCommon.GetTimeUnitText(groupDesc.Name, groupDesc.NamePerTimeUnit,
                RelateTimeNameType.CurrentValue, this.PresentationType, groupDesc.ValueType, this.AccumulationSettings, false);
            this.LabelText = labelText;
        }


        /// <summary>
        /// Aggregates one property over the children: baseValue when there are none, the first
        /// child's value when every child matches it, and defaultValue as soon as one differs.
        /// Example: children giving 1, 1, 1 yield 1; 1, 2, 1 stops at the second child and yields
        /// defaultValue.
        /// </summary>
        private T GetProperty<T>(T baseValue, Func<RealTimeSeriesViewModel, T> getter, T defaultValue = default)
            where T : IEquatable<T>
        {
            T result = baseValue;
            bool first = true;
            foreach (var vm in this.ChildItems)
            {
                if (first)
                {
                    result = getter(vm);
                    first = false;
                }
                else if (!getter(vm).Equals(result))
                {
                    result = defaultValue;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Same aggregation for nullable values, chosen by overload resolution for int? arguments,
        /// so the fallback is null; Nullable Equals treats two nulls as equal, so children that all
        /// lack a value also give null.
        /// </summary>
        private T? GetProperty<T>(T? baseValue, Func<RealTimeSeriesViewModel, T?> getter, T? defaultValue = default)
            where T : struct, IEquatable<T>
        {
            T? result = baseValue;
            bool first = true;
            foreach (var vm in this.ChildItems)
            {
                if (first)
                {
                    result = getter(vm);
                    first = false;
                }
                else if (!getter(vm).Equals(result))
                {
                    result = defaultValue;
                    break;
                }
            }

            return result;
        }

        protected override void UpdateAccumulationSettings()
        {
            // Also runs from the base constructor before this class's constructor body; if
            // DefaultAccumulationSettings is null then, the AccumulationSettings setter
            // substitutes a new instance.
            this.AccumulationSettings = this.Settings.OverrideAccumulationSettings
                ? this.Settings.AccumulationSettings
                : this.DefaultAccumulationSettings;
        }

        internal void NotifySeriesPropertyChanged(string propertyName)
        {
            // Ignored while updating, so inclusion changes the group itself causes in children
            // don't trigger a recompute; only IsIncluded is acted on.
            if (this.updating)
            {
                return;
            }

            switch (propertyName)
            {
                case nameof(RealTimeSeriesViewModel.IsIncluded):
                    UpdateIsIncluded();
                    break;
            }
        }

        private void UpdateIsIncluded()
        {
            // Example: children true, true give true; true, false stops at the second child and
            // gives null; no children leaves first set, so GroupSettings.IsIncluded is used.
            bool first = true;
            bool? isIncluded = default(bool?);
            foreach (var child in this.ChildItems)
            {
                if (first)
                {
                    isIncluded = child.IsIncluded;
                    first = false;
                }
                else
                {
                    if (isIncluded != child.IsIncluded)
                    {
                        isIncluded = default(bool?);
                        break;
                    }
                }
            }

            // Set so the IsIncluded setter only caches the computed value and does not push it
            // back down to the children.
            this.updating = true;
            try
            {
                if (first)
                {
                    this.IsIncluded = this.GroupSettings.IsIncluded;
                }
                else
                {
                    this.IsIncluded = isIncluded;
                }
            }
            finally
            {
                this.updating = false;
            }
        }
    }
}
