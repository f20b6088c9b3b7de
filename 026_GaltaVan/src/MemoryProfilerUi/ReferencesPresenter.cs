/*
 * Keeps a reference tree rooted at the selected instance and hands its items, together with size
 * maps, to G.R. Two background jobs fill in sizes. Ids queued in heldInstances get their
 * size-with-children results merged into allSizes, and ids queued in heldBytesInstances get held
 * bytes computed. Each job is tracked by one field, its completion handler ignores stale senders,
 * and CalculateHeldBytes starts or cancels it according to G.Q and G.d. When
 * OnlyIncludeHeldInstances is set, the tree stays empty until SetInstanceAndHeld supplies the
 * reference set for the same instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using s;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;
using GaltaVan.UI;

namespace MemoryProfilerUi
{
    internal sealed partial class ReferencesPresenter : PresenterBase, IReferencesPresenter, IPresenterComponent, IDisposable
    {
        private static readonly Logger logger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.ReferencesPresenter");

        // All sizes
        private Dictionary<TypeInstanceId, ExtendedSize> allSizes = new Dictionary<TypeInstanceId, ExtendedSize>();
        /// <summary>
        /// Non-null only while a size computation is running; the completion handler compares it
        /// with the sender so that a replaced or cancelled operation is ignored.
        /// </summary>
        private AsyncOp<IDictionary<TypeInstanceId, ExtendedSize>> allSizeOp;
        /// <summary>
        /// The keys form the queue of ids still waiting for size-with-children results; AddInstance
        /// adds them and OnHeldBytesCompleted removes them.
        /// </summary>
        private Dictionary<TypeInstanceId, bool> heldInstances = new Dictionary<TypeInstanceId, bool>();

        // Held bytes
        private AsyncOp heldBytesOp = null;
        /// <summary>
        /// Queue of ids waiting for held bytes; ids already present in base.c.HeldInstances are
        /// never queued.
        /// </summary>
        private Dictionary<TypeInstanceId, bool> heldBytesInstances = new Dictionary<TypeInstanceId, bool>();

        public event EventHandler ReferencesChanged;
        public event EventHandler PresentationChanged; 
        
        private bool isValid = false;

        /// <summary>
        /// Created lazily and only in held-only mode; it is emptied on each refresh and set to null
        /// when the instance changes.
        /// </summary>
        private Dictionary<TypeInstanceId, bool> omittedInstances;

        private TypeInstance referenceObject;

        private readonly ReferencesPresenterSettings settings = ReferencesPresenterSettings.Default;

        private ICollection<TypeInstanceId> singleRootAllReferences;
        private TypeInstance singleRootObject;
        /// <summary>
        /// A view state waiting to be restored in held-only mode until the matching reference set
        /// arrives.
        /// </summary>
        private ReferenceSnapshot pendingState;

        #region Properties

        public ReferencesPresenterSettings Settings
        {
            get { return settings; }
        }

        public ReferenceNode Root
        {
            get { return this.G.T; }
        }

        #endregion Properties

        public override IReferenceSnapshot CreateState()
        {
            return this.G.hI();
        }

        public override void ApplyState(IReferenceSnapshot state)
        {
            this.G.JX(state as ReferenceSnapshot);
        }

        #region Event Handling

        private void OnWindowUpdateUI(object sender, UpdateUICommandEventArgs e)
        {
            // The command is enabled only when a root node exists and carries an instance.
            e.CommandUpdater.Enabled = this.G.T != null && this.G.T.X != null; 
            e.Handled = true;
        }

        private void OnHeldInstancesBytesCompleted(object sender, OperationCompletedEventArgs e)
        {
            // A completion from an operation that is no longer current is ignored.
            if (heldBytesOp == sender)
            {
                heldBytesOp = null;
                if (e.HasResult)
                {
                    // The queued keys are copied before the queue is replaced, and only ids still
                    // absent from HeldInstances are re-queued. For example, with {a, b} queued and
                    // a result for a, only b remains and a new operation is started for it.
                    TypeInstanceId[] instanceIds = global::i.CollectionExtensions.OO(heldBytesInstances.Keys);
                    heldBytesInstances = new Dictionary<TypeInstanceId, bool>();
                    foreach (TypeInstanceId instanceId in instanceIds)
                    {
                        if (!base.c.HeldInstances.ContainsKey(instanceId))
                        {
                            heldBytesInstances.Add(instanceId, true);
                        }
                    }
                    this.G.Ow();
                    CalculateHeldBytes();
                }
                else
                {
                    // Without a result, the whole queue is dropped rather than retried.
                    heldBytesInstances.Clear();
                }
            }
        }
      
        private void OnHeldBytesCompleted(object sender, OperationCompletedEventArgs<IDictionary<TypeInstanceId, ExtendedSize>> e)
        {
            if (sender == allSizeOp)
            {
                allSizeOp = null;
                if (e.HasResult)
                {
                    foreach (KeyValuePair<TypeInstanceId, ExtendedSize> kvp in e.Result)
                    {
                        // Dictionary.Add throws on a duplicate key; AddInstance keeps ids that are
                        // already sized out of the queue, and Refresh(false) replaces allSizes.
                        allSizes.Add(kvp.Key, kvp.Value); 
                        heldInstances.Remove(kvp.Key);
                    }
                    this.G.Ow();
                    CalculateHeldBytes();
                }
                else
                {
                    // Without a result, the pending ids are discarded.
                    heldInstances.Clear(); 
                }
            }
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            CalculateHeldBytes(); 
        }

        private void OnReferenceObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Rebuilds while keeping the current view state, but only while the instance is still
            // valid.
            if (this.referenceObject != null && this.referenceObject.IsValid)
            {
                Refresh(true);
            }   
        }

        private void OnViewReferencesChanged(object sender, EventArgs e)
        {
            // The local copy keeps a handler that unsubscribes between the null check and the call
            // from causing a null invocation.
            EventHandler temp = ReferencesChanged;
            if (temp != null)
                temp(this, e);
        }

        private void OnViewPresentationChanged(object sender, EventArgs e)
        {
            EventHandler temp = PresentationChanged;
            if (temp != null)
                temp(this, e);
        }

        #endregion Event Handling

        #region Methods

        public void SetInstance(TypeInstance instanceObject)
        {
            // Reference comparison, so setting the same instance again does nothing. The held set
            // is dropped because it belonged to the previous instance.
            if (this.referenceObject != instanceObject)
            {
                this.singleRootAllReferences = null;
                this.referenceObject = instanceObject;
                Refresh(false);
            }
        }

        public ReferenceNode[] GetReferenceItems()
        {
            return this.G.Og(); 
        }

        internal void SetInstanceAndHeld(TypeInstance instanceObject, ICollection<TypeInstanceId> allReferences)
        {
            this.singleRootObject = instanceObject;
            this.singleRootAllReferences = allReferences;
            // Outside held-only mode the reference set is only stored. In held-only mode the tree
            // is rebuilt with no saved state to restore.
            if (this.settings.OnlyIncludeHeldInstances)
            {
                this.pendingState = null;
                RefreshTable(this.pendingState);
            }
        }

        #region Refresh

        private void Refresh(bool withReferenceObject)
        {
            // A new instance discards omitted ids, cancels both size jobs and starts with an empty
            // size map. A refresh for the same instance keeps all of these.
            if (!withReferenceObject)
            {
                this.omittedInstances = null;
                ClearSizes();
                allSizes = new Dictionary<TypeInstanceId, ExtendedSize>(); 
                this.singleRootAllReferences = null;
            }

            if (this.omittedInstances != null)
            {
                this.omittedInstances.Clear();
            }

            isValid = false;

            // The state is captured before the rebuild so that G.JX can reapply it afterwards.
            ReferenceSnapshot savedState = withReferenceObject ? this.G.hI() : null;

            // G.l is true when the primary snapshot is empty or the comparison has any reference
            // field.
            this.G.l = base.c.PrimarySnapshot == SnapshotHeader.Empty || base.c.HasAnyReferenceField;
            RefreshTable(savedState);

            this.G.A = this.isValid; 
        }

        private void RefreshTable(ReferenceSnapshot savedState)
        {
            if (this.settings.OnlyIncludeHeldInstances)
            {
                // Without a reference set, or with one built for a different instance, G is
                // cleared and the state is parked in pendingState until SetInstanceAndHeld
                // rebuilds.
                if (singleRootAllReferences == null || singleRootObject != referenceObject)
                {
                    this.pendingState = savedState;
                    this.G.R(null, null, null, false);
                    return;
                }
            }

            if (this.referenceObject != null)
            {
                if (this.settings.OnlyIncludeHeldInstances)
                {
                    if (omittedInstances == null)
                    {
                        omittedInstances = new Dictionary<TypeInstanceId, bool>();
                    }
                    else
                    {
                        omittedInstances.Clear();
                    }
                }

                TypeInstance rootSourceObject = referenceObject; 
                string rootText = GetDetailsRootText(base.c, rootSourceObject);
                ReferenceNode rootItem = new ReferenceNode(this, null, this.referenceObject, rootText, 
                    false, null); 
               
                IList<ReferenceNode> items = AM(rootItem); 

                // Sizes already computed and held-instance data from the comparison are passed
                // along with the items.
                this.G.R(items, allSizes, new global::i.HeldInstancesMap<TypeInstanceId, ExtendedSize>(base.c.HeldInstances), false); 

                if (savedState != null)
                {
                    this.G.JX(savedState);
                }
            }
            else
            {
                this.G.R(null, null, null, false);
            }
        }

        #endregion Refresh

        /// <summary>
        /// The root label comes from InstanceFormatter.S with options P and x set; the tooltip text
        /// it produces is discarded.
        /// </summary>
        private string GetDetailsRootText(ProfilerComparison comparison, TypeInstance instance)
        {
            string rootText = null;
            string text, toolTipText;
            InstanceFormatter.S(base.c, C, instance, new CriteriaOptions() { P = true, x = true }, out text, out toolTipText);
            rootText = text;
            return rootText;
        }

        /// <summary>
        /// The checks run in order: wrapped resources always count as references; a GC handle
        /// counts only outside held-only mode and only when it has a target; in held-only mode a
        /// reference counts only if it is in singleRootAllReferences, which RefreshTable guarantees
        /// is set before items exist.
        /// </summary>
        internal bool HasReferences(ReferenceNode item)
        {
            TypeInstance instance = item.X;
            if (instance != null)
            {
                if (instance.WrappedResourceInstancesCount > 0)
                {
                    return true;
                }

                if (instance.ManagedType.IsGCHandlePseudoType)
                {
                    return !this.settings.OnlyIncludeHeldInstances && base.c.GetGCHandleTarget(instance.InstanceId) != TypeInstanceId.Empty;
                }

                if (this.settings.OnlyIncludeHeldInstances)
                {
                    // A zero count returns early, so no reference enumeration takes place.
                    if (instance.ReferencesCount == 0)
                    {
                        return false;
                    }

                    foreach (TypeInstanceId iid in instance.GetReferences(ReferencesOption.All))
                    {
                        if (singleRootAllReferences.Contains(iid))
                        {
                            return true;
                        }
                    }
                    return false;
                }

                return instance.GetReferencesCount(ReferencesOption.All) > 0;
            }
            return false;
        }

        /// <summary>
        /// At most one operation of each kind runs at a time. Turning G.Q or G.d off cancels the
        /// running operation but keeps its queue, so turning it on again resumes with the same ids.
        /// </summary>
        private void CalculateHeldBytes()
        {
            if (this.G.Q)
            {
                if (allSizeOp == null && heldInstances.Count > 0)
                {
                    // Requests sizes with children for the ids queued at this moment; ids added
                    // later wait for the next call.
                    allSizeOp = base.c.CalculateSizeWithChildrenAsync(global::i.CollectionExtensions.OO(heldInstances.Keys), null, null, null);
                    allSizeOp.Completed += OnHeldBytesCompleted;
                }
            }
            else if (allSizeOp != null)
            {
                allSizeOp.Cancel();
                allSizeOp = null;
            }

            if (this.G.d) 
            {
                if (heldBytesOp == null && heldBytesInstances.Count > 0)
                {
                    heldBytesOp = base.c.CalculateHeldBytesAsync(global::i.CollectionExtensions.OO(heldBytesInstances.Keys), 
                        null, null);
                    heldBytesOp.Completed += OnHeldInstancesBytesCompleted;
                }
            }
            else if (heldBytesOp != null)
            {
                heldBytesOp.Cancel();
                heldBytesOp = null;
            }
        }

        /// <summary>
        /// Cancels both operations and empties both queues; allSizes is left alone, and
        /// Refresh(false) replaces it separately.
        /// </summary>
        private void ClearSizes()
        {
            if (allSizeOp != null) 
            {
                allSizeOp.Cancel(); 
                allSizeOp = null; 
            }
            heldInstances.Clear();

            if (heldBytesOp != null)
            {
                heldBytesOp.Cancel();
                heldBytesOp = null;
            }
            heldBytesInstances.Clear();
        }

        /// <summary>
        /// Queues the id for held bytes unless it is already held or queued, and for size unless it
        /// is already sized or queued. No operation starts until CalculateHeldBytes runs.
        /// </summary>
        private void AddInstance(TypeInstanceId instanceId) 
        {
            if (!base.c.HeldInstances.ContainsKey(instanceId) && !heldBytesInstances.ContainsKey(instanceId))
            {
                heldBytesInstances[instanceId] = false; 
            }

            if (!allSizes.ContainsKey(instanceId) && !heldInstances.ContainsKey(instanceId) )
            {
                heldInstances[instanceId] = false;
            }
        }

        #endregion Methods

        #region IDisposable support

        /// <summary>
        /// Calls base cleanup first, then cancels the background size jobs and detaches the oy, ob
        /// and OnSizeChanged handlers from G.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            this.ClearSizes();
            this.singleRootAllReferences = null;
            
            this.G.hD(new UpdateUICommandEventHandler(oy)); 
            this.G.hq(new ProcessUICommandEventHandler(ob)); 
            this.G.v -= OnSizeChanged;
        }
        
        #endregion IDisposable support 
    }
}
