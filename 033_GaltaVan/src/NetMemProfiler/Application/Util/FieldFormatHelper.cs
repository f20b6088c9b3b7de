/*
 * Turns profiler field names into column captions, reads numeric field values from compared
 * call-stack items or other objects, converts them into display values, and formats numbers and
 * percentages as text, using "N/A" for missing values. GetDisplayValue and the three-argument
 * GetFieldValue first rename the field to its Associated counterpart when asked. They then call
 * the object-based GetFieldValue, which picks a typed reader by the item's runtime type. The
 * ComparedTypeCallStack reader falls back to the ComparedInstanceSetCallStack reader, and
 * ComparedResourceCallStack items go straight to that reader. Any other object is read by
 * reflection. All members are static and no state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace GaltaVan.NetMemProfiler.Application.Util
{
    internal sealed class FieldFormatHelper
    {
        /// <summary>
        /// The private constructor stops instances from being created, because every member is
        /// static.
        /// </summary>
        private FieldFormatHelper() { }

        /// <summary>
        /// Returns the header caption for a field name. Associated fields share the caption of
        /// their base field. combinedColumn selects merged captions such as "Namespace/System" for
        /// columns that show two kinds of item. perSecond changes only the allocation and
        /// generation captions, and asFraction changes only the generation captions. Unknown names
        /// give null.
        /// </summary>
        public static string GetFieldCaption(string fieldName, bool perSecond, bool asFraction, bool combinedColumn)
        {
            switch (fieldName)
            {
                case "AssemblyOrModule":
                    if (combinedColumn)
                    {
                        return "Assembly/Module";
                    }
                    return "Assembly";
                case "IsResource":
                case "IsNew":
                case "IsDisposed":
                case "IsMemoryLeak":
                case "AnalysisIssue":
                    // Flag and issue columns get an empty caption, which is not the same as null:
                    // the name is known but has no header text.
                    return "";
                case "Assembly":
                    return "Assembly";
                case "Namespace":
                    if (combinedColumn)
                    {
                        return "Namespace/System";
                    }
                    return "Namespace";
                case "System":
                    if (combinedColumn)
                    {
                        return "Namespace/System";
                    }
                    return "System";
                case "FullName":
                    return "Full name";
                case "Name":
                    if (combinedColumn)
                    {
                        return "Name/Resource";
                    }
                    return "Name";
                case "TypeName":
                    return "Type";
                case "MethodName":
                    if (combinedColumn)
                    {
                        return "Method/Function";
                    }
                    return "Method";

                case "LiveInstancesCount":
                case "AssociatedLiveInstancesCount":
                    return "Live instances";
                case "NewLiveInstancesCount":
                case "AssociatedNewLiveInstancesCount":
                    return "New live instances";
                case "RemovedLiveInstancesCount":
                case "AssociatedRemovedLiveInstancesCount":
                    return "Removed live instances";
                case "DeltaLiveInstancesCount":
                case "AssociatedDeltaLiveInstancesCount":
                    return "Delta live instances";


                case "LiveBytesCount":
                case "AssociatedLiveBytesCount":
                    return "Live bytes";
                case "NewLiveBytesCount":
                case "AssociatedNewLiveBytesCount":
                    return "New live bytes";
                case "RemovedLiveBytesCount":
                case "AssociatedRemovedLiveBytesCount":
                    return "Removed live bytes";
                case "MaxSize":
                case "AssociatedMaxSize":
                    return "Max live instance size";
                case "MinSize":
                case "AssociatedMinSize":
                    return "Min live instance size";
                case "DeltaLiveBytesCount":
                case "AssociatedDeltaLiveBytesCount":
                    return "Delta live bytes";

                case "AllocatedInstancesCount":
                case "AssociatedAllocatedInstancesCount":
                    // The rate caption must match GetDisplayValue, which divides these counts by
                    // the duration when perSecond is set.
                    if (perSecond)
                    {
                        return "Allocs/sec";
                    }
                    return "Allocs";
                case "AllocatedBytesCount":
                case "AssociatedAllocatedBytesCount":
                    if (perSecond)
                    {
                        return "Bytes/sec";
                    }
                    return "Alloced bytes";

                case "DisposedInstancesCount":
                    return "Disposed instances";
                case "NewDisposedInstancesCount":
                    return "New disposed instances";
                case "RemovedDisposedInstancesCount":
                    return "Removed disposed instances";
                case "DeltaDisposedInstancesCount":
                    return "Delta disposed instances";

                case "UndisposedInstancesCount":
                    return "Undisposed instances";
                case "DeltaUndisposedInstancesCount":
                    return "Delta undisposed instances";

                case "FinalizedInstancesCount":
                    return "Finalized instances";
                case "DeltaFinalizedInstancesCount":
                    return "Delta finalized instances";


                case "MemoryLeakInstancesCount":
                    return "Memory leak instances";
                case "DeltaMemoryLeakInstancesCount":
                    return "Delta memory leak instances";

                case "Gen0AllocsCount":
                    // A fraction is not a rate: GetDisplayValue checks asFraction before
                    // perSecond. So with perSecond=true and asFraction=true, Gen0AllocsCount is
                    // captioned "Allocs in gen #0".
                    if (perSecond && !asFraction)
                    {
                        return "Allocs/sec in gen #0";
                    }
                    return "Allocs in gen #0";
                case "Gen1AllocsCount":
                    if (perSecond && !asFraction)
                    {
                        return "Allocs/sec in gen #1";
                    }
                    return "Allocs in gen #1";
                case "Gen2AllocsCount":
                    if (perSecond && !asFraction)
                    {
                        return "Allocs/sec in gen #2";
                    }
                    return "Allocs in gen #2";
                case "LargeAllocsCount":
                    if (perSecond && !asFraction)
                    {
                        return "Allocs/sec in large heap";
                    }
                    return "Allocs in large heap";

                case "UnreachableInstancesCount":
                    return "Unreachable instances";
                case "UnreachableBytesCount":
                    return "Unreachable bytes";
                case "CollectedInstancesCount":
                    return "Collected instances";
                case "CollectedBytesCount":
                    return "Collected bytes";

                case "PeakInstancesCount":
                    return "Total instances (before GC)";
                case "PeakBytesCount":
                    return "Total bytes (before GC)";

                case "ReachableBytesCount":
                    return "Reachable bytes";
                case "ReachableInstancesCount":
                    return "Reachable instances";
                case "HeldBytesCount":
                    return "Held bytes";
                case "HeldInstancesCount":
                    return "Held instances";

                case "RootKind":
                    return "Root kind";

                case "ArrayComponentsCount":
                    return "Total array slots";

                case "UsedArrayComponentsCount":
                    return "Used array slots";

                case "UnusedArrayComponentsCount":
                    return "Unused array slots";

                case "ArrayUsageFraction":
                    return "Array usage";
            }

            // Only names with no case reach here, so callers must handle null as "no caption
            // known".
            return null;
        }

        /// <summary>
        /// Same as the four-argument overload with combinedColumn fixed to false, so the
        /// single-kind captions are returned, e.g. "Namespace" rather than "Namespace/System".
        /// </summary>
        public static string GetFieldCaption(string fieldName, bool perSecond, bool asFraction)
        {
            return FieldFormatHelper.GetFieldCaption(fieldName, perSecond, asFraction, false);
        }

        /// <summary>
        /// Picks more decimals as the fraction shrinks, so small shares do not round away. 0.25
        /// uses P0 (25), 0.034 uses P1 (3.4), and 0.0012 uses P2 (0.12), each with the provider's
        /// percent sign. A null fraction gives "N/A".
        /// </summary>
        public static string FormatPercent(double? fraction, IFormatProvider formatProvider)
        {
            if (fraction.HasValue)
            {
                double Value = fraction.Value;
                // The branches are tested in descending order, so each value takes the first
                // threshold it meets. Values of 1 or more also use P0.
                if (Value >= 0.1)
                {
                    return Value.ToString("P0", formatProvider);
                }
                else if (Value >= 0.01)
                {
                    return Value.ToString("P1", formatProvider);
                }
                else if (Value == 0)
                {
                    return Value.ToString("P0", formatProvider);
                }
                else
                {
                    return Value.ToString("P2", formatProvider);
                }
            }
            return "N/A";
        }

        /// <summary>
        /// N0 adds the culture's group separators and no decimals, e.g. 1234567 becomes "1,234,567"
        /// under en-US. Null gives "N/A".
        /// </summary>
        public static string FormatNumber(int? number, CultureInfo culture)
        {
            if (number.HasValue)
            {
                return number.Value.ToString("N0", culture);
            }
            return "N/A";
        }

        /// <summary>
        /// The long overload behaves like the int one, for byte counts and other values that may
        /// exceed int.
        /// </summary>
        public static string FormatNumber(long? number, CultureInfo culture)
        {
            if (number.HasValue)
            {

                return number.Value.ToString("N0", culture);
            }
            return "N/A";
        }

        /// <summary>
        /// Unlike the integer overloads, the numeric format string comes from the caller, which
        /// lets display values such as rates keep decimals.
        /// </summary>
        public static string FormatNumber(double? number, string format, System.Globalization.CultureInfo culture)
        {
            if (number.HasValue)
            {
                return number.Value.ToString(format, culture);
            }
            return "N/A";
        }

        /// <summary>
        /// Maps a base field name to its Associated counterpart. Names without a mapping are
        /// returned unchanged, so useAssociated on, for example, DisposedInstancesCount still reads
        /// the base field.
        /// </summary>
        private static string GetAssociatedFieldName(string fieldName)
        {
            switch (fieldName)
            {
                case "LiveInstancesCount":
                    return "AssociatedLiveInstancesCount";
                case "NewLiveInstancesCount":
                    return "AssociatedNewLiveInstancesCount";
                case "RemovedLiveInstancesCount":
                    return "AssociatedRemovedLiveInstancesCount";
                case "DeltaLiveInstancesCount":
                    return "AssociatedDeltaLiveInstancesCount";
                case "LiveBytesCount":
                    return "AssociatedLiveBytesCount";
                case "NewLiveBytesCount":
                    return "AssociatedNewLiveBytesCount";
                case "MaxSize":
                    return "AssociatedMaxSize";
                case "MinSize":
                    return "AssociatedMinSize";
                case "DeltaLiveBytesCount":
                    return "AssociatedDeltaLiveBytesCount";
                case "AllocatedInstancesCount":
                    return "AssociatedAllocatedInstancesCount";
                case "AllocatedBytesCount":
                    return "AssociatedAllocatedBytesCount";
                default:
                    return fieldName;
            }
        }

        /// <summary>
        /// Returns the field's value widened to long, null when a typed reader reports no value,
        /// and 0 for names the reader does not handle. ComparedTypeCallStack is tested first: its
        /// reader casts it to ComparedInstanceSetCallStack, so testing the base type first would
        /// skip the type-specific fields.
        /// </summary>
        public static long? GetFieldValue(object item, string fieldName)
        {
            if (item is ComparedTypeCallStack)
            {
                return GetFieldValue((ComparedTypeCallStack)item, fieldName);
            }
            else if (item is ComparedResourceCallStack)
            {
                return GetFieldValue((ComparedResourceCallStack)item, fieldName);
            }
            else if (item is ComparedInstanceSetCallStack)
            {
                return GetFieldValue((ComparedInstanceSetCallStack)item, fieldName);
            }
            else
            {
                // In the reflection path the item must not be null, because GetType would throw. A
                // missing property, a property without a public getter, or a value that is neither
                // int nor long all give 0, not null.
                System.Reflection.PropertyInfo property = item.GetType().GetProperty(fieldName);
                if (property != null)
                {
                    System.Reflection.MethodInfo getter = property.GetGetMethod();

                    if (getter != null)
                    {
                        // A nullable int property that holds no value boxes to null, which matches
                        // neither type test, so it is reported as 0 rather than null.
                        object value = getter.Invoke(item, null);
                        if (value is int)
                        {
                            return (int)value;
                        }
                        else if (value is long)
                        {
                            return (long)value;
                        }
                    }
                }
            }
            return 0L;
        }

        /// <summary>
        /// Resource call stacks have no fields of their own here, so they are read exactly as
        /// instance-set call stacks.
        /// </summary>
        private static long? GetFieldValue(ComparedResourceCallStack callStack, string fieldName)
        {
            return GetFieldValue((ComparedInstanceSetCallStack)callStack, fieldName);
        }

        /// <summary>
        /// Handles the allocation and live fields only. Nullable int counts are widened to long
        /// with null kept as null, and byte counts are returned directly. Any other name gives 0,
        /// not null.
        /// </summary>
        private static long? GetFieldValue(ComparedInstanceSetCallStack callStack, string fieldName)
        {
            switch (fieldName)
            {
                case "AllocatedInstancesCount":
                    // count is declared in this first case but is reused by the later cases,
                    // because a switch block shares one scope.
                    int? count = callStack.AllocatedInstancesCount;
                    if (!count.HasValue)
                    {
                        return null;
                    }
                    return (long)count.GetValueOrDefault();
                case "AllocatedBytesCount":
                    return callStack.AllocatedBytesCount;
                case "LiveInstancesCount":
                    count = callStack.LiveInstancesCount;
                    if (!count.HasValue)
                    {
                        return null;
                    }
                    return (long)count.GetValueOrDefault();
                case "LiveBytesCount":
                    return callStack.LiveBytesCount;
                case "NewLiveInstancesCount":
                    count = callStack.NewLiveInstancesCount;
                    if (!count.HasValue)
                    {
                        return null;
                    }
                    return (long)count.GetValueOrDefault();
                case "NewLiveBytesCount":
                    return callStack.NewLiveBytesCount;
            }

            return 0L;
        }

        /// <summary>
        /// Reads the disposal, leak, generation, reachability, peak and collection fields, with the
        /// same null-keeping widening as the instance-set reader. Names not handled here fall
        /// through to the instance-set reader, so allocation and live fields also work for type
        /// call stacks.
        /// </summary>
        private static long? GetFieldValue(ComparedTypeCallStack callStack, string fieldName)
        {
            switch (fieldName)
            {
                case "DisposedInstancesCount":
                    int? count = callStack.DisposedInstancesCount;
                    if (!count.HasValue)
                    {
                        return null;
                    }
                    return (long)count.GetValueOrDefault();
                case "DeltaUndisposedInstancesCount":
                    count = callStack.DeltaUndisposedInstancesCount;
                    if (!count.HasValue)
                    {
                        return null;
                    }
                    return (long)count.GetValueOrDefault();
                case "MemoryLeakInstancesCount":
                    count = callStack.MemoryLeakInstancesCount;
                    if (!count.HasValue)
                    {
                        return null;
                    }
                    return (long)count.GetValueOrDefault();
                case "Gen0AllocsCount":
                    count = callStack.Gen0AllocsCount;
                    if (!count.HasValue)
                    {
                        return null;
                    }
                    return (long)count.GetValueOrDefault();
                case "Gen1AllocsCount":
                    count = callStack.Gen1AllocsCount;
                    if (!count.HasValue)
                    {
                        return null;
                    }
                    return (long)count.GetValueOrDefault();
                case "Gen2AllocsCount":
                    count = callStack.Gen2AllocsCount;
                    if (!count.HasValue)
                    {
                        return null;
                    }
                    return (long)count.GetValueOrDefault();
                case "LargeAllocsCount":
                    count = callStack.LargeAllocsCount;
                    if (!count.HasValue)
                    {
                        return null;
                    }
                    return (long)count.GetValueOrDefault();
                case "UnreachableInstancesCount":
                    count = callStack.UnreachableInstancesCount;
                    if (!count.HasValue)
                    {
                        return null;
                    }
                    return (long)count.GetValueOrDefault();
                case "UnreachableBytesCount":
                    return callStack.UnreachableBytesCount;
                case "PeakInstancesCount":
                    count = callStack.PeakInstancesCount;
                    if (!count.HasValue)
                    {
                        return null;
                    }
                    return (long)count.GetValueOrDefault();
                case "PeakBytesCount":
                    return callStack.PeakBytesCount;
                case "CollectedInstancesCount":
                    count = callStack.CollectedInstancesCount;
                    if (!count.HasValue)
                    {
                        return null;
                    }
                    return (long)count.GetValueOrDefault();
                case "CollectedBytesCount":
                    return callStack.CollectedBytesCount;
                default:
                    return GetFieldValue((ComparedInstanceSetCallStack)callStack, fieldName);
            }
        }

        /// <summary>
        /// Applies the same Associated renaming as GetDisplayValue but returns the raw value
        /// without rate or fraction conversion.
        /// </summary>
        public static long? GetFieldValue(object item, string fieldName, bool useAssociated)
        {
            if (useAssociated)
            {
                fieldName = GetAssociatedFieldName(fieldName);
            }
            return GetFieldValue(item, fieldName);
        }

        /// <summary>
        /// Builds the value a column shows. It optionally renames the field, reads the raw value,
        /// and then converts allocation counts to rates and generation counts to rates or
        /// fractions. A null raw value stays null, so the cell can show "N/A".
        /// </summary>
        public static double? GetDisplayValue(object item, string fieldName, bool useAssociated, System.TimeSpan duration, bool perSecond, bool asFraction)
        {
            if (useAssociated)
            {
                fieldName = GetAssociatedFieldName(fieldName);
            }
            long? rawValue = GetFieldValue(item, fieldName);
            if (!rawValue.HasValue)
            {
                return default(double?);
            }
            long value = rawValue.Value;

            // The switch tests the possibly renamed name, which is why both the base and
            // Associated allocation names are listed.
            switch (fieldName)
            {
                case "AllocatedInstancesCount":
                case "AssociatedAllocatedInstancesCount":
                case "AllocatedBytesCount":
                case "AssociatedAllocatedBytesCount":
                    if (perSecond)
                    {
                        // long divided by double yields a double. For example, 5000 allocations
                        // over 2.5 seconds gives 2000. A zero duration gives Infinity, or NaN when
                        // the value is also 0.
                        return value / duration.TotalSeconds;
                    }
                    else
                    {
                        return value;
                    }
                case "Gen0AllocsCount":
                case "Gen1AllocsCount":
                case "Gen2AllocsCount":
                case "LargeAllocsCount":
                    if (asFraction)
                    {
                        // The denominator is always the item's own AllocatedInstancesCount. The
                        // generation names have no Associated mapping, so they are never renamed.
                        long? allocatedCount = GetFieldValue(item, "AllocatedInstancesCount");
                        // Under lifted comparison a null count is not equal to 0, so it passes
                        // this test, and the division that follows then yields null. A zero count
                        // returns null directly rather than dividing by zero.
                        if (allocatedCount != 0)
                        {
                            // For example, 300 gen #0 allocations out of 1200 gives 0.25, which
                            // FormatPercent shows with P0 as 25 with a percent sign.
                            return ((double)value) / allocatedCount;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        if (perSecond)
                        {
                            return value / duration.TotalSeconds;
                        }
                        else
                        {
                            return value;
                        }
                    }
            }
            // Every other field, such as live bytes or leak counts, is shown as its raw value
            // converted to double.
            return value;
        }

        /// <summary>
        /// Returns fixed sample text for a field. Name-like fields return null. Instance numbers,
        /// addresses, array usage and age each have their own sample, and any other name, including
        /// unknown ones, gets the default grouped-number sample.
        /// </summary>
        internal static string GetSampleText(string fieldName)
        {
            switch (fieldName)
            {
                case "Field":
                case "Type":
                case "Namespace":
                case "System":
                case "Name":
                case "TypeName":
                    return null;

                case "Instance":
                case "InstanceNo":
                    return "#2,888,888,888";

                case "InstanceAddress":
                    return "0x888888888888";

                case "ArrayUsageFraction":
                    return "100.0 %";

                case "Age":
                    return "88,888";
                default:
                    return "8,888,888,888";
            }
        }
    }
}
