/*
 * Picks a name string for a summary chart from the current instances kind and a set of summary
 * flags. InstancesKind and F are the two inputs, and each setter calls LF only when the new value
 * differs from the stored one. Hi reads both inputs on every call and keeps no state of its own,
 * so it always reflects the latest assignments.
 */
using System;

namespace V
{
    internal sealed class SummaryUnreferencedChartControlViewModel : Fk
    {
        private njc instancesKind;

        /// <summary>
        /// Starts as a default-constructed flags object, so Hi can read the flags before F is ever
        /// assigned.
        /// </summary>
        private GaltaVan.Profiler.Memory.InstancesSummaryFlags summaryFlags =
            new GaltaVan.Profiler.Memory.InstancesSummaryFlags();

        public SummaryUnreferencedChartControlViewModel()
        {
            W = true;
        }

        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibility(
            System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        internal njc InstancesKind
        {
            get { return instancesKind; }
            set
            {
                // Assigning the kind it already holds does nothing, so LF runs only on a real
                // change.
                if (instancesKind != value)
                {
                    instancesKind = value;
                    LF();
                }
            }
        }

        /// <summary>
        /// Returns a fixed name chosen by kind and flags; the argument d plays no part in the
        /// choice.
        /// </summary>
        public override string Hi(S.rw d)
        {
            switch (InstancesKind)
            {
                case njc.k:
                    // The address flag picks the _Address branch. Inside each branch, array usage
                    // is checked before instance value, so array wins when both are set. For
                    // example, address true, array false and value true gives
                    // "TypeInstances_Value_Address".
                    if (summaryFlags.HasInstanceAddress)
                    {
                        if (summaryFlags.HasAllArrayUsage)
                            return "ArrayTypeInstances_Address";
                        else if (summaryFlags.HasAllInstanceValue)
                            return "TypeInstances_Value_Address";
                        else
                            return "TypeInstances_Address";
                    }
                    else
                    {
                        if (summaryFlags.HasAllArrayUsage)
                            return "ArrayTypeInstances";
                        else if (summaryFlags.HasAllInstanceValue)
                            return "TypeInstances_Value";
                        else
                            return "TypeInstances";
                    }

                // This kind ignores every flag.
                case njc.Y:
                    return "GCHandleTypeInstances";
                case njc.J:
                    if (summaryFlags.HasInstanceAddress)
                    {
                        if (summaryFlags.HasAllArrayUsage)
                            return "MultiTypeInstances_Array_Address";
                        else if (summaryFlags.HasAllInstanceValue)
                            return "MultiTypeInstances_Value_Address";
                        else
                            return "MultiTypeInstances_Address";
                    }
                    else
                    {
                        if (summaryFlags.HasAllArrayUsage)
                            return "MultiTypeInstances_Array";
                        else if (summaryFlags.HasAllInstanceValue)
                            return "MultiTypeInstances_Value";
                        else
                            return "MultiTypeInstances";
                    }
                // For this kind only the address flag matters, and the array form is always
                // returned.
                case njc.q:
                    if (summaryFlags.HasInstanceAddress)
                        return "ArrayTypeInstances_Address";
                    else
                        return "ArrayTypeInstances";
                // Any other kind yields null.
                default:
                    return null;
            }
        }

        [System.ComponentModel.DesignerSerializationVisibility(
            System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Browsable(false)]
        public GaltaVan.Profiler.Memory.InstancesSummaryFlags F
        {
            get
            {
                return summaryFlags;
            }
            set
            {
                // Compared with Equals, so an equal flags value leaves the field alone and skips
                // LF.
                if (!summaryFlags.Equals(value))
                {
                    summaryFlags = value;
                    LF();
                }
            }
        }
    }
}
