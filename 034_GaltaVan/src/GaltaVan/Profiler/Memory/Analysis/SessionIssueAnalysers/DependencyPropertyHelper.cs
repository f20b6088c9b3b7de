/*
 * Finds Silverlight dependency property values and exposes them as extra fields on the objects
 * that hold them. Initialize matches the DependencyObject and dependency property types and their
 * fields, and tags DependencyObject instances only when the required ones were found. Analyse
 * walks each tagged instance's `_valueTable`, then its `entries` array. For each array slot it
 * pairs the `key` property object with the `value._value` instance, and records one custom field
 * per pair in a single ReferencesFilter. That filter is handed to the comparison after all
 * instances are processed. Initialize must run before Analyse. The `propertyFieldValues` buffer is
 * shared scratch space, overwritten on each GetPropertyKind call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using System.Diagnostics;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.Profiler.Memory.Analysis.SessionIssueAnalysers
{
    internal class DependencyPropertyHelper : IssueAnalyser
    {
        /// <summary>
        /// Set in Initialize. Analyse does nothing while it is false. The owner-type field and both
        /// custom property types are not part of this check.
        /// </summary>
        private bool found;

        private MatchedType dependencyObjectType;
        private MatchedField dependencyObjectValueTable;

        private MatchedType dependencyPropertyType; 
        private MatchedType customDepPropType;
        private MatchedType customAttachedDepPropType;

        /// <summary>
        /// Slot positions shared by `propertyFields` and `propertyFieldValues`, so a matched field
        /// and the value read through it sit at the same index.
        /// </summary>
        private const int OwnerTypeIndex = 0;
        private const int PropertyTypeIndex = 1;
        private const int NameIndex = 2;

        /// <summary>
        /// The owner-type field is matched on the custom property type, while the property-type and
        /// name fields are matched on the base DependencyProperty type.
        /// </summary>
        private MatchedField[] propertyFields;
        private InstanceDataRetriever instanceDataRetriever;
        /// <summary>
        /// Filled by GetReferencedInstances inside GetPropertyKind and read straight after, so its
        /// contents are only meaningful until the next call.
        /// </summary>
        private TypeInstanceId[] propertyFieldValues = new TypeInstanceId[3];

        /// <summary>
        /// A private identity object used both to register DependencyObject instances for tagging
        /// and to enumerate them again in Analyse.
        /// </summary>
        private static readonly object TagKey = new object();


        /// <summary>
        /// Initializes a new instance of <see cref="DependencyPropertyHelper"/>.
        /// </summary>
        public DependencyPropertyHelper() : base("Silverlight dependency properties", 5)
        {
        }

        protected override void Initialize()
        {
            this.dependencyObjectType = this.MatchType("System.Windows.DependencyObject,System.Windows");
            this.dependencyObjectValueTable = this.MatchField(this.dependencyObjectType, "_valueTable");

            this.dependencyPropertyType = this.MatchType("System.Windows.DependencyProperty,System.Windows");

            this.customDepPropType = this.MatchType("System.Windows.CustomDependencyProperty,System.Windows");
            this.customAttachedDepPropType = this.MatchType("System.Windows.CustomAttachedDependencyProperty,System.Windows");

            this.propertyFields = new MatchedField[3];
            this.propertyFields[OwnerTypeIndex] = this.MatchField(this.customDepPropType, "_ownerType");
            this.propertyFields[PropertyTypeIndex] = this.MatchField(this.dependencyPropertyType, "_propertyType");
            this.propertyFields[NameIndex] = this.MatchField(this.dependencyPropertyType, "_name");

            // All listed members must be matched before any instances are tagged. Otherwise no
            // DependencyObject instances are collected and Analyse returns early.
            this.found = this.dependencyObjectType != null &&
                this.dependencyObjectValueTable != null &&
                this.dependencyPropertyType != null &&
                this.propertyFields[PropertyTypeIndex] != null &&
                this.propertyFields[NameIndex] != null;

            if (this.found)
            {
                this.RegisterInstancesTypes(TagKey, this.dependencyObjectType, true);
            }

            // The retriever is created even when `found` is false, and is used only to read
            // property name strings.
            this.instanceDataRetriever = new InstanceDataRetriever(this.Comparison);
        }

        public override void Analyse()
        {
            if (!this.found)
                return;

            var results = this.SessionResults;
            // One filter gathers the synthetic references of every tagged instance. It is passed
            // to the comparison once, after the loop.
            var filter = new ReferencesFilter();

            foreach (var instanceId in results.EnumInstancesWithTag(TagKey))
            {
                this.AddInstanceDependencyProperties(instanceId, filter);
            }


            this.Comparison.AddInstanceReferences(filter);
        }

        private void AddInstanceDependencyProperties(TypeInstanceId instanceId, ReferencesFilter filter)
        {
            ProfiledProcess process = this.Process;

            TypeInstanceAccessor holderInstance = this.GetTypeInstanceAccessor(instanceId);
            RuntimeType holderRuntimeType = process.GetRuntimeType(holderInstance.TypeId);

            // An Empty result means the object has no value table, so it contributes no fields.
            TypeInstanceId effectiveValuesInstanceId = this.GetReferencedInstance(instanceId, this.dependencyObjectValueTable);

            if (effectiveValuesInstanceId != TypeInstanceId.Empty)
            {
                TypeInstanceId entriesInstanceId = this.GetReferencedInstance(effectiveValuesInstanceId, "entries");

                if (entriesInstanceId != TypeInstanceId.Empty)
                {
                    TypeInstanceAccessor entriesInstance = this.GetTypeInstanceAccessor(entriesInstanceId);
                    RuntimeType entriesType = process.GetRuntimeType(entriesInstance.TypeId);

                    // Keyed by array slot index. Enumeration yields the key and the value of a
                    // slot as separate members, and this dictionary merges them into one
                    // EntryFields.
                    Dictionary<int, EntryFields> entries = new Dictionary<int, EntryFields>();

                    foreach (MemberInstanceSize memberSize in entriesInstance.EnumMembers(null))
                    {
                        StructuredField structuredField = memberSize.GetStructuredField(entriesType, process, null, true);

                        string fullName = structuredField.GetFullName();
                        
                        // Not using KeyFieldName, since it returns "KeyField" in Reflector and
                        // "<Key>k__BackingField" in Ildasm. Use constant "key" name instead.
                        // The constant should be safe, since previous entry fields are named
                        // dpKind, depId, dpPropertyType
                        // accessorPublicTarget and accessPrivateMethod
                        ArrayIndexField arrayIndexField = structuredField.Field as ArrayIndexField;
                        // Only single-index array elements with a nested field are used. For
                        // example, a member `entries[3]` with nested name `key` goes to slot 3.
                        if (arrayIndexField != null &&
                            arrayIndexField.HasArrayIndices &&
                            structuredField.NestedStructuredField != null)
                        {

                            int[] fieldIndices = arrayIndexField.GetIndices();
                            if (fieldIndices.Length == 1)
                            {
                                int fieldIndex = fieldIndices[0];

                                EntryFields entryFields;
                                if (!entries.TryGetValue(fieldIndex, out entryFields))
                                {
                                    entryFields = new EntryFields();
                                    entries.Add(fieldIndex, entryFields);
                                }

                                string nestedName = structuredField.NestedStructuredField.GetFullName(SyntaxLanguage.IL);

                                // A key that is not a custom or custom attached property makes
                                // GetPropertyKind return null. That slot is then skipped when the
                                // entries are emitted.
                                if (nestedName == "key")
                                {
                                    entryFields.Kind = this.GetPropertyKind(memberSize.InstanceId);
                                }
                                else if (nestedName == "value._value")
                                {
                                    entryFields.Value = memberSize.InstanceId;
                                }
                            }
                        }
                    }

                    // A slot yields a field only when both its kind and its value were found. A
                    // slot with only one of them is ignored.
                    foreach (KeyValuePair<int, EntryFields> kvp in entries)
                    {
                        EntryFields fields = kvp.Value;

                        if (fields.Kind != null && fields.Value != TypeInstanceId.Empty)
                        {
                            PropertyKind kind = fields.Kind;
                            // IsExplicit is true only for custom attached properties. The field is
                            // then added to the holder's own type under a qualified name, so owner
                            // type Foo and property Bar give "Foo.Bar".
                            if (kind.IsExplicit)
                            {
                                String calculatedAccessorPrivateContextType =
                                    kind.Type.ToString(SyntaxLanguage.CSharp,
                                        TypeNameOptions.IncludeNestedName|TypeNameOptions.IncludeGenericArguments| 
                                        TypeNameOptions.UseBuiltInInternalTypeNames) + "." + kind.Name;

                                StructuredField field = process.GetOrAddCustomField(holderRuntimeType, kind.Value, calculatedAccessorPrivateContextType, FieldAttributes.Public);
                                // The field links the holder to the value instance, and the value
                                // is also registered against the entries array.
                                filter.AddField(instanceId, fields.Value, field);
                                filter.AddAggregatedArrayField(entriesInstanceId, fields.Value);
                            }
                            else
                            {
                                // A non-attached custom property is added to its owner type under
                                // its plain name.
                                StructuredField field = process.GetOrAddCustomField(kind.Type, kind.Value, kind.Name, FieldAttributes.Public);
                                filter.AddField(instanceId, fields.Value, field);
                                filter.AddAggregatedArrayField(entriesInstanceId, fields.Value);
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Returns null unless the instance's type matches the custom attached type (checked first,
        /// which sets isCustom) or the custom property type. It also returns null unless the owner
        /// type, the property type and the name all resolve.
        /// </summary>
        private PropertyKind GetPropertyKind(TypeInstanceId instanceId)
        {
            ProfiledProcess process = this.Process;

            TypeInstanceAccessor instance = this.GetTypeInstanceAccessor(instanceId);
            RuntimeType runtimeType = process.GetRuntimeType(instance.TypeId);

            bool isCustom = false;
            if (this.customAttachedDepPropType != null && this.customAttachedDepPropType.IsMatch(runtimeType))
            {
                isCustom = true;
            }
            else if (this.customDepPropType == null || !this.customDepPropType.IsMatch(runtimeType))
            {
                return null;
            }

            // Reads all three referenced instances in one call. A missing reference leaves an
            // Empty slot, which fails the check below.
            if (this.GetReferencedInstances(instanceId, this.propertyFields, this.propertyFieldValues))
            {
                TypeInstanceId ownerTypeInstance = this.propertyFieldValues[OwnerTypeIndex];
                TypeInstanceId defaultMemberTypeInstance = this.propertyFieldValues[PropertyTypeIndex];
                TypeInstanceId nameTypeInstance = this.propertyFieldValues[NameIndex];
                if (ownerTypeInstance != TypeInstanceId.Empty && defaultMemberTypeInstance != TypeInstanceId.Empty && nameTypeInstance != TypeInstanceId.Empty)
                {
                    RuntimeType ownerType = process.GetRuntimeTypeFromInstanceId(ownerTypeInstance);
                    RuntimeType defaultMemberType = process.GetRuntimeTypeFromInstanceId(defaultMemberTypeInstance);
                    string name = null;
                    if (ownerType != null && defaultMemberType != null)
                    {
                        // The name instance must yield exactly one field whose value is a string.
                        // Any other shape leaves name null, and the method returns null.
                        RetrievedFieldDataCollection contentData = this.instanceDataRetriever.RetrieveFields(nameTypeInstance, int.MaxValue).InstanceFields;
                        if (contentData.Count == 1)
                        {
                            name = contentData[0].Value as string;
                        }
                        if (name != null)
                        {
                            // Argument order maps the owner type to PropertyKind.Type and the
                            // property's value type to PropertyKind.Value.
                            return new PropertyKind(name, ownerType, defaultMemberType, isCustom);
                        }
                    }
                }
            }
            return null;
        }

        

        /// <summary>
        /// Per-slot accumulator that collects the key's kind and the value instance, which arrive
        /// from separate members.
        /// </summary>
        class EntryFields
        {
            internal PropertyKind Kind;
            internal TypeInstanceId Value;
        }

        /// <summary>
        /// Type holds the owner type and Value holds the property's value type. IsExplicit marks
        /// attached properties.
        /// </summary>
        class PropertyKind
        {
            internal RuntimeType Type;
            internal RuntimeType Value;
            internal string Name;
            internal bool IsExplicit;

            internal PropertyKind(string name, RuntimeType type, RuntimeType value, bool isExplicit)
            {
                this.Name = name;
                this.Type = type;
                this.Value = value;
                this.IsExplicit = isExplicit;
            }
        }
    }

}
