/*
 * Builds one block of formatted text made of "caption: value" fields for a profiler item, such as
 * a call stack's allocation counts. Append looks up a caption, then AppendCore writes it and calls
 * the overridable GetPlainFieldText, which by default reads the item's public property named by
 * the field id through reflection. Subclasses intercept some ids to show per-second rates or
 * shares of all allocations and hand the rest to the base. Fields on one line are joined by "; ",
 * while NewLine only queues a break that is written before the next field, so queued breaks never
 * lead or trail the text.
 */
using System;
using System.Text;
using System.Collections.Generic;
using GaltaVan.Presenters;
using System.Globalization;
using System.Reflection;
using GaltaVan.Profiler.Presenters;
using GaltaVan.NetMemProfiler.Application.Util;

namespace GaltaVan.NetMemProfiler {
    public abstract class InfoBuilder {
        /// <summary>
        /// Receives all output; a builder passed in is cleared first, so it can be reused across
        /// items but loses its earlier content.
        /// </summary>
        FormattedTextBuilder cb;

        private readonly StringBuilder copySb = new StringBuilder();
        private string defaultFormat = "N0";
        private CultureInfo orgCulture;
        private CultureInfo copyCulture;

        protected InfoBuilder(object item, TimeSpan timeBetweenSnapShots, bool showPerSec, bool showUtilPercent,
            FormattedTextBuilder contentsBuilder = null) {
            cb = contentsBuilder ?? new FormattedTextBuilder();
            if (cb != null) {
                cb.Clear();
            }
            this.item = item;
            // itemType is read only when item is non-null, so it may stay null here.
            if(item != null)
                this.itemType = item.GetType();
            this.timeBetweenSnapShots = timeBetweenSnapShots;
            this.showPerSec = showPerSec;
            this.showUtilPercent = showUtilPercent;

            orgCulture = ProfilerCultureInfo.CurrentCulture;
            copyCulture = (CultureInfo)CultureInfo.CurrentCulture.Clone();
            copyCulture.NumberFormat.NumberGroupSeparator = "";
        }

        protected TimeSpan TimeBetweenSnapShots { get { return this.timeBetweenSnapShots; } }
        protected bool ShowPerSec { get { return showPerSec; } }
        protected bool ShowUtilPercent { get { return showUtilPercent; } }

        protected FormattedTextBuilder Builder { get { return cb; } }

        protected virtual string GetFieldCaption(string fieldId) {
            return FieldFormatHelper.GetFieldCaption(fieldId, this.showPerSec, this.showUtilPercent);
        }

        /// <summary>
        /// Looks up a public instance property named exactly fieldId on the item's runtime type; a
        /// null item, a missing property or a null value all give "N/A". Formattable values use
        /// "N0", so an int 12345 becomes "12,345" under a culture with comma grouping and a double
        /// 2.7 rounds to "3"; other values use ToString.
        /// </summary>
        protected virtual string GetPlainFieldText(string fieldId, CultureInfo cultureInfo) {
            object value = null;
            if (this.item != null) {
                PropertyInfo propInfo = this.itemType.GetProperty(fieldId);
                if (propInfo != null)
                    value = propInfo.GetGetMethod().Invoke(this.item, null);
            }
            
            if (value != null) {
                IFormattable formattable = value as IFormattable;
                if (formattable != null)
                    return formattable.ToString(this.defaultFormat, cultureInfo);
                return value.ToString();
            }
            return "N/A";
        }

        protected virtual void AppendFieldText(string fieldId, CultureInfo cultureInfo) {
            this.cb.AppendPlain(GetPlainFieldText(fieldId, cultureInfo));
        }

        public void AppendResourcesImage(string resourceName, string description) {
            if (this.cb == null)
                return;

            cb.AppendResourcesImage(resourceName, description);
        }

        protected virtual void AppendCore(string fieldId, string caption) {
            // The non-breaking space keeps the caption and its value together when the text wraps.
            // Values are formatted with ProfilerCultureInfo.CurrentCulture rather than the thread
            // culture.
            this.cb.AppendPlain(caption + ":\u00A0");
            AppendFieldText(fieldId, ProfilerCultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Example: Append("A"), Append("B"), NewLine(), Append("C") gives "A-caption: a;
        /// B-caption: b", a line break, then "C-caption: c".
        /// </summary>
        public void Append(string fieldId) {
            if (this.cb == null)
                return;
            PrepareAppend();
            string caption = GetFieldCaption(fieldId);
            AppendCore(fieldId, caption);
            m_hasField = true;
            if (useSingleFieldLines) {
                NewLine();
            }
        }

        /// <summary>
        /// Writes what must come before the next field: "; " when a field already sits on the
        /// current line, or every queued break, so n NewLine calls give n breaks and can make blank
        /// lines. Breaks queued while the builder is still empty are dropped.
        /// </summary>
        private void PrepareAppend() {
            if (m_nNewLines == 0) {
                if (m_hasField) {
                    cb.AppendPlain("; ");
                }
            } else {
                if (!cb.IsEmpty) {
                    for (int i = 0; i < m_nNewLines; i++) {
                        cb.AppendNewline();
                    }
                }
                m_nNewLines = 0;
            }
        }

        /// <summary>
        /// Same as Append(fieldId), but with a caption given by the caller instead of the one from
        /// FieldFormatHelper.
        /// </summary>
        public void Append(string fieldName, string fieldId) {
            if (this.cb == null)
                return;

            PrepareAppend();
            AppendCore(fieldId, fieldName);
            m_hasField = true;
            if (useSingleFieldLines) {
                NewLine();
            }
        }

        public void NewLine() {
            m_hasField = false;
            m_nNewLines++;
        }

        /// <summary>
        /// Count of line breaks waiting to be written before the next field.
        /// </summary>
        private int m_nNewLines = 0;
        /// <summary>
        /// True once a field is on the current line, so the next field gets a "; " separator.
        /// </summary>
        private bool m_hasField = false;
        private List<string> m_images = new List<string>();
        private TimeSpan timeBetweenSnapShots;

        private bool showPerSec;
        private bool showUtilPercent;

        /// <summary>
        /// When true, a line break is queued after each appended field.
        /// </summary>
        private bool useSingleFieldLines;

        object item;
        Type itemType;

        public bool IsEmpty {
            get {
                return this.cb.IsEmpty;
            }
        }

        public object ToFormattedText() {
            return this.cb.ToFormattedText();
        }
    }

    

    class InstanceSetCallStackInfoBuilder : InfoBuilder {
        private Profiler.Memory.ComparedInstanceSetCallStack callStack;

        public InstanceSetCallStackInfoBuilder(Profiler.Memory.ComparedInstanceSetCallStack callStack, TimeSpan timeBetweenSnapShots, bool showPerSec,
            bool showUtilPercent, FormattedTextBuilder builder)
            : base(callStack, timeBetweenSnapShots, showPerSec, showUtilPercent, builder) {
            this.callStack = callStack;
        }

        /// <summary>
        /// A null call stack gives "?" for every field. With ShowPerSec, counts are divided by the
        /// snapshot interval in seconds: 300 instances over 60 s gives 5.00 ("N2"), and bytes use
        /// "N1". A zero interval divides by zero and gives infinity or NaN before formatting.
        /// Without ShowPerSec, the instance count breaks out of the switch to the plain format at
        /// the end.
        /// </summary>
        protected override string GetPlainFieldText(string fieldId, CultureInfo cultureInfo) {
            if (this.callStack == null)
                return "?";
            switch (fieldId) {
                case "AllocatedInstancesCount":
                    if (this.ShowPerSec) {
                        double? value = this.callStack.AllocatedInstancesCount;
                        value = value / this.TimeBetweenSnapShots.TotalSeconds;
                        return FieldFormatHelper.FormatNumber(value, "N2", cultureInfo);
                    }
                    break;
                case "AllocatedBytesCount":
                    if (this.ShowPerSec) {
                        double? value = this.callStack.AllocatedBytesCount;
                        value = value / this.TimeBetweenSnapShots.TotalSeconds;
                        return FieldFormatHelper.FormatNumber(value, "N1", cultureInfo);
                    }
                    return FieldFormatHelper.FormatNumber(this.callStack.AllocatedBytesCount, cultureInfo);
                default:
                    return base.GetPlainFieldText(fieldId, cultureInfo);
            }
            return FieldFormatHelper.FormatNumber(this.callStack.AllocatedInstancesCount, cultureInfo);
        }
    }

    /// <summary>
    /// Adds per-generation and large-object allocation counts on top of the instance-set fields,
    /// which it passes to the base override.
    /// </summary>
    class CallStackInfoBuilder : InstanceSetCallStackInfoBuilder {
        private GaltaVan.Profiler.Memory.ComparedTypeCallStack callStack;

        public CallStackInfoBuilder(GaltaVan.Profiler.Memory.ComparedTypeCallStack callStack, TimeSpan timeBetweenSnapShots, bool showPerSec, 
            bool showUtilPercent, FormattedTextBuilder builder)
            : base(callStack, timeBetweenSnapShots, showPerSec, showUtilPercent, builder) {
            this.callStack = callStack;
        }

        protected override string GetPlainFieldText(string fieldId, CultureInfo cultureInfo) {
            if (this.callStack == null)
                return "?";
            switch (fieldId) {
                case "Gen0AllocsCount":
                case "Gen1AllocsCount":
                case "Gen2AllocsCount":
                case "LargeAllocsCount":
                    int? value = null;
                    switch (fieldId) {
                        case "Gen0AllocsCount":
                            value = this.callStack.Gen0AllocsCount;
                            break;
                        case "Gen1AllocsCount":
                            value = this.callStack.Gen1AllocsCount;
                            break;
                        case "Gen2AllocsCount":
                            value = this.callStack.Gen2AllocsCount;
                            break;
                        case "LargeAllocsCount":
                            value = this.callStack.LargeAllocsCount;
                            break;
                    }

                    // Percent mode takes precedence over per-second mode. The share is the count
                    // over all allocated instances, so 25 of 100 gives 0.25 for FormatPercent.
                    // With no allocated instances it stays null instead of dividing by zero, and a
                    // null count also gives null through the nullable division.
                    if (ShowUtilPercent) {
                        Profiler.Memory.ComparedInstanceSetCallStack instanceSetCallStack = this.callStack;
                        double? perc = null;
                        if (instanceSetCallStack.AllocatedInstancesCount != 0) {
                            perc = (double?)value / (double?)instanceSetCallStack.AllocatedInstancesCount;
                        }
                        return FieldFormatHelper.FormatPercent(perc, cultureInfo);
                    } else if (this.ShowPerSec) {
                        double? valueDouble = (double?)value;
                        valueDouble = valueDouble / this.TimeBetweenSnapShots.TotalSeconds;
                        return FieldFormatHelper.FormatNumber(valueDouble, "N1", cultureInfo);
                    }

                    return FieldFormatHelper.FormatNumber(value, cultureInfo);
                default:
                    return base.GetPlainFieldText(fieldId, cultureInfo);
            }
        }
    }
}
