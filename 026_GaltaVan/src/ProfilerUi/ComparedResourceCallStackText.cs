/*
 * Formats a single named field of a compared call stack as text. The constructor passes the stack
 * and the scale time, rate and plain-text settings to the InfoBuilder base and keeps its own typed
 * reference. GetPlainFieldText reads the matching counter from the stack and formats it for the
 * given culture: as a number, as bytes, or, for allocation fields when AllocationRate is set, as a
 * per-second rate over ScaleTime. A field name that isn't handled throws ArgumentException.
 */
using System;
using System.Windows.Forms;

using System.Globalization;
using System.Diagnostics;

using GaltaVan;

using GaltaVan.Diagnostics;

using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Profiler.Memory;


namespace ProfilerUi
{
    internal sealed class ComparedResourceCallStackText : InfoBuilder
    {
        static readonly ILogger log = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.ResourceTracker.Presenters.ResourceCallStackInfoBuilder");

        /// <summary>
        /// The base receives the same object, but this typed copy lets the Associated* counters be
        /// read without a cast.
        /// </summary>
        private ComparedResourceCallStack stack;

        public ComparedResourceCallStackText(ComparedResourceCallStack stack, TimeSpan scaleTime, bool allocationRate, bool plainText) :
            base(stack, scaleTime, allocationRate, plainText)
        {
            this.stack = stack;
        }

        protected override string GetPlainFieldText(string field, CultureInfo culture)
        {
            log.Debug("GetFieldText enter: " + field.ToString() + " " + (this.stack != null ? this.stack.GetType().ToString() : "(null)"));

            // A null stack returns "?" for any field name, even one the switch would reject,
            // because this check runs first.
            if (this.stack == null)
                return "?";

            // The cast runs before the switch, so a stack that isn't a
            // ComparedInstanceSetCallStack throws InvalidCastException for every field, including
            // the Associated ones that only need the base type.
            ComparedInstanceSetCallStack instanceSetStack = (ComparedInstanceSetCallStack)stack;

            switch (field)
            {
                // The first six cases read the instance set's own counters, while the Associated
                // cases below read counters on the base stack type.
                case "LiveInstancesCount":
                    return FieldFormatter.FormatNumber(instanceSetStack.LiveInstancesCount, culture);

                case "LiveBytesCount":
                    return FieldFormatter.FormatBytes(instanceSetStack.LiveBytesCount, culture);

                case "NewLiveInstancesCount":
                    return FieldFormatter.FormatNumber(instanceSetStack.NewLiveInstancesCount, culture);

                case "NewLiveBytesCount":
                    return FieldFormatter.FormatBytes(instanceSetStack.NewLiveBytesCount, culture);

                case "AllocatedInstancesCount":
                    // In rate mode the total is divided by the scale time in seconds: 1500
                    // allocations over 30 s gives 50, shown with "N2" as 50.00 in an
                    // invariant-style culture. TotalSeconds is a double, so a zero scale time
                    // gives an infinite or NaN value rather than an exception.
                    if (AllocationRate)
                        return FieldFormatter.FormatDouble(instanceSetStack.AllocatedInstancesCount / ScaleTime.TotalSeconds, "N2", culture);
                    else
                        return FieldFormatter.FormatNumber(instanceSetStack.AllocatedInstancesCount, culture);

                case "AllocatedBytesCount":
                    // The byte rate goes through FormatDouble with "N1", so it is shown as a plain
                    // number, without the byte formatting that the non-rate branch applies.
                    if (AllocationRate)
                        return FieldFormatter.FormatDouble(instanceSetStack.AllocatedBytesCount / ScaleTime.TotalSeconds, "N1", culture);
                    else
                        return FieldFormatter.FormatBytes(instanceSetStack.AllocatedBytesCount, culture);

                case "AssociatedLiveInstancesCount":
                    return FieldFormatter.FormatNumber(stack.AssociatedLiveInstancesCount, culture);

                case "AssociatedLiveBytesCount":
                    return FieldFormatter.FormatBytes(stack.AssociatedLiveBytesCount, culture);

                case "AssociatedNewLiveInstancesCount":
                    return FieldFormatter.FormatNumber(stack.AssociatedNewLiveInstancesCount, culture);

                case "AssociatedNewLiveBytesCount":
                    return FieldFormatter.FormatBytes(stack.AssociatedNewLiveBytesCount, culture);

                case "AssociatedAllocatedInstancesCount":
                    if (AllocationRate)
                        return FieldFormatter.FormatDouble(stack.AssociatedAllocatedInstancesCount / ScaleTime.TotalSeconds, "N2", culture);
                    else
                        return FieldFormatter.FormatNumber(stack.AssociatedAllocatedInstancesCount, culture);

                case "AssociatedAllocatedBytesCount":
                    if (AllocationRate)
                        return FieldFormatter.FormatDouble(stack.AssociatedAllocatedBytesCount / ScaleTime.TotalSeconds, "N1", culture);
                    else
                        return FieldFormatter.FormatBytes(stack.AssociatedAllocatedBytesCount, culture);
                // Field names are matched case-sensitively, so "livebytescount" falls through to
                // here.
                default:
                    log.Debug("GetFieldText failed");
                    throw new ArgumentException("Invalid field supplied", "field");
            }

        }


    }
}
