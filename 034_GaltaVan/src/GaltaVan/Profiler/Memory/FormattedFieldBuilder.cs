using System;
using System.Collections.Generic;

using GaltaVan.Collections;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Handed to an <see cref="IFormattedFieldProvider"/> for one value: gives the value's raw fields
    /// and gathers the pseudo fields that the provider shows in their place.
    /// </summary>
    public class FormattedFieldBuilder
    {
        private readonly ProfiledProcess process;
        private readonly ReferencesFilter referencesFilter;
        private readonly InstanceDataRetriever instanceDataRetriever;
        private readonly NameProvider nameProvider;
        private readonly IFormatProvider formatProvider;
        private readonly List<RetrievedFieldData> pseudoFields = new List<RetrievedFieldData>();
        private RetrievedInstanceData instanceData;
        private ListStack<IReadOnlyDictionary<string, TypeField>> fieldsStack;
        private ReferenceNodeNameOptions options;

        public FormattedFieldBuilder(ProfiledProcess process, ReferencesFilter referencesFilter, InstanceDataRetriever instanceDataRetriever, NameProvider nameProvider, IFormatProvider formatProvider)
        {
            this.process = process;
            this.referencesFilter = referencesFilter;
            this.instanceDataRetriever = instanceDataRetriever;
            this.nameProvider = nameProvider;
            this.formatProvider = formatProvider;
        }

        /// <summary>
        /// Sets the value to format, with the pseudo fields registered for its type and base types
        /// (most derived first).
        /// </summary>
        public void Init(RetrievedInstanceData instanceData, ListStack<IReadOnlyDictionary<string, TypeField>> fieldsStack, ReferenceNodeNameOptions options)
        {
            this.instanceData = instanceData;
            this.fieldsStack = fieldsStack;
            this.options = options;
            this.pseudoFields.Clear();
        }

        public ProfiledProcess Process
        {
            get { return this.process; }
        }

        public InstanceDataRetriever InstanceDataRetriever
        {
            get { return this.instanceDataRetriever; }
        }

        public NameProvider NameProvider
        {
            get { return this.nameProvider; }
        }

        public IFormatProvider FormatProvider
        {
            get { return this.formatProvider; }
        }

        public ReferenceNodeNameOptions Options
        {
            get { return this.options; }
        }

        /// <summary>
        /// The type of the value being formatted.
        /// </summary>
        public RuntimeType DeclaringType
        {
            get { return this.instanceData.Type; }
        }

        public TypeInstanceId InstanceId
        {
            get { return this.instanceData.InstanceId; }
        }

        public bool MatchesMsCorLibType(string fullName)
        {
            return this.DeclaringType != null && this.DeclaringType.MatchesMsCorLibType(fullName);
        }

        public RuntimeType ResolveTypeSafe(string typeName)
        {
            return TransformedFieldsBuilder.ResolveType(this.process, typeName, this.DeclaringType?.Runtime);
        }

        /// <summary>
        /// The fields of the value as stored in the snapshot.
        /// </summary>
        public RetrievedFieldDataCollection GetRawFields()
        {
            return this.instanceData.GetFields(this.instanceDataRetriever, int.MaxValue);
        }

        /// <summary>
        /// Adds the value of a registered pseudo field; a field that was not registered is left out.
        /// An enum value is stored as a value type field holding the enum's underlying value.
        /// </summary>
        public void AddPseudoField(string name, object value)
        {
            TypeField field = this.GetRegisteredField(name);
            if (field == null)
                return;

            RetrievedFieldDataCollection subFields = null;
            TypeField[] enumFields = value is Enum && field.FieldType != null ? field.FieldType.GetInstanceFields() : null;
            if (enumFields != null && enumFields.Length == 1)
            {
                object underlying = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), this.formatProvider);
                subFields = new RetrievedFieldDataCollection(new[] { new RetrievedFieldData(enumFields[0], underlying, null) }, RetrievedFieldsState.Normal);
                value = null;
            }
            this.pseudoFields.Add(new RetrievedFieldData(field, value, subFields));
        }

        /// <summary>
        /// Adds a registered value type pseudo field (of type <paramref name="typeName"/>) whose only
        /// field is <paramref name="subField"/>.
        /// </summary>
        public void AddPseudoField(string typeName, string name, RetrievedFieldData subField)
        {
            TypeField field = this.GetRegisteredField(name);
            if (field == null)
                return;

            RuntimeType fieldType = field.FieldType ?? this.ResolveTypeSafe(typeName);
            var subFields = new RetrievedFieldDataCollection(new[] { subField }, RetrievedFieldsState.Normal);
            this.pseudoFields.Add(new RetrievedFieldData(field, fieldType, TypeInstanceId.Empty, null, subFields));
        }

        /// <summary>
        /// The pseudo fields added, followed by the raw fields when <paramref name="includeRawFields"/>
        /// is set.
        /// </summary>
        public RetrievedFieldDataCollection GetTransformedFields(bool includeRawFields)
        {
            var fields = new List<RetrievedFieldData>(this.pseudoFields);
            RetrievedFieldsState state = RetrievedFieldsState.Normal;
            if (includeRawFields)
            {
                RetrievedFieldDataCollection rawFields = this.GetRawFields();
                fields.AddRange(rawFields);
                state = rawFields.State;
            }
            return new RetrievedFieldDataCollection(fields.ToArray(), state);
        }

        private TypeField GetRegisteredField(string name)
        {
            if (this.fieldsStack != null)
            {
                foreach (IReadOnlyDictionary<string, TypeField> fields in this.fieldsStack)
                {
                    TypeField field;
                    if (fields.TryGetValue(name, out field))
                        return field;
                }
            }
            return null;
        }
    }
}
