/*
 * Finds WPF data bindings whose source objects are observed through a property descriptor's
 * value-changed handler table, and reports them as leaks, potential leaks or missing change
 * notification. Initialize resolves the runtime types and fields by name and registers the
 * value-changed record instances to collect. Analyse then runs three phases. First, each record
 * yields its source instance and its binding targets, read from the record's listener list.
 * Second, reference walks decide whether each source is rooted other than through the record and
 * handler table, and which targets are reachable from it. Third, ReportIssues sorts each source
 * and its targets into one of the three issue families, which the static constructor registers
 * with their summaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using A;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Each analyser instance keeps the matched fields from Initialize, and Analyse reads them, so
    /// Initialize must succeed (isInitialized) before any analysis is done.
    /// </summary>
    internal class WpfBindingLeakAnalyser : IssueAnalyser
    {
        /// <summary>
        /// The key is compared by object identity, and it links the RegisterInstancesTypes call in
        /// Initialize to the GetInstances call in Analyse.
        /// </summary>
        private static readonly object ValueChangedRecordsKey = new object();

        /// <summary>
        /// The handler table held by a PropertyDescriptor, which FindPropertyDescriptorBuckets
        /// follows down to its buckets array.
        /// </summary>
        private MatchedField valueChangedHandlersField;
        /// <summary>
        /// The record's _source, which may be held through a weak reference and is resolved with
        /// ResolveWeakReference.
        /// </summary>
        private MatchedField recordSourceField;
        private MatchedField recordPropertyDescriptorField;
        private MatchedField hashtableBucketsField;
        private MatchedField recordListenersField;
        private MatchedField listenerListField;
        private MatchedField workerTreeContextField;
        private MatchedField workerParentField;
        private MatchedField workerHostField;
        private MatchedField targetPropertyField;
        private MatchedField dependencyPropertyNameField;
        private MatchedField propertyPathField;
        private MatchedField frugalListStoreField;
        private MatchedField bindingExpressionField;
        /// <summary>
        /// Set only when both the PropertyDescriptor type and the ValueChangedRecord type are
        /// found; when it is false, Analyse does nothing.
        /// </summary>
        private bool isInitialized;

        /// <summary>
        /// Collects everything found for one binding source instance; one entry is created per
        /// distinct source in Analyse.
        /// </summary>
        private class BindingSourceInfo
        {
            /// <summary>
            /// The value-changed records that point to this source; the referrer walk does not
            /// follow them, so they do not count as rooting the source.
            /// </summary>
            internal InstanceSet recordIds = new InstanceSet();

            /// <summary>
            /// The handler-table bucket arrays found for this source's records; the referrer walk
            /// skips these too.
            /// </summary>
            internal InstanceSet bucketIds = new InstanceSet();

            /// <summary>
            /// Every binding target found through the listener lists of this source's records.
            /// </summary>
            internal InstanceSet bindingTargets = new InstanceSet();

            /// <summary>
            /// Targets found by the outgoing-reference walk from the source; together with
            /// unreachableTargets they split bindingTargets.
            /// </summary>
            internal InstanceSet reachableTargets = new InstanceSet();

            /// <summary>
            /// Starts as a copy of bindingTargets, and each target is removed when the outgoing
            /// walk reaches it.
            /// </summary>
            internal InstanceSet unreachableTargets = new InstanceSet();
            /// <summary>
            /// True when no GC root reaches the source other than through its records and buckets;
            /// this picks between a definite leak and a potential leak.
            /// </summary>
            internal bool isUnrooted;
        }

        /// <summary>
        /// Details of one binding for one target; a target can get several of these when several
        /// records list it.
        /// </summary>
        private struct BindingTargetInfo
        {
            /// <summary>
            /// The PropertyPath string read through the listener's _parent, or "&lt;Unknown&gt;"
            /// when it can't be read.
            /// </summary>
            internal string sourcePath;
            /// <summary>
            /// The DependencyProperty _name reached through the listener's binding expression, or
            /// "&lt;Unknown&gt;".
            /// </summary>
            internal string targetPropertyName;
            internal TypeInstanceId sourceId;
        }

        /// <summary>
        /// The base constructor receives the analyser's display name.
        /// </summary>
        public WpfBindingLeakAnalyser() : base("WPF PropertyDescriptor leaks")
        {
        }

        /// <summary>
        /// Registers nine issues once per type: error, warning and suggestion families, each with a
        /// source issue, a target issue and a combined summary of the two.
        /// </summary>
        static WpfBindingLeakAnalyser()
        {
            // The definite-leak source issue; it is raised for sources that are unrooted and have
            // at least one reachable target.
            var leakSource = new AnalysisIssue(
                InstanceIssueIds.WpfBindingLeakSource,
                AnalysisInfoLevel.Error,
                10,
                "WPF binding source memory leak",
                null,
                new AnalysisIssueDescription(
                    "This {0} has one instance that is the source of a WPF binding, but the type does not implement INotifyPropertyChanged. The target of the binding is reachable from the instance, which will cause a memory leak. Implement INotifyPropertyChanged for the type, or make the binding a OneTime binding to avoid the memory leak. For more information investigate the instance below, and see Microsoft KB938416.",
                    "This {0} has {1} instances that are sources of WPF bindings, but the type does not implement INotifyPropertyChanged. The target of the binding is reachable from the instances, which will cause a memory leak. Implement INotifyPropertyChanged for the type, or make the binding a OneTime binding to avoid the memory leak. For more information investigate the instances below, and see Microsoft KB938416.",
                    false),
                new AnalysisIssueDescription(
                    "This instance is the source of a WPF binding but the type does not implement INotifyPropertyChanged. The target of the binding is reachable from this instance, which will cause a memory leak. Implement INotifyPropertyChanged for this type, or make the binding a OneTime binding to avoid the memory leak. For more information investigate the binding target instances below, and see Microsoft KB938416.",
                    false),
                true);
            // The definite-leak target issue, raised on each target that can be reached from an
            // unrooted source.
            var leakTarget = new AnalysisIssue(
                InstanceIssueIds.WpfBindingLeakTarget,
                AnalysisInfoLevel.Error,
                20,
                "WPF binding target memory leak",
                null,
                new AnalysisIssueDescription(
                    "This {0} has one instance that is the target of a WPF binding where the source type does not implement INotifyPropertyChanged. The instance is reachable from the source, which will cause a memory leak. Implement INotifyPropertyChanged for the source type, or make the binding a OneTime binding to avoid the memory leak. For more information investigate the instances below, and see Microsoft KB938416.",
                    "This {0} has {1} instances that are targets of WPF bindings where the source type does not implement INotifyPropertyChanged. The instances are reachable from the source instance, which will cause a memory leak. Implement INotifyPropertyChanged for the type, or make the binding a OneTime binding to avoid the memory leak. For more information investigate the instances below, and see Microsoft KB938416.",
                    false),
                new AnalysisIssueDescription(
                    "This instance is the target of a WPF binding where the source type does not implement INotifyPropertyChanged. This instance is reachable from the source, which will cause a memory leak. Implement INotifyPropertyChanged for the source type, or make the binding a OneTime binding to avoid the memory leak. For more information investigate the bindings below, and see Microsoft KB938416.",
                    false),
                true);
            AnalysisIssueManager.RegisterIssue(leakSource);
            AnalysisIssueManager.RegisterIssue(leakTarget);
            // The summary bundles the target and source leak issues; ReportIssues adds it only
            // when at least one type was recorded.
            AnalysisIssueManager.RegisterIssue(new CombinedAnalysisIssue(
                SummaryIssueIds.WpfBindingLeakSummary,
                AnalysisInfoLevel.Error,
                new AnalysisIssue[] { leakTarget, leakSource },
                10,
                "WPF binding memory leak",
                new AnalysisIssueDescription("This snapshot has WPF bindings where the source types do not implement INotifyPropertyChanged and the targets of the bindings are reachable from the source instances. This will cause memory leaks. \r\nInvestigate the type below for more information."),
                null,
                null,
                true));

            // Potential-leak issues mirror the leak issues, but they are used when the source is
            // still rooted by some other path.
            var potentialLeakSource = new AnalysisIssue(
                InstanceIssueIds.WpfBindingPotentialLeakSource,
                AnalysisInfoLevel.Warning,
                200,
                "Potential WPF binding source memory leak",
                null,
                new AnalysisIssueDescription(
                    "This {0} has one instance that is the source of a WPF binding, but the type does not implement INotifyPropertyChanged. The target of the binding is reachable from the instance, which may cause a memory leak. Implement INotifyPropertyChanged for the type, or make the binding a OneTime binding to avoid the memory leak. For more information investigate the instance below, and see Microsoft KB938416.",
                    "This {0} has {1} instances that are sources of WPF bindings, but the type does not implement INotifyPropertyChanged. The target of the binding is reachable from the instances, which may cause a memory leak. Implement INotifyPropertyChanged for the type, or make the binding a OneTime binding to avoid the memory leak. For more information investigate the instances below, and see Microsoft KB938416.",
                    false),
                new AnalysisIssueDescription(
                    "This instance is the source of a WPF binding but the type does not implement INotifyPropertyChanged. The target of the binding is reachable from this instance, which may cause a memory leak. Implement INotifyPropertyChanged for the type, or make the binding a OneTime binding to avoid the memory leak. For more information investigate the binding target instances below, and see Microsoft KB938416.",
                    false),
                true);
            var potentialLeakTarget = new AnalysisIssue(
                InstanceIssueIds.WpfBindingPotentialLeakTarget,
                AnalysisInfoLevel.Warning,
                201,
                "Potential WPF binding target memory leak",
                null,
                new AnalysisIssueDescription(
                    "This {0} has one instance that is the target of a WPF binding where the source type does not implement INotifyPropertyChanged. The instance is reachable from the source, which may cause a memory leak. Implement INotifyPropertyChanged for the source type, or make the binding a OneTime binding to avoid the memory leak. For more information investigate the instances below, and see Microsoft KB938416.",
                    "This {0} has {1} instances that are targets of WPF bindings where the source type does not implement INotifyPropertyChanged. The instances are reachable from the source instance, which may cause a memory leak. Implement INotifyPropertyChanged for the type, or make the binding a OneTime binding to avoid the memory leak. For more information investigate the instances below, and see Microsoft KB938416.",
                    false),
                new AnalysisIssueDescription(
                    "This instance is the target of a WPF binding where the source type does not implement INotifyPropertyChanged. This instance is reachable from the source, which may cause a memory leak. Implement INotifyPropertyChanged for the source type, or make the binding a OneTime binding to avoid the memory leak. For more information investigate the bindings below, and see Microsoft KB938416.",
                    false),
                true);
            AnalysisIssueManager.RegisterIssue(potentialLeakSource);
            AnalysisIssueManager.RegisterIssue(potentialLeakTarget);
            AnalysisIssueManager.RegisterIssue(new CombinedAnalysisIssue(
                SummaryIssueIds.WpfBindingPotentialLeakSummary,
                AnalysisInfoLevel.Warning,
                new AnalysisIssue[] { potentialLeakTarget, potentialLeakSource },
                200,
                "Potential WPF binding memory leak",
                new AnalysisIssueDescription("This snapshot has WPF bindings where the source types do not implement INotifyPropertyChanged and the targets of the bindings are reachable from the source instances. This may cause memory leaks. \r\nInvestigate the type below for more information."),
                null,
                null,
                true));

            // Suggestion-level issues for targets that the source cannot reach; these are built
            // without instance sums.
            var missingPropertyChangedSource = new AnalysisIssue(
                InstanceIssueIds.WpfBindingMissingPropertyChangedSource,
                AnalysisInfoLevel.Suggestion,
                60,
                "WPF binding source does not implement INotifyPropertyChanged",
                null,
                new AnalysisIssueDescription(
                    "This {0} has one instance that is the source of a WPF binding, but the instance type does not implement INotifyPropertyChanged. This can delay the garbage collection of the involved instances and increase the risk of a memory leak. It is recommended that INotifyPropertyChanged is implemented for the type. For more information investigate the instance below.",
                    "This {0} has {1} instances that are sources of WPF bindings, but the instance type does not implement INotifyPropertyChanged. This can delay the garbage collection of the involved instances and increase the risk of a memory leak. It is recommended that INotifyPropertyChanged is implemented for the instance types. For more information investigate the instances below.",
                    false),
                new AnalysisIssueDescription(
                    "This instance is the source of a WPF binding but the instance type does not implement INotifyPropertyChanged. This can delay the garbage collection of the involved instances and increase the risk of a memory leak. It is recommended that INotifyPropertyChanged is implemented for the type. For more information investigate the binding target instances below.",
                    false),
                true);
            var missingPropertyChangedTarget = new AnalysisIssue(
                InstanceIssueIds.WpfBindingMissingPropertyChangedTarget,
                AnalysisInfoLevel.Suggestion,
                61,
                "WPF binding target with source that does not implement INotifyPropertyChanged",
                null,
                new AnalysisIssueDescription(
                    "This {0} has one instance that is the target of a WPF binding where the source type does not implement INotifyPropertyChanged. This can delay the garbage collection of the involved instances and increase the risk of a memory leak. It is recommended that  INotifyPropertyChanged is implemented for the source type. For more information investigate the instances below.",
                    "This {0} has {1} instances that are targets of WPF bindings where the source type does not implement INotifyPropertyChanged. This can delay the garbage collection of the involved instances and increase the risk of a memory leak. It is recommended that  INotifyPropertyChanged is implemented for the source type. For more information investigate the instances below.",
                    false),
                new AnalysisIssueDescription(
                    "This instance is the target of a WPF binding where the source type does not implement INotifyPropertyChanged. This can delay the garbage collection of the involved instances and increase the risk of a memory leak. It is recommended that  INotifyPropertyChanged is implemented for the source type. For more information investigate the bindings below.",
                    false),
                true);
            AnalysisIssueManager.RegisterIssue(missingPropertyChangedSource);
            AnalysisIssueManager.RegisterIssue(missingPropertyChangedTarget);
            AnalysisIssueManager.RegisterIssue(new CombinedAnalysisIssue(
                SummaryIssueIds.WpfBindingMissingPropertyChangedSummary,
                AnalysisInfoLevel.Suggestion,
                new AnalysisIssue[] { missingPropertyChangedSource, missingPropertyChangedTarget },
                60,
                "WPF bindings with source that does not implement INotifyPropertyChanged",
                new AnalysisIssueDescription("This snapshot has WPF bindings where the source types do not implement INotifyPropertyChanged. This can delay the garbage collection of the involved instances and increase the risk of a memory leak.  \r\nInvestigate the type below for more information."),
                null,
                null,
                true));
        }

        /// <summary>
        /// Types are matched by full name and assembly. Only the PropertyDescriptor and
        /// ValueChangedRecord types must be present for the fields to be read and the analyser
        /// enabled.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            var pdType = this.MatchType("System.ComponentModel.PropertyDescriptor,System");
            var valueChangedRecordType = this.MatchType("MS.Internal.Data.ValueChangedEventManager+ValueChangedRecord,PresentationFramework");
            var hashTableType = this.MatchType("System.Collections.Hashtable,mscorlib");
            var listenerListType = this.MatchType("System.Windows.WeakEventManager+ListenerList,WindowsBase");
            var propertyPathWorkerType = this.MatchType("MS.Internal.Data.PropertyPathWorker,PresentationFramework");
            var propertyPathType = this.MatchType("System.Windows.PropertyPath,PresentationFramework");
            var frugalListType = this.MatchType("MS.Utility.FrugalObjectList`1,WindowsBase");
            var bindingWorkerType = this.MatchType("MS.Internal.Data.BindingWorker,PresentationFramework");
            var bindingExpressionBaseType = this.MatchType("System.Windows.Data.BindingExpressionBase,PresentationFramework");

            var depPropType = this.MatchType("System.Windows.DependencyProperty,WindowsBase");

            // When either type is missing, the snapshot has no such records, so no fields are read
            // and isInitialized stays false.
            if (pdType != null && valueChangedRecordType != null)
            {
                this.valueChangedHandlersField = this.GetField(pdType, "valueChangedHandlers");

                this.recordSourceField = this.GetField(valueChangedRecordType, "_source");
                this.recordPropertyDescriptorField = this.GetField(valueChangedRecordType, "_pd");
                this.recordListenersField = this.GetField(valueChangedRecordType, "_listeners");

                listenerListField = this.GetField(listenerListType, "_list");
                this.hashtableBucketsField = this.GetField(hashTableType, "buckets");

                this.workerTreeContextField = this.GetField(propertyPathWorkerType, "_treeContext");
                this.workerParentField = this.GetField(propertyPathWorkerType, "_parent");
                this.workerHostField = this.GetField(propertyPathWorkerType, "_host");

                bindingExpressionField = this.GetField(bindingWorkerType, "_bindingExpression");
                propertyPathField = this.GetField(propertyPathType, "_path");
                frugalListStoreField = this.GetField(frugalListType, "_listStore");

                targetPropertyField = this.GetField(bindingExpressionBaseType, "_targetProperty");
                dependencyPropertyNameField = this.GetField(depPropType, "_name");
                // The record instances registered here are the ones that Analyse later gets back
                // through ValueChangedRecordsKey.
                this.RegisterInstancesTypes(ValueChangedRecordsKey, valueChangedRecordType, false);
                this.isInitialized = true;
            }
        }
        
        /// <summary>
        /// Runs the three phases in order. The first phase fills both maps, the second sets the
        /// reachability and rooting state in BindingSourceInfo, and ReportIssues reads both maps.
        /// </summary>
        public override void Analyse()
        {
            if(!this.isInitialized)
            {
                return;
            }

            // Every registered ValueChangedRecord instance in the snapshot; each one is a
            // candidate binding source.
            ICollection<TypeInstanceId> valueChangedRecords = this.GetInstances(ValueChangedRecordsKey);

            // Keyed by the resolved source instance, so records that share a source are merged
            // into one BindingSourceInfo.
            var targetTypeMap = new InstanceDictionary<BindingSourceInfo>();
            // Keyed by binding target id; AddBindingIssues later indexes it for every reachable or
            // unreachable target.
            var instanceTypeMap = new InstanceDictionary<List<BindingTargetInfo>>();

            // One reference iterator with no filter, reused for every record by
            // FindPropertyDescriptorBuckets through IterateReachable.
            InstanceSnapshot.InstanceReferencesIterator root = this.Comparison.PrimarySnapshot.InstanceReferences((ReferencesFilter)null);

            var dataRetriver = new InstanceDataRetriever(Comparison);
            #region Find source + sink info            
            foreach (var rootId in valueChangedRecords)
            {
                // If _source is a weak reference, its target is used; otherwise the referenced
                // instance itself is used.
                var valuetarget = ResolveWeakReference(GetReferencedInstance(rootId, recordSourceField));
                if (valuetarget != TypeInstanceId.Empty)
                {
                    TypeInstanceId htable = TypeInstanceId.Empty;
                    
                    TypeInstanceId pdId = GetReferencedInstance(rootId, recordPropertyDescriptorField);
                    if (pdId != TypeInstanceId.Empty)
                    {
                        // A record counts only when its descriptor's handler table has a bucket
                        // slot reached through a key field. Records that fail this check add
                        // nothing to either map.
                        htable = this.FindPropertyDescriptorBuckets(valuetarget, pdId, rootId, root);
                    }
                    
                    if (htable != TypeInstanceId.Empty)
                    {
                        BindingSourceInfo targetInfo;
                        // The first record seen for a source creates its entry; later records for
                        // the same source add to the same sets.
                        if (!targetTypeMap.TryGetValue(valuetarget, out targetInfo))
                        {
                            targetInfo = new BindingSourceInfo();
                            targetTypeMap.Add(valuetarget, targetInfo);
                        }

                        targetInfo.recordIds.Add(rootId);
                        targetInfo.bucketIds.Add(htable);

                        // Listener chain: the record's _listeners points to a ListenerList, and
                        // that list's _list is the frugal list that EnumerateListeners reads.
                        var mutableListId = GetReferencedInstance(rootId, recordListenersField);
                        var listStore = GetReferencedInstance(mutableListId, this.listenerListField);
                        if (listStore != TypeInstanceId.Empty)
                        {
                            foreach (var e in this.EnumerateListeners(listStore))
                            {
                                // Listener entries may be weak references, so they are resolved
                                // first, as the record's source was.
                                TypeInstanceId elementTarget = this.ResolveWeakReference(e);
                                if (elementTarget != TypeInstanceId.Empty)
                                {
                                    // The _treeContext is resolved through a weak reference too.
                                    // The resolved instance becomes the binding target id, and
                                    // entries without one are dropped.
                                    var workerId = this.ResolveWeakReference(GetReferencedInstance(elementTarget, this.workerTreeContextField));
                                    if (workerId != TypeInstanceId.Empty)
                                    {
                                        var typeName = this.GetSourcePath(elementTarget, dataRetriver);
                                        var propertyName = this.GetTargetPropertyName(elementTarget, dataRetriver);

                                        targetInfo.bindingTargets.Add(workerId);
                                        // Every new target starts as unreachable; the outgoing
                                        // walk below moves it into reachableTargets.
                                        targetInfo.unreachableTargets.Add(workerId);

                                        List<BindingTargetInfo> targets;
                                        if (!instanceTypeMap.TryGetValue(workerId, out targets))
                                        {
                                            targets = new List<BindingTargetInfo>();
                                            instanceTypeMap.Add(workerId, targets);
                                        }

                                        // One entry is added per listener, so a target listed
                                        // under two records for the same source gets two entries
                                        // and two issue links.
                                        targets.Add(new BindingTargetInfo()
                                        {
                                            sourcePath = typeName ?? "<Unknown>",
                                            targetPropertyName = propertyName ?? "<Unknown>",
                                            sourceId = valuetarget,
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            #endregion
            
            // One walker, created with the analysis operation token, is shared by the walks for
            // every source.
            var instanceWalker = new ReferenceWalker(Comparison, null, this.OpToken);
            InstanceSnapshot root2 = Comparison.PrimarySnapshot.Instances;            
            #region Find leaks: find instances that are rooted and remove from possibles
            foreach (var kvp in targetTypeMap)
            {
                var targetInstanceId = kvp.Key;
                var targetInfo = kvp.Value;
                // A source is assumed unrooted until a root referrer is found, either directly or
                // along its incoming references.
                targetInfo.isUnrooted = true;

                // A direct GC root referrer on the source settles it as rooted, and the referrer
                // walk is skipped.
                if (root2.GetRootReferrers(targetInstanceId.ToValue()).Count > 0)
                {
                    targetInfo.isUnrooted = false;
                }
                else
                {
                    // Look for incoming references                  
                    instanceWalker.WalkReferrers(targetInstanceId, false,
                        data =>
                        {
                            // Paths that go through the source's own records or buckets are not
                            // followed, so the descriptor's handler table alone never marks the
                            // source as rooted.
                            if (targetInfo.bucketIds.Contains(data) || targetInfo.recordIds.Contains(data))
                            {
                                return ReferenceWalkerAction.NoFollow;
                            }

                            // The first referrer with a root ends the whole walk, because one
                            // rooted path is enough.
                            if (root2.GetRootReferrers(data.ToValue()).Count > 0)
                            {
                                targetInfo.isUnrooted = false;
                                return ReferenceWalkerAction.Stop;
                            }

                            return ReferenceWalkerAction.Follow;
                        });
                }

                // Look for outgoing references    
                instanceWalker.WalkReferences(targetInstanceId, true, data =>
                {
                    // The outgoing walk starts at the source and follows everything. A target
                    // reached by it is kept alive by the source while the binding holds the
                    // source.
                    if (targetInfo.bindingTargets.Contains(data))
                    {
                        targetInfo.reachableTargets.Add(data);
                        targetInfo.unreachableTargets.Remove(data);
                        // For example, with 3 binding targets the walk stops as soon as the third
                        // one is reached; if some are never reached, it runs until nothing is left
                        // to follow.
                        if (targetInfo.reachableTargets.Count == targetInfo.bindingTargets.Count)
                        {
                            // All binding targets have been found, stop walking
                            return ReferenceWalkerAction.Stop;
                        }
                    }

                    return ReferenceWalkerAction.Follow;
                });
            }
            #endregion
            
            this.ReportIssues(targetTypeMap, instanceTypeMap);
        }
        
        /// <summary>
        /// The path goes from the listener's _host to the BindingWorker's _bindingExpression, then
        /// to its _targetProperty, then to the DependencyProperty _name string. An empty id at any
        /// step is passed on to the next lookup, and a null result becomes "&lt;Unknown&gt;" in
        /// Analyse.
        /// </summary>
        private string GetTargetPropertyName(TypeInstanceId ti, InstanceDataRetriever dataRetriver)
        {
            TypeInstanceId handlerId = this.GetReferencedInstance(ti, workerHostField);

            var workItemId = this.GetReferencedInstance(handlerId, this.bindingExpressionField);
            var targetPropId = this.GetReferencedInstance(workItemId, this.targetPropertyField);
            var namefield = this.GetReferencedInstance(targetPropId, this.dependencyPropertyNameField);
            return dataRetriver.GetString(namefield);
        }
        
        /// <summary>
        /// Follows the listener's _parent to a PropertyPath and reads its _path string.
        /// </summary>
        private string GetSourcePath(TypeInstanceId ti, InstanceDataRetriever dataRetriver)
        {
            TypeInstanceId workerId = GetReferencedInstance(ti, this.workerParentField);
            var propertyPathId = GetReferencedInstance(workerId, propertyPathField);
            return dataRetriver.GetString(propertyPathId);
        }
        
        /// <summary>
        /// For one source, reachable targets fall into either the leak family (unrooted source) or
        /// the potential-leak family (rooted source). Unreachable targets always fall into the
        /// suggestion family, so one source can appear in two families.
        /// </summary>
        private void ReportIssues(InstanceDictionary<BindingSourceInfo> targetTypeMap, InstanceDictionary<List<BindingTargetInfo>> instanceTypeMap)
        {
            var leakTargets = new HashSet<ManagedType>();
            // Each family gathers its own instance links and set of types, and each set is turned
            // into one summary issue at the end.
            var leakLinks = new CombinedIssueSourceBuilder(Comparison, 100);

            var potentialLeakTargets = new HashSet<ManagedType>();
            var potentialLeakLinks = new CombinedIssueSourceBuilder(Comparison, 100);

            var missingPropertyChangedTargets = new HashSet<ManagedType>();
            var missingPropertyChangedLinks = new CombinedIssueSourceBuilder(Comparison, 100);

            foreach (var targetKvp in targetTypeMap)
            {
                var targetInstanceId = targetKvp.Key;
                var targetInfo = targetKvp.Value;
                // An unrooted source with no reachable targets gets no leak issue; its targets, if
                // any, can only be reported as unreachable below.
                if (targetInfo.isUnrooted)
                {
                    if (targetInfo.reachableTargets.Count > 0)
                    {
                        this.AddBindingIssues(targetInstanceId, targetInfo.reachableTargets, InstanceIssueIds.WpfBindingLeakTarget, InstanceIssueIds.WpfBindingLeakSource, leakTargets, leakLinks, instanceTypeMap, true);
                    }
                }
                else if (targetInfo.reachableTargets.Count > 0)
                {
                    // Potential leaks
                    this.AddBindingIssues(targetInstanceId, targetInfo.reachableTargets, InstanceIssueIds.WpfBindingPotentialLeakTarget, InstanceIssueIds.WpfBindingPotentialLeakSource, potentialLeakTargets, potentialLeakLinks, instanceTypeMap, true);
                }

                if (targetInfo.unreachableTargets.Count > 0)
                {
                    this.AddBindingIssues(targetInstanceId, targetInfo.unreachableTargets, InstanceIssueIds.WpfBindingMissingPropertyChangedTarget, InstanceIssueIds.WpfBindingMissingPropertyChangedSource, missingPropertyChangedTargets, missingPropertyChangedLinks, instanceTypeMap, false);
                }
            }

            // Summaries are added after all sources, and only for families that recorded at least
            // one type.
            this.AddSummaryIssue(SummaryIssueIds.WpfBindingLeakSummary, leakTargets, leakLinks);
            this.AddSummaryIssue(SummaryIssueIds.WpfBindingPotentialLeakSummary, potentialLeakTargets, potentialLeakLinks);
            this.AddSummaryIssue(SummaryIssueIds.WpfBindingMissingPropertyChangedSummary, missingPropertyChangedTargets, missingPropertyChangedLinks);
        }

        /// <summary>
        /// Raises one target issue per sink that isn't ignored and one source issue on brokenRoot
        /// that links to every sink. A type and link are recorded only when AddInstanceIssue
        /// reports that the issue was added.
        /// </summary>
        private void AddBindingIssues(TypeInstanceId brokenRoot, InstanceSet sinks, AnalysisIssueId targetIssueId, AnalysisIssueId sourceIssueId, HashSet<ManagedType> targets, CombinedIssueSourceBuilder links, InstanceDictionary<List<BindingTargetInfo>> instanceTypeMap, bool generateInstanceSums)
        {
            // The source issue links to all sinks, including those whose target issue is ignored.
            IssueLink[] sinkLinks = new IssueLink[sinks.Count];
            int i = 0;
            foreach (TypeInstanceId sink in sinks)
            {
                sinkLinks[i] = new BindingSourceIssueLink(sink, generateInstanceSums);

                if (!this.IsIssueIgnored(targetIssueId, sink))
                {
                    // Every sink was added to instanceTypeMap at the same time it was added to
                    // bindingTargets, so this lookup finds an entry.
                    var targetData = instanceTypeMap[sink];

                    // One link per recorded binding, each carrying the target property name, the
                    // source path and the source id.
                    BindingTargetIssueLink[] dataLinks = new BindingTargetIssueLink[targetData.Count];
                    for (int j = 0; j < dataLinks.Length; j++)
                    {
                        var data = targetData[j];
                        dataLinks[j] = new BindingTargetIssueLink(data.targetPropertyName, data.sourcePath, data.sourceId, generateInstanceSums);
                    }

                    if (this.AddInstanceIssue(targetIssueId, sink, dataLinks))
                    {
                        TypeInstanceAccessor sinkTia = this.GetTypeInstanceAccessor(sink);
                        targets.Add(Process.GetManagedType(sinkTia.TypeId));
                        links.Append(sink);
                    }
                }

                // The index advances for every sink, so sinkLinks is filled even when a target
                // issue is skipped.
                i++;
            }

            // The source issue is attempted even when every target issue was ignored.
            if (this.AddInstanceIssue(sourceIssueId, brokenRoot, sinkLinks))
            {
                TypeInstanceAccessor sourceTia = this.GetTypeInstanceAccessor(brokenRoot);
                targets.Add(Process.GetManagedType(sourceTia.TypeId));
                links.Append(brokenRoot);
            }
        }

        /// <summary>
        /// When targetTypes is empty, nothing is added and the builder's links are dropped.
        /// </summary>
        private void AddSummaryIssue(AnalysisIssueId results, HashSet<ManagedType> targetTypes, CombinedIssueSourceBuilder links)
        {
            if (targetTypes.Count > 0)
            {
                var rootIssueTypeIds = targetTypes.ToArray();

                // Each distinct type that had an issue added becomes one type link on the summary.
                this.Result.AddSummaryIssue(results, links.Build(), null, Array.ConvertAll(rootIssueTypeIds, t => new TypeIssueLink(t)));
            }
        }

        /// <summary>
        /// Follows the descriptor's valueChangedHandlers table to its buckets array. It returns
        /// that array when any reference reachable from it leaves through a bucket's key field, and
        /// otherwise returns Empty.
        /// </summary>
        private TypeInstanceId FindPropertyDescriptorBuckets(TypeInstanceId sourceId, TypeInstanceId propertyDescriptorId, TypeInstanceId recordId, InstanceSnapshot.InstanceReferencesIterator root)
        {
            var proc = Process;
            TypeInstanceId hashTableId = this.GetReferencedInstance(propertyDescriptorId, this.valueChangedHandlersField);
            if (hashTableId != TypeInstanceId.Empty)
            {
                TypeInstanceId bucketId = this.GetReferencedInstance(hashTableId, this.hashtableBucketsField);
                if (bucketId != TypeInstanceId.Empty)
                {

                    var bucketAcc = this.GetTypeInstanceAccessor(bucketId);
                    // The runtime type of the buckets array is used to map each outgoing reference
                    // back to the slot field it came from.
                    RuntimeType bucketType = proc.GetRuntimeType(bucketAcc.TypeId);

                    // Resets the shared iterator to the references of this buckets array before
                    // walking them.
                    root.IterateReachable(bucketId);
                    while (root.MoveNext())
                    {
                        RelatedReference bucketSlotField = root.Current;
                        var bucketField = bucketSlotField.GetField(bucketType, proc, 0, false);
                        StructuredField bucketFieldValue = bucketField?.NestedStructuredField;
                        // Only references from a key field count; the match is by field name on
                        // the nested struct field.
                        if (bucketFieldValue != null && bucketFieldValue.Field.Name == "key")
                        {
                            return bucketId;
                        }
                    }
                }
            }

            return TypeInstanceId.Empty;
        }

        /// <summary>
        /// When the comparison reports no weak-reference target for the id, it is returned
        /// unchanged, so callers can pass any instance.
        /// </summary>
        private TypeInstanceId ResolveWeakReference(TypeInstanceId tiId)
        {
            var workerVal = Comparison.GetWeakReferenceTarget(tiId);
            return (workerVal != TypeInstanceId.Empty) ? workerVal : tiId;
        }

        /// <summary>
        /// Lazily yields the entries of a frugal list. The store behind _listStore either holds its
        /// entries directly or keeps them in a single array field.
        /// </summary>
        private IEnumerable<TypeInstanceId> EnumerateListeners(TypeInstanceId listId)
        {
            var listenerInstance = GetReferencedInstance(listId, frugalListStoreField);
            if (listenerInstance != TypeInstanceId.Empty)
            {
                var listenerTIA = this.GetTypeInstanceAccessor(listenerInstance);
                RuntimeType listenerType = Process.GetRuntimeType(listenerTIA.TypeId);
                StructuredField[] fields = listenerType.GetStructuredReferenceFields();
                // A store whose only reference field is an array is replaced by the first instance
                // it references, and that array's elements are yielded. Otherwise the store's own
                // references are yielded.
                if (fields.Length == 1 && fields[0].Field.FieldType?.IsArray == true)
                {
                    listenerInstance = this.GetTypeInstanceAccessor(listenerInstance).GetReferences(null).FirstOrDefault();
                }
                
                // An array field with no reference leaves listenerInstance empty, and nothing is
                // yielded.
                if (listenerInstance != TypeInstanceId.Empty)
                {
                    using (IEnumerator<TypeInstanceId> listData = this.GetTypeInstanceAccessor(listenerInstance).GetReferences(null).GetEnumerator())
                    {
                        while (listData.MoveNext())
                        {
                            // The values are yielded as stored, and Analyse resolves any weak
                            // references among them.
                            yield return listData.Current;
                        }
                    }
                }
            }
        }
    }
}
