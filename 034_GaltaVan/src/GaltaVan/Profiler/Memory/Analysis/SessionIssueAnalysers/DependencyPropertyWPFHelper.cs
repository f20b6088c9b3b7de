/*
 * Finds WPF dependency property values and exposes them as extra fields on the DependencyObject
 * instances that hold them. Analyse first builds property-index lookups, one per
 * `RegisteredPropertyList` static value found on types inheriting DependencyProperty, recorded
 * with their runtime and, when tracked, app domain. It then reads each tagged instance's
 * `_effectiveValues` entries. It resolves each entry's `_propertyIndex` through the one lookup
 * matching that instance's runtime and app domain, and records a custom field per resolved entry
 * in one ReferencesFilter. That filter is given to the comparison at the end. Initialize must run
 * first. `runKindLookups` and the `propertyFieldValues` scratch buffer are shared across the
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Runtime;

namespace GaltaVan.Profiler.Memory.Analysis.SessionIssueAnalysers
{
    internal class DependencyPropertyWPFHelper : IssueAnalyser
    {
        /// <summary>
        /// True only when DependencyObject, its `_effectiveValues` field, DependencyProperty and
        /// all three property fields were found. Without it nothing is tagged and Analyse returns
        /// early.
        /// </summary>
        private bool found;

        private MatchedType dependencyObjectType;
        private MatchedField dependencyObjectEffectiveValues;

        private MatchedType dependencyPropertyType;

        private const int OwnerTypeIndex = 0;
        private const int PropertyTypeIndex = 1;
        private const int NameIndex = 2;

        private MatchedField[] propertyFields;
        private InstanceDataRetriever instanceDataRetriever;
        /// <summary>
        /// Appended to by BuildKindLookup, one entry per registered-property list found, and
        /// searched by GetCachedRunKindMapping.
        /// </summary>
        private List<RunKindLookup> runKindLookups = new List<RunKindLookup>();
        /// <summary>
        /// Scratch buffer written by GetReferencedInstances in GetRegisteredPropertyKind and read
        /// immediately after.
        /// </summary>
        private TypeInstanceId[] propertyFieldValues = new TypeInstanceId[3];

        private static readonly object TagKey = new object();

        /// <summary>
        /// Initializes a new instance of <see cref="DependencyPropertyWPFHelper"/>.
        /// </summary>
        public DependencyPropertyWPFHelper() : base("WPF dependency properties", 10)
        {
        }

        protected override void Initialize()
        {
            this.dependencyObjectType = this.MatchType("System.Windows.DependencyObject,WindowsBase");
            this.dependencyObjectEffectiveValues = this.GetField(this.dependencyObjectType, "_effectiveValues");

            this.dependencyPropertyType = this.MatchType("System.Windows.DependencyProperty,WindowsBase");

            this.propertyFields = new MatchedField[3];
            this.propertyFields[OwnerTypeIndex] = this.GetField(this.dependencyPropertyType, "_ownerType");
            this.propertyFields[PropertyTypeIndex] = this.GetField(this.dependencyPropertyType, "_propertyType");
            this.propertyFields[NameIndex] = this.GetField(this.dependencyPropertyType, "_name");

            this.found = this.dependencyObjectType != null &&
                this.dependencyObjectEffectiveValues != null &&
                this.dependencyPropertyType != null &&
                this.propertyFields[OwnerTypeIndex] != null &&
                this.propertyFields[PropertyTypeIndex] != null &&
                this.propertyFields[NameIndex] != null;


            if (this.found)
            {
                this.RegisterInstancesTypes(TagKey, this.dependencyObjectType, true);
            }

            this.instanceDataRetriever = new InstanceDataRetriever(this.Comparison);
        }

        public override void Analyse()
        {
            if (!this.found)
                return;

            // Must come before the instance loop, because each instance resolves its property
            // indices through these lookups.
            this.BuildKindLookup();

            var results = this.SessionResults;
            var filter = new ReferencesFilter();

            foreach (var instanceId in results.EnumInstancesWithTag(TagKey))
            {
                this.AddInstanceDependencyProperties(instanceId, filter);
            }


            this.Comparison.AddInstanceReferences(filter);
        }

        private void AddInstanceDependencyProperties(TypeInstanceId instanceId, ReferencesFilter filter)
        {
            ProfiledSession session = this.Session;
            ProfiledProcess process = this.Process;
            BasicExecutionState state = this.ExecutionState;

            TypeInstanceAccessor holderInstance = new TypeInstanceAccessor(state, instanceId);
            RuntimeType holderRuntimeType = process.GetRuntimeType(holderInstance.TypeId);

            TypeInstanceId effectiveValuesInstanceId = this.GetReferencedInstance(instanceId, this.dependencyObjectEffectiveValues);

            if (effectiveValuesInstanceId != TypeInstanceId.Empty)
            {
                TypeInstanceAccessor effectiveValuesInstance = new TypeInstanceAccessor(state, effectiveValuesInstanceId);
                RuntimeType effectiveValuesType = process.GetRuntimeType(effectiveValuesInstance.TypeId);

                // The instance's app domain id is passed only with app domain tracking on,
                // otherwise 0. This matches how lookups were keyed when built.
                WeakTable<PropertyKind> runKindMapping = this.GetCachedRunKindMapping(
                    effectiveValuesType.Runtime,
                    (session.AppDomainTrackerEnabled ? effectiveValuesInstance.AppDomainId : 0));

                // A null mapping (none found, or more than one candidate) means this instance gets
                // no dependency property fields.
                if (runKindMapping != null)
                {
                    foreach (EffectiveValueEntryFields entry in this.GetFields(effectiveValuesInstanceId))
                    {
                        // Indexes by the entry's `_propertyIndex`. A null kind means no registered
                        // property was stored at that index.
                        PropertyKind kind = runKindMapping[entry.PropertyIndex];
                        if (kind != null)
                        {
                            // For a holder of the owner type or a subtype, the field goes on the
                            // owner type with its plain name.
                            if (kind.Type.IsAssignableFrom(holderRuntimeType))
                            {
                                // Only show the property value for instances of the property owner type or subtypes.
                                StructuredField field = process.GetOrAddCustomField(kind.Type, kind.Value, kind.Name, FieldAttributes.Public);
                                filter.AddField(instanceId, entry.Value, field);
                                filter.AddAggregatedArrayField(effectiveValuesInstanceId, entry.Value);
                            }
                            else
                            {
                                // Otherwise, as with an attached property, the field goes on the
                                // holder's type under a qualified name, so owner Foo and property
                                // Bar give "Foo.Bar".
                                string fieldName = kind.Type.ToString(SyntaxLanguage.CSharp, TypeNameOptions.IncludeNestedName | TypeNameOptions.IncludeGenericArguments | TypeNameOptions.UseBuiltInInternalTypeNames) + "." + kind.Name;
                                StructuredField field = process.GetOrAddCustomField(holderRuntimeType, kind.Value, fieldName, FieldAttributes.Public);
                                filter.AddField(instanceId, entry.Value, field);
                                filter.AddAggregatedArrayField(effectiveValuesInstanceId, entry.Value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts the app domain id to its app domain type id, as BuildKindLookup did. It then
        /// scans all lookups and returns a mapping only when exactly one matches the runtime by
        /// reference and, with tracking on, the app domain. Zero matches return null, and a second
        /// match returns null straight away.
        /// </summary>
        private WeakTable<PropertyKind> GetCachedRunKindMapping(ManagedRuntime run, uint appDomainId)
        {
            uint actualAppDomainId = 0;
            if (this.Session.AppDomainTrackerEnabled)
                actualAppDomainId = this.Process.GetAppDomainTypeId(appDomainId).TypeId;

            WeakTable<PropertyKind> runKindMapping = null;
            for (int i = 0; i < this.runKindLookups.Count; i++)
            {
                RunKindLookup lookup = this.runKindLookups[i];
                if (object.ReferenceEquals(lookup.Run, run) && (!this.Session.AppDomainTrackerEnabled || lookup.AppDomainId == actualAppDomainId))
                {
                    if (runKindMapping == null)
                    {
                        runKindMapping = lookup.Mapping;
                    }
                    else
                    {
                        // Ambiguous, don't use mapping.
                        return null;
                    }
                }
            }
            return runKindMapping;
        }

        /// <summary>
        /// For every type inheriting DependencyProperty it reads the non-public static
        /// `RegisteredPropertyList`. It follows each instance value to its `List` array and stores
        /// a PropertyKind at each element's array index. A lookup is added per list even when it
        /// stays empty, so more than one list per runtime and app domain makes later resolution
        /// ambiguous.
        /// </summary>
        private void BuildKindLookup()
        {
            ProfilerComparison comparison = this.Comparison;
            ProfiledSession session = this.Session;
            ProfiledProcess process = this.Process;
            bool appDomainTrackerEnabled = session.AppDomainTrackerEnabled;

            foreach (RuntimeType dependencyPropertyType in this.GetTypesInheriting("System.Windows.DependencyProperty,WindowsBase"))
            {
                TypeField registeredPropertyListField = dependencyPropertyType.GetField("RegisteredPropertyList", BindingFlags.Static | BindingFlags.NonPublic);

                if (registeredPropertyListField != null)
                {
                    foreach (StaticFieldValue staticFieldValue in comparison.GetStaticFieldValues(registeredPropertyListField))
                    {
                        // Static values that are not instance references are skipped.
                        if (staticFieldValue.Value is TypeInstanceId)
                        {
                            TypeInstanceId hashListInstanceId = (TypeInstanceId)staticFieldValue.Value;

                            TypeInstanceId listInstanceId = this.GetReferencedInstance(hashListInstanceId, "List");
                            if (listInstanceId != TypeInstanceId.Empty)
                            {
                                TypeInstanceAccessor listInstance = comparison.GetTypeInstanceAccessor(listInstanceId);

                                WeakTable<PropertyKind> lookup = new WeakTable<PropertyKind>(false);

                                foreach (MemberInstanceSize memberInstance in listInstance.EnumMembers(null))
                                {
                                    // Only array elements carry a non-negative FieldIndex, and
                                    // that index becomes the property index used by
                                    // `_propertyIndex` lookups.
                                    if (memberInstance.FieldIndex >= 0)
                                    {
                                        PropertyKind kind = this.GetRegisteredPropertyKind(memberInstance.InstanceId, memberInstance.FieldIndex);
                                        if (kind != null)
                                        {
                                            if (kind.PropertyIndex >= 0)
                                            {
                                                lookup[kind.PropertyIndex] = kind;
                                            }
                                        }
                                    }
                                }

                                // Stored as the app domain type id so GetCachedRunKindMapping can
                                // compare it after making the same conversion.
                                uint appDomainId = 0;
                                if (appDomainTrackerEnabled)
                                {
                                    appDomainId = process.GetAppDomainTypeId(listInstance.AppDomainId).TypeId;
                                }

                                this.runKindLookups.Add(new RunKindLookup(dependencyPropertyType.Runtime, appDomainId, lookup));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a PropertyKind from a registered DependencyProperty instance. Owner type,
        /// property type and name must all be present and resolvable, and the name must read as a
        /// single string. Otherwise it returns null. The name is passed through
        /// InternedStringManager.Intern.
        /// </summary>
        private PropertyKind GetRegisteredPropertyKind(TypeInstanceId instanceId, int propertyIndex)
        {
            if (this.GetReferencedInstances(instanceId, this.propertyFields, this.propertyFieldValues))
            {
                TypeInstanceId ownerTypeInstance = this.propertyFieldValues[OwnerTypeIndex];
                TypeInstanceId propertyTypeInstance = this.propertyFieldValues[PropertyTypeIndex];
                TypeInstanceId nameInstance = this.propertyFieldValues[NameIndex];
                if (ownerTypeInstance != TypeInstanceId.Empty && propertyTypeInstance != TypeInstanceId.Empty && nameInstance != TypeInstanceId.Empty)
                {
                    RuntimeType ownerType = this.Process.GetRuntimeTypeFromInstanceId(ownerTypeInstance);
                    RuntimeType propertyType = this.Process.GetRuntimeTypeFromInstanceId(propertyTypeInstance);
                    string name = null;
                    if (ownerType != null && propertyType != null)
                    {
                        // Reads the name string instance. Exactly one retrieved field holding a
                        // string is accepted.
                        RetrievedFieldDataCollection nameData = this.instanceDataRetriever.RetrieveFields(nameInstance, int.MaxValue).InstanceFields;
                        if (nameData.Count == 1)
                        {
                            name = nameData[0].Value as string;
                        }
                        if (name != null)
                        {
                            return new PropertyKind(InternedStringManager.Intern(name), ownerType, propertyType, propertyIndex);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads every element of the effective-values array. An element is turned into an entry
        /// only when `_propertyIndex` is a short, `_source` has exactly one short subfield and
        /// `_value` is an object instance. Elements missing any of these are dropped.
        /// </summary>
        private ICollection<EffectiveValueEntryFields> GetFields(TypeInstanceId id)
        {
            RetrievedFieldDataCollection entries = this.instanceDataRetriever.RetrieveFields(id, int.MaxValue).InstanceFields;

            List<EffectiveValueEntryFields> fields = new List<EffectiveValueEntryFields>();

            foreach (RetrievedFieldData entry in entries)
            {
                RetrievedFieldDataCollection subFields = entry.SubFields;

                if (subFields != null)
                {
                    short? propertyIndex = null;
                    short? source = null;
                    TypeInstanceId? valueId = null;

                    foreach (RetrievedFieldData subField in subFields)
                    {
                        string subFieldName = subField.Field.Name;
                        if (subFieldName == "_propertyIndex")
                        {
                            if (subField.Value is short)
                            {
                                propertyIndex = (short)subField.Value;
                            }
                        }
                        else if (subFieldName == "_source")
                        {
                            RetrievedFieldDataCollection sourceField = subField.SubFields;
                            // `_source` is itself a structure, so its value is taken from its
                            // single subfield.
                            if (sourceField != null && sourceField.Count == 1 && sourceField[0].Value is short)
                            {
                                source = (short)sourceField[0].Value;
                            }
                        }
                        else if (subFieldName == "_value")
                        {
                            if (subField.Value is TypeInstance)
                            {
                                valueId = ((TypeInstance)subField.Value).InstanceId;
                            }
                        }
                    }

                    if (propertyIndex != null && source != null && valueId != null)
                    {
                        fields.Add(new EffectiveValueEntryFields((short)propertyIndex, (short)source, (TypeInstanceId)valueId));
                    }
                }
            }
            return fields;
        }

        /// <summary>
        /// Property index, source and value instance read from one effective-values element.
        /// </summary>
        private struct EffectiveValueEntryFields // _propertyIndex, _source, _value
        {
            internal short PropertyIndex;
            internal short Source;
            internal TypeInstanceId Value;

            internal EffectiveValueEntryFields(short identifier, short source, TypeInstanceId value)
            {
                this.PropertyIndex = identifier;
                this.Source = source;
                this.Value = value;
            }
        }

        /// <summary>
        /// AppDomainId holds an app domain type id, or 0 when app domain tracking is off.
        /// </summary>
        private struct RunKindLookup
        {
            internal ManagedRuntime Run;
            internal uint AppDomainId;
            internal WeakTable<PropertyKind> Mapping;

            internal RunKindLookup(ManagedRuntime run, uint appDomainId, WeakTable<PropertyKind> mapping)
            {
                this.Run = run;
                this.AppDomainId = appDomainId;
                this.Mapping = mapping;
            }

        }

        /// <summary>
        /// Property registration data indexed by PropertyIndex in a lookup.
        /// </summary>
        private class PropertyKind
        {
            internal RuntimeType Type; // _ownerType
            internal RuntimeType Value; // _propertyType
            internal string Name;
            internal int PropertyIndex;

            internal PropertyKind(string name, RuntimeType type, RuntimeType value, int propertyIndex)
            {
                this.Name = name;
                this.Type = type;
                this.Value = value;
                this.PropertyIndex = propertyIndex;
            }
        }
    }
}
