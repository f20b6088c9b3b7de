/*
 * Finds WPF DependencyObject instances in the snapshot and turns each value stored in their
 * effective-values array into a synthetic field reference, so values held through dependency
 * properties are seen as referenced by their owners. Initialize resolves the DependencyObject and
 * DependencyProperty types and their private fields, and registers dependencyObjectType under
 * InstancesKey only when all of them resolve. Analyse first builds property tables from every
 * static RegisteredPropertyList value, keyed by runtime and, when AppDomain tracking is on, by
 * AppDomain. It then reads each registered instance's effective-value entries, looks up each
 * property index in the matching table, and collects the references in a ReferencesFilter that is
 * passed to the comparison after the loop.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Runtime;
using System.Reflection;
using GaltaVan.Profiler;

namespace A
{
    /// <summary>
    /// Implements issue analyser for WPF dependency properties.
    /// 
    /// Dependency properties (used extensively in WPF) are implemeted as static fields, and do not appear to attached to any instance. Therefore, these fields are incorrectly reported as being unused, but they are in most cases actually used by WPF.
    /// 
    /// This issue analyser takes a primitive approach: Search the effective values property of all DependencyObjects, and use the referenced DependencyPropertyKey objects to get information about the associated dependency properties.
    /// 
    /// Note that one instance can be referenced by multiple dependency properties (due to dependency inheritance). Currently, only single properties are supported, but I have made some preliminary preparations for supporting multiple properties per instance.
    /// 
    /// </summary>
    class DependencyPropertyIssueAnalyser : IssueAnalyser
    {
        /// <summary>
        /// Gets one entry appended per RegisteredPropertyList value found by
        /// LoadRegisteredProperties; GetPropertyTable searches it linearly.
        /// </summary>
        private List<PropertyTable> propertyTables = new List<PropertyTable>();
        /// <summary>
        /// Scratch buffer that ReadPropertyInfo overwrites on every call, so its contents only hold
        /// the values of the most recent property read.
        /// </summary>
        private TypeInstanceId[] fieldValues = new TypeInstanceId[3];
        /// <summary>
        /// True only when every type and field looked up in Initialize resolved; while it is false,
        /// Analyse returns at once and no instances are registered.
        /// </summary>
        private bool isAvailable;

        private MatchedType dependencyObjectType;
        private MatchedField effectiveValuesField;
        private MatchedType dependencyPropertyType;

        /// <summary>
        /// These positions index both dependencyPropertyFields and fieldValues, so the two arrays
        /// must keep the same order for the values to line up with their fields.
        /// </summary>
        private const int OwnerTypeIndex = 0;
        private const int PropertyTypeIndex = 1;
        private const int NameIndex = 2;

        private MatchedField[] dependencyPropertyFields;
        private InstanceDataRetriever dataRetriever;

        public DependencyPropertyIssueAnalyser() : base("WPF dependency properties", 10)
        {
        }

        /// <summary>
        /// A bare object used as a key, so it can only match by reference and cannot clash with
        /// another analyser's key.
        /// </summary>
        private static readonly object InstancesKey = new object();

        protected override void Initialize()
        {
            #region Load essential types & fields
            KGH instanceRegistry = this.XB;
            dependencyObjectType = JD("System.Windows.DependencyObject,WindowsBase");
            effectiveValuesField = UD(dependencyObjectType, "_effectiveValues");

            dependencyPropertyType = JD("System.Windows.DependencyProperty,WindowsBase");
            dependencyPropertyFields = new MatchedField[3];
            dependencyPropertyFields[OwnerTypeIndex] = UD(dependencyPropertyType, "_ownerType");
            dependencyPropertyFields[PropertyTypeIndex] = UD(dependencyPropertyType, "_propertyType");
            dependencyPropertyFields[NameIndex] = UD(dependencyPropertyType, "_name");

            // Any missing type or field leaves the analyser disabled rather than failing later on
            // a null field during Analyse.
            isAvailable = dependencyObjectType != null && effectiveValuesField != null && dependencyPropertyType != null && dependencyPropertyFields[OwnerTypeIndex] != null && dependencyPropertyFields[PropertyTypeIndex] != null && dependencyPropertyFields[NameIndex] != null;

            if (isAvailable)
            {
                RegisterInstancesTypes(InstancesKey, dependencyObjectType, true);
            }

            // Created even when the analyser is disabled; ReadPropertyInfo and GetEffectiveValues
            // both read instance data through it.
            dataRetriever = new InstanceDataRetriever(Comparison);
            #endregion
        }


        public override void Analyse()
        {
            if (!isAvailable)
            {
                return;
            }

            // Must run before the instance loop, because GetPropertyTable only finds what this
            // call has appended to propertyTables.
            LoadRegisteredProperties();

            KGH instanceRegistry = this.XB;
            bool multipleAppDomains = this.Session.AppDomainTrackerEnabled;
            var comparison = Comparison;
            var process = Process;
            var instanceData = QB;
            var referencesCollector = new ReferencesFilter();
            foreach (TypeInstanceId instanceId in instanceRegistry.ZH(InstancesKey))
            {
                TypeInstanceAccessor instance = new TypeInstanceAccessor(instanceData, instanceId);

                RuntimeType instanceType = process.GetRuntimeType(instance.TypeId);
                // Reads the _effectiveValues reference of the DependencyObject; instances whose
                // field holds no reference are skipped.
                TypeInstanceId depedencyInstanceId = GetReferencedInstance(instanceId, effectiveValuesField);
                if (depedencyInstanceId != TypeInstanceId.Empty)
                {
                    TypeInstanceAccessor dependencyInstance = new TypeInstanceAccessor(instanceData, depedencyInstanceId);
                    RuntimeType dependencyType = process.GetRuntimeType(dependencyInstance.TypeId);
                    // With AppDomain tracking off, 0 is passed and GetPropertyTable ignores it;
                    // with tracking on, the effective-values array's K value selects the table. A
                    // null result (no table, or more than one match) skips every entry of this
                    // instance.
                    GG<DependencyPropertyInfo> properties = GetPropertyTable(dependencyType.Runtime, (uint)(multipleAppDomains ? (int)dependencyInstance.K : 0));
                    if (properties != null)
                    {
                        foreach (EffectiveValueEntry entry in GetEffectiveValues(depedencyInstanceId))
                        {
                            // entry.PropertyIndex is the _propertyIndex read from the entry, which
                            // LoadRegisteredProperties used as the key; a null slot means no
                            // registered property has that index and the entry is skipped.
                            DependencyPropertyInfo propertyInfo = properties[entry.PropertyIndex];
                            if (propertyInfo != null)
                            {
                                // When the owner type is the instance's type or a base of it, the
                                // synthetic field goes on the owner type under the plain property
                                // name. Otherwise the field goes on the instance's own type under
                                // a name qualified by the owner, e.g. owner Owner and property
                                // Prop give the field name "Owner.Prop".
                                if (propertyInfo.OwnerType.IsAssignableFrom(instanceType))
                                {
                                    StructuredField field = process.GetOrAddCustomField(propertyInfo.OwnerType, propertyInfo.PropertyType, propertyInfo.Name, System.Reflection.FieldAttributes.Public);
                                    // Both calls record the same value, once with the
                                    // DependencyObject and its synthetic field and once with the
                                    // effective-values array.
                                    referencesCollector.W(instanceId, entry.Value, field);
                                    referencesCollector.D(depedencyInstanceId, entry.Value);
                                }
                                else
                                {
                                    // The owner type is formatted in C# syntax with nested and
                                    // generic names so the qualified field name stays readable and
                                    // distinct per owner.
                                    string dependencyName = propertyInfo.OwnerType.ToString(SyntaxLanguage.CSharp, TypeNameOptions.IncludeNestedName | TypeNameOptions.IncludeGenericArguments | TypeNameOptions.UseBuiltInInternalTypeNames) + "." + propertyInfo.Name;
                                    StructuredField field = process.GetOrAddCustomField(instanceType, propertyInfo.PropertyType, dependencyName, System.Reflection.FieldAttributes.Public);
                                    // see http://social.msdn.microsoft.com/Forums/vstudio/en-US/31ca8223-439c-4681-83e4-d8f03ebc379c/dependency-properties-with-private-setter?forum=wpf
                                    referencesCollector.W(instanceId, entry.Value, field);
                                    referencesCollector.D(depedencyInstanceId, entry.Value);
                                }
                            }
                        }
                    }
                }
            }
            // The collected references are handed to the comparison once, after every registered
            // instance has been processed.
            this.Comparison.JJ(referencesCollector);
        }

        /// <summary>
        /// Returns the property table for the given runtime, and AppDomain when tracking is on, or
        /// null when none matches or more than one does. Example with tracking off: two tables for
        /// the same runtime give a first match, then the second match returns null, so ambiguous
        /// tables produce no references rather than a guess.
        /// </summary>
        private GG<DependencyPropertyInfo> GetPropertyTable(ManagedRuntime runtime, uint appDomainId)
        {
            bool multipleAppDomains = this.Session.AppDomainTrackerEnabled;

            uint appDomainUnloaded = 0;
            if (multipleAppDomains)
            {
                // The id is mapped through Process.AJ(...).J before comparing, the same mapping
                // LoadRegisteredProperties applies when it stores AppDomainId, so both sides hold
                // like values.
                appDomainUnloaded = Process.AJ(appDomainId).J;
            }

            GG<DependencyPropertyInfo> properties = null;
            for (int i = 0; i < propertyTables.Count; i++)
            {
                PropertyTable p = propertyTables[i];
                if (p.Runtime == runtime)
                {
                    if (!multipleAppDomains || p.AppDomainId == appDomainUnloaded)
                    {
                        if (properties == null)
                        {
                            properties = p.Properties;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }

            return properties;
        }

        /// <summary>
        /// Reads the static RegisteredPropertyList of each DependencyProperty runtime type and
        /// builds one property map for each static value found, keyed by the slot position in its
        /// "List" field. Each map is stored with its runtime and mapped AppDomain id.
        /// </summary>
        private void LoadRegisteredProperties()
        {
            var comparison = this.Comparison;
            var instanceRegistry = this.XB;
            var process = Process;
            bool multipleAppDomains = this.Session.AppDomainTrackerEnabled;

            var rt = PD("System.Windows.DependencyProperty,WindowsBase");
            foreach (RuntimeType t in rt)
            {
                // Looked up as a non-public static field; a runtime type without it contributes no
                // table.
                TypeField f = t.GetField("RegisteredPropertyList", BindingFlags.Static | BindingFlags.NonPublic);

                if (f != null)
                {
                    // A static field can yield several values, and each one that is an instance id
                    // yields its own PropertyTable.
                    var ss = comparison.GetStaticFieldValues(f);
                    foreach (StaticFieldValue sfv in ss)
                    {
                        if (sfv.Value is TypeInstanceId)
                        {
                            TypeInstanceId registeredListId = (TypeInstanceId)sfv.Value;
                            TypeInstanceId listId = BD(registeredListId, "List");
                            if (listId != TypeInstanceId.Empty)
                            {
                                TypeInstanceAccessor collection = comparison.GetTypeInstanceAccessor(listId);
                                GG<DependencyPropertyInfo> propertyMap = new GG<DependencyPropertyInfo>(false);
                                using (IEnumerator<EVH> references = collection.G(null).D())
                                {
                                    while (references.MoveNext())
                                    {
                                        EVH reference = references.Current;
                                        // Only references with a non-negative P are read, and P
                                        // becomes the property index, i.e. the key that Analyse
                                        // later looks up with each entry's _propertyIndex.
                                        if (reference.P >= 0)
                                        {
                                            DependencyPropertyInfo propertyInfo = ReadPropertyInfo(reference.J, reference.P);
                                            // Properties whose fields cannot be read are left out,
                                            // leaving that index empty in the map.
                                            if (propertyInfo != null && propertyInfo.Index >= 0)
                                            {
                                                propertyMap[propertyInfo.Index] = propertyInfo;
                                            }
                                        }
                                    }
                                }
                                // With tracking off, every table is stored with AppDomainId 0,
                                // matching how GetPropertyTable skips the AppDomain test in that
                                // case.
                                uint appDomainUnloaded = 0;
                                if (multipleAppDomains)
                                {
                                    appDomainUnloaded = process.AJ(collection.K).J;
                                }
                                // A table is added even when no property could be read, in which
                                // case every lookup in it yields null.
                                propertyTables.Add(new PropertyTable(t.Runtime, appDomainUnloaded, propertyMap));
                            }

                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns null unless all three DependencyProperty fields are non-empty, both type ids
        /// resolve through Process.IJ, and the name instance retrieves as exactly one field holding
        /// a string. The name passes through WZ.T before it is stored.
        /// </summary>
        private DependencyPropertyInfo ReadPropertyInfo(TypeInstanceId propertyId, int index)
        {

            KGH instanceRegistry = this.XB;
            if (DD(propertyId, dependencyPropertyFields, fieldValues))
            {
                TypeInstanceId ownerTypeId = fieldValues[OwnerTypeIndex];
                TypeInstanceId propertyTypeId = fieldValues[PropertyTypeIndex];
                TypeInstanceId nameId = fieldValues[NameIndex];

                if (ownerTypeId != TypeInstanceId.Empty && propertyTypeId != TypeInstanceId.Empty && nameId != TypeInstanceId.Empty)
                {
                    RuntimeType ownerType = Process.IJ(ownerTypeId);
                    RuntimeType valueType = Process.IJ(propertyTypeId);
                    string name = null;
                    if (ownerType != null && valueType != null)
                    {
                        // Any field count other than one leaves name null, and the property is
                        // dropped.
                        RetrievedFieldDataCollection dataFields = dataRetriever.RetrieveFields(nameId, int.MaxValue).InstanceFields;
                        if (dataFields.Count == 1)
                        {
                            name = dataFields[0].Value as string;
                        }

                        if (name != null)
                        {
                            return new DependencyPropertyInfo(WZ.T(name), ownerType, valueType, index);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Turns the retrieved fields of an effective-values array into entries. Each field with
        /// subfields is treated as one entry whose _propertyIndex, _source and _value are matched
        /// by name. Entries missing any of the three are dropped, including those whose _value is
        /// not retrieved as a TypeInstance.
        /// </summary>
        private ICollection<EffectiveValueEntry> GetEffectiveValues(TypeInstanceId effectiveValuesId)
        {
            RetrievedFieldDataCollection dataCollection = dataRetriever.RetrieveFields(effectiveValuesId, int.MaxValue).InstanceFields;
            List<EffectiveValueEntry> entries = new List<EffectiveValueEntry>();
            foreach (RetrievedFieldData rfd in dataCollection)
            {
                RetrievedFieldDataCollection entryDataCollection = rfd.SubFields;
                if (entryDataCollection != null)
                {
                    short? index = null;
                    short? source = null;
                    TypeInstanceId? value = null;
                    foreach (RetrievedFieldData eRfd in entryDataCollection)
                    {
                        switch (eRfd.Field.Name)
                        {
                            case "_propertyIndex":
                                if (eRfd.Value is short)
                                {
                                    index = (short)eRfd.Value;
                                }
                                break;
                            case "_source":
                                // _source is read through its subfields and kept only when there
                                // is exactly one and it holds a short.
                                RetrievedFieldDataCollection subRfdc = eRfd.SubFields;
                                if (subRfdc != null && subRfdc.Count == 1 && subRfdc[0].Value is short)
                                {
                                    source = (short)subRfdc[0].Value;
                                }
                                break;
                            case "_value":
                                if (eRfd.Value is TypeInstance)
                                {
                                    value = ((TypeInstance)eRfd.Value).InstanceId;
                                }
                                break;
                        }
                    }

                    // All three parts are required; for example, an entry whose _value is a null
                    // reference never sets value and is omitted.
                    if (index != null && source != null && value != null)
                        entries.Add(new EffectiveValueEntry(index.Value, source.Value, value.Value));
                }
            }

            return entries;
        }

        /// <summary>
        /// One decoded effective-value entry: the property index used to look up the table, the
        /// _source short, and the id of the referenced value instance.
        /// </summary>
        private struct EffectiveValueEntry
        {
            internal short PropertyIndex;
            internal short Source;
            internal TypeInstanceId Value;

            internal EffectiveValueEntry(short propertyIndex, short source, TypeInstanceId value)
            {
                PropertyIndex = propertyIndex;
                Source = source;
                Value = value;
            }
        }

        /// <summary>
        /// Dependency properties registered in a managed runtime and possibly an AppDomain.
        /// </summary>
        private struct PropertyTable
        {
            /// <summary>
            /// Compared by reference in GetPropertyTable.
            /// </summary>
            internal ManagedRuntime Runtime;
            /// <summary>
            /// Holds the id already mapped through Process.AJ(...).J, or 0 when AppDomain tracking
            /// is off.
            /// </summary>
            internal uint AppDomainId;
            /// <summary>
            /// Indexed by the property index taken from the slot position in the registered list.
            /// </summary>
            internal GG<DependencyPropertyInfo> Properties;

            internal PropertyTable(ManagedRuntime runtime, uint appDomainId, GG<DependencyPropertyInfo> properties)
            {
                Runtime = runtime;
                AppDomainId = appDomainId;
                Properties = properties;
            }
        }

        /// <summary>
        /// Information about a managed dependency property.
        /// </summary>
        private class DependencyPropertyInfo
        {
            internal RuntimeType OwnerType;
            internal RuntimeType PropertyType;
            internal string Name;
            /// <summary>
            /// Same number as the slot key in Properties and the _propertyIndex of matching
            /// effective-value entries.
            /// </summary>
            internal int Index;

            internal DependencyPropertyInfo(string name, RuntimeType ownerType, RuntimeType propertyType, int index)
            {
                Name = name;
                OwnerType = ownerType;
                PropertyType = propertyType;
                Index = index;
            }
        }
    }
}
