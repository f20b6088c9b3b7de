/*
 * A profiler page that keeps a grouping mode and a set of summary flags and turns them into a
 * display-name key. Both setters call Invalidate only when the new value differs from the stored
 * one. GetDisplayName branches on the grouping first, then on which fields the flags say are
 * present.
 */
using System.ComponentModel;
using GaltaVan.Profiler.Memory;

namespace MemoryProfilerUi {
    /// <summary>
    /// Page that displays a list
    /// of all instances of a specific type.
    /// </summary>
    internal sealed class InstanceSummaryView : ProfilerViewBase {
        private GroupingMode instanceType;
        /// <summary>
        /// Starts with a fresh flags object so SummaryFlags and GetDisplayName can read it before
        /// any assignment.
        /// </summary>
        private InstancesSummaryFlags summaryFlags = new InstancesSummaryFlags();

        public InstanceSummaryView() {
            AutoSortFields = true;
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal GroupingMode Grouping {
            get {
                return instanceType;
            }
            set {
                // Assigning the current mode again does nothing, which avoids an Invalidate call.
                if (instanceType != value) {
                    instanceType = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Picks a key by grouping, then by the address flag, then array usage ahead of value. For
        /// example, Value grouping with address and all-value flags set but array usage unset
        /// returns "TypeInstances_Value_Address".
        /// </summary>
        public override string GetDisplayName(s.ProfilingMode mode) {
            switch (Grouping) {
                case GroupingMode.Value:
                    if (SummaryFlags.HasInstanceAddress) {
                        // Array usage is tested before instance value, so when both flags are set
                        // the array key wins.
                        if (SummaryFlags.HasAllArrayUsage)
                            return "ArrayTypeInstances_Address";
                        else if (SummaryFlags.HasAllInstanceValue)
                            return "TypeInstances_Value_Address";
                        else
                            return "TypeInstances_Address";
                    }
                    else {
                        if (SummaryFlags.HasAllArrayUsage)
                            return "ArrayTypeInstances";
                        else if (SummaryFlags.HasAllInstanceValue)
                            return "TypeInstances_Value";
                        else
                            return "TypeInstances";
                    }
                // The GCHandle grouping has a single key whatever the flags hold.
                case GroupingMode.GCHandle:
                    return "GCHandleTypeInstances";
                case GroupingMode.MultiTypeInstance:
                    if (SummaryFlags.HasInstanceAddress) {
                        if (SummaryFlags.HasAllArrayUsage)
                            return "MultiTypeInstances_Array_Address";
                        else if (SummaryFlags.HasAllInstanceValue)
                            return "MultiTypeInstances_Value_Address";
                        else
                            return "MultiTypeInstances_Address";
                    }
                    else {
                        if (SummaryFlags.HasAllArrayUsage)
                            return "MultiTypeInstances_Array";
                        else if (SummaryFlags.HasAllInstanceValue)
                            return "MultiTypeInstances_Value";
                        else
                            return "MultiTypeInstances";
                    }
                // The ArrayOf grouping looks only at the address flag.
                case GroupingMode.ArrayOf:
                    if (SummaryFlags.HasInstanceAddress) {
                        return "ArrayTypeInstances_Address";
                    }
                    else {
                        return "ArrayTypeInstances";
                    }
                // Any other grouping yields null, so callers must handle a missing name.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets or sets the summary flags (which fields are available) for
        /// the report data.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public InstancesSummaryFlags SummaryFlags {
            get {
                return this.summaryFlags;
            }
            set {
                // Compares with Equals rather than by reference, so assigning an equal flags
                // object keeps the old one and skips Invalidate.
                if (!this.summaryFlags.Equals(value)) {
                    this.summaryFlags = value;
                    Invalidate();
                }
            }
        }

    }
}
