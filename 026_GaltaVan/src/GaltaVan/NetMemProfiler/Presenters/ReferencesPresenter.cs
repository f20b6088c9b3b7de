using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
#if DEBUG
using System.Diagnostics;
#else
using System.Diagnostics;
#endif
using System.Threading.Tasks;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Presenters;
using GaltaVan.NetMemProfiler.Controls;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Threading;
using DevExpress.Mvvm;
using System.ComponentModel;

namespace GaltaVan.NetMemProfiler.Presenters
{
    internal class ReferencesPresenter : RefsPresenterBase<ReferencesNode>, IReferencesPresenter
	{
        private const int MaxReferences = 2000;

        private static readonly Logger dbgLogger = LoggerManager.GetLogger(typeof(ReferencesPresenter).FullName!);

		private readonly ReferencesViewModel referencesViewModel;

        private ReferencesPresenterSettings m_settings = new ReferencesPresenterSettings();

        TypeInstance? m_selectedInstance;

        Dictionary<TypeInstanceId, ExtendedSize> m_reachableSizes = new Dictionary<TypeInstanceId, ExtendedSize>();


        private readonly IReadOnlyList<IFormattedFieldProvider> fieldTransformers;

        public ReferencesPresenter(
			ProfilerMainPresenter mainPresenter,
			ReferencesViewModel referencesViewModel,
            IReadOnlyList<IFormattedFieldProvider> fieldTransformers)
            : base(mainPresenter, referencesViewModel)
        {
            ArgumentChecker.NotNull(referencesViewModel, nameof(referencesViewModel));
			this.referencesViewModel = referencesViewModel;
            this.fieldTransformers = fieldTransformers;

            this.referencesViewModel.PropertyChanged += referencesViewModel_PropertyChanged;
            m_settings.PropertyChanged += settings_PropertyChanged;
            this.referencesViewModel.Settings = m_settings;

            UpdateSelectedInstance(false);

            InitCommandBindings();
        }

        public event EventHandler? ExpandedNodesChanged;
        public event EventHandler? SelectionChanged;
        private void referencesViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(ReferencesViewModel.ExpandedNodes))
                this.ExpandedNodesChanged?.Invoke(this, EventArgs.Empty);
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(ReferencesViewModel.SelectedNode))
                this.SelectionChanged?.Invoke(this, EventArgs.Empty);

        }

        private void InitCommandBindings()
        {
            this.referencesViewModel.ExpandingCommand = new DelegateCommand<ReferencesNode>(node =>
            {
                ExecuteTask(opInfo => node.UpdateChildrenAsync(TypeInstanceId.Empty, GaltaVan.Threading.OpInfoToken.Empty));
            });

            this.referencesViewModel.ShowDetailsCommand = new DelegateCommand(ShowDetails, CanShowDetails);
        }

        public override DetailsPresenterState? GetPresenterState()
        {
            return new ReferencesViewState(this.referencesViewModel.ViewState?.CreateSnapshot());
        }

        public override void ApplyPresenterState(DetailsPresenterState? viewState)
        {

            if (viewState is ReferencesViewState referencesViewState)
            {
                this.referencesViewModel.ViewState = referencesViewState.ReferersTreeState;
            }
        }

        protected internal override void PresenterSettingsChanged(PropertyChangedEventArgs e)
        {
            base.PresenterSettingsChanged(e);
        }

        ICollection<TypeInstanceId>? m_heldInstances;

        internal void SetHeldInstances(TypeInstance instance, ICollection<TypeInstanceId> heldInstances)
        {
            m_heldInstancesInstance = instance;
            m_heldInstances = heldInstances;
            if (m_settings.OnlyIncludeHeldInstances)
            {
                ReferencesViewState? viewState = m_pendingViewState;
                m_pendingViewState = null;
                this.BuildReferencesTree(viewState);
            }
        }

        private void UpdateSelectedInstance(bool keepState)
		{
            CancelActiveOps();

            if (!keepState)
            {
                m_includedHeldInstances = null;
                CancelBackgroundCalculation();
                m_reachableSizes = new Dictionary<TypeInstanceId, ExtendedSize>();
                m_heldInstances = null;
            }

            if (m_includedHeldInstances != null)
                m_includedHeldInstances.Clear();

            m_wrapsResource = false;
            ReferencesViewState? viewState = keepState ? this.GetPresenterState() as ReferencesViewState : null;
            this.BuildReferencesTree(viewState);
        }

        private void BuildReferencesTree(ReferencesViewState? viewState)
        {
            if (m_settings.OnlyIncludeHeldInstances)
            {
                if (m_heldInstances == null || m_heldInstancesInstance != m_selectedInstance)
                {
                    m_pendingViewState = viewState;
                    this.ClearRootNodes();
                    return;
                }
            }

            if (m_selectedInstance != null)
            {
                if (m_settings.OnlyIncludeHeldInstances)
                {
                    if (m_includedHeldInstances == null)
                        m_includedHeldInstances = new Dictionary<TypeInstanceId, bool>();
                    else
                        m_includedHeldInstances.Clear();
                }

                TypeInstance instance = m_selectedInstance;
                var fieldTextProvider = CreateFieldTextProvider();
                string? objectName = GetInstanceValueText(this.Comparison, instance, fieldTextProvider);

                var topNode = new ReferencesNode(this, null, m_selectedInstance, objectName, false, null, null);
                var topNodeRefs = topNode.References;
                this.UpdateRootNodes(topNode, topNodeRefs);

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

        private string? GetInstanceValueText(ProfilerComparison comparison, TypeInstance instance, FieldTextProvider fieldTextProvider)
        {
            string? objectName = null;
            if (instance.ManagedType != null)
                objectName = fieldTextProvider.GetReferenceNodeName(instance, new ReferenceNodeNameOptions { IncludeValueType = true, IncludeId = true }).ValueText;

            return objectName;
        }

        private Task<IList<ReferencesNode>> GetReferenceNodesAsync(
            ReferencesNode instanceNode,
            FieldTextProvider fieldTextProvider,
            TypeInstanceId importantInstance,
            OpInfoToken opInfo)
        {
            async Task<IList<ReferencesNode>> GetReferenceNodesAsyncImpl(TypeInstance? instance)
            {
                List<ReferencesNode> childNodes = new List<ReferencesNode>();

                if (instance != null)
                {
                    bool enableGCHandleIdentification = EnableGCHandleIdentification;

                    List<TypeInstanceId> refIds = new List<TypeInstanceId>();
                    Dictionary<TypeInstanceId, StructuredField[]> uniqueRefIds = new Dictionary<TypeInstanceId, StructuredField[]>();
                    bool refsTruncated = false;
                    if (!instance.ManagedType.IsGCHandlePseudoType)
                    {
                        await Task.Run(() =>
                        {
                            opInfo.CheckCancelled();
                            bool handledInstanceExists = importantInstance == TypeInstanceId.Empty;

                            foreach (TypeInstanceAndField refTypeId in instance.EnumReferences(
                                ReferencesOption.Default))
                            {
                                if (uniqueRefIds.Count >= MaxReferences
                                    && handledInstanceExists)
                                {
                                    refsTruncated = true;
                                    break;
                                }

                                TypeInstance? refInstance = this.Comparison.GetTypeInstance(refTypeId.ToInstanceId);
                                StructuredField? referenceField = refTypeId.Field;

                                TypeInstanceId refInstanceId = refInstance.InstanceId;
                                if (!enableGCHandleIdentification && refInstance.ManagedType.IsGCHandlePseudoType)
                                {
                                    refInstanceId = Comparison.GetGCHandleTarget(refInstanceId);
                                    if (refInstanceId != TypeInstanceId.Empty)
                                    {
                                        refInstance = Comparison.GetTypeInstance(refInstanceId);
                                    }
                                }

                                bool isImportantInstance = importantInstance == refTypeId.ToInstanceId;

                                if (isImportantInstance
                                    || !m_settings.OnlyIncludeHeldInstances
                                    || (m_heldInstances!.Contains(refInstanceId) && !m_includedHeldInstances!.ContainsKey(refInstanceId)))
                                {
                                    if (uniqueRefIds.TryGetValue(refInstanceId, out StructuredField[]? refFields))
                                    {
                                        if (referenceField != null)
                                            ArrayUtilities.Add(ref refFields, referenceField);
                                        uniqueRefIds[refInstance.InstanceId] = refFields;
                                    }
                                    else
                                    {
                                        refFields = (referenceField != null) ? new StructuredField[] { referenceField } : null;
                                        // Set a max value on the number of references that
                                        // should be added to the tree in order to avoid
                                        // performance and memory issues.
                                        if (uniqueRefIds.Count < MaxReferences
                                            || isImportantInstance)
                                        {
                                            uniqueRefIds[refInstance.InstanceId] = refFields;
                                            if (isImportantInstance)
                                            {
                                                refIds.Insert(0, refInstanceId);
                                                handledInstanceExists = true;
                                            }
                                            else
                                            {
                                                refIds.Add(refInstanceId);
                                            }
                                        }
                                        else
                                        {
                                            refsTruncated = true;
                                        }
                                    }
                                }
                            }
                        });
                    }
                    else
                    {
                        opInfo.CheckCancelled();
                        TypeInstanceAndField refTypeId = Comparison.GetGCHandleTargetAndField(instance.InstanceId);
                        TypeInstanceId refInstanceId = refTypeId.ToInstanceId;
                        if (refInstanceId != TypeInstanceId.Empty && !uniqueRefIds.ContainsKey(refInstanceId))
                        {
                            if (!m_settings.OnlyIncludeHeldInstances || (m_heldInstances!.Contains(refInstanceId) && !m_includedHeldInstances!.ContainsKey(refInstanceId)))
                            {
                                StructuredField? referenceField = refTypeId.Field;
                                uniqueRefIds.Add(refInstanceId, referenceField != null ? new StructuredField[] { referenceField } : null!);
                                refIds.Add(refInstanceId);
                            }
                        }
                    }

                    bool useRawFields = PresenterSettings.UseRawReferenceFields;
                    ReferencesFilter filter = Comparison.ReferencesFilter;
                    foreach (TypeInstanceId refInstanceId in refIds)
                    {
                        if (m_includedHeldInstances != null)
                            m_includedHeldInstances[refInstanceId] = true;

                        bool isWeaklyReferenced = false;
                        uniqueRefIds.TryGetValue(refInstanceId, out StructuredField[]? fields);
                        if (fields == null)
                            fields = ArrayUtilities<StructuredField>.Empty;

                        for (int i = 0; i < fields.Length; i++)
                        {
                            _ = fields[i].MostNestedField;
                            if (useRawFields)
                            {
                                if (filter.IsAdditionalReference(instance.InstanceId, refInstanceId))
                                {
                                    isWeaklyReferenced = true;
                                    break;
                                }
                            }
                            else if (filter != null && filter.IsReferenceHidden(instance.InstanceId, refInstanceId))
                            {
                                isWeaklyReferenced = true;
                                break;
                            }
                        }


                        TypeInstance? refInstance = Comparison.GetTypeInstance(refInstanceId);

                        string? objectName = GetInstanceValueText(this.Comparison, refInstance, fieldTextProvider);

                        childNodes.Add(new ReferencesNode(this, instanceNode, refInstance, objectName,
                            isWeaklyReferenced,
                            new System.Collections.ObjectModel.ReadOnlyCollection<StructuredField>(fields),
                            FieldViewsCommon.GetFieldsImage(fields, this.NameProvider)));

                        if (!isWeaklyReferenced)
                            AddSizeCalculationInstance(refInstanceId);
                    }

                    var wrappedResourceInstances = instance.GetWrappedResourceInstances(MaxReferences, out bool truncated);
                    if (wrappedResourceInstances.Length > 0) m_wrapsResource = (wrappedResourceInstances.Length > 0);
                    foreach (ResourceInstanceAndField resourceInstanceId in wrappedResourceInstances)
                    {
                        ResourceInstanceBase resourceInstance = this.Comparison.GetResourceInstance(resourceInstanceId.InstanceId);

                        StructuredField[]? referenceFields = resourceInstanceId.Field != null ? new[] { resourceInstanceId.Field } : null;
                        childNodes.Add(new ReferencesNode(this, instanceNode, resourceInstance,
                            referenceFields != null ? new System.Collections.ObjectModel.ReadOnlyCollection<StructuredField>(referenceFields) : ArrayUtilities<StructuredField>.EmptyCollection,
                            FieldViewsCommon.GetFieldsImage(referenceFields, this.NameProvider)));

                    }
                    if (truncated || refsTruncated)
                    {
                        childNodes.Add(new ReferencesNode(this, Properties.Resources.TruncatedRootPathItem));
                    }
                }
                InitNodesBackgroundCalculation();

                return childNodes;
            }

            return GetReferenceNodesAsyncImpl(instanceNode.Instance);
        }

        internal Task<IList<ReferencesNode>> GetReferenceNodesAsync(
            ReferencesNode instanceNode,
            TypeInstanceId importantInstance,
            OpInfoToken opInfo)
        {
            return GetReferenceNodesAsync(instanceNode, CreateFieldTextProvider(), importantInstance, opInfo);
        }

        internal bool HasChildNodes(ReferencesNode instanceNode)
        {
            TypeInstance? instance = instanceNode.Instance;
            if (instance != null)
            {
                if (instance.WrappedResourceInstancesCount > 0)
                    return true;

                if (instance.ManagedType.IsGCHandlePseudoType)
                {
                    return !m_settings.OnlyIncludeHeldInstances
                        && Comparison.GetGCHandleTarget(instance.InstanceId) != TypeInstanceId.Empty;
                }

                if (m_settings.OnlyIncludeHeldInstances)
                {
                    if (instance.ReferencesCount == 0)
                        return false;

                    foreach (TypeInstanceId refInstanceId in instance.GetReferences(
                        ReferencesOption.Default))
                    {
                        if (m_heldInstances!.Contains(refInstanceId))
                            return true;
                    }

                    return false;
                }
                else
                {
                    return instance.GetReferencesCount(
                        ReferencesOption.Default) > 0;
                }
            }

            return false;
        }


        TypeInstance? m_heldInstancesInstance;

        Dictionary<TypeInstanceId, bool> m_pendingReachable = new Dictionary<TypeInstanceId, bool>();
        Dictionary<TypeInstanceId, bool> m_pendingHeld = new Dictionary<TypeInstanceId, bool>();

        AsyncOp? m_reachableCalculationOp;
        AsyncOp? m_heldCalculationOp;
        Dictionary<TypeInstanceId, bool>? m_includedHeldInstances;
        private ReferencesViewState? m_pendingViewState;
        private bool m_wrapsResource;

        private bool ReachableInstancesVisible
        {

            get
            {
                return false;
            }
        }
        private bool HeldInstancesVisible => true;

        private void InitNodesBackgroundCalculation()
        {
            if (this.ReachableInstancesVisible)
            {
                if (m_reachableCalculationOp == null && m_pendingReachable.Count > 0)
                {
                    this.m_reachableCalculationOp = Comparison.CalculateSizeWithChildrenAsync(ArrayUtilities.ToArray(m_pendingReachable.Keys));
                    this.m_reachableCalculationOp.GetResult(res => this.reachableCalculationOp_Completed(res));
                }
            }
            else
            {
                if (this.m_reachableCalculationOp != null)
                {
                    this.m_reachableCalculationOp.Cancel();
                    this.m_reachableCalculationOp = null;
                }
            }

            if (this.HeldInstancesVisible)
            {
                if (m_heldCalculationOp == null && m_pendingHeld.Count > 0)
                {
                    this.m_heldCalculationOp = Comparison.CalculateHeldBytesAsync(ArrayUtilities.ToArray(m_pendingHeld.Keys));
                    this.m_heldCalculationOp.GetResult(res => this.heldCalculationOp_Completed(res));
                }
            }
            else
            {
                if (this.m_heldCalculationOp != null)
                {
                    this.m_heldCalculationOp.Cancel();
                    this.m_heldCalculationOp = null;
                }
            }
        }

        private void heldCalculationOp_Completed(AsyncResult res)
        {
            if (!res.IsCanceled)
            {
                m_heldCalculationOp = null;
                if (res.HasResult)
                {
                    var newPendingInstances = ArrayUtilities.ToArray(m_pendingHeld.Keys);
                    this.m_pendingHeld = new Dictionary<TypeInstanceId, bool>();
                    foreach (TypeInstanceId instanceId in newPendingInstances)
                    {
                        if (!this.Comparison.HeldInstances.ContainsKey(instanceId))
                            this.m_pendingHeld.Add(instanceId, true);
                    }

                    InitNodesBackgroundCalculation();
                }
                else
                {
                    m_pendingHeld.Clear();
                }
            }
        }

        private void reachableCalculationOp_Completed(AsyncResult res)
        {
            if (!res.IsCanceled)
            {
                m_reachableCalculationOp = null;
                if (res.HasResult)
                {
                    var newPendingInstances = ArrayUtilities.ToArray(m_pendingReachable.Keys);
                    this.m_pendingReachable = new Dictionary<TypeInstanceId, bool>();
                    foreach (TypeInstanceId instanceId in newPendingInstances)
                    {
                        if (!this.Comparison.ReachableInstances.ContainsKey(instanceId))
                            this.m_pendingReachable.Add(instanceId, true);
                    }

                    InitNodesBackgroundCalculation();
                }
                else
                {
                    m_pendingReachable.Clear();
                }
            }
        }

        private void CancelBackgroundCalculation()
        {
            if (this.m_reachableCalculationOp != null)
            {
                this.m_reachableCalculationOp.Cancel();
                this.m_reachableCalculationOp = null;
            }
            this.m_pendingReachable.Clear();

            if (this.m_heldCalculationOp != null)
            {
                this.m_heldCalculationOp.Cancel();
                this.m_heldCalculationOp = null;
            }
            this.m_pendingHeld.Clear();
        }

        private void AddSizeCalculationInstance(TypeInstanceId typeInstanceId)
        {
            if (!this.Comparison.HeldInstances.ContainsKey(typeInstanceId) && !this.m_pendingHeld.ContainsKey(typeInstanceId))
                this.m_pendingHeld[typeInstanceId] = false;

            if (!this.m_reachableSizes.ContainsKey(typeInstanceId) && !this.m_pendingReachable.ContainsKey(typeInstanceId))
                this.m_pendingReachable[typeInstanceId] = false;
        }

        private void referencesView_VisibleFieldsChanged(object sender, EventArgs e)
        {
            InitNodesBackgroundCalculation();
        }

		private void ShowDetails()
		{
			ReferencesNode? selectedNode = this.SelectedNode;
			if (selectedNode != null)
			{
				if (selectedNode.Instance != null)
					this.MainPresenter.ShowTypeInstanceDetails(selectedNode.Instance.InstanceId, true, true);
				else if (selectedNode.ResourceInstance != null)
					this.MainPresenter.ShowResourceInstanceDetails(selectedNode.ResourceInstance.InstanceId, true, true);
			}
        }

		private bool CanShowDetails()
		{
			return this.SelectedNode != null && !this.SelectedNode.IsTruncated;
		}

		/// <summary>
		/// Task based action for getting path from any reference node to current root node.
		/// The root node will be replaced when changing instance selection
		/// </summary>
		protected override Task<ReferencesPath<TypeInstanceId>?> GetPathAsync(ReferencesNode topNode, TypeInstanceId rootInstance, OpInfoToken opInfo)
		{
			async Task<ReferencesPath<TypeInstanceId>?> GetPathAsyncImpl()
			{
				TypeInstanceId? fromInstanceId = topNode.Instance?.InstanceId;
				if (fromInstanceId != null)
				{
					ReferencesPath<TypeInstanceId>? referencesPath = await Task.Run(() =>
					{
						using var acquiredLock = this.Comparison.EnterRead();
						opInfo.CheckCancelled();

						InstancePathsEnumerator instancePathsEnumerator = Comparison.CreateInstancePathsEnumerator(false);
						instancePathsEnumerator.ResolveReferenceFields = false;
						foreach (ReferencesPath<TypeInstanceId> path in instancePathsEnumerator.EnumReferencePaths(fromInstanceId.Value,
							new[] { rootInstance }, opInfo))
						{
							return path;
						}

						return null;
					});

					return referencesPath;
				}
				else
				{
					return null;
				}
			}

			return GetPathAsyncImpl();
		}

        private void settings_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (this.m_selectedInstance != null && this.m_selectedInstance.IsValid)
                UpdateSelectedInstance(true);
        }

        public void SetSelectedInstance(TypeInstance instance)
        {

            if (this.m_selectedInstance != instance)
            {
                this.m_heldInstances = null;
                this.m_heldInstancesInstance = null;
                this.m_selectedInstance = instance;
                UpdateSelectedInstance(false);
            }
        }

        public ReferencesPresenterSettings Settings => this.m_settings;

		public ReferencesNode[] GetExpandedNodes()
		{
			return ArrayUtilities.ToArray<ReferencesNode>(this.referencesViewModel.ExpandedNodes) ?? ArrayUtilities<ReferencesNode>.Empty;
		}
        public ReferencesNode? SelectedNode => this.referencesViewModel.SelectedNode;

        public override void Dispose()
		{
			this.CancelBackgroundCalculation();
			m_heldInstances = null;
			base.Dispose();
		}
	}
}
