/*
 * Turns the raw fields of instances in a profiled process into display text and field lists. Two
 * providers exported through MEF plug in: one rebuilds a Guid from its eleven raw fields, and the
 * other exposes a delegate's target method as a pseudo field. FieldTextProvider looks up the
 * provider registered for an instance's runtime type through the references filter, prepares a
 * reusable FormattedFieldBuilder and asks that provider first. When the provider yields nothing,
 * it falls back to struct, null, primitive, type-name or method text, then optionally prefixes the
 * instance id. Struct values are expanded recursively up to a depth limit, with their fields
 * ordered by FieldsComparer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Memory;

using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Presenters
{
    /// <summary>
    /// Implementation of <see cref="IFormattedFieldProvider"/> for <see cref="Guid"/>.
    /// </summary>
    [Export(typeof(IFormattedFieldProvider))]
    public class GuidFieldsTransformer : IFormattedFieldProvider
    {
        /// <summary>
        /// Creates a new instance of <see cref="GuidFieldsTransformer"/>.
        /// </summary>
        public GuidFieldsTransformer()
        {
        }
        /// <inheritdoc/>
        public bool CanFormatField(RuntimeType fieldType)
        {
            // Recognises the Guid type by its name in the core library, so it matches in any
            // runtime of the profiled process.
            return fieldType.MatchesMsCorLibType("System.Guid");
        }
        /// <inheritdoc/>
        public FormattedFieldValue GetFormattedValue(FormattedFieldBuilder builder)
        {
            // Formats only when the builder's declaring type is a Guid; any other type falls
            // through to the null return, which lets FieldTextProvider use its built-in
            // formatting.
            if (this.CanFormatField(builder.DeclaringType))
            {
                // The raw fields are read as stored in the profiled instance, without any
                // transform applied first.
                RetrievedFieldDataCollection fields = builder.GetRawFields();
                    // Each Guid part starts as null, so a field that is absent, or whose boxed
                    // value has an unexpected type, stays unset.
                    int? a = null;
                    short? b = null;
                    short? c = null;
                    byte? d = null;
                    byte? e = null;
                    byte? f = null;
                    byte? g = null;
                    byte? h = null;
                    byte? i = null;
                    byte? j = null;
                    byte? k = null;
                    // Matches raw field names to the eleven parts of the Guid constructor; unknown
                    // names are ignored, and the `as` casts give null when the boxed value is not
                    // exactly that type.
                    foreach (RetrievedFieldData field in fields)
                    {
                        switch (field.Field.Name)
                        {
                            case "_a":
                                a = field.Value as int?;
                                break;
                            case "_b":
                                b = field.Value as short?;
                                break;
                            case "_c":
                                c = field.Value as short?;
                                break;
                            case "_d":
                                d = field.Value as byte?;
                                break;
                            case "_e":
                                e = field.Value as byte?;
                                break;
                            case "_f":
                                f = field.Value as byte?;
                                break;
                            case "_g":
                                g = field.Value as byte?;
                                break;
                            case "_h":
                                h = field.Value as byte?;
                                break;
                            case "_i":
                                i = field.Value as byte?;
                                break;
                            case "_j":
                                j = field.Value as byte?;
                                break;
                            case "_k":
                                k = field.Value as byte?;
                                break;
                        }
                    }

                    // Every part must have been found; if even one is missing, the method returns
                    // null instead of building a partial Guid.
                    if (a.HasValue && b.HasValue && c.HasValue && d.HasValue && e.HasValue && f.HasValue && g.HasValue && h.HasValue && i.HasValue && j.HasValue && k.HasValue)
                    {
                        // The parts are passed in the same order as the Guid constructor's
                        // parameters, so the rebuilt value equals the one in the profiled process.
                        Guid guid = new Guid(a.Value, b.Value, c.Value, d.Value, e.Value, f.Value, g.Value, h.Value, i.Value, j.Value, k.Value);
                        // Guid.ToString gives the hyphenated 36-character form; the surrounding
                        // braces make FieldTextProvider skip adding its own braces when it
                        // prefixes an instance id.
                        return new FormattedFieldValue("{" + guid.ToString() + "}");
                    }
            }

            return null;
        }
        /// <inheritdoc/>
        public RetrievedFieldDataCollection GetTransformedFields(FormattedFieldBuilder builder)
        {
            // Null tells FieldTextProvider.GetTransformedFields to fall back to the instance's raw
            // fields.
            return null;
        }
        /// <inheritdoc/>
        public void RegisterFieldTransforms(TransformedFieldsBuilder builder)
        {
            // Registers each runtime type that the builder resolves for the Guid name in the core
            // library, since the process can load it in more than one runtime.
            foreach (RuntimeType runtimeType in builder.GetRuntimeTypes("System.Guid,mscorlib"))
            {
                builder.RegisterFormattedFieldProvider(runtimeType);
            }
        }
    }

    /// <summary>
    /// Implementation of <see cref="IFormattedFieldProvider"/> for <see cref="Delegate"/>.
    /// </summary>
    [Export(typeof(IFormattedFieldProvider))]
    public class DelegateFieldsTransformer : IFormattedFieldProvider
    {
        /// <summary>
        /// Creates a new instance of <see cref="DelegateFieldsTransformer"/>.
        /// </summary>
        public DelegateFieldsTransformer()
        {
        }

        /// <inheritdoc/>
        public FormattedFieldValue GetFormattedValue(FormattedFieldBuilder builder)
        {
            // Delegates get no single-line value here; the caller then shows "null" for an empty
            // reference or the type name in braces.
            return null;
        }
        
        /// <inheritdoc/>
        public RetrievedFieldDataCollection GetTransformedFields(FormattedFieldBuilder builder)
        {
            // Asks the retriever for the method bound to this delegate instance; when it cannot be
            // resolved, the raw fields are shown instead.
            FunctionBase delegateMethod = builder.InstanceDataRetriever.GetDelegateMethod(builder.InstanceId);
            if (delegateMethod != null)
            {
                // The "Method" pseudo field must be added before GetTransformedFields is called,
                // so that it is included in the returned collection.
                builder.AddPseudoField("Method", delegateMethod);
                return builder.GetTransformedFields(true);
            }

            return null;
        }
        /// <inheritdoc/>
        public void RegisterFieldTransforms(TransformedFieldsBuilder builder)
        {
            // Visits every runtime type in the process whose managed type is a delegate.
            foreach (RuntimeType runtimeType in builder.Process.GetRuntimeTypes(t=>t.ManagedType.IsDelegate))
            {
                // Delegate types whose kind is not Class are registered without the pseudo field.
                if ((runtimeType.SpecialType & TypeSpecialType.KindMask) != TypeSpecialType.Class)
                {
                    builder.RegisterFormattedFieldProvider(runtimeType);
                    continue;
                }
                
                // The object primitive type supplies the core library's assembly name, so the
                // pseudo field is typed as System.Reflection.MethodInfo from that library; if
                // there is no runtime or no object type, the delegate type is not registered.
                RuntimeType objectType = runtimeType.Runtime?.GetPrimitiveType(CorElementType.Object);
                if(objectType!=null)
                {
                    TypeName miFieldType = new TypeName(objectType.TypeName.AssemblyName, null, "System.Reflection", "MethodInfo", CorElementType.End, ArrayUtilities< TypeName >.EmptyCollection, true);
                    // Begin, RegisterPseudoField and End must be called in this order to attach
                    // the "Method" field to this delegate type's registration.
                    builder.BeginRegisterFormattedFieldProvider(runtimeType);
                    builder.RegisterPseudoField(miFieldType, "Method");
                    builder.EndRegisterFormattedFieldProvider();
                }
            }
        }
    }

    /// <summary>
    /// Class that retrieves field texts.
    /// </summary>
    public class FieldTextProvider
    {
        private static readonly ILogger logger = LoggerManager.GetLogger("GaltaVan.Profiler.Presenters.FieldTextProvider");



        /// <summary>
        /// Constant indicating the max number of value type text columns.
        /// </summary>
        public const int MaxValueTypeTextFields = 10;

        private const int ReferenceNodeNameCharLimit = 500;

        /// <summary>
        /// Created on first use and reused afterwards; each use calls Init again, so a provider has
        /// to finish with the builder before the next Init.
        /// </summary>
        private FormattedFieldBuilder formattedFieldBuilder;

        private readonly InstanceDataRetriever instanceDataRetriever;

        private readonly ProfilerComparison comparison;

        private readonly ReferencesFilter baseReferencesFilter;

        private readonly NameProvider nameProvider;

        private readonly ProfiledProcess process;

        private readonly bool showHex;
        
        
        /// <summary>
        /// Creates a new instance of a field text provider.
        /// </summary>
        /// <param name="comparison">The current process comparison, or the current process snapshot.</param>
        /// <param name="process">The currently profiled process.</param>
        /// <param name="nameProvider">The local name provider.</param>
        public FieldTextProvider(ProfilerComparison comparison, ProfiledProcess process, NameProvider nameProvider)
        {
            // The references filter is captured once from the comparison, and the instance data
            // retriever reads from that same comparison.
            this.comparison = comparison;
            this.baseReferencesFilter = comparison.ReferencesFilter;
            
            this.nameProvider = nameProvider;
            
            this.process = process;
            this.instanceDataRetriever = new InstanceDataRetriever(comparison);
        }

        /// <summary>
        /// Gets the current process comparison, or the current process snapshot.
        /// </summary>
        public ProfilerComparison Comparison
        {
            get { return comparison; }
        }

        /// <summary>
        /// Gets the current references filter.
        /// </summary>
        public ReferencesFilter ReferencesFilter 
        {
            get { return baseReferencesFilter; }
        }

        /// <summary>
        /// Gets the name provider.
        /// </summary>
        public NameProvider NameProvider
        {
            get { return nameProvider; }
        }

        /// <summary>
        /// Gets the current process.
        /// </summary>
        public ProfiledProcess Process
        {
            get { return process; }
        }

        /// <summary>
        /// Gets whether hex values should be displayed in the text.
        /// </summary>
        public bool ShowHex
        {
            get { return showHex; }
        }

        /// <summary>
        /// Gets the formatted field value for the field with the specified instance data.
        /// </summary>
        /// <param name="instanceData">The instance data.</param>
        /// <param name="options">Options used when generating the name.</param>
        /// <returns>The formatted field value.</returns>
        public FormattedFieldValue GetFormattedValue( RetrievedInstanceData instanceData, ReferenceNodeNameOptions options )
        {
            // A fresh list for each top-level call records the structs expanded during that call,
            // which is what the nesting limit counts.
            List<RetrievedInstanceData> parentFields = new List<RetrievedInstanceData>();
            return FormattedValueImpl(instanceData, options, parentFields);
        }
        
        private FormattedFieldValue FormattedValueImpl(RetrievedInstanceData instanceData, ReferenceNodeNameOptions options, List<RetrievedInstanceData> parentFields)
        {
            FormattedFieldValue value = null;

            RuntimeType type = instanceData.Type;

            // The unavailable sentinel is handled before any provider runs, so providers never see
            // it.
            if (instanceData.Value == RetrievedInstanceData.UnavailableValue)
            {
                return new FormattedFieldValue("(unavailable)");
            }

            if (type != null)
            {
                // The provider is looked up by the instance's exact runtime type; base types are
                // consulted only for their registered fields in GetFieldsStack.
                FormattedFieldProviderData formattedFieldFactory = this.ReferencesFilter.GetFormattedFieldProvider(type);

                if (formattedFieldFactory != null)
                {
                    ListStack<IReadOnlyDictionary<string, TypeField>> fieldsStack = this.GetFieldsStack(type);

                    if (formattedFieldBuilder == null)
                    {
                        formattedFieldBuilder = new FormattedFieldBuilder(this.Process, this.ReferencesFilter, this.instanceDataRetriever, this.NameProvider, ProfilerCultureInfo.CurrentCulture);
                    }
                    formattedFieldBuilder.Init(instanceData, fieldsStack, options);
                    value = formattedFieldFactory.FieldProvider.GetFormattedValue(formattedFieldBuilder);
                }
            }

            TypeInstanceId instanceId = instanceData.InstanceId;
            // Fallback order: an inline struct is expanded, a class-typed slot with an empty id
            // shows "null", a primitive shows its value, another typed value shows its type name
            // in braces, and an untyped ManagedMethod shows its signature.
            if (value == null)
            {
                CorElementType elementType = type?.CorElementType ?? CorElementType.End;
                CorElementType storageType = instanceData.StorageType?.CorElementType ?? CorElementType.End;

                // Both the storage type and the value's own type must be ValueType; a struct held
                // in a differently typed slot is shown by type name instead.
                if (storageType == CorElementType.ValueType && elementType == CorElementType.ValueType)
                {
                    value = StructValueFieldFormattedValueImpl(instanceData, options, parentFields);
                }
                else if (ManagedType.IsElementTypeClass(storageType) && instanceId == TypeInstanceId.Empty)
                {
                    value = new FormattedFieldValue("null");
                }
                else if (ManagedType.IsElementTypePrimitive(elementType))
                {
                    // Init with int.MaxValue loads the value before it is converted to text,
                    // honouring the hex option passed in by the caller.
                    instanceData.Init(instanceDataRetriever, int.MaxValue);
                    value = new FormattedFieldValue(this.NameProvider.ValueToString( elementType, instanceData.Value, options.ShowHex, ProfilerCultureInfo.CurrentCulture ));
                }
                else if (type != null)
                {
                    var builtInTypeName = this.NameProvider.GetBuiltInTypeName(type);
                    value = new FormattedFieldValue("{" + builtInTypeName + "}");
                }
                else if (instanceData.Value is ManagedMethod method)
                {
                    // The short text holds declaring type, name and parameters; the long text also
                    // adds namespace and type arguments.
                    value = new FormattedFieldValue(method.ToString(this.NameProvider.Language, TypeNameOptions.Declaring | TypeNameOptions.Name | TypeNameOptions.Abbreviate, MethodNameOptions.WithParameters), method.ToString(this.NameProvider.Language, TypeNameOptions.Declaring | TypeNameOptions.Name | TypeNameOptions.Namespace | TypeNameOptions.Arguments | TypeNameOptions.Abbreviate , MethodNameOptions.WithParameters));
                }
                else
                {
                    // The value stays null here and becomes empty text below.
                    logger.Warn("Field information is not available");
                }
                
            }
            if (value == null)
            {
                // Guarantees a non-null result, which GetReferenceNodeName and the struct
                // expansion rely on.
                value = new FormattedFieldValue("");
            }

            // Example: the text 3 becomes "<id> {3}", text already in braces such as "{Point}" or
            // a quoted string becomes "<id> {Point}", and empty text becomes just the id.
            if (instanceId != TypeInstanceId.Empty && options.IncludeId)
            {
                string valueText;
                string longValueText;

                if (!string.IsNullOrEmpty(value.ValueText))
                {
                    if (!value.ValueText.StartsWith("{") && !value.ValueText.StartsWith("\""))
                    {
                        valueText = "{0} {{{1}}}";
                    }
                    else
                    {
                        valueText = "{0} {1}";
                    }
                }
                else
                {
                    valueText = "{0}";
                }

                // The long text reuses the pattern chosen from the short text, so both get the
                // same shape.
                longValueText = valueText;

                valueText = string.Format(ProfilerCultureInfo.CurrentCulture, valueText, instanceId, value?.ValueText);
                longValueText = string.Format(ProfilerCultureInfo.CurrentCulture, longValueText, instanceId, value?.LongValueText);
                
                value = new FormattedFieldValue(valueText, longValueText);
            }

            return value;
        }

        /// <summary>
        /// Walks from the type up through each base type and collects the fields registered for
        /// every type that has a provider; types without a provider are skipped.
        /// </summary>
        private ListStack<IReadOnlyDictionary<string, TypeField>> GetFieldsStack( RuntimeType type)
        {
            var result = new ListStack<IReadOnlyDictionary<string, TypeField>>();
            for (var t = type; t != null; t = t.BaseType)
            {
                IReadOnlyDictionary<string, TypeField> fields = this.ReferencesFilter.GetFormattedFieldProvider(t)?.RegisteredFields;

                if (fields != null)
                {
                    result.Add(fields);
                }
            }

            return result;
        }
        
        /// <summary>
        /// Retrieves the fields of the specified instance.
        /// </summary>
        /// <param name="instanceData">The retrieved instance data.</param>
        /// <param name="includeAdditionalReferences">Specifies whether additional reference should be returned.</param>
        /// <param name="maxFields">The maximum number of fields to retrieve.</param>
        /// <returns>A collection of the type and value of the fields.</returns>
        public RetrievedFieldDataCollection GetTransformedFields(RetrievedInstanceData instanceData, bool includeAdditionalReferences, int maxFields)
        {
            RuntimeType type = instanceData.Type;
            RetrievedFieldDataCollection result = null;

            if (type != null)
            {
                // When a provider exists, its transformed fields replace the raw fields; the
                // builder is initialised with default name options because no text is produced
                // here.
                FormattedFieldProviderData formattedFieldFactory = this.ReferencesFilter.GetFormattedFieldProvider(type);

                if (formattedFieldFactory != null)
                {
                    if (this.formattedFieldBuilder == null)
                    {
                        this.formattedFieldBuilder = new FormattedFieldBuilder(this.Process, this.ReferencesFilter, this.instanceDataRetriever, this.NameProvider, ProfilerCultureInfo.CurrentCulture);
                    }

                    ListStack<IReadOnlyDictionary<string, TypeField>> fieldsStack = this.GetFieldsStack(type);
                    this.formattedFieldBuilder.Init(instanceData, fieldsStack, default(ReferenceNodeNameOptions));
                    result = formattedFieldFactory.FieldProvider.GetTransformedFields(this.formattedFieldBuilder);
                }
            }

            // The raw fields, limited to maxFields, are used when there is no provider or the
            // provider returns null.
            if (result == null)
            {
                result = instanceData.GetFields(this.instanceDataRetriever, maxFields);
            }

            List<RetrievedFieldData> additionalFields = null;
            // Extra references are only added for an actual instance and only when the caller asks
            // for them.
            if (instanceData.InstanceId != TypeInstanceId.Empty && includeAdditionalReferences)
            {
                var additionalRefs = this.ReferencesFilter.GetAdditionalReferences(instanceData.InstanceId);

                for (int i = 0; i<additionalRefs.Count;i++)
                {
                    var addRef = additionalRefs[i];
                    StructuredField structuredField = Process.GetInternalField(addRef.InternalId);
                    // References whose internal field cannot be resolved are skipped.
                    if (structuredField?.Field!=null)
                    {
                        if (additionalFields == null)
                        {
                            // The copy is made lazily, so the result is left untouched when no
                            // extra reference qualifies.
                            additionalFields = new List<RetrievedFieldData>(result);
                        }

                        // Each added field carries the referencing instance's id and runtime type,
                        // so it leads back to the object holding the reference.
                        var referencingInstanceId = additionalRefs[i].ReferencingInstanceId;
                        TypeInstanceAccessor accessor = Comparison.GetTypeInstanceAccessor(referencingInstanceId);
                        RuntimeType runType = Process.GetRuntimeType(accessor.TypeId);

                        additionalFields.Add(new RetrievedFieldData(structuredField.Field, runType, referencingInstanceId, null, null));
                    }
                }
            }

            if(additionalFields != null)
            {
                // The rebuilt collection keeps the state of the original result.
                result = new RetrievedFieldDataCollection(additionalFields.ToArray(), result.State);
            }

            return result;
        }

        /// <summary>
        /// Gets the reference node name of the specified instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="options">Options used when generating the name.</param>
        /// <returns>The reference node name.</returns>
        public FormattedFieldValue GetReferenceNodeName(TypeInstance instance, ReferenceNodeNameOptions options)
        {
            // A missing instance gives "(null)", distinct from the "null" shown for an empty
            // reference field.
            if (instance == null)
                return new FormattedFieldValue("(null)");

            RetrievedInstanceData retrievedInstanceData = new RetrievedInstanceData(instance.RuntimeType, instance.InstanceId);
            return this.GetFormattedValue(retrievedInstanceData, options);
        }
        
        private FormattedFieldValue StructValueFieldFormattedValueImpl(RetrievedInstanceData instanceData, ReferenceNodeNameOptions options, List<RetrievedInstanceData> parentFields)
        {
            // Each struct expanded during one top-level call is added here and none is removed, so
            // the limit of MaxValueTypeTextFields (10) counts all of them, and reaching it logs
            // the chain and returns "{}".
            parentFields.Add(instanceData);
            if (parentFields.Count >= MaxValueTypeTextFields)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.AppendLine("Too deeply nested struct:");
                foreach (RetrievedInstanceData instance in parentFields)
                {
                    sb.AppendLine(instance.ToDebugString(true));
                }
                logger.Warn(sb.ToString());

                return new FormattedFieldValue("{}");
            }
            // At most MaxValueTypeTextFields fields are read from each struct.
            return StructValueFieldFormattedValueImpl(instanceData.GetFields(this.instanceDataRetriever, MaxValueTypeTextFields), options, parentFields);
        }
        
        /// <summary>
        /// Builds text of the form "{name=value name=value}"; for example, a struct with X=1 and
        /// Y=2 gives "{X=1 Y=2}", and a null field list gives "{}".
        /// </summary>
        private FormattedFieldValue StructValueFieldFormattedValueImpl(IReadOnlyList<RetrievedFieldData> fields, ReferenceNodeNameOptions options, List<RetrievedInstanceData> parentFields)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append( "{" );
            bool isFirst = true;
            if (fields != null)
            {
                // Sorting puts pseudo fields first and then orders by name, so the text comes out
                // the same for every call.
                fields = GetSortedFields(fields, true);

                foreach (RetrievedFieldData field in fields)
                {
                    // Each field is formatted through FormattedValueImpl, so nested structs appear
                    // as braced text inside their parent's text and the same options apply to
                    // them.
                    FormattedFieldValue valueText = FormattedValueImpl(field, options, parentFields);
                    if (valueText != null)
                    {
                        if (!isFirst)
                        {
                            sb.Append(" ");
                        }

                        sb.Append(field.Field.Name);
                        sb.Append("=");
                        sb.Append(valueText.ValueText);
                        isFirst = false;
                    }
                }
            }
            sb.Append( "}" );
            return new FormattedFieldValue( sb.ToString() );
        }

        /// <summary>
        /// Copies the fields into an array and sorts them only when the flag is set; a null list
        /// gives an empty array.
        /// </summary>
        private RetrievedFieldData[] GetSortedFields(IReadOnlyList<RetrievedFieldData> fields, bool removeNullNames)
        {
            if (fields == null)
                return ArrayUtilities<RetrievedFieldData>.Empty;

            RetrievedFieldData[] fieldsArray = fields.ToArray();
            if (removeNullNames)
            {
                Array.Sort(fieldsArray, new FieldsComparer(NameProvider));
            }

            return fieldsArray;
        }
    }

    /// <summary>
    /// Class defining a comparer used to sort fields.
    /// </summary>
    public class FieldsComparer : IComparer<RetrievedFieldData>
    {
        /// <summary>
        /// Used to look up display names, so the fields are ordered by the same names that are
        /// shown.
        /// </summary>
        private readonly NameProvider nameProvider;

        internal FieldsComparer(NameProvider nameProvider)
        {
            this.nameProvider = nameProvider;
        }

        /// <inheritdoc/>
        public int Compare(RetrievedFieldData x, RetrievedFieldData y)
        {
            RetrievedFieldData fieldX = x;
            RetrievedFieldData fieldY = y;
            // Identical references compare equal before any field is inspected.
            if (ReferenceEquals(fieldX, fieldY))
                return 0;

            // A null first argument sorts after any non-null field.
            if (fieldX == null)
                return 1;
            
            // When exactly one of the two is a pseudo field, that one sorts first.
            if (fieldX.Field.IsPseudoField != fieldY.Field.IsPseudoField)
            {
                // Pseudo fields are first.
                if (fieldX.Field.IsPseudoField)
                    return -1;
                else
                    return 1;
            }
            else
            {
                // String.CompareTo compares using the current culture.
                return this.nameProvider.GetName(fieldX.Field).CompareTo(this.nameProvider.GetName(fieldY.Field));
            }
        }
    }
}
