using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;

using DevExpress.Mvvm;

using GaltaVan.Collections;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Presenters;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The referrers tree of the selected type instance or resource instance: the instances that
    /// refer to it, their referrers in turn, and the roots that hold them.
    /// </summary>
    internal sealed class ReferrersPresenter : RefsPresenterBase<ReferrersNode>, IReferrersPresenter
    {
        /// <summary>
        /// Caps the referrers listed per node. A capped list ends with a truncation item.
        /// </summary>
        private const int MaxReferrers = 2000;

        private readonly ReferrersViewModel referrersViewModel;

        private readonly ReferrersPresenterSettings m_settings = new ReferrersPresenterSettings();

        private TypeInstance? m_selectedInstance;
        private ResourceInstanceBase? m_selectedResource;
        private bool m_onlyIdentifiedRoots;

        public ReferrersPresenter(ProfilerMainPresenter mainPresenter, ReferrersViewModel referrersViewModel)
            : base(mainPresenter, referrersViewModel)
        {
            GaltaVan.Diagnostics.ArgumentChecker.NotNull(referrersViewModel, nameof(referrersViewModel));
            this.referrersViewModel = referrersViewModel;

            this.referrersViewModel.PropertyChanged += referrersViewModel_PropertyChanged;
            this.referrersViewModel.Settings = m_settings;

            InitCommandBindings();
        }

        public event EventHandler? ExpandedNodesChanged;
        public event EventHandler? SelectionChanged;

        public ReferrersPresenterSettings Settings => this.m_settings;

        public ReferrersNode? SelectedNode => this.referrersViewModel.SelectedNode;

        public ReferrersNode[] GetExpandedNodes()
        {
            // Never returns null: with no expanded nodes an empty array is returned.
            return ArrayUtilities.ToArray<ReferrersNode>(this.referrersViewModel.ExpandedNodes) ?? ArrayUtilities<ReferrersNode>.Empty;
        }

        private void referrersViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // A null or empty property name stands for all properties, so both events are raised.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(ReferrersViewModel.ExpandedNodes))
                this.ExpandedNodesChanged?.Invoke(this, EventArgs.Empty);
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(ReferrersViewModel.SelectedNode))
                this.SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void InitCommandBindings()
        {
            this.referrersViewModel.ExpandingCommand = new DelegateCommand<ReferrersNode>(node =>
            {
                ExecuteTask(opInfo => node.UpdateChildrenAsync(TypeInstanceId.Empty, opInfo));
            });

            this.referrersViewModel.ShowDetailsCommand = new DelegateCommand(ShowDetails, CanShowDetails);

            // SelectedNode is dereferenced with ! on the assumption that the can-execute check
            // held when the command ran.
            this.referrersViewModel.ExpandToRootCommand = new DelegateCommand(
                () => ExecuteTask(opInfo => ExpandToRootAsync(this.SelectedNode!, opInfo)),
                () => this.SelectedNode?.Instance != null);
        }

        public override DetailsPresenterState? GetPresenterState()
        {
            return new ReferersViewState(this.referrersViewModel.ViewState?.CreateSnapshot());
        }

        public override void ApplyPresenterState(DetailsPresenterState? viewState)
        {
            if (viewState is ReferersViewState referersViewState)
            {
                this.referrersViewModel.ViewState = referersViewState.ReferersTreeState;
            }
        }

        /// <summary>
        /// With onlyIdentifiedRoots, the roots shown are the identified ones only; the tree is
        /// rebuilt when either the instance or the flag changes.
        /// </summary>
        public void SetSelectedInstance(TypeInstance? instance, bool onlyIdentifiedRoots)
        {
            // Also rebuilds when a resource was selected before, so passing null while a resource
            // is shown clears the tree.
            if (this.m_selectedInstance != instance || this.m_selectedResource != null || this.m_onlyIdentifiedRoots != onlyIdentifiedRoots)
            {
                this.m_selectedInstance = instance;
                this.m_selectedResource = null;
                this.m_onlyIdentifiedRoots = onlyIdentifiedRoots;
                this.BuildReferrersTree();
            }
        }

        public void SetSelectedInstance(ResourceInstanceBase? resource, bool onlyIdentifiedRoots)
        {
            if (this.m_selectedResource != resource || this.m_selectedInstance != null || this.m_onlyIdentifiedRoots != onlyIdentifiedRoots)
            {
                this.m_selectedInstance = null;
                this.m_selectedResource = resource;
                this.m_onlyIdentifiedRoots = onlyIdentifiedRoots;
                this.BuildReferrersTree();
            }
        }

        private void BuildReferrersTree()
        {
            // Operations for the old tree are cancelled first, so their results cannot land in the
            // new tree.
            CancelActiveOps();

            ReferrersNode? topNode = null;
            if (this.m_selectedInstance != null)
            {
                topNode = new ReferrersNode(this, null, this.m_selectedInstance, GetInstanceValueText(this.m_selectedInstance, CreateFieldTextProvider()), null);
            }
            else if (this.m_selectedResource != null)
            {
                topNode = new ReferrersNode(this, this.m_selectedResource, this.m_selectedResource.ToString());
            }

            if (topNode != null)
            {
                // The top node is shown at once; its children load asynchronously.
                this.UpdateRootNodes(topNode, topNode.Referrers);
                ExecuteTask(opInfo => topNode.UpdateChildrenAsync(TypeInstanceId.Empty, opInfo));
            }
            else
            {
                this.ClearRootNodes();
            }
        }

        private FieldTextProvider CreateFieldTextProvider()
        {
            return new FieldTextProvider(this.Comparison, this.Process, this.NameProvider);
        }

        private static string? GetInstanceValueText(TypeInstance instance, FieldTextProvider fieldTextProvider)
        {
            // Instances without a managed type get no value text.
            if (instance.ManagedType == null)
                return null;

            return fieldTextProvider.GetReferenceNodeName(instance, new ReferenceNodeNameOptions { IncludeValueType = true, IncludeId = true }).ValueText;
        }

        /// <summary>
        /// A root node is a leaf; an instance has children when it has reachable referrers or
        /// identified roots, a resource when instances wrap it.
        /// </summary>
        internal bool HasChildNodes(ReferrersNode node)
        {
            if (node.IsRootReference)
                return false;

            TypeInstance? instance = node.Instance;
            if (instance != null)
                return instance.HasReachableReferrers || instance.IdentifiedRootReferrersCount > 0;

            return node.ResourceInstance != null && node.ResourceInstance.WrapperInstances.Count > 0;
        }

        internal Task<IList<ReferrersNode>> GetReferrerNodesAsync(ReferrersNode parentNode, TypeInstanceId importantInstance, OpInfoToken opInfo)
        {
            // Captured on the calling thread, so later changes do not affect a load already
            // started.
            FieldTextProvider fieldTextProvider = CreateFieldTextProvider();
            bool gcHandleIdentificationEnabled = this.EnableGCHandleIdentification;
            bool onlyIdentifiedRoots = this.m_onlyIdentifiedRoots;

            return Task.Run<IList<ReferrersNode>>(() =>
            {
                // Cancellation is checked only at the start; a token cancelled before the start
                // keeps the task from running.
                opInfo.CheckCancelled();
                var childNodes = new List<ReferrersNode>();

                if (parentNode.ResourceInstance != null)
                {
                    // The instances that wrap a resource refer to it through their wrapper fields.
                    ResourceInstanceBase resource = parentNode.ResourceInstance;
                    foreach (WrapperInstance wrapper in resource.WrapperInstances)
                    {
                        TypeInstance? wrapperInstance = this.Comparison.GetTypeInstance(wrapper.TypeInstanceId);
                        // Wrappers missing from the comparison are skipped.
                        if (wrapperInstance == null)
                            continue;

                        StructuredField[] wrapperFields = wrapperInstance.GetResourceWrapperFields(resource.InstanceId);
                        childNodes.Add(new ReferrersNode(this, parentNode, wrapperInstance, GetInstanceValueText(wrapperInstance, fieldTextProvider),
                            new ReadOnlyCollection<StructuredField>(wrapperFields)));
                    }

                    return childNodes;
                }

                TypeInstance? instance = parentNode.Instance;
                if (instance == null)
                    return childNodes;

                // At most MaxReferrers referrers are listed, and the wanted instance past the cap
                // too (as the references tree does), so that a reload for it can find it.
                TypeInstanceId[] referrerIds = instance.GetReferrers(MaxReferrers, ReferencesOption.AllReachable, out bool truncated);
                // The full referrer list is fetched only when the capped list was truncated and
                // lacks the wanted instance. The list can then hold MaxReferrers + 1 entries.
                if (truncated && importantInstance != TypeInstanceId.Empty && Array.IndexOf(referrerIds, importantInstance) < 0
                    && Array.IndexOf(instance.GetReferrers(int.MaxValue, ReferencesOption.AllReachable, out _), importantInstance) >= 0)
                    ArrayUtilities.Add(ref referrerIds, importantInstance);
                var addedReferrers = new HashSet<TypeInstanceId>();
                foreach (TypeInstanceId referrerId in referrerIds)
                {
                    // Duplicate referrer ids give one node each.
                    if (!addedReferrers.Add(referrerId))
                        continue;

                    TypeInstance? referrer = this.Comparison.GetTypeInstance(referrerId);
                    if (referrer == null)
                        continue;

                    StructuredField[] fields = referrer.GetReferenceFieldsTo(instance.InstanceId);
                    var node = new ReferrersNode(this, parentNode, referrer, GetInstanceValueText(referrer, fieldTextProvider),
                        new ReadOnlyCollection<StructuredField>(fields));
                    // The wanted instance is placed first.
                    if (referrerId == importantInstance)
                        childNodes.Insert(0, node);
                    else
                        childNodes.Add(node);
                }

                // Unidentified roots are listed too, unless only the identified ones are wanted.
                foreach (RootReferrer rootReferrer in onlyIdentifiedRoots ? instance.GetIdentifiedRootReferrers() : instance.GetRootReferrers())
                {
                    RootPathItemTexts texts = PresentersCommon.GetRootPathItemTexts(this.NameProvider, rootReferrer, this.Comparison, gcHandleIdentificationEnabled);
                    childNodes.Add(new ReferrersNode(this, parentNode, rootReferrer, texts.GetFullName(GaltaVan.Metadata.SyntaxLanguage.CSharp)));
                }

                // The truncation item always comes last.
                if (truncated)
                    childNodes.Add(new ReferrersNode(this, Properties.Resources.TruncatedRootPathItem));

                return childNodes;
            }, opInfo.CancellationToken);
        }

        /// <summary>
        /// The referrers path from the top node's instance up to rootInstance; its first entry is
        /// the deepest.
        /// </summary>
        protected override Task<ReferencesPath<TypeInstanceId>?> GetPathAsync(ReferrersNode topNode, TypeInstanceId rootInstance, OpInfoToken opInfo)
        {
            return GetReferrerPathAsync(topNode, new[] { rootInstance }, opInfo);
        }

        private Task<ReferencesPath<TypeInstanceId>?> GetReferrerPathAsync(ReferrersNode fromNode, ICollection<TypeInstanceId> rootInstances, OpInfoToken opInfo)
        {
            // Nodes without an instance (resource, root and truncation nodes) have no path, and
            // give null.
            TypeInstanceId? fromInstanceId = fromNode.Instance?.InstanceId;
            if (fromInstanceId == null)
                return Task.FromResult<ReferencesPath<TypeInstanceId>?>(null);

            return Task.Run(() =>
            {
                // The read lock is held for the whole search and released when the lambda returns.
                using var acquiredLock = this.Comparison.EnterRead();
                opInfo.CheckCancelled();

                InstancePathsEnumerator instancePathsEnumerator = this.Comparison.CreateInstancePathsEnumerator(false);
                instancePathsEnumerator.ResolveReferenceFields = false;
                // Only the first path enumerated is returned; null when there is none.
                foreach (ReferencesPath<TypeInstanceId> path in instancePathsEnumerator.EnumReferrerPaths(new[] { fromInstanceId.Value }, rootInstances, opInfo))
                {
                    return path;
                }

                return (ReferencesPath<TypeInstanceId>?)null;
            });
        }

        public Task ExpandToRootAsync(TypeInstanceId fromInstanceId)
        {
            ReferrersNode? node = this.FindNodeForInstance(fromInstanceId);
            if (node != null)
            {
                return ExecuteTask(opInfo => ExpandToRootAsync(node, opInfo)).Task;
            }

            // Without a node for the instance, nothing is expanded and an already completed task
            // is returned.
            return Task.FromResult(true);
        }

        /// <summary>
        /// Expands the shortest referrers path from the node to an instance held by an identified
        /// root.
        /// </summary>
        private async Task ExpandToRootAsync(ReferrersNode fromNode, OpInfoToken opInfo)
        {
            // The root set is built on the calling thread before the search starts.
            var rootInstances = new HashSet<TypeInstanceId>(this.Comparison.GetRootInstances(RootClassification.StrongIdentified, false));
            var path = await GetReferrerPathAsync(fromNode, rootInstances, opInfo);
            // Checked again after the await, so a cancelled operation expands nothing.
            opInfo.CheckCancelled();
            if (path != null)
            {
                await ExpandPathAsync(fromNode, path, opInfo);
            }
        }

        private void ShowDetails()
        {
            ReferrersNode? selectedNode = this.SelectedNode;
            if (selectedNode?.Instance != null)
            {
                this.MainPresenter.ShowTypeInstanceDetails(selectedNode.Instance.InstanceId, true, true);
            }
            else if (selectedNode?.RootReferer is GCHandleRootReferrer gcHandleRoot && this.EnableGCHandleIdentification
                && gcHandleRoot.GcHandleInstanceId != TypeInstanceId.Empty)
            {
                this.MainPresenter.ShowTypeInstanceDetails(gcHandleRoot.GcHandleInstanceId, true, true);
            }
        }

        private bool CanShowDetails()
        {
            ReferrersNode? selectedNode = this.SelectedNode;
            return selectedNode != null && !selectedNode.IsTruncated
                && (selectedNode.Instance != null || (selectedNode.RootReferer is GCHandleRootReferrer && this.EnableGCHandleIdentification));
        }

        public override void Dispose()
        {
            // Operations are cancelled before unsubscribing and before the base class unregisters
            // the presenter.
            CancelActiveOps();
            this.referrersViewModel.PropertyChanged -= referrersViewModel_PropertyChanged;
            base.Dispose();
        }
    }
}
