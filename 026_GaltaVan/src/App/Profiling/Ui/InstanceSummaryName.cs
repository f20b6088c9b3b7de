/*
 * Chooses a summary name string from two inputs, the grouping kind in Group and the flag set in
 * Flags. The base class's cache is invalidated whenever either input changes to a different value.
 * GetSummaryName reads both inputs on every call, so it always reflects the latest assignments.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using GaltaVan;
using GaltaVan.Profiler.Memory;

namespace App.Profiling.Ui
{
    internal sealed class InstanceSummaryName : SummaryBase
    {
        /// <summary>
        /// Backing field for Group; it holds the enum's default value until Group is assigned.
        /// </summary>
        private InstanceGroupKind _Types;

        /// <summary>
        /// Starts as a default-constructed flag set, so GetSummaryName can read its properties
        /// before Flags is ever assigned.
        /// </summary>
        private GaltaVan.Profiler.Memory.InstancesSummaryFlags _Filter
            = new GaltaVan.Profiler.Memory.InstancesSummaryFlags();

        public InstanceSummaryName()
        {
            Enabled = true;
        }

        [
            Browsable(false),
            DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        ]
        internal InstanceGroupKind Group
        {
            get { return _Types; }
            set 
            {
                // Reassigning the current value is a no-op, so the cache is only invalidated on a
                // real change.
                if (_Types != value)
                {
                    _Types = value;
                    InvalidateCache();
                }
            }
        }

        public override string GetSummaryName(AppServices.RenderContext context)
        {
            switch (Group)
            {
                // The address flag selects the "_Address" variant first, then array usage takes
                // priority over value. For example, with address, array and value all set, the
                // result is "ArrayTypeInstances_Address" and the value flag is ignored.
                case InstanceGroupKind.Instance:
                    if (_Filter.HasInstanceAddress)
                    {
                        if (_Filter.HasAllArrayUsage)
                            return "ArrayTypeInstances_Address";
                        else if (_Filter.HasAllInstanceValue)
                            return "TypeInstances_Value_Address";
                        else
                            return "TypeInstances_Address";
                    }
                    else
                    {
                        if (_Filter.HasAllArrayUsage)
                            return "ArrayTypeInstances";
                        else if (_Filter.HasAllInstanceValue)
                            return "TypeInstances_Value";
                        else
                            return "TypeInstances";
                    }
                // Handle grouping ignores every flag and always yields the same name.
                case InstanceGroupKind.Handle:
                    return "GCHandleTypeInstances";
                case InstanceGroupKind.Complex:
                    if (_Filter.HasInstanceAddress)
                    {
                        if (_Filter.HasAllArrayUsage)
                            return "MultiTypeInstances_Array_Address";
                        else if (_Filter.HasAllInstanceValue)
                            return "MultiTypeInstances_Value_Address";
                        else
                            return "MultiTypeInstances_Address";
                    }
                    else
                    {
                        if (_Filter.HasAllArrayUsage)
                            return "MultiTypeInstances_Array";
                        else if (_Filter.HasAllInstanceValue)
                            return "MultiTypeInstances_Value";
                        else
                            return "MultiTypeInstances";
                    }
                // Array grouping looks only at the address flag.
                case InstanceGroupKind.Array:
                    if (_Filter.HasInstanceAddress)
                        return "ArrayTypeInstances_Address";
                    else
                        return "ArrayTypeInstances";
                // Any other group kind has no name and returns null, which callers must handle.
                default:
                    return null;
            }
        }

        [
            DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
            Browsable(false),
        ]
        public InstancesSummaryFlags Flags
        {
            get { return _Filter; }
            set
            {
                // Uses Equals rather than reference identity, so assigning an equal flag set keeps
                // the cache.
                if (!_Filter.Equals(value))
                {
                    _Filter = value;
                    InvalidateCache();
                }
            }
        }
    }
}
