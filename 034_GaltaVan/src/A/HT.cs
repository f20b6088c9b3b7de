/*
 * Computes held (retained) memory for a profiler comparison and adds extra reference information
 * to it. FilterHeldBytesAnalyser sizes the instances held by each output filter that has live
 * instances and is not already listed. It reuses sizes cached in the held-size store by filter
 * hash and writes the cache back only when it gains new entries. TypeHeldBytesAnalyser sets
 * per-type held sizes, loading them from the same store or calculating them.
 * SilverlightDependencyPropertyAnalyser reads dependency-object value tables and adds synthetic
 * field references from each object to its stored property values. The three analysers pass First,
 * Second and Fifth priorities to their base.
 */
namespace A
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using GaltaVan.Diagnostics;
    using GaltaVan.IO;
    using GaltaVan.Metadata;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.Profiler;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.Analysis;
    using GaltaVan.Profiler.Runtime;
    using GaltaVan.Threading;

    // This analyser is responsible for (1) adding the table of held bytes to the profile, if necessary, and
    // (2) updating that table when we add new filters.
    internal class FilterHeldBytesAnalyser : IssueAnalyser
    {
        /// <summary>
        /// Cache of filter sizes keyed by the filter's Hash128. It stays null until
        /// EnsureFilterSizeTable runs for the first filter that needs sizing, and after that it is
        /// never null.
        /// </summary>
        private Dictionary<Hash128, ExtendedSize> filterTypeSizeTable;

        private const int cPadding0 = 932489060;

        /// <summary>
        /// Created lazily in AddHeldFilterBytes and reused on later calls. BeginFilterHeldBytes
        /// dereferences it, so it depends on that initialisation having run.
        /// </summary>
        private ReferenceWalker walker;
        /// <summary>
        /// Set of the strong root instances, built once. BeginFilterHeldBytes uses it to stop its
        /// walk at roots.
        /// </summary>
        private InstanceSet rootSet;

        public FilterHeldBytesAnalyser() : base("Filters held bytes", Priority.First) {}

        /// <summary>
        /// Filters are added to UserInfo first because the sizing loop reads
        /// UserInfo.OutputFilters.
        /// </summary>
        public override void Analyse() {
            UserInfo.AddFilters(true);

            AddHeldFilterBytes();
        }

        /// <summary>
        /// For each eligible filter, sets an ExtendedSize (instance count, bytes) on the
        /// comparison. The value comes from the cache when the filter hashes and is cached;
        /// otherwise it is computed by walking the held instances.
        /// </summary>
        private void AddHeldFilterBytes() {
            if (walker == null) {
                walker = new ReferenceWalker(Comparison, CancellationData);
            }

            if (rootSet == null) {
                rootSet = Comparison.CreateInstanceSet(Comparison.GetRootInstances(RootClassification.AllStrong, false));
            }

            // Our goal here is to record the complete amount of memory held by each type instance filter.

            ProfilerComparison cp = Comparison;
            DataAccessTokenValue dat = cp.DataAccess;
            HeldInstancesWalker heldWalker = new HeldInstancesWalker(Comparison, CancellationData);

            // These two sets are shared by every filter in the loop and cleared before each
            // computation. Without the clearing, a filter's total would include the instances of
            // earlier filters.
            InstanceSet filteredHeld = cp.CreateInstanceSet();
            InstanceSet extraInstances = cp.CreateInstanceSet();

            int filterCount = UserInfo.OutputFilters.Count;
            // Advanced only for filters that actually get an operation, not for every filter in
            // the list.
            int filterIndex = 0;

            // Becomes true only when a freshly computed size is stored in the cache, so the store
            // is written at most once per call.
            bool updated = false;

            foreach (ComparedFilterInfo ofu in UserInfo.OutputFilters) {
                CheckCancelled();

                // A null live count is treated as zero, so such filters are skipped.
                if ((ofu.LiveInstancesCount ?? 0) > 0) {
                    TypeInstancesFilterDefinition filterDef = ofu.Filter.Definition;

                    if (!cp.IsListedFilter(filterDef)) {
                        // The store is read only when a filter really needs a size, not when every
                        // filter is skipped.
                        EnsureFilterSizeTable();

                        OpInfoToken opToken = CreateOp(filterDef, filterIndex++, filterCount);

                        Hash128 filterHash;

                        // When no hash is available, the size is still computed and set on the
                        // comparison but is neither looked up in nor stored to the cache.
                        bool cacheSize = cp.TryGetHash128(ofu.Filter, out filterHash);

                        ExtendedSize extSize;
                        if (cacheSize && filterTypeSizeTable.TryGetValue(filterHash, out extSize))
                        {
                            cp.SetFilterSize(filterDef, extSize);
                        }
                        else
                        {
                            filteredHeld.Clear();
                            extraInstances.Clear();
                            // Fills filteredHeld with the filter's held instances and gives this
                            // work a child operation for progress reporting.
                            cp.GetFilteredHeldInstances(ofu.Filter, true, filteredHeld, opToken.AddChildOp());

                            // The walk collects into extraInstances, and their count and summed
                            // sizes form the result. For example, three instances of 24, 40 and 16
                            // bytes give ExtendedSize(3, 80).
                            heldWalker.Walk(filteredHeld, extraInstances);
                            int heldCount = extraInstances.Count;
                            // A long, because summed sizes of many instances can exceed the int
                            // range.
                            long heldSize = 0;
                            foreach (TypeInstanceId tii in extraInstances) {
                                TypeInstanceAccessor accessor = new TypeInstanceAccessor(dat, tii.ToValue());
                                heldSize += accessor.Size;
                            }

                            ExtendedSize extSize2 = new ExtendedSize(heldCount, heldSize);
                            cp.SetFilterSize(filterDef, extSize2);

                            if (cacheSize)
                            {
                                // The indexer overwrites any earlier entry for the same hash
                                // instead of throwing as Add would.
                                filterTypeSizeTable[filterHash] = extSize2;
                                updated = true;
                            }
                        }
                    }
                }
            }

            // A single write after all filters are processed, and only if something new was
            // cached.
            if (updated) {
                SaveFilterSizeTable();
            }
        }

        /// <summary>
        /// Loads the cache for the current execution-context filter and session ordinal. Non-fatal
        /// exceptions are swallowed, leaving the field null so an empty dictionary is used instead.
        /// </summary>
        private void EnsureFilterSizeTable() {
            if (filterTypeSizeTable == null) {
                try {
                    filterTypeSizeTable = Comparison.HeldSizeStore.GetFilterExtendedSizes(Comparison.ExecutionContextFilter, Session.Info.Ordinal);
                }
                catch (Exception e) {
                    if (ExceptionManager.IsFatalException(e)) {
                        throw;
                    }
                }
            }

            // Not an else condition as GetFilterExtendedSizes might fail
            if (filterTypeSizeTable == null) {
                filterTypeSizeTable = new Dictionary<Hash128, ExtendedSize>();
            }
        }

        /// <summary>
        /// Non-fatal failures are ignored. The sizes already set on the comparison stay in place;
        /// only the persisted cache is not updated.
        /// </summary>
        private void SaveFilterSizeTable() {
            try {
                Comparison.HeldSizeStore.SaveFilterExtendedSizes(filterTypeSizeTable, Comparison.ExecutionContextFilter, Session.Info.Ordinal);
            }
            catch (Exception e) {
                if (ExceptionManager.IsFatalException(e)) {
                    throw;
                }
            }
        }

        /// <summary>
        /// Builds a display name from the filter's name using the current culture and creates a
        /// base operation with false as its second argument.
        /// </summary>
        private OpInfoToken CreateOp(TypeInstancesFilterDefinition filter, int index, int count) {
            string name = string.Format(CultureInfo.CurrentCulture,
                "Held bytes for filter '{0}'", filter.Name);
            
            return CreateOp(name, false);
        }

        /// <summary>
        /// Computes a retained size for a filter. It first collects every instance reachable from
        /// the filter's instances without passing through a root. Instances that something outside
        /// both that found set and the filter instances also references are then removed, together
        /// with whatever they reach inside the found set. The result counts the remaining found
        /// instances plus the filter's own instances. It relies on walker and rootSet, which
        /// AddHeldFilterBytes initialises.
        /// </summary>
        private ExtendedSize BeginFilterHeldBytes(ITypeInstancesFilter filter) {
            IEnumerable<TypeInstanceId> instances = Comparison.EnumInstances(filter, true);
            DataAccessTokenValue dat = Comparison.DataAccess;
            ReferencesFilter refFilter = Comparison.ReferencesFilter;

            InstanceSet found = Comparison.CreateInstanceSet();

            // Root instances are neither recorded nor followed, so the found set never extends
            // through a root.
            walker.Walk(instances, false,
                delegate (TypeInstanceId tii) {
                    if (!rootSet.Contains(tii)) {
                        found.Add(tii);
                        return ReferenceWalkerAction.Follow;
                    }
                    return ReferenceWalkerAction.NoFollow;
                }
            );

            // We need to locate all those instances that are also held by other instances, so we can avoid them.
            InstanceSet foundByOthers = Comparison.CreateInstanceSet();

            // First, we filter the instances to only those we really look
            // at, that is, ones not also held by an instance OF THE TYPE
            // we're examining.
            InstanceSet foundInEachSet = Comparison.CreateInstanceSet(instances);

            foreach (TypeInstanceId curKey in found) {
                if (!foundByOthers.Contains(curKey)) { // Avoid several vistis of the same instance in the set of found
                    bool heldByOther = false;

                    // Unreachable referrers and the filter's own instances are ignored. A referrer
                    // inside the found set does not count as another holder either; only a
                    // reachable referrer outside both sets does.
                    foreach (TypeInstanceId fromId in dat.GetReferencingInstances(curKey, refFilter)) {
                        TypeInstanceAccessor accessor = new TypeInstanceAccessor(dat, fromId.ToValue());
                        if (!accessor.IsReachable) {
                            continue;
                        }
                        if (foundInEachSet.Contains(fromId)) {
                            continue;
                        }

                        if (!found.Contains(fromId)) {
                            heldByOther = true;
                            break;
                        }
                    }

                    // Now we walk "curKey" and mark all its found references as being held by others.
                    if (heldByOther) {
                        // Marks curKey and everything it reaches within the found set. Only newly
                        // added instances are followed, so each instance is visited once and the
                        // walk never leaves the found set.
                        walker.Walk(new TypeInstanceId[] { curKey }, true, delegate(TypeInstanceId tii) {
                            if (found.Contains(tii)) {
                                if (foundByOthers.Add(tii)) {
                                    // We know that the instance was not already in the set.
                                    return ReferenceWalkerAction.Follow;
                                }
                            }
                            return ReferenceWalkerAction.NoFollow;
                        });
                    }
                }
            }

            int heldInstancesCount = 0;
            long heldBytes = 0;

            // Sums only the found instances that no outside referrer holds.
            foreach (TypeInstanceId tii in found) {
                if (!foundByOthers.Contains(tii)) {
                    TypeInstanceAccessor accessor = new TypeInstanceAccessor(dat, tii.ToValue());
                    heldInstancesCount++;
                    heldBytes += accessor.Size;
                }
            }

            // The filter's own instances are added on top of the found instances unless marked as
            // held by others.
            foreach (TypeInstanceId tii in instances) {
                if (!foundByOthers.Contains(tii)) {
                    TypeInstanceAccessor accessor = new TypeInstanceAccessor(dat, tii.ToValue());
                    heldInstancesCount++;
                    heldBytes += accessor.Size;
                }
            }

            return new ExtendedSize(heldInstancesCount, heldBytes);
        }

        // Fetch all instances, grouped by types.
        private IEnumerable<ComparedTypeInstances> AllInstancesByTypes(ComparedSingleTypeInfo[] sortedTypes) {
            // Splits the sorted types into chunks whose live-instance totals reach a threshold and
            // fetches instances per chunk. With 2,000,000 live instances the threshold is 200,000;
            // with 500,000 it is max(100000, 50000) = 100000.
            int totalInstanceCount = this.Comparison.LiveInstancesCount;
            int minManBytesSize = Math.Max(100000, totalInstanceCount/10); // At least 100000 instances, or 10% of the whole set.
            int nextSortedTypeIndex = 0;
            
            while (nextSortedTypeIndex < sortedTypes.Length) {
                List<ManagedType> subsetOfTypes = new List<ManagedType>();
                int subsetInstanceCount = 0;
                int liveInstances;

                // A chunk closes once its total reaches the threshold, so one large type can form
                // a chunk alone and the last chunk may fall short. Types with null or zero counts
                // are passed over but still advance the index.
                while (subsetInstanceCount < minManBytesSize && nextSortedTypeIndex < sortedTypes.Length) {
                    liveInstances = sortedTypes[nextSortedTypeIndex].LiveInstancesCount ?? 0;

                    if (liveInstances > 0) {
                        subsetInstanceCount += liveInstances;
                        subsetOfTypes.Add(sortedTypes[nextSortedTypeIndex].TypeInfo);
                    }

                    nextSortedTypeIndex++;
                }
                // We have a chunk
                if (subsetInstanceCount > 0) {
                    // Because this is an iterator, each chunk is fetched only as the caller
                    // enumerates, one chunk at a time.
                    foreach (KeyValuePair<ManagedType, InstanceList<TypeInstanceId>> kvp in this.Comparison.GetInstances(subsetOfTypes, true)) {
                        yield return new ComparedTypeInstances() { ComparedType = this.Comparison.GetComparedType(kvp.Key), Instances = kvp.Value };
                    }
                }
            }
        }

        /// <summary>
        /// Pairs a compared type with the instance list fetched for it.
        /// </summary>
        private struct ComparedTypeInstances {
            private ComparedSingleTypeInfo comparedType;
            private InstanceList<TypeInstanceId> instances;

            internal ComparedSingleTypeInfo ComparedType {
                get { return comparedType; }
                set { comparedType = value; }
            }

            internal InstanceList<TypeInstanceId> Instances {
                get { return instances; }
                set { instances = value; }
            }
        }
    }

    internal class TypeHeldBytesAnalyser : IssueAnalyser
    {
        public TypeHeldBytesAnalyser() : base("Types held bytes", Priority.Second) {}

        public override void Analyse() {
            AddHeldTypeBytes();
        }

        /// <summary>
        /// Does nothing when the comparison already has held-by-type info. Otherwise it loads
        /// per-type sizes from the store. If that yields null or throws a non-fatal exception, it
        /// computes the sizes with a calculator keyed by managed type id.
        /// </summary>
        private void AddHeldTypeBytes() {
            ProfilerComparison pc = Comparison;

            if (!pc.HasInfoForHeldByType) {
                HeldSizeStore plainD = Comparison.HeldSizeStore;
                Dictionary<ManagedType, ExtendedSize> heldTypeBytes = null;
                try {
                    heldTypeBytes = plainD.GetTypeExtendedSizes(Comparison.ExecutionContextFilter, Session.Info.Ordinal);
                }
                catch (Exception e) {
                    if (ExceptionManager.IsFatalException(e)) {
                        throw;
                    }
                }

                if (heldTypeBytes == null) {
                    // Copied into locals so the key-selector delegate captures them.
                    DataAccessTokenValue sds = pc.DataAccess;
                    ProfiledProcess prf = Process;
                    ComparedHeldTypeCalculator<ManagedTypeId> calc = new ComparedHeldTypeCalculator<ManagedTypeId>(pc, CancellationData,
                        new InstanceKeySelector<ManagedTypeId>(delegate(TypeInstanceId tii) {
                            TypeInstanceAccessor accessor = new TypeInstanceAccessor(sds, tii.ToValue());
                            return prf.GetRuntimeType(accessor.TypeId).ManagedType.Id;
                        }));
                    IDictionary<ManagedTypeId, ExtendedSize> ci = calc.Calculate();

                    // The calculated sizes are keyed by id, so they are converted to ManagedType
                    // keys, with capacity preset to the result count.
                    heldTypeBytes = new Dictionary<ManagedType, ExtendedSize>(ci.Count);
                    foreach (KeyValuePair<ManagedTypeId, ExtendedSize> kvp in ci) {
                        heldTypeBytes.Add(prf.GetManagedType(kvp.Key), kvp.Value);
                    }
                }

                // Reached on both the loaded and the calculated path.
                pc.SetHeldTypeSizes(heldTypeBytes);
            }
        }
    }

    /// <summary>
    /// Holds a set of instance ids as an array, with an index that starts at -1 until a caller sets
    /// it.
    /// </summary>
    internal class HeldInstancesInfo
    {
        private TypeInstanceId[] instances;
        private int indexFullyHeldBy = -1;

        internal HeldInstancesInfo(ICollection<TypeInstanceId> result) {
            // A collection that already is an array is kept as it is, so later changes to that
            // array show through Instances. Any other collection is copied into a new array.
            Instances = result as TypeInstanceId[];

            if (Instances == null) {
                Instances = CollectionUtils.ToArray<TypeInstanceId>(result);
            }
        }

        internal TypeInstanceId[] Instances
        {
            get { return instances; }
            set { instances = value; }
        }

        internal int IndexFullyHeldBy {
            get { return indexFullyHeldBy; }
            set { indexFullyHeldBy = value; }
        }
    }

    /// <summary>
    /// Matches dependency-object and dependency-property types by name in Initialize. Analysis runs
    /// only if all required types and fields are found.
    /// </summary>
    internal class SilverlightDependencyPropertyAnalyser : IssueAnalyser {
        private bool canAnalyze;

        /// <summary>
        /// Gathers the two halves of one value-table entry that share an array index: the property
        /// description from the "key" field and the value instance from "value._value".
        /// </summary>
        private class CollectedEntry
        {
            internal DSTPropInfo Info;
            internal TypeInstanceId Id;
        }

        /// <summary>
        /// Bundles a runtime, a uint id and a reference to property info for storage in
        /// foundDependencyProperties.
        /// </summary>
        private struct DscNd_Tpl
        {
            internal ManagedRuntime Process;
            internal uint Id;
            internal ValueRef<DSTPropInfo> Info;

            internal DscNd_Tpl(ManagedRuntime process, uint id, ValueRef<DSTPropInfo> info) {
                Process = process;
                Id = id;
                Info = info;
            }
        }

        /// <summary>
        /// Describes one custom dependency property read from the heap. GetProperty stores the type
        /// read from _ownerType in ManagedDependencyPropertyType.
        /// </summary>
        private class DSTPropInfo {
            internal RuntimeType ManagedDependencyPropertyType;
            internal RuntimeType PropertyType;
            internal string PropertyName;
            internal bool AttachedProperty;

            internal DSTPropInfo(string name, RuntimeType managedDependencyPropertyType, RuntimeType propertyType, bool attached) {
                PropertyName = name;
                ManagedDependencyPropertyType = managedDependencyPropertyType;
                PropertyType = propertyType;
                AttachedProperty = attached;
            }
        }

        private List<DscNd_Tpl> foundDependencyProperties = new List<DscNd_Tpl>();

        private MatchedType doType;
        private MatchedField dovalueTable;
        private MatchedType dpType;
        private MatchedType cdpType, cadpType;

        private MatchedField[] dptypeInfo;
        /// <summary>
        /// Positions in dptypeInfo, which GetReferencedInstances mirrors when it fills dptypeInfoId
        /// in the same order.
        /// </summary>
        private const int OwnerType = 0;
        private const int PropertyType = 1;
        private const int PropertyName = 2;

        /// <summary>
        /// A buffer shared by every GetProperty call and overwritten each time.
        /// </summary>
        private TypeInstanceId[] dptypeInfoId = new TypeInstanceId[3];
        private InstanceDataRetriever rDependencyPropertyPropertiesInfo;

        /// <summary>
        /// The key under which DependencyObject instances are registered in Initialize and read
        /// back in Analyse.
        /// </summary>
        private static readonly object GID = new object();

        public SilverlightDependencyPropertyAnalyser() : base("Silverlight dependency properties", Priority.Fifth) {}

        protected override void Initialize() {
            AnalysisUserInfo userInfo = UserInfo;

            doType = MatchType("System.Windows.DependencyObject,System.Windows");
            dovalueTable = GetField(doType, "_valueTable");
            dpType = MatchType("System.Windows.DependencyProperty,System.Windows");
            cdpType = MatchType("System.Windows.CustomDependencyProperty,System.Windows");
            cadpType = MatchType("System.Windows.CustomAttachedDependencyProperty,System.Windows");

            dptypeInfo = new MatchedField[3];
            // _ownerType is looked up on the custom property type, while _propertyType and _name
            // come from the base property type.
            dptypeInfo[OwnerType] = GetField(cdpType, "_ownerType");
            dptypeInfo[PropertyType] = GetField(dpType, "_propertyType");
            dptypeInfo[PropertyName] = GetField(dpType, "_name");

            // Don't need _readOnly, _attached, because we only support the custom types
            canAnalyze = (doType != null) && (dovalueTable != null) && (dpType != null)
                         && (dptypeInfo[PropertyType] != null) && (dptypeInfo[PropertyName] != null);

            // Instances are registered only when analysis is possible, so Analyse never asks for
            // an unregistered key.
            if (canAnalyze) {
                RegisterInstancesTypes(GID, doType, true);
            }
            
            // Created even when analysis is disabled.
            rDependencyPropertyPropertiesInfo = new InstanceDataRetriever(this.Comparison);
        }

        public override void Analyse() {
            if (!canAnalyze) {
                return;
            }

            AnalysisUserInfo userInfo = UserInfo;

            // One filter gathers the synthetic references of all dependency objects and is handed
            // to the comparison in a single call after the loop.
            ReferencesFilter newRefFilter = new ReferencesFilter();

            foreach (TypeInstanceId doId in userInfo.GetInstances(GID)) {
                CalculateFromDependencyObject(doId, newRefFilter);
            }

            Comparison.AddExtraInstances(newRefFilter);
        }

        /// <summary>
        /// Follows the path from the object to its _valueTable and then to that table's "entries"
        /// array. Each reference out of the array is resolved to a structured field and collected
        /// by its array index. Entries with both a custom property and a value get a custom field
        /// from the object to the value, plus a plain reference from the array to the value.
        /// </summary>
        private void CalculateFromDependencyObject(TypeInstanceId doId, ReferencesFilter newRefFilter) {
            ProfiledProcess prc = Process;
            ProfilerComparison pc = Comparison;
            AnalysisUserInfo userInfo = UserInfo;
            TypeInstanceAccessor accessor = GetTypeInstanceAccessor(doId);
            RuntimeType doTi = prc.GetRuntimeType(accessor.TypeId);

            TypeInstanceId valueTableId = GetReferencedInstance(doId, dovalueTable);
            if (valueTableId != TypeInstanceId.Empty) {
                TypeInstanceId unknownDataArrayId = GetReferencedInstance(valueTableId, "entries");
                if (unknownDataArrayId != TypeInstanceId.Empty) {
                    TypeInstanceAccessor daAccessor = GetTypeInstanceAccessor(unknownDataArrayId);
                    RuntimeType fedTi = prc.GetRuntimeType(daAccessor.TypeId);

                    Dictionary<int, CollectedEntry> collected = new Dictionary<int, CollectedEntry>();

                    foreach (ArraySearchResult asr in daAccessor.GetReferences(null)) {
                        StructuredField fff = asr.GetReference(fedTi, prc, null, true);
                        fff.GetFullName();

                        ArrayIndexField aif = fff.Field as ArrayIndexField;
                        // Only references with exactly one array index and a nested field are
                        // used, so each one belongs to a single entry.
                        if (aif != null && aif.HasArrayIndices && fff.NestedStructuredField != null) {
                            int[] ais = aif.GetIndices();
                            if (ais.Length == 1) {
                                int index = ais[0];
                                CollectedEntry dnt;
                                if (!collected.TryGetValue(index, out dnt)) {
                                    dnt = new CollectedEntry();
                                    collected.Add(index, dnt);
                                }
                                string name = fff.NestedStructuredField.GetFullName(SyntaxLanguage.IL);
                                if (name == "key") {
                                    // GetProperty returns null for properties that are not custom;
                                    // such entries are then skipped below.
                                    dnt.Info = GetProperty(asr.InstanceId);
                                }
                                else if (name == "value._value") {
                                    dnt.Id = asr.InstanceId;
                                }
                            }
                        }
                    }

                    foreach (KeyValuePair<int, CollectedEntry> kvp in collected) {
                        CollectedEntry val = kvp.Value;
                        if (val.Info != null && val.Id != TypeInstanceId.Empty) {
                            DSTPropInfo dpp = val.Info;
                            // For an attached property, the field is added to the object's own
                            // runtime type and named after the owner type. For example, owner type
                            // MyPanel with property Column gives the field name "MyPanel.Column".
                            if (dpp.AttachedProperty) {
                                string ownerName = dpp.ManagedDependencyPropertyType.ToString(SyntaxLanguage.CSharp, TypeNameOptions.IncludeNestedName | TypeNameOptions.IncludeGenericArguments | TypeNameOptions.UseBuiltInInternalTypeNames) + "." + dpp.PropertyName;
                                StructuredField sf = prc.GetOrAddCustomField(doTi, dpp.PropertyType, ownerName, FieldAttributes.Public);
                                newRefFilter.AddFieldReference(doId, val.Id, sf);
                                newRefFilter.AddInstanceReference(unknownDataArrayId, val.Id);
                            }
                            else {
                                // For an ordinary property, the field is added to the owner type
                                // under the bare property name.
                                StructuredField sf = prc.GetOrAddCustomField(dpp.ManagedDependencyPropertyType, dpp.PropertyType, dpp.PropertyName, FieldAttributes.Public);
                                newRefFilter.AddFieldReference(doId, val.Id, sf);
                                newRefFilter.AddInstanceReference(unknownDataArrayId, val.Id);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null unless the instance can be assigned to the custom attached type (marked
        /// attached) or to the custom property type. It also returns null when any of the owner
        /// type, property type or name cannot be read.
        /// </summary>
        private DSTPropInfo GetProperty(TypeInstanceId dpId) {
            AnalysisUserInfo userInfo = this.UserInfo;
            TypeInstanceAccessor accessor = GetTypeInstanceAccessor(dpId);
            ProfiledProcess prc = Process;
            RuntimeType dpTi = prc.GetRuntimeType(accessor.TypeId);

            bool attached = false;

            if (cadpType.CanAssignTo(dpTi)) {
                attached = true;
            }
            else if (!cdpType.CanAssignTo(dpTi)) {
                return null;
            }

            // All fields are named _<field name>.
            // _propertyType TYPE
            // _name STRING
            // _readOnly Boolean
            // _ownerType TYPE, only set for the Custom*Types.

            if (GetReferencedInstances(dpId, dptypeInfo, dptypeInfoId)) {
                TypeInstanceId ownerTypeId = dptypeInfoId[OwnerType];
                TypeInstanceId propTypeId = dptypeInfoId[PropertyType];
                TypeInstanceId propNameId = dptypeInfoId[PropertyName];

                // All three fields must reference something. A missing _ownerType therefore
                // rejects the property, even though the field only exists on the custom types.
                if (ownerTypeId != TypeInstanceId.Empty && propTypeId != TypeInstanceId.Empty && propNameId != TypeInstanceId.Empty) {
                    // These lookups may yield null, which is checked before the name is read.
                    RuntimeType ownerTy = Process.ReallyGetMaybeRuntimeType(ownerTypeId);
                    RuntimeType propertyTy = Process.ReallyGetMaybeRuntimeType(propTypeId);

                    string propName = null;

                    if (ownerTy != null && propertyTy != null) {
                        // The name instance must expose exactly one field, whose value must be a
                        // string. Otherwise the property is rejected.
                        RetrievedFieldDataCollection fds = rDependencyPropertyPropertiesInfo.RetrieveFields(propNameId, Int32.MaxValue).InstanceFields;
                        if (fds.Count == 1) {
                            propName = fds[0].Value as string;
                        }

                        if (propName != null) {
                            return new DSTPropInfo(propName, ownerTy, propertyTy, attached);
                        }
                    }
                }
            }

            return null;
        }
    }
}
