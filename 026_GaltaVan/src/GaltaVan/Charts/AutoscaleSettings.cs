/*
 * Holds the autoscale configuration shared by one or more chart axes and pushes every change out
 * to them. Each notifying setter stores a new value only when it differs, then calls the
 * overridden RaisePropertyChanged. That call bumps Version, raises the normal change event and
 * invalidates the parent surface of every attached axis that is still alive. Axes register through
 * AddAttachedAxis and RemoveAttachedAxis and are held only by weak references; those two calls
 * prune dead entries. NotifyManualScaling lets a manual zoom step the autoscale mode down instead
 * of being overridden by it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GaltaVan.ComponentModel;
using SciChart.Charting.Visuals.Axes;
using System.Runtime.CompilerServices;
using SciChart.Charting.Visuals.Events;
using SciChart.Data.Model;
using SciChart.Charting.Common.Databinding;
using SciChart.Core.Framework;

namespace GaltaVan.Charts
{
    public class AutoscaleSettings : ObservableBase
    {
        /// <summary>
        /// The attachedAxes initializer runs before this body, so the setter call here already
        /// finds an empty list to walk rather than null. Defaults are no autoscale, GrowBy of 0.05
        /// and Hysteresis of 0.1 at both ends, and middle data alignment.
        /// </summary>
        public AutoscaleSettings()
        {
            this.DefaultAutoscale = StandardAutoscale.None;
            // These defaults are assigned straight to the fields, so they raise no change
            // notification and no Version bump.
            this.minimumAbsoluteGrowBy = null;
            this.growBy = new DoubleRange(0.05, 0.05);
            this.hysteresis = new DoubleRange(0.1, 0.1);
            this.dataAlignment = AxisDataAlignment.Middle;
        }

        private StandardAutoscale defaultAutoscale;
        public StandardAutoscale DefaultAutoscale
        {
            get { return this.defaultAutoscale; }
            set
            {
                if (this.defaultAutoscale != value)
                {
                    this.defaultAutoscale = value;
                    this.RaisePropertyChanged("DefaultAutoscale");
                }
            }
        }

        /// <summary>
        /// IncludeHiddenSeries and UseAutoscaleMax are plain auto-properties, so setting them
        /// raises no change event, bumps no Version and invalidates no surface.
        /// </summary>
        public bool IncludeHiddenSeries { get; set; }

        /// <summary>
        /// Advanced by NotifyChanged on every raised property change, including the all-properties
        /// notification from NotifyManualScaling. Comparing a saved value with the current one
        /// tells whether any notifying setting changed since.
        /// </summary>
        public int Version { get; private set; }

        public bool UseAutoscaleMax { get; set; }

        private double minAxisLength;
        public double MinAxisLength
        {
            get { return this.minAxisLength; }
            set
            {
                if (this.minAxisLength != value)
                {
                    this.minAxisLength = value;
                    this.RaisePropertyChanged("MinAxisLength");
                }
            }
        }

        private AxisDataAlignment dataAlignment;
        public AxisDataAlignment DataAlignment
        {
            get { return this.dataAlignment; }
            set
            {
                if (this.dataAlignment != value)
                {
                    this.dataAlignment = value;
                    this.RaisePropertyChanged("DataAlignment");
                }
            }
        }

        private bool includeSecondarySeries;
        public bool IncludeSecondarySeries
        {
            get { return this.includeSecondarySeries; }
            set
            {
                if (this.includeSecondarySeries != value)
                {
                    this.includeSecondarySeries = value;
                    this.RaisePropertyChanged("IncludeSecondarySeries");
                }
            }
        }

        private bool includeZero;
        public bool IncludeZero
        {
            get { return this.includeZero; }
            set
            {
                if (this.includeZero != value)
                {
                    this.includeZero = value;
                    this.RaisePropertyChanged("IncludeZero");
                }
            }
        }

        private DoubleRange suggestedVisibleRange;
        /// <summary>
        /// The type converter lets these ranges be given as strings. A null value leaves the range
        /// unset.
        /// </summary>
        [TypeConverter(typeof(StringToDoubleRangeTypeConverter))]
        [System.ComponentModel.DefaultValue(null)]
        public DoubleRange SuggestedVisibleRange
        {
            get { return this.suggestedVisibleRange; }
            set
            {
                if (this.suggestedVisibleRange != value)
                {
                    this.suggestedVisibleRange = value;
                    this.RaisePropertyChanged("SuggestedVisibleRange");
                }
            }
        }

        private DoubleRange fixedDataRange;
        [TypeConverter(typeof(StringToDoubleRangeTypeConverter))]
        [System.ComponentModel.DefaultValue(null)]
        public DoubleRange FixedDataRange
        {
            get { return this.fixedDataRange; }
            set
            {
                if (this.fixedDataRange != value)
                {
                    this.fixedDataRange = value;
                    this.RaisePropertyChanged("FixedDataRange");
                }
            }
        }

        private DoubleRange minimumAbsoluteGrowBy;
        [System.ComponentModel.DefaultValue(null)]
        [TypeConverter(typeof(StringToDoubleRangeTypeConverter))]
        public DoubleRange MinimumAbsoluteGrowBy
        {
            get { return this.minimumAbsoluteGrowBy; }
            set
            {
                if (this.minimumAbsoluteGrowBy != value)
                {
                    this.minimumAbsoluteGrowBy = value;
                    this.RaisePropertyChanged("MinimumAbsoluteGrowBy");
                }
            }
        }

        private DoubleRange growBy;
        [TypeConverter(typeof(StringToDoubleRangeTypeConverter))]
        public DoubleRange GrowBy
        {
            get { return this.growBy; }
            set
            {
                if (this.growBy != value)
                {
                    this.growBy = value;
                    this.RaisePropertyChanged("GrowBy");
                }
            }
        }

        /// <summary>
        /// The hysteresis of the current scale. Sets the hysteresis, i.e. the max relative amount by 
        /// which the axis scale may change without the axis scale changing.
        /// </summary>
        private DoubleRange hysteresis;
        [TypeConverter(typeof(StringToDoubleRangeTypeConverter))]
        public DoubleRange Hysteresis
        {
            get { return this.hysteresis; }
            set
            {
                if (this.hysteresis != value)
                {
                    this.hysteresis = value;
                    this.RaisePropertyChanged("Hysteresis");
                }
            }
        }

        public void NotifyManualScaling(bool lowEndChanged, bool highEndChanged)
        {
            // When the user has done manual scaling it no longer makes sense to allow 
            // Autoscaling or following data. As this uses XAML bindings I can't just 
            // set the DefaultAutoscale to none as the binding would just reapply the
            // previous DefaultAutoscale. The solution is to allow manual scaling when
            // using these scaling modes, but to move to a mode where manual scaling
            // is allowed (i.e. MinMax disallows manual scaling of the left end of the 
            // axis, but Max allows manual scaling of the low end but follows the
            // high end when updated).
            switch (this.DefaultAutoscale)
            {
                // Worked case: in MinMax, highEndChanged true moves the mode to None, and false
                // moves it to Max.
                case StandardAutoscale.MinMax:
                case StandardAutoscale.MinMaxAll:
                    if (!highEndChanged)
                    {
                        // The high end didn't change, i.e. the low end changed, so 
                        // switch to max only.
                        this.DefaultAutoscale = StandardAutoscale.Max;
                    }
                    else
                    {
                        // The high end has been changed manually, so switch to none
                        this.DefaultAutoscale = StandardAutoscale.None;
                    }
                    break;
                case StandardAutoscale.Max:
                    if (highEndChanged)
                    {
                        // The high end has been changed manually, so switch to none
                        this.DefaultAutoscale = StandardAutoscale.None;
                    }
                    break;
                // The locked-range modes react only to the high end, so a low-end-only change
                // leaves the mode as it is. Modes not listed in the switch are never changed.
                case StandardAutoscale.MaxLockedRange:
                case StandardAutoscale.LastPointLockedRange:
                    if (highEndChanged)
                    {
                        // The high end has been changed manually, so switch to none
                        this.DefaultAutoscale = StandardAutoscale.None;
                    }
                    break;
            }

            // Setting DefaultAutoscale above already raised its own notification when the mode
            // changed. This null-named notification, which by the INotifyPropertyChanged
            // convention means every property, runs only while a mode other than None remains. It
            // makes bound consumers re-read all settings and invalidates the axes' surfaces again.
            if (this.DefaultAutoscale != StandardAutoscale.None)
            {
                // While autoscaling is still active, raise property changed
                // for all properties
                this.RaisePropertyChanged(null);
            }
        }

        /// <summary>
        /// Version is bumped before the event, so handlers already see the new value. Then each
        /// attached axis that is still alive and placed on a surface has that surface invalidated,
        /// so it redraws with the new settings. Entries whose axis was collected are skipped here,
        /// not removed.
        /// </summary>
        protected override void RaisePropertyChanged([CallerMemberName]string memberName = "")
        {
            this.NotifyChanged();

            base.RaisePropertyChanged(memberName);

            foreach (var ai in this.attachedAxes)
            {
                if (ai.wrAxis.Target is AxisBase axis && axis.ParentSurface != null)
                {
                    axis.ParentSurface.InvalidateElement();
                }
            }
        }

        /// <summary>
        /// Walks the list backwards so that RemoveAt on collected entries does not shift entries
        /// still to be visited. Returns true only when the axis was newly added and false if it was
        /// already registered, so registering twice keeps one entry.
        /// </summary>
        internal bool AddAttachedAxis(AxisBase axis)
        {
            bool foundAxis = false;
            for (int i = this.attachedAxes.Count - 1; i >= 0; i--)
            {
                    var axisInfo = this.attachedAxes[i];
                    if( axisInfo.wrAxis.Target is AxisBase existingAxis)
                    {
                        if (existingAxis == axis)
                        {
                            foundAxis = true;
                        }
                    }
                    else
                    {
                        this.attachedAxes.RemoveAt(i);
                    }
            }

            if( !foundAxis)
            {
                this.attachedAxes.Add(new AxisInfo(axis));
        }

            return !foundAxis;
        }

        /// <summary>
        /// Wraps the axis in a WeakReference so that this settings object, which several axes may
        /// share, does not keep detached axes alive. Target becomes null once the axis is
        /// collected.
        /// </summary>
        struct AxisInfo
        {
            internal readonly WeakReference wrAxis;
            internal AxisInfo(AxisBase axis)
            {
                this.wrAxis = new WeakReference(axis);
            }
        }

        List<AxisInfo> attachedAxes = new List<AxisInfo>();

        private void axis_VisibleRangeChanged(object sender, VisibleRangeChangedEventArgs e)
        {
            FindAxis((AxisBase)sender, out _);
        }

        /// <summary>
        /// A linear search that compares each weak target to the axis by reference. On a miss,
        /// axisInfo is the default struct, whose wrAxis is null.
        /// </summary>
        private bool FindAxis(AxisBase axis, out AxisInfo axisInfo)
        {
            for (int i = 0; i < this.attachedAxes.Count; i++)
            {
                var ai = this.attachedAxes[i];
                if (ai.wrAxis.Target == axis)
                {
                    axisInfo = ai;
                    return true;
                }
            }

            axisInfo = default(AxisInfo);
            return false;
        }

        /// <summary>
        /// Removes the given axis and prunes collected entries in the same backward pass. It
        /// returns true if anything was removed, so a call that only pruned a dead entry also
        /// returns true. An unknown axis with no dead entries returns false.
        /// </summary>
        internal bool RemoveAttachedAxis(AxisBase axis)
        {
            bool detachedAxis = false;
            for (int i = this.attachedAxes.Count - 1; i >= 0; i--)
            {
                    var ai = this.attachedAxes[i];
                    if (ai.wrAxis.Target is AxisBase existingAxis)
                    {
                        if (existingAxis == axis)
                        {
                            this.attachedAxes.RemoveAt(i);
                            detachedAxis = true;
                        }
                    }
                    else
                    {
                        // Clean up weak references if target have been GC:ed
                        this.attachedAxes.RemoveAt(i);
                        detachedAxis = true;
                    }
            }

            return detachedAxis;
        }

        /// <summary>
        /// Marks the settings as changed without a property change: Version is bumped, but no event
        /// is raised and nothing is invalidated.
        /// </summary>
        public void NotifyChanged()
        {
            this.Version++;
        }
    }
}
