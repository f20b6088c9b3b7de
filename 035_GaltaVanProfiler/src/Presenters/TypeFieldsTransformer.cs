using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Reflection;

using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.Profiler.Presenters
{
    /// <summary>
    /// Provides a formatting of a managed <see cref="System.DateTime" /> instance.
    /// </summary>
    [Export(typeof(IFormattedFieldProvider))]
    public class DateTimeFieldsTransformer
        : IFormattedFieldProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DateTimeFieldsTransformer" /> class.
        /// </summary>
        public DateTimeFieldsTransformer()
        {
        }

        /// <summary>
        /// Checks whether this provider can format the specified field type or element type.
        /// </summary>
        /// <param name="fieldType">The type of the field to format.</param>
        /// <returns><c>true</c> if the provider can format the value of the specified type; otherwise false.</returns>
        public bool CanFormatField(RuntimeType fieldType)
        {
            return fieldType.MatchesMsCorLibType("System.DateTime");
        }

        /// <summary>
        /// Gets a formatted value for the specified builder.
        /// </summary>
        /// <param name="builder">The value used to retrieve data and to construct the formatted value.</param>
        /// <returns>An object representing the formatted value, or <c>null</c> if the provider has no special formatting for the retrieved type.</returns>
        public FormattedFieldValue? GetFormattedValue(FormattedFieldBuilder builder)
        {
            if (builder.MatchesMsCorLibType("System.DateTime"))
            {
                RetrievedFieldDataCollection fields = builder.GetRawFields();
                if (fields.Count > 0 && fields[0].Value is ulong dateNumValue)
                {
                    long intValue = (long)dateNumValue;
                    // The top two bits of the raw DateTime value hold the DateTimeKind and the low
                    // 62 bits hold the ticks. For example, 0x4000000000000001 gives kind 1 (Utc)
                    // and 1 tick.
                    DateTimeKind kind = (DateTimeKind)Math.Min((int)DateTimeKind.Local, (int)((ulong)intValue >> 62));
                    // The kind bits must be cleared before building the DateTime. If they stay
                    // set, any Utc or Local value is far past the maximum tick count and the
                    // constructor throws.
                    intValue &= 0x3FFFFFFFFFFFFFFF;
                    DateTime dt = new DateTime(intValue, kind);
                    // The braces follow the debugger style for struct values. The text depends on
                    // the builder's format provider.
                    return new FormattedFieldValue("{" + dt.ToString(builder.FormatProvider) + "}");
                }
            }

            return null;
        }

        /// <summary>
        /// Gets transformed values for the specified builder.
        /// </summary>
        /// <param name="builder">The value used to retrieve data and to construct the transformed fields.</param>
        /// <returns>A collection of retrieved fields created using initialized <see cref="FormattedFieldBuilder" />,
        /// or <c>null</c> if the provider has no special transformation for the retrieved type.</returns>
        public RetrievedFieldDataCollection? GetTransformedFields(FormattedFieldBuilder builder)
        {
            if (builder.MatchesMsCorLibType("System.DateTime"))
            {
                RetrievedFieldDataCollection fields = builder.GetRawFields();
                if (fields.Count > 0 && fields[0].Value is ulong dateNumValue)
                {
                    long intValue = (long)dateNumValue;
                    // Same decoding as GetFormattedValue: the kind comes from the top two bits,
                    // and the remaining 62 bits are the ticks.
                    DateTimeKind kind = (DateTimeKind)Math.Min((int)DateTimeKind.Local, (int)((ulong)intValue >> 62));
                    intValue &= 0x3FFFFFFFFFFFFFFF;
                    DateTime dt = new DateTime(intValue, kind);
                    // TimeOfDay is shown as a nested TimeSpan only when that type resolves in the
                    // profiled process and has exactly one instance field. That lets the single
                    // ticks value fill it.
                    TypeField[]? timeSpanFields = builder.ResolveTypeSafe("System.TimeSpan, mscorlib")?.GetFields(BindingFlags.Instance | BindingFlags.NonPublic);

                    // These pseudo fields must match the names, types and order registered in
                    // RegisterFieldTransforms. Adding or removing one here without doing the same
                    // there breaks the pairing.
                    builder.AddPseudoField("Day", dt.Day);
                    builder.AddPseudoField("DayOfWeek", dt.DayOfWeek);
                    builder.AddPseudoField("DayOfYear", dt.DayOfYear);
                    builder.AddPseudoField("Hour", dt.Hour);
                    builder.AddPseudoField("Kind", kind);
                    builder.AddPseudoField("Millisecond", dt.Millisecond);
                    builder.AddPseudoField("Minute", dt.Minute);
                    builder.AddPseudoField("Month", dt.Month);
                    builder.AddPseudoField("Second", dt.Second);
                    // Ticks shows the masked value, so the kind bits are never included in this
                    // field.
                    builder.AddPseudoField("Ticks", intValue);

                    // This is the same condition as in RegisterFieldTransforms, so TimeOfDay is
                    // added only where it was registered.
                    if (timeSpanFields != null && timeSpanFields.Length == 1)
                    {
                        var ticksField = new RetrievedFieldData(timeSpanFields[0], dt.TimeOfDay.Ticks, null);
                        builder.AddPseudoField("System.TimeSpan,mscorlib", "TimeOfDay", ticksField);
                    }

                    builder.AddPseudoField("Year", dt.Year);

                    return builder.GetTransformedFields(false);
                }

            }

            return null;
        }

        /// <summary>
        /// Registers the field transforms.
        /// </summary>
        /// <param name="builder">The builder.</param>
        public void RegisterFieldTransforms(TransformedFieldsBuilder builder)
        {
            // Every loaded runtime can contain its own System.DateTime, so each one is checked and
            // registered separately.
            IEnumerable<RuntimeType> dateTimeTypes = builder.FindRuntimeTypes("System.DateTime,mscorlib");
            foreach (RuntimeType rt in dateTimeTypes)
            {
                var fields = rt.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                // Only a layout whose first field is an unsigned 64-bit value matches the decoding
                // in GetTransformedFields. Other layouts get no pseudo fields.
                if (fields.Length > 0 && fields[0].ElementType == CorElementType.U8)
                {
                    // The registrations between Begin and End belong to this runtime type, and
                    // their order defines the order of the fields shown.
                    builder.BeginRegisterFormattedFieldProvider(rt);

                    builder.RegisterPseudoField<int>("Day");
                    builder.RegisterPseudoField("System.DayOfWeek,mscorlib", "DayOfWeek");
                    builder.RegisterPseudoField<int>("DayOfYear");
                    builder.RegisterPseudoField<int>("Hour");
                    builder.RegisterPseudoField("System.DateTimeKind,mscorlib", "Kind");
                    builder.RegisterPseudoField<int>("Millisecond");
                    builder.RegisterPseudoField<int>("Minute");
                    builder.RegisterPseudoField<int>("Month");
                    builder.RegisterPseudoField<int>("Second");
                    builder.RegisterPseudoField<long>("Ticks");
                    // This check must agree with the one in GetTransformedFields. Otherwise a
                    // registered TimeOfDay field would have no value, or a value would have no
                    // registration.
                    if (builder.ResolveTypeSafe("System.TimeSpan, mscorlib")?.GetFields(BindingFlags.Instance | BindingFlags.NonPublic)?.Length == 1)
                        builder.RegisterPseudoField("System.TimeSpan,mscorlib", "TimeOfDay");
                    builder.RegisterPseudoField<int>("Year");


                    builder.EndRegisterFormattedFieldProvider();
                }
            }
        }
    }

    /// <summary>
    /// Provides a formatting of a managed <see cref="System.TimeSpan" /> instance.
    /// </summary>
    [Export(typeof(IFormattedFieldProvider))]
    public class TimeSpanFieldsTransformer
        : IFormattedFieldProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSpanFieldsTransformer" /> class.
        /// </summary>
        public TimeSpanFieldsTransformer()
        {
        }

        /// <summary>
        /// Checks whether this provider can format the specified field type or element type.
        /// </summary>
        /// <param name="fieldType">The type of the field to format.</param>
        /// <returns><c>true</c> if the provider can format the value of the specified type; otherwise false.</returns>
        public bool CanFormatField(RuntimeType fieldType)
        {
            return fieldType.MatchesMsCorLibType("System.TimeSpan");
        }

        /// <summary>
        /// Gets a formatted value for the specified builder.
        /// </summary>
        /// <param name="builder">The value used to retrieve data and to construct the formatted value.</param>
        /// <returns>An object representing the formatted value, or <c>null</c> if the provider has no special formatting for the retrieved type.</returns>
        public FormattedFieldValue? GetFormattedValue(FormattedFieldBuilder builder)
        {
            if (this.CanFormatField(builder.DeclaringType))
            {
                RetrievedFieldDataCollection fields = builder.GetRawFields();
                // The first raw field must be a signed 64-bit tick count. Any other shape returns
                // null so that default formatting applies.
                if (fields.Count > 0 && fields[0].Value is long ticks)
                {
                    TimeSpan ts = new TimeSpan(ticks);
                    // The "c" format is the invariant constant format, such as 1.02:03:04.0050000,
                    // so only the provider is passed along.
                    return new FormattedFieldValue("{" + ts.ToString("c", builder.FormatProvider) + "}");
                }
            }

            return null;
        }

        /// <summary>
        /// Gets transformed values for the specified builder.
        /// </summary>
        /// <param name="builder">The value used to retrieve data and to construct the transformed fields.</param>
        /// <returns>A collection of retrieved fields created using initialized <see cref="FormattedFieldBuilder" />,
        /// or <c>null</c> if the provider has no special transformation for the retrieved type.</returns>
        public RetrievedFieldDataCollection? GetTransformedFields(FormattedFieldBuilder builder)
        {
            if (this.CanFormatField(builder.DeclaringType))
            {
                RetrievedFieldDataCollection fields = builder.GetRawFields();
                // The field names and order here must match the registrations in
                // RegisterFieldTransforms.
                if (fields.Count > 0 && fields[0].Value is long ticks)
                {
                    TimeSpan ts = new TimeSpan(ticks);
                    // Days through Seconds are the parts of the span, while the Total values are
                    // the whole span in one unit. For example, 90 minutes gives Hours 1, Minutes
                    // 30 and TotalHours 1.5.
                    builder.AddPseudoField("Days", ts.Days);
                    builder.AddPseudoField("Hours", ts.Hours);
                    builder.AddPseudoField("Milliseconds", ts.Milliseconds);
                    builder.AddPseudoField("Minutes", ts.Minutes);
                    builder.AddPseudoField("Seconds", ts.Seconds);
                    builder.AddPseudoField("Ticks", ts.Ticks);
                    builder.AddPseudoField("TotalDays", ts.TotalDays);
                    builder.AddPseudoField("TotalHours", ts.TotalHours);
                    builder.AddPseudoField("TotalMilliseconds", ts.TotalMilliseconds);
                    builder.AddPseudoField("TotalMinutes", ts.TotalMinutes);
                    builder.AddPseudoField("TotalSeconds", ts.TotalSeconds);

                    return builder.GetTransformedFields(false);
                }

            }

            return null;
        }

        /// <summary>
        /// Registers the field transforms.
        /// </summary>
        /// <param name="builder">The builder.</param>
        public void RegisterFieldTransforms(TransformedFieldsBuilder builder)
        {
            var timeSpanTypes = builder.FindRuntimeTypes("System.TimeSpan,mscorlib");
            foreach (RuntimeType rt in timeSpanTypes)
            {
                TypeField[] fields = rt.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                // Only a layout whose first field is a signed 64-bit value matches the tick
                // decoding above.
                if (fields.Length > 0 && fields[0].ElementType == CorElementType.I8)
                {
                    builder.BeginRegisterFormattedFieldProvider(rt);
                    builder.RegisterPseudoField<int>("Days");
                    builder.RegisterPseudoField<int>("Hours");
                    builder.RegisterPseudoField<int>("Milliseconds");
                    builder.RegisterPseudoField<int>("Minutes");
                    builder.RegisterPseudoField<int>("Seconds");
                    builder.RegisterPseudoField<long>("Ticks");
                    // The Total values are registered as double to match what TimeSpan returns.
                    // Registering them as int would conflict with the values added.
                    builder.RegisterPseudoField<double>("TotalDays");
                    builder.RegisterPseudoField<double>("TotalHours");
                    builder.RegisterPseudoField<double>("TotalMilliseconds");
                    builder.RegisterPseudoField<double>("TotalMinutes");
                    builder.RegisterPseudoField<double>("TotalSeconds");
                    builder.EndRegisterFormattedFieldProvider();
                }
            }
        }

        /// <summary>
        /// Custom field transformer used to handle <c>enum</c> values.
        /// </summary>
        [Export(typeof(IFormattedFieldProvider))]
        public class EnumFieldsTransformer
            : IFormattedFieldProvider
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="EnumFieldsTransformer" /> class.
            /// </summary>
            public EnumFieldsTransformer()
            {
            }

            /// <summary>
            /// Checks whether this provider can format the specified field type or element type.
            /// </summary>
            /// <param name="fieldType">The type of the field to format.</param>
            /// <returns><c>true</c> if the provider can format the value of the specified type; otherwise false.</returns>
            public bool CanFormatField(RuntimeType fieldType)
            {
                // Any enum type qualifies, whatever its underlying integer type.
                return fieldType.IsEnum;
            }

            /// <summary>
            /// Gets a formatted value for the specified builder.
            /// </summary>
            /// <param name="builder">The value used to retrieve data and to construct the formatted value.</param>
            /// <returns>An object representing the formatted value, or <c>null</c> if the provider has no special formatting for the retrieved type.</returns>
            public FormattedFieldValue? GetFormattedValue(FormattedFieldBuilder builder)
            {
                if (builder.DeclaringType.IsEnum)
                {
                    RetrievedFieldDataCollection fields = builder.GetRawFields();

                    // An enum instance has exactly one value field. Any other count means the
                    // layout is unexpected, so no formatting is applied.
                    if (fields.Count == 1)
                    {
                        // Names are looked up in the profiled process, which can be null when no
                        // values are known. In that case null is returned and default formatting
                        // applies.
                        EnumValueCollection? enumValues = builder.Process.GetEnumValues(builder.DeclaringType.ManagedType);
                        if (enumValues != null)
                        {
                            // The element type of the single field is the enum's underlying type.
                            // It decides how the raw value is read when matching names.
                            CorElementType magnitudeType = fields[0].Field.ElementType;
                            string? text = PresentersCommon.GetEnumText(magnitudeType, enumValues, fields[0].Value, builder.NameProvider, builder.Options.ShowHex);
                            // When no named value or flag combination matches, the plain number is
                            // shown instead, for example 5 for an enum that only defines 1 and 2.
                            if (string.IsNullOrEmpty(text))
                            {
                                text = builder.NameProvider.ValueToString(magnitudeType, fields[0].Value, builder.Options.ShowHex, builder.FormatProvider);
                            }

                            return new FormattedFieldValue(text);
                        }
                    }
                }

                return null;
            }

            /// <summary>
            /// Gets transformed values for the specified builder.
            /// </summary>
            /// <param name="builder">The value used to retrieve data and to construct the transformed fields.</param>
            /// <returns>A collection of retrieved fields created using initialized <see cref="FormattedFieldBuilder" />,
            /// or <c>null</c> if the provider has no special transformation for the retrieved type.</returns>
            public RetrievedFieldDataCollection? GetTransformedFields(FormattedFieldBuilder builder)
            {
                if (builder.DeclaringType.IsEnum)
                {

                    RetrievedFieldDataCollection fields = builder.GetRawFields();
                    if (fields.Count == 1)
                    {
                        EnumValueCollection? enumValues = builder.Process.GetEnumValues(builder.DeclaringType.ManagedType);
                        if (enumValues != null)
                        {
                            CorElementType magnitudeType = fields[0].Field.ElementType;
                            if (string.IsNullOrEmpty(PresentersCommon.GetEnumText(magnitudeType, enumValues, fields[0].Value, builder.NameProvider, builder.Options.ShowHex)))
                            {
                                _ = builder.NameProvider.ValueToString(magnitudeType, fields[0].Value, builder.Options.ShowHex, builder.FormatProvider);
                            }

                            return builder.GetTransformedFields(false);
                        }
                    }
                }

                return null;
            }

            /// <summary>
            /// Registers the field transforms.
            /// </summary>
            /// <param name="builder">The builder.</param>
            public void RegisterFieldTransforms(TransformedFieldsBuilder builder)
            {
                // Every enum type in the process is registered for formatting. No pseudo fields
                // are registered, so only the formatted text changes.
                RuntimeType[] types = builder.Process.GetRuntimeTypes();
                foreach (RuntimeType rt in types)
                {
                    if (rt.IsEnum)
                        builder.RegisterFormattedFieldProvider(rt);
                }
            }
        }
    }
}
