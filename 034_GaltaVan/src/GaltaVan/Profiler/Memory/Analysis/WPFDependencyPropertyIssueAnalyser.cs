/*
 * Turns WPF dependency property values stored in each DependencyObject's _effectiveValues array
 * into references labelled with custom fields. Initialize resolves DependencyObject, its
 * _effectiveValues field, DependencyProperty and three of its fields, and registers
 * DependencyObject instances only when all are found. Analyse first builds, for each runtime and
 * app domain, a table from global property index to property info, read from the static
 * RegisteredPropertyList. It then reads the effective entries of each registered object and looks
 * each entry's property index up in the matching table. For each match it adds an object-to-value
 * reference and an exclusion for the array and that value, and all references are passed to the
 * comparison in one ConstructReferences call.
 */
namespace GaltaVan.Profiler.Memory.Analysis
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    using GaltaVan.Diagnostics;
    using GaltaVan.Metadata;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.Profiler;
    using GaltaVan.Profiler.Runtime;

    internal class WPFDependencyPropertyIssueAnalyser : IssueAnalyser
    {
        /// <summary>
        /// One entry read from _effectiveValues: the property index, the short read from the single
        /// inner field of _source, and the referenced value object. An entry is created only when
        /// all three are present.
        /// </summary>
        struct EffectiveEntry
        {
            internal short propertyIndex;
            internal short source;
            internal TypeInstanceId valueObject;

            internal EffectiveEntry(short propertyIndex, short source, TypeInstanceId valueObject)
            {
                this.propertyIndex = propertyIndex;
                this.source = source;
                this.valueObject = valueObject;
            }
        }

       

        /// <summary>
        /// Ties a property table to the runtime it was read from and to an app-domain index, which
        /// is 0 when app-domain tracking is off.
        /// </summary>
        struct RuntimeDependencies
        {
            internal ManagedRuntime runtime;
            internal uint appDomainId;
            internal WeakTable<DependencyPropertyInfo> dependencies;
            internal RuntimeDependencies(ManagedRuntime runtime, uint appDomainId, WeakTable<DependencyPropertyInfo> dependencies)
            {
                this.runtime = runtime;
                this.appDomainId = appDomainId;
                this.dependencies = dependencies;
            }
        }

        class DependencyPropertyInfo
        {
            internal RuntimeType ownerType;
            internal RuntimeType propertyType;
            internal string name;
            /// <summary>
            /// The element's position in RegisteredPropertyList, used as its key in the property
            /// table.
            /// </summary>
            internal int index;

            internal DependencyPropertyInfo(string name, RuntimeType ownerType, RuntimeType propertyType, int index)
            {
                this.name = name;
                this.ownerType = ownerType;
                this.propertyType = propertyType;
                this.index = index;
            }
        }

        /// <summary>
        /// Upper limit passed to GetFields when each element of _effectiveValues is expanded into
        /// its struct fields.
        /// </summary>
        private const int maxStructFields = 10000;

        private bool canAnalyse;

        private MatchedType dependencyObjectType;

        private MatchedField effectiveValuesField;

        private MatchedType dependencyPropertyType;

        /// <summary>
        /// Filled by RetrieveDependencyProperties and searched by RetrieveDependencies.
        /// </summary>
        List<RuntimeDependencies> dependencies = new List<RuntimeDependencies>();

        private TypeInstanceId[] depPropertyReferenceIds = new TypeInstanceId[3];

        private const int ownerTypeIndex = 0;

        private const int propertyTypeIndex = 1;

        private const int nameIndex = 2;

        private MatchedField[] depPropertyFields;

        InstanceDataRetriever instanceDataRetriever;

        public WPFDependencyPropertyIssueAnalyser()
            : base(
                "WPF dependency properties",
                10)
        {
        }
        
        static readonly object depPropKey = new object();

        /// <summary>
        /// Initializes the analyser. Allows analyser to cache data that can be reused in the analyse method.
        /// </summary>
        protected override void Initialize()
        {
            this.dependencyObjectType = this.RetrieveMatchedType("System.Windows.DependencyObject,WindowsBase");
            this.effectiveValuesField = this.GetField(dependencyObjectType, "_effectiveValues");

            this.dependencyPropertyType = this.RetrieveMatchedType("System.Windows.DependencyProperty,WindowsBase");

            this.depPropertyFields = new MatchedField[]
            {
                this.GetField(this.dependencyPropertyType, "_ownerType"),
                this.GetField(this.dependencyPropertyType, "_propertyType"),
                this.GetField(this.dependencyPropertyType, "_name")
            };

            // All six lookups must succeed. If any is missing, nothing is registered and Analyse
            // returns immediately.
            this.canAnalyse = dependencyObjectType != null && effectiveValuesField != null && this.dependencyPropertyType != null &&
                this.depPropertyFields[0] != null && this.depPropertyFields[1] != null && this.depPropertyFields[2] != null;

            if (canAnalyse)
            {
                this.RegisterInstancesTypes(
                    depPropKey,
                    dependencyObjectType, true);
            }
            
            instanceDataRetriever = new InstanceDataRetriever(this.Comparison);
        }

        

        /// <summary>
        /// Analyse issue
        /// </summary>
        public override void Analyse()
        {
            if (!canAnalyse)
            {
                return;
            }

            // The property tables must be built before the instance loop, because
            // RetrieveDependencies searches only the list that this call fills.
            this.RetrieveDependencyProperties();

            ComparisonAnalyser retData = this.Analyser;

            bool useAppDomain = this.Session.AppDomainTrackerEnabled;
            ProfiledProcess process = this.Process;

            ReferencesFilter refFilter = new ReferencesFilter();

            foreach (TypeInstanceId instId in retData.GetFilterResult(depPropKey))
            {
                TypeInstanceAccessor depObjectAccessor = this.GetTypeInstanceAccessor(instId);

                RuntimeType ownerType = process.GetRuntimeType(depObjectAccessor.TypeId);

                ownerType.Runtime.GetPrimitiveType(CorElementType.OBJECT);

                TypeInstanceId effectiveValuesId = this.GetReferencedInstance(instId, this.effectiveValuesField);
                if (effectiveValuesId != TypeInstanceId.Empty)
                {
                    TypeInstanceAccessor arrayAccessor = this.GetTypeInstanceAccessor(effectiveValuesId);
                    RuntimeType arrayType = process.GetRuntimeType(arrayAccessor.TypeId);

                    // With app-domain tracking on, the array's own app-domain id is passed;
                    // otherwise 0 is passed and the app domain is not compared.
                    WeakTable<DependencyPropertyInfo> dependencyTable = this.RetrieveDependencies(arrayType.Runtime, useAppDomain ? arrayAccessor.AppDomainId : 0u);

                    // A null table, meaning none or more than one matched, leaves this object's
                    // values without added references.
                    if (dependencyTable != null)
                    {
                        foreach (EffectiveEntry entry in this.RetrieveArrayReferences(effectiveValuesId))
                        {
                            // The entry's property index selects the property info in the table
                            // for this runtime and app domain.
                            DependencyPropertyInfo depPropInfo = dependencyTable[entry.propertyIndex];
                            if (depPropInfo != null)
                            {
                                // If the property's owner type is assignable from the object's
                                // type, the field goes on the owner type under the plain name.
                                // Otherwise it goes on the object's own type, prefixed with the
                                // owner's C# name, for example Owner.Name.
                                if (depPropInfo.ownerType.IsAssignableFrom(ownerType))
                                {
                                    StructuredField field = process.GetOrAddCustomField(depPropInfo.ownerType, depPropInfo.propertyType, depPropInfo.name, FieldAttributes.Public);

                                    refFilter.AddReference(instId, entry.valueObject, field);

                                    refFilter.AddExclude(effectiveValuesId, entry.valueObject);
                                }
                                else
                                {
                                    string propertyOwnerName = depPropInfo.ownerType.ToString(SyntaxLanguage.CSharp,
                                        TypeNameOptions.IncludeNestedName | TypeNameOptions.IncludeGenericArguments | TypeNameOptions.UseBuiltInInternalTypeNames) + "." + depPropInfo.name;
                                    StructuredField field = process.GetOrAddCustomField(ownerType, depPropInfo.propertyType, propertyOwnerName, FieldAttributes.Public);

                                    refFilter.AddReference(instId, entry.valueObject, field);

                                    refFilter.AddExclude(effectiveValuesId, entry.valueObject);
                                }
                            }
                        }
                    }
                }
            }

            this.Comparison.ConstructReferences(refFilter);
        }

        /// <summary>
        /// Returns the table whose runtime is the same object as runtime and, when tracking is on,
        /// whose app-domain index matches. It returns null when none matches and also when two or
        /// more do. Example: two tables for the same runtime with tracking off give null.
        /// </summary>
        WeakTable<DependencyPropertyInfo> RetrieveDependencies(ManagedRuntime runtime, uint appDomainId)
        {
            bool useAppDomains = this.Session.AppDomainTrackerEnabled;
            uint appDomainIndex = 0;
            if (useAppDomains)
            {
                // The app-domain id is converted to the index form stored in RuntimeDependencies
                // before comparing, matching how RetrieveDependencyProperties stored it.
                appDomainIndex = this.Process.RetrieveAppDomainIndex(appDomainId).Id;
            }

            WeakTable<DependencyPropertyInfo> result = null;
            foreach (RuntimeDependencies depInfo in this.dependencies)
            {
                if (object.ReferenceEquals(depInfo.runtime, runtime))
                {
                    if (!useAppDomains || depInfo.appDomainId == appDomainIndex)
                    {
                        if (result == null)
                        {
                            result = depInfo.dependencies;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }

            return result;
        }
 
        /// <summary>
        /// For each runtime type of DependencyProperty, reads every value of its non-public static
        /// RegisteredPropertyList field and follows the List reference. It builds one table per
        /// value, keyed by array position, and adds the table even when none of its entries
        /// resolved.
        /// </summary>
        void RetrieveDependencyProperties()
        {
            ProfilerComparison comparison = this.Comparison;
            ProfiledProcess process = this.Process;
            bool useAppDomain = this.Session.AppDomainTrackerEnabled;

            IEnumerable<RuntimeType> depPropRefTypes = this.RetrieveRuntimeTypes("System.Windows.DependencyProperty,WindowsBase");
            foreach (RuntimeType fieldClassType in depPropRefTypes)
            {
                TypeField listField = fieldClassType.GetField("RegisteredPropertyList", BindingFlags.NonPublic | BindingFlags.Static);

                if (listField != null)
                {
                    IEnumerable<StaticFieldValue> fieldValues = comparison.GetStaticFieldValues(listField);
                    foreach (StaticFieldValue fieldValue in fieldValues)
                    {
                        // Values that are not instance ids, and lists without a List reference,
                        // add no table.
                        if (fieldValue.Value is TypeInstanceId)
                        {
                            TypeInstanceId value = (TypeInstanceId)fieldValue.Value;
                            TypeInstanceId listId = this.GetReferencedInstance(value, "List");
                            if (listId != TypeInstanceId.Empty)
                            {
                                TypeInstanceAccessor listAccessor = comparison.GetTypeInstanceAccessor(listId);
                                WeakTable<DependencyPropertyInfo> dependencyProperties = new WeakTable<DependencyPropertyInfo>(false);
                                foreach (QualifiedField field in listAccessor.RetrieveReferences(null))
                                {
                                    // Only array element references are property entries; each
                                    // element's array index becomes its property index.
                                    if (field.ArrayIndex >= 0)
                                    {
                                        DependencyPropertyInfo dpr = this.RetrieveDependencyPropertyInfo(field.InstanceId, field.ArrayIndex);
                                        if(dpr != null && dpr.index >= 0)
                                        {
                                            dependencyProperties[dpr.index] = dpr;
                                        }
                                    }
                                }

                                uint appDomainId = 0;

                                if (useAppDomain)
                                {
                                    appDomainId = process.RetrieveAppDomainIndex(listAccessor.AppDomainId).Id;
                                }

                                this.dependencies.Add(new RuntimeDependencies(fieldClassType.Runtime, appDomainId, dependencyProperties));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a DependencyProperty instance into its owner type, property type and name,
        /// tagged with index. Returns null if any of the three references is empty, if either type
        /// does not resolve, or if the name is not a single string field.
        /// </summary>
        DependencyPropertyInfo RetrieveDependencyPropertyInfo(TypeInstanceId instanceId, int index)
        {
            ProfiledProcess process = this.Process;

            if (this.GetReferencedInstances(instanceId, this.depPropertyFields, this.depPropertyReferenceIds))
            {
                TypeInstanceId ownerTypeId = this.depPropertyReferenceIds[ownerTypeIndex];
                TypeInstanceId propertyTypeId = this.depPropertyReferenceIds[propertyTypeIndex];
                TypeInstanceId nameId = this.depPropertyReferenceIds[nameIndex];

                if (ownerTypeId != TypeInstanceId.Empty && propertyTypeId != TypeInstanceId.Empty && nameId != TypeInstanceId.Empty)
                {
                    RuntimeType ownerType = process.GetRuntimeTypeFromTypeInstance(ownerTypeId);
                    RuntimeType propertyType = process.GetRuntimeTypeFromTypeInstance(propertyTypeId);

                    if (ownerType != null && propertyType != null)
                    {
                        string name = null;

                        RetrievedFieldDataCollection fieldDataColl = this.instanceDataRetriever.RetrieveFields(nameId, int.MaxValue).Fields;
                        if (fieldDataColl.Count == 1)
                        {
                            name = fieldDataColl[0].Value as string;
                        }

                        if (name != null)
                        {
                            // Interning makes equal property names share one string instance.
                            return new DependencyPropertyInfo(
                                string.Intern(name),
                                ownerType,
                                propertyType,
                                index);
                        }
                    }
                }

            }
            return null;
        }

        /// <summary>
        /// Expands each field of the array into its struct fields (at most maxStructFields) and
        /// picks _propertyIndex, _source and _value by name. An element missing any of them is
        /// skipped. Example: _propertyIndex 12, a _source whose single inner field holds the short
        /// 3, and a non-empty _value id together yield EffectiveEntry(12, 3, id).
        /// </summary>
        ICollection<EffectiveEntry> RetrieveArrayReferences(TypeInstanceId instanceId)
        {
            RetrievedFieldDataCollection refs = this.instanceDataRetriever.RetrieveFields(instanceId, int.MaxValue).Fields;


            List<EffectiveEntry> result = new List<EffectiveEntry>();
            foreach (RetrievedFieldData fieldData in refs)
            {
                RetrievedFieldDataCollection structFieldsColl = fieldData.GetFields(this.instanceDataRetriever,
                    maxStructFields);
                
                // Fields that cannot be expanded into struct fields contribute no entry.
                if(structFieldsColl != null)
                {
                    short? propertyIndex = null;
                    short? source = null;
                    TypeInstanceId? valueObject = null;

                    foreach (RetrievedFieldData structFieldData in structFieldsColl)
                    {
                        string fieldName = structFieldData.Field.Name;
                        switch (fieldName)
                        {
                            case "_propertyIndex":
                                // A _propertyIndex that is not a short leaves propertyIndex null,
                                // so the element is skipped.
                                if (!(structFieldData.Value is short))
                                    break;
                                propertyIndex = (short)structFieldData.Value;
                                break;

                            case "_source":
                                // _source is read through its single inner field with a limit of
                                // 1. A count other than 1, or a value that is not a short, leaves
                                // source null.
                                RetrievedFieldDataCollection enumStructFieldsColl = structFieldData.GetFields(this.instanceDataRetriever, 1);
                                if (enumStructFieldsColl == null || enumStructFieldsColl.Count != 1)
                                    break;
                                RetrievedFieldData enumStructData = enumStructFieldsColl[0];
                                if (!(enumStructData.Value is short))
                                    break;
                                source = (short)enumStructData.Value;
                                break;

                            case "_value":
                                // An empty value id leaves valueObject null, so elements without a
                                // referenced value object are dropped.
                                if (structFieldData.InstanceId != TypeInstanceId.Empty)
                                {
                                    valueObject = structFieldData.InstanceId;
                                }
                                break;
                        }
                    }


                    if (propertyIndex.HasValue && source.HasValue && valueObject.HasValue)
                    {

                        result.Add(new EffectiveEntry(
                            propertyIndex.Value,
                            source.Value,
                            valueObject.Value));
                    }
                }
            }

            return result;
        }
    }
}
