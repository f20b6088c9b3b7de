/*
 * Turns Silverlight dependency property values into references from the objects that hold them,
 * each labelled with a custom field. Initialize looks up the DependencyObject, DependencyProperty
 * and custom property types and fields by name, and registers DependencyObject instances for
 * filtering only when the required ones exist. Analyse visits each registered instance and reads
 * the entries array of its _valueTable. It pairs each entry's key, resolved to name, owner type
 * and property type, with the entry's value by array index. For each complete pair it adds an
 * owner-to-value reference and an exclusion for the entries array and that value. All pairs go to
 * the comparison in a single ConstructReferences call.
 */
namespace GaltaVan.Profiler.Memory.Analysis
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;

    using GaltaVan.Diagnostics;
    using GaltaVan.Metadata;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.Profiler;
    using GaltaVan.Profiler.Runtime;


    internal class SilverlightDependencyPropertyIssueAnalyser : IssueAnalyser
    {
        struct RuntimeDependencies
        {
            internal ManagedRuntime runtime;
            internal uint appDomainId;
            internal WeakTable<DepentencyPropertyInfo> dependencies;

            internal RuntimeDependencies(ManagedRuntime runtime, uint appDomainId, WeakTable<DepentencyPropertyInfo> dependencies)
            {
                this.runtime = runtime;
                this.appDomainId = appDomainId;
                this.dependencies = dependencies;
            }
        }

        /// <summary>
        /// isAttached is true when the property instance matches the custom attached type; it
        /// decides which type receives the custom field and how that field is named.
        /// </summary>
        class DepentencyPropertyInfo
        {
            internal RuntimeType ownerType;
            internal RuntimeType propertyType;
            internal string name;
            internal bool isAttached;


            internal DepentencyPropertyInfo(string name, RuntimeType ownerType, RuntimeType propertyType, bool isAttached)
            {
                this.name = name;
                this.ownerType = ownerType;
                this.propertyType = propertyType;
                this.isAttached = isAttached;
            }
        }

        /// <summary>
        /// Gathers the two parts of one entries-array element, which arrive as separate references.
        /// propertyInfo stays null and valueId stays Empty until found, and an element missing
        /// either part is skipped.
        /// </summary>
        class PropertyEntryInfo
        {
            internal DepentencyPropertyInfo propertyInfo;
            internal TypeInstanceId valueId;
        }

        private bool canAnalyse;


        private MatchedType dependencyObjectType;

        private MatchedField valueTableField;

        private MatchedType dependencyPropertyType;

        private MatchedType customDependencyPropertyType;

        private MatchedType customAttachedDependencyPropertyType;


        List<RuntimeDependencies> dependencies = new List<RuntimeDependencies>();

        /// <summary>
        /// Buffer reused on every RetrievePropertyInfo call. GetReferencedInstances fills it in the
        /// same order as depPropertyFields, matching the three index constants below.
        /// </summary>
        private TypeInstanceId[] depPropertyReferenceIds = new TypeInstanceId[3];

        private const int ownerTypeIndex = 0;

        private const int propertyTypeIndex = 1;

        private const int nameIndex = 2;

        
        /// <summary>
        /// The owner-type field comes from CustomDependencyProperty, while the property-type and
        /// name fields come from DependencyProperty.
        /// </summary>
        private MatchedField[] depPropertyFields;

        InstanceDataRetriever instanceDataRetriever;

        public SilverlightDependencyPropertyIssueAnalyser()
            : base(
                "Silverlight dependency properties",
                5)
        {
        }

        /// <summary>
        /// The same key object must be used by RegisterInstancesTypes in Initialize and
        /// GetFilterResult in Analyse.
        /// </summary>
        static readonly object depPropKey = new object();

        /// <summary>
        /// Initializes the analyser. Allows analyser to cache data that can be reused in the analyse method.
        /// </summary>
        protected override void Initialize()
        {
            this.dependencyObjectType = this.RetrieveMatchedType("System.Windows.DependencyObject,System.Windows");
            this.valueTableField = this.GetField(this.dependencyObjectType, "_valueTable");

            this.dependencyPropertyType = this.RetrieveMatchedType("System.Windows.DependencyProperty,System.Windows");
            this.customDependencyPropertyType = this.RetrieveMatchedType("System.Windows.CustomDependencyProperty,System.Windows");
            this.customAttachedDependencyPropertyType = this.RetrieveMatchedType("System.Windows.CustomAttachedDependencyProperty,System.Windows");

            this.depPropertyFields = new MatchedField[]
            {
                this.GetField(this.customDependencyPropertyType, "_ownerType"),
                this.GetField(this.dependencyPropertyType, "_propertyType"),
                this.GetField(this.dependencyPropertyType, "_name")
            };


            // Requires DependencyObject, its _valueTable field, DependencyProperty, and the
            // _propertyType and _name fields. If any is missing, nothing is registered and Analyse
            // returns immediately.
            this.canAnalyse = dependencyObjectType != null && valueTableField != null && this.dependencyPropertyType != null &&
                this.depPropertyFields[1] != null && this.depPropertyFields[2] != null;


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


            ComparisonAnalyser retData = this.Analyser;
            // One filter collects the references for every instance and is applied once at the end
            // of Analyse.
            ReferencesFilter refFilter = new ReferencesFilter();

            foreach (TypeInstanceId instId in retData.GetFilterResult(depPropKey))
            {
                this.AnalyseDependencyPropertyOwner(instId, refFilter);
            }

            this.Comparison.ConstructReferences(refFilter);
        }

        /// <summary>
        /// Adds the dependency property references for one DependencyObject instance into
        /// referencesFilter. An object with no value table, or no entries array, contributes
        /// nothing.
        /// </summary>
        private void AnalyseDependencyPropertyOwner(TypeInstanceId instId, ReferencesFilter referencesFilter)
        {
            ProfiledProcess process = this.Process;

            TypeInstanceAccessor depObjAccessor = this.GetTypeInstanceAccessor(instId);

            RuntimeType ownerType = process.GetRuntimeType(depObjAccessor.TypeId);

            TypeInstanceId valueTableId = this.GetReferencedInstance(instId, this.valueTableField);

            if (valueTableId != TypeInstanceId.Empty)
            {
                TypeInstanceId entriesId = this.GetReferencedInstance(valueTableId, "entries");
                if (entriesId != TypeInstanceId.Empty)
                {
                    TypeInstanceAccessor arrayAcc = this.GetTypeInstanceAccessor(entriesId);

                    // The entries array's runtime type is used as the starting type when each
                    // reference is converted into a structured field path.
                    RuntimeType propertyEntryType = process.GetRuntimeType(arrayAcc.TypeId);

                    Dictionary<int, PropertyEntryInfo> elementInfo = new Dictionary<int, PropertyEntryInfo>();

                    // A key and its value arrive as separate references that share one array
                    // index, so they are merged through elementInfo keyed by that index.
                    foreach (QualifiedField elementFieldBase in arrayAcc.RetrieveReferences(null))
                    {
                        var s = elementFieldBase.ToStructuredField(propertyEntryType, process, null, true);
                        s.GetFullName();

                        ArrayIndexField arField = s.Field as ArrayIndexField;
                        if (arField != null && arField.HasArrayIndices)
                        {
                            // Only references that point to a member inside an array element are
                            // used; the index is taken from the array field itself.
                            if (s.NestedStructuredField != null)
                            {
                                // Array index needs to be taken from the array field and not from the field itself
                                int[] indices = arField.GetIndices();

                                // Only one-dimensional indices are used; other index shapes are
                                // ignored.
                                if (indices.Length == 1)
                                {
                                    int index = indices[0];
                                    PropertyEntryInfo info;
                                    if (!elementInfo.TryGetValue(index, out info))
                                    {
                                        info = new PropertyEntryInfo();
                                        elementInfo.Add(index, info);
                                    }

                                    // Example: for element 3, a reference whose IL member path is
                                    // "key" sets entry 3's property info, and one at
                                    // "value._value" sets its value id. Other member names are
                                    // ignored.
                                    string memberName = s.NestedStructuredField.GetFullName(SyntaxLanguage.IL);

                                    if (memberName == "key")
                                    {
                                        // RetrievePropertyInfo can return null, which leaves the
                                        // entry incomplete and skipped.
                                        info.propertyInfo = this.RetrievePropertyInfo(elementFieldBase.InstanceId);
                                    }
                                    else if (memberName == "value._value")
                                    {
                                        info.valueId = elementFieldBase.InstanceId;
                                    }
                                }
                            }
                        }
                    }


                    foreach (KeyValuePair<int, PropertyEntryInfo> pair in elementInfo)
                    {
                        PropertyEntryInfo info = pair.Value;

                        if (info.propertyInfo != null && info.valueId != TypeInstanceId.Empty)
                        {
                            DepentencyPropertyInfo depProperty = info.propertyInfo;
                            // An attached property gets a field on the holding object's own type,
                            // named by the owner type's C# name plus the property name (for
                            // example Owner.Name). A normal property gets a field on its owner
                            // type under the plain name.
                            if (depProperty.isAttached)
                            {
                                string propertyOwnerName = depProperty.ownerType.ToString(SyntaxLanguage.CSharp,
                                    TypeNameOptions.IncludeNestedName | TypeNameOptions.IncludeGenericArguments | TypeNameOptions.UseBuiltInInternalTypeNames) + "." + depProperty.name;
                                StructuredField field = process.GetOrAddCustomField(ownerType, depProperty.propertyType, propertyOwnerName, FieldAttributes.Public);

                                referencesFilter.AddReference(instId, info.valueId, field);

                                // Both branches add the same owner-to-value reference and
                                // exclusion; only the type that receives the field and the field
                                // name differ.
                                referencesFilter.AddExclude(entriesId, info.valueId);
                            }
                            else
                            {
                                StructuredField field = process.GetOrAddCustomField(depProperty.ownerType, depProperty.propertyType, depProperty.name, FieldAttributes.Public);

                                referencesFilter.AddReference(instId, info.valueId, field);

                                referencesFilter.AddExclude(entriesId, info.valueId);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a DependencyProperty instance to its name, owner type and property type.
        /// Returns null unless the instance is a custom or custom attached property whose three
        /// references are non-empty, whose types resolve to runtime types, and whose name reads as
        /// a single string field.
        /// </summary>
        DepentencyPropertyInfo RetrievePropertyInfo(TypeInstanceId instId)
        {
            ProfiledProcess process = this.Process;

            TypeInstanceAccessor instAcc = this.GetTypeInstanceAccessor(instId);
            RuntimeType depPropType = process.GetRuntimeType(instAcc.TypeId);

            bool isAttached = false;
            // The attached type is checked first, so an instance matching it counts as attached
            // even if it would also match the custom type.
            if (this.customAttachedDependencyPropertyType != null && this.customAttachedDependencyPropertyType.IsAssignableFromProxyId(depPropType))
            {
                isAttached = true;
            }
            else if(this.customDependencyPropertyType == null || !this.customDependencyPropertyType.IsAssignableFromProxyId(depPropType))
            {
                return null;
            }
            
            // When this returns false, the buffer contents are not used and the method returns
            // null.
            if (this.GetReferencedInstances(instId, this.depPropertyFields, this.depPropertyReferenceIds))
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
                        string nameStr = null;

                        // The name is read only when retrieval yields exactly one field; any other
                        // count leaves nameStr null, and null is returned.
                        RetrievedFieldDataCollection fieldDataColl = this.instanceDataRetriever.RetrieveFields(nameId, int.MaxValue).Fields;
                        if(fieldDataColl.Count == 1)
                        {
                            nameStr = fieldDataColl[0].Value as string;
                        }

                        if (nameStr != null)
                        {
                            return new DepentencyPropertyInfo(
                                nameStr,
                                ownerType,
                                propertyType,
                                isAttached);
                        }
                    }
                }

            }

            return null;
        }
    }
}
