/*
 * Builds presenters and graph browsers for a memory profiler's root, instance and reference views.
 * RootsSummaryPresenter turns a selected collapsed root node into an HTML summary grouped by root
 * kind. ReferencesPresenter and ReferersPresenter each track a current instance, register event
 * handlers with lock-free compare-and-swap loops, save and restore state through their model, and
 * refresh when their settings change. InstanceRootPathsBrowser holds root paths handed to it,
 * serves them back synchronously, and turns the selected row into a navigation request.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Windows.Forms;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;
using GaltaVan.UI;
using GaltaVan.Metadata;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Presenters;
using System.Xml.Serialization;

namespace App.Profiling.Ui {
	using System.Collections.Generic;
	public class InstancesCountComparer : GraphBrowserBase {
		/// <summary>
		/// Orders type/count pairs by instance count, largest first, by negating CompareTo; with
		/// counts 5 and 3, CompareTo gives 1, negated to -1, so the 5 entry sorts ahead, and equal
		/// counts give 0.
		/// </summary>
		private static int CompareByInstancesCountDescending(System.Collections.Generic.KeyValuePair<GaltaVan.Metadata.Managed.ManagedType, GaltaVan.Profiler.Memory.Graph.CollapsedInstancesData> first, System.Collections.Generic.KeyValuePair<GaltaVan.Metadata.Managed.ManagedType, GaltaVan.Profiler.Memory.Graph.CollapsedInstancesData> second) {
			return -first.Value.InstancesCount.CompareTo(second.Value.InstancesCount);
		}
	}
}

namespace App.Profiling.Ui {
	public class RootGraphBrowser : GraphBrowserBase {
		internal RootGraphBrowser(GraphViewModel<GaltaVan.Profiler.Memory.TypeInstanceId> viewModel, GraphNodeBuilder nodeBuilder) : 
				base(viewModel, nodeBuilder) {
		}
	}
}

namespace App.Profiling.Ui {
	using System.Collections.Generic;
	public partial class RootsSummaryPresenter : GraphBrowserBase {
		internal RootsSummaryPresenter(GraphViewModel<GaltaVan.Profiler.Memory.TypeInstanceId> viewModel, GraphNodeBuilder nodeBuilder) : 
				base(viewModel, nodeBuilder) {
		}
		/// <summary>
		/// Casts the base K value to the profiler's graph view model, so an
		/// InstanceCastException-free read depends on K holding that exact type; any other type
		/// throws InvalidCastException.
		/// </summary>
		internal GraphViewModel<GaltaVan.Profiler.Memory.TypeInstanceId> Graph {
			get {
				return ((GraphViewModel<GaltaVan.Profiler.Memory.TypeInstanceId>)(this.K));
			}
		}
		/// <summary>
		/// Writes an HTML summary of the roots behind a collapsed root node, grouped into sections;
		/// any node that is not a RootCollapsedGraphNode, including a null node, gets empty text
		/// instead.
		/// </summary>
		protected override void BuildSummary(GraphElement node, GraphElement previousNode) {
			GaltaVan.Profiler.Memory.Graph.RootCollapsedGraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> rootCollapsedGraphNode;
			if (node != null) {
				// The as-cast yields null for other node kinds, which sends control to the branch
				// that clears the summary.
				rootCollapsedGraphNode = (node.o() as GaltaVan.Profiler.Memory.Graph.RootCollapsedGraphNode<GaltaVan.Profiler.Memory.TypeInstanceId>);
			} else {
				rootCollapsedGraphNode = (null as GaltaVan.Profiler.Memory.Graph.RootCollapsedGraphNode<GaltaVan.Profiler.Memory.TypeInstanceId>);
			}
			if (rootCollapsedGraphNode != null) {
				HtmlWriter htmlWriter = new HtmlWriter();
				// One builder and counter per section; each root below is handed to X together
				// with the builder and counter of the section it belongs to.
				StringBuilder sb_staticFields = new StringBuilder();
				int int_staticFieldsCount = 0;
				StringBuilder sb_stackFrames = new StringBuilder();
				int int_stackFramesCount = 0;
				StringBuilder sb_gcHandles = new StringBuilder();
				int int_gcHandleCount = 0;
				StringBuilder sb_weakGcHandles = new StringBuilder();
				int int_weakGcHandleCount = 0;
				GaltaVan.Profiler.Memory.Graph.CollapsedRootGraph<GaltaVan.Profiler.Memory.TypeInstanceId> collapsedRootGraph = this.Graph.U;
				// Each collapsed id is resolved back to its full graph node to reach the root
				// referrer; the cast throws if the lookup returns a node of another type.
				foreach (GaltaVan.Profiler.Memory.Graph.GraphNodeId nodeId in rootCollapsedGraphNode.Nodes) {
					GaltaVan.Profiler.Memory.Graph.RootGraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> rootGraphNode = ((GaltaVan.Profiler.Memory.Graph.RootGraphNode<GaltaVan.Profiler.Memory.TypeInstanceId>)(collapsedRootGraph.GetNode(nodeId)));
					GaltaVan.Profiler.Memory.RootReferrer rootReferrer = rootGraphNode.Root;
					// Local variables, parameters and thread-static fields share the Stack frames
					// section; root types not listed here get no list entries and appear at most
					// as headings further down.
					switch (rootReferrer.RootType) {
						case GaltaVan.Profiler.Memory.RootType.StaticFieldReference:
							X(rootReferrer, sb_staticFields, ref int_staticFieldsCount);
							break;
						case GaltaVan.Profiler.Memory.RootType.MethodLocalVariableReference:
						case GaltaVan.Profiler.Memory.RootType.MethodParameterReference:
						case GaltaVan.Profiler.Memory.RootType.ThreadStaticFieldReference:
							X(rootReferrer, sb_stackFrames, ref int_stackFramesCount);
							break;
						case GaltaVan.Profiler.Memory.RootType.GcHandleReference:
							// A GC handle counts as weak when the WeakGcHandle bit is set in
							// RootFlags, whatever other flags are present; otherwise it goes to
							// the strong handle list.
							if (((rootReferrer.RootFlags&GaltaVan.Profiler.Memory.ReferrerFlags.WeakGcHandle) 
										!= GaltaVan.Profiler.Memory.ReferrerFlags.None)) {
								X(rootReferrer, sb_weakGcHandles, ref int_weakGcHandleCount);
							} else {
								X(rootReferrer, sb_gcHandles, ref int_gcHandleCount);
							}
							break;
					}
				}
				// The nowrap span keeps each root entry on one line in the rendered summary.
				htmlWriter.eY(("<span style=\"" + ("white-space:nowrap" + "\">")));
				// Tracks whether a section was already written, so a break goes between sections
				// but not before the first; with only GC handles and finalizer roots present, the
				// output is the GC handles block, one break, then the Finalizer queue heading.
				bool b_hasSection = false;
				// Sections are shown based on the node's own counts, not the local counters filled
				// above.
				if ((rootCollapsedGraphNode.StaticFieldsCount > 0)) {
					htmlWriter.eY(("<b>" + ("Static fields:</b><br />" + "")));
					htmlWriter.eU(sb_staticFields.ToString());
					b_hasSection = true;
				}
				if ((rootCollapsedGraphNode.MethodsCount > 0)) {
					if (b_hasSection) {
						htmlWriter.eY("<br />");
					}
					htmlWriter.eY(("<b>" + ("Stack frames:</b><br />" + "")));
					htmlWriter.eU(sb_stackFrames.ToString());
					b_hasSection = true;
				}
				if ((rootCollapsedGraphNode.GcHandlesCount > 0)) {
					if (b_hasSection) {
						htmlWriter.eY("<br />");
					}
					htmlWriter.eY(("<b>" + ("GC handles:</b><br />" + "")));
					htmlWriter.eU(sb_gcHandles.ToString());
					b_hasSection = true;
				}
				if ((rootCollapsedGraphNode.WeakGcHandlesCount > 0)) {
					if (b_hasSection) {
						htmlWriter.eY("<br />");
					}
					htmlWriter.eY(("<b>" + ("Weak GC handles:</b><br />" + "")));
					htmlWriter.eU(sb_weakGcHandles.ToString());
					b_hasSection = true;
				}
				// Finalizer queue and unidentified roots are written as headings only, with no
				// list beneath them.
				if ((rootCollapsedGraphNode.FinalizerQueuesCount > 0)) {
					if (b_hasSection) {
						htmlWriter.eY("<br />");
					}
					htmlWriter.eY(("<b>" + ("Finalizer queue" + "</b>")));
					b_hasSection = true;
				}
				if ((rootCollapsedGraphNode.OtherRootsCount > 0)) {
					if (b_hasSection) {
						htmlWriter.eY("<br />");
					}
					htmlWriter.eY(("<b>" + ("Unidentified roots" + "</b>")));
					b_hasSection = true;
				}
				htmlWriter.eY(("</" + ("span" + ">")));
				((ISummaryPresenter)this.q).T = new GaltaVan.Presenters.FormattedText(htmlWriter.ToString(), GaltaVan.Presenters.TextFormat.html);
			} else {
				((ISummaryPresenter)this.q).T = GaltaVan.Presenters.FormattedText.Empty;
			}
		}
	}
}

namespace App.Profiling.Ui {
	using System.Collections.Generic;
	public class GraphNodeBrowser : GraphBrowserBase {
		internal GraphNodeBrowser(GraphViewModel<GaltaVan.Profiler.Memory.TypeInstanceId> viewModel, ReferenceTreeContext context) : 
				base(viewModel, context) {
			// Shares StringFormatter.w as G and sets its option flags to namespace, declaring type
			// and name before the browser is used.
			this.G = StringFormatter.w;
			this.G.F = this.j;
			this.G.T = (((GaltaVan.Metadata.FunctionStringOptions.Namespace 
						| GaltaVan.Metadata.FunctionStringOptions.DeclaringType) 
						| GaltaVan.Metadata.FunctionStringOptions.Name));
		}
	}
}

namespace App.Profiling.Ui {
	public class DisposableGraphBrowser : GraphBrowserBase {
		/// <summary>
		/// Disposes R first, then lets the base class release its own resources.
		/// </summary>
		public override void Dispose() {
			this.R.Dispose();
			base.Dispose();
		}
	}
}

namespace App.Profiling.Ui {
	public partial class InstanceTreePresenter : PresenterBase, AppServices.IInstancePresenter, AppServices.IPresenter, System.IDisposable {
		/// <summary>
		/// Passes the view's y to the base constructor, stores the view in U, then hands this
		/// presenter to the view through pi once U is set.
		/// </summary>
		internal InstanceTreePresenter(MainPresenter mainPresenter, MemoryStatisticsView viewGraphPresenter) : 
				base(mainPresenter, viewGraphPresenter.y) {
			this.U = viewGraphPresenter;
			this.U.pi(this);
		}
	}
}

namespace App.Profiling.Ui {
	using System.Collections.Generic;
	internal sealed partial class ReferencesPresenter : PresenterBase, AppServices.IReferencesPresenter, AppServices.IPresenter, System.IDisposable {
		/// <summary>
		/// Lock-free add: builds a new combined delegate from the snapshot and installs it only if
		/// the field still holds that snapshot; if another thread changed it in between,
		/// CompareExchange returns the newer value and the loop retries with it.
		/// </summary>
		public event System.EventHandler SelectionChanged {
			add {
				System.EventHandler current = this.selectionChangedHandlers;
				System.EventHandler previous;
				do {
					previous = current;
					System.EventHandler combined = ((System.EventHandler)(System.Delegate.Combine(previous, value)));
					current = System.Threading.Interlocked.CompareExchange(ref this.selectionChangedHandlers, combined, previous);
				} while ((current != previous));
			}
			// Same retry loop for removal; removing a handler that is not subscribed leaves the
			// list unchanged and the loop ends on its first pass.
			remove {
				System.EventHandler current = this.selectionChangedHandlers;
				System.EventHandler previous;
				do {
					previous = current;
					System.EventHandler remaining = ((System.EventHandler)(System.Delegate.Remove(previous, value)));
					current = System.Threading.Interlocked.CompareExchange(ref this.selectionChangedHandlers, remaining, previous);
				} while ((current != previous));
			}
		}
		/// <summary>
		/// Uses the same compare-and-swap pattern as SelectionChanged, on the separate
		/// refreshedHandlers field.
		/// </summary>
		public event System.EventHandler Refreshed {
			add {
				System.EventHandler current = this.refreshedHandlers;
				System.EventHandler previous;
				do {
					previous = current;
					System.EventHandler combined = ((System.EventHandler)(System.Delegate.Combine(previous, value)));
					current = System.Threading.Interlocked.CompareExchange(ref this.refreshedHandlers, combined, previous);
				} while ((current != previous));
			}
			remove {
				System.EventHandler current = this.refreshedHandlers;
				System.EventHandler previous;
				do {
					previous = current;
					System.EventHandler remaining = ((System.EventHandler)(System.Delegate.Remove(previous, value)));
					current = System.Threading.Interlocked.CompareExchange(ref this.refreshedHandlers, remaining, previous);
				} while ((current != previous));
			}
		}
		public override AppServices.PresenterState SaveState() {
			return this.model.qF();
		}
		/// <summary>
		/// The as-cast turns a state of any other type into null before it reaches the model.
		/// </summary>
		public override void RestoreState(AppServices.PresenterState state) {
			this.model.tN((state as ReferencesState));
		}
		/// <summary>
		/// Accepts a size result only from the operation still pending; completions from a replaced
		/// or cancelled operation fail the source check and are ignored.
		/// </summary>
		private void OnRootSizesCompleted(object source, GaltaVan.Threading.OperationCompletedEventArgs<IDictionary<GaltaVan.Profiler.Memory.TypeInstanceId, GaltaVan.Profiler.Memory.ExtendedSize>> e) {
			if ((source == this.pendingRootSizes)) {
				// Cleared before the results are applied, so a later request can start a new
				// operation.
				this.pendingRootSizes = null;
				if (e.HasResult) {
					// Each computed size moves out of the pending set into rootSizes, then the
					// model and view are refreshed once for the whole batch.
					foreach (System.Collections.Generic.KeyValuePair<GaltaVan.Profiler.Memory.TypeInstanceId, GaltaVan.Profiler.Memory.ExtendedSize> pair in e.Result) {
						this.rootSizes.Add(pair.Key, pair.Value);
						this.pendingSizes.Remove(pair.Key);
					}
					this.model.Gx();
					this.qb();
				} else {
					// Without a result, all pending sizes are dropped so they can be requested
					// again.
					this.pendingSizes.Clear();
				}
			}
		}
		private void OnModelChanged(object sender, System.EventArgs e) {
			this.qb();
		}
		private void OnUpdateUICommand(object source, GaltaVan.UI.UpdateUICommandEventArgs e) {
			// Command S is enabled only when there is a current item whose a flag is false; the
			// event is marked handled even when the command stays disabled.
			if ((e.Command == UiCommands.S)) {
				if (((this.model.o != null) 
							&& !this.model.o.a)) {
					e.CommandUpdater.enable();
				}
				e.Handled = true;
			}
		}
		/// <summary>
		/// Refreshes only while a valid instance is set, passing true to Cm, whereas a new instance
		/// passes false.
		/// </summary>
		private void OnSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			if (((this.currentInstance != null) 
						&& this.currentInstance.IsValid)) {
				this.Cm(true);
			}
		}
		/// <summary>
		/// Setting the same instance again does nothing; a new one clears heldIds before Cm(false)
		/// reloads.
		/// </summary>
		public void SetInstance(GaltaVan.Profiler.Memory.TypeInstance typeInstance) {
			if ((this.currentInstance != typeInstance)) {
				this.heldIds = null;
				this.currentInstance = typeInstance;
				this.Cm(false);
			}
		}
		public ReferenceItem[] GetReferences() {
			return this.model.Gy();
		}
		public ReferenceItem CurrentItem {
			get {
				return this.model.o;
			}
		}
		/// <summary>
		/// Stores the parent instance and its held ids; only when OnlyIncludeHeldInstances is on
		/// does it reset V to null and pass it to Co.
		/// </summary>
		internal void SetInstanceAndHeldIds(GaltaVan.Profiler.Memory.TypeInstance parentInstance, System.Collections.Generic.ICollection<GaltaVan.Profiler.Memory.TypeInstanceId> heldInstances) {
			this.instance = parentInstance;
			this.heldIds = heldInstances;
			if (this.settings.OnlyIncludeHeldInstances) {
				this.V = null;
				this.Co(this.V);
			}
		}
		/// <summary>
		/// Cancels both kinds of pending work and clears their id sets; because pendingRootSizes
		/// becomes null, a late completion fails the source check in OnRootSizesCompleted.
		/// </summary>
		private void CancelPendingOperations() {
			if ((this.pendingRootSizes != null)) {
				this.pendingRootSizes.Cancel();
				this.pendingRootSizes = null;
			}
			this.pendingSizes.Clear();
			if ((this.pendingOperation != null)) {
				this.pendingOperation.Cancel();
				this.pendingOperation = null;
			}
			this.pendingIds.Clear();
		}
		/// <summary>
		/// Cancels pending work and detaches the handlers registered on the model, including
		/// OnModelChanged from its K event, so the model stops calling into a disposed presenter.
		/// </summary>
		public override void Dispose() {
			base.Dispose();
			this.CancelPendingOperations();
			this.heldIds = null;
			this.model.OJ(new GaltaVan.UI.UpdateUICommandEventHandler(this.OnUpdateUICommand));
			this.model.Os(new GaltaVan.UI.ProcessUICommandEventHandler(BX));
			this.model.K -= new System.EventHandler(this.OnModelChanged);
		}
		public GaltaVan.NetMemProfiler.Presenters.ReferencesPresenterSettings Settings {
			get {
				return this.settings;
			}
		}
		/// <summary>
		/// Re-raises the event with this presenter as sender; the null check covers the case where
		/// no handler is subscribed.
		/// </summary>
		private void OnSelectionChanged(object sender, System.EventArgs e) {
			if ((this.selectionChangedHandlers != null)) {
				this.selectionChangedHandlers.Invoke(this, e);
			}
		}
		private void OnRefreshed(object sender, System.EventArgs e) {
			if ((this.refreshedHandlers != null)) {
				this.refreshedHandlers.Invoke(this, e);
			}
		}
		/// <summary>
		/// Enabled only when a current item exists and its X is not null.
		/// </summary>
		private void OnUpdateSelectionCommand(object source, GaltaVan.UI.UpdateUICommandEventArgs e) {
			e.CommandUpdater.Enabled = ((this.model.o != null) 
						&& (this.model.o.X != null));
			e.Handled = true;
		}
		/// <summary>
		/// Creates the shared logger once per type, under the presenter's full name.
		/// </summary>
		static ReferencesPresenter() {
			logger = GaltaVan.Diagnostics.LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.ReferencesPresenter");
		}
	}
}

namespace App.Profiling.Ui {
	using System.Collections.Generic;
	internal sealed partial class ReferersPresenter : PresenterBase, AppServices.IReferersPresenter, AppServices.IPresenter, System.IDisposable {
		/// <summary>
		/// Backing fields for the two events below, updated only through compare-and-swap loops.
		/// </summary>
		private System.EventHandler referersChangedHandlers;
		private System.EventHandler refreshedHandlers;
		public event System.EventHandler ReferersChanged {
			add {
				System.EventHandler current = this.referersChangedHandlers;
				System.EventHandler previous;
				do {
					previous = current;
					System.EventHandler combined = ((System.EventHandler)(System.Delegate.Combine(previous, value)));
					current = System.Threading.Interlocked.CompareExchange(ref this.referersChangedHandlers, combined, previous);
				} while ((current != previous));
			}
			remove {
				System.EventHandler current = this.referersChangedHandlers;
				System.EventHandler previous;
				do {
					previous = current;
					System.EventHandler remaining = ((System.EventHandler)(System.Delegate.Remove(previous, value)));
					current = System.Threading.Interlocked.CompareExchange(ref this.referersChangedHandlers, remaining, previous);
				} while ((current != previous));
			}
		}
		public event System.EventHandler Refreshed {
			add {
				System.EventHandler current = this.refreshedHandlers;
				System.EventHandler previous;
				do {
					previous = current;
					System.EventHandler combined = ((System.EventHandler)(System.Delegate.Combine(previous, value)));
					current = System.Threading.Interlocked.CompareExchange(ref this.refreshedHandlers, combined, previous);
				} while ((current != previous));
			}
			remove {
				System.EventHandler current = this.refreshedHandlers;
				System.EventHandler previous;
				do {
					previous = current;
					System.EventHandler remaining = ((System.EventHandler)(System.Delegate.Remove(previous, value)));
					current = System.Threading.Interlocked.CompareExchange(ref this.refreshedHandlers, remaining, previous);
				} while ((current != previous));
			}
		}
		public override AppServices.PresenterState SaveState() {
			return this.model.qB();
		}
		public override void RestoreState(AppServices.PresenterState state) {
			this.model.tv((state as ReferersState));
		}
		public ReferrerNode[] GetReferers() {
			return this.model.qc();
		}
		public ReferrerNode Root {
			get {
				return this.model.M;
			}
		}
		/// <summary>
		/// Command S is enabled only when a root exists and its y flag is false; the event is
		/// marked handled either way.
		/// </summary>
		private void OnUpdateUICommand(object source, GaltaVan.UI.UpdateUICommandEventArgs e) {
			if ((e.Command == UiCommands.S)) {
				if (((this.model.M != null) 
							&& !this.model.M.y)) {
					e.CommandUpdater.enable();
				}
				e.Handled = true;
			}
		}
		/// <summary>
		/// Refreshes for a TypeInstance only if it is still valid, but for any resource instance
		/// without a validity check.
		/// </summary>
		private void OnSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			if (((this.currentInstance is GaltaVan.Profiler.Memory.TypeInstance) 
						&& ((GaltaVan.Profiler.Memory.TypeInstance)(this.currentInstance)).IsValid) 
						|| (this.currentInstance is GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceBase)) {
				this.lh(true);
			}
		}
		/// <summary>
		/// Reloads when either the instance or the reachable-instances flag changes; isSameInstance
		/// is true when only the flag changed, so switching the flag from false to true on the same
		/// instance calls lh(true).
		/// </summary>
		public void SetInstance(GaltaVan.Profiler.Memory.TypeInstance typeInstance, bool addReachableInstances) {
			if (((this.currentInstance != typeInstance) 
						|| (this.includeHeld != addReachableInstances))) {
				bool isSameInstance = (typeInstance == this.currentInstance);
				this.currentInstance = typeInstance;
				this.includeHeld = addReachableInstances;
				this.lh(isSameInstance);
			}
		}
		/// <summary>
		/// Same rule as SetInstance, for resource instances, sharing the currentInstance and
		/// includeHeld fields.
		/// </summary>
		public void SetResourceInstance(GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceBase resourceInstance, bool addReachableInstances) {
			if (((this.currentInstance != resourceInstance) 
						|| (this.includeHeld != addReachableInstances))) {
				bool isSameInstance = (resourceInstance == this.currentInstance);
				this.currentInstance = resourceInstance;
				this.includeHeld = addReachableInstances;
				this.lh(isSameInstance);
			}
		}
		/// <summary>
		/// Returns false when the entry's y flag is set or it has no TypeInstance; otherwise true
		/// if the instance has reachable referrers or at least one identified root referrer.
		/// </summary>
		internal bool HasReferrers(ReferrerNode exploreInstanceEntry) {
			if (exploreInstanceEntry.y) {
				return false;
			}
			GaltaVan.Profiler.Memory.TypeInstance typeInstance = exploreInstanceEntry.a;
			if ((typeInstance != null)) {
				return (typeInstance.HasReachableReferrers || (typeInstance.IdentifiedRootReferrersCount > 0));
			}
			return false;
		}
		/// <summary>
		/// Collects the instance ids of the entry and of every parent reached through c, up to the
		/// top of the chain, as a set whose bool values are all true; Dictionary.Add throws
		/// ArgumentException if an id occurs twice on the chain.
		/// </summary>
		private static System.Collections.Generic.Dictionary<GaltaVan.Profiler.Memory.TypeInstanceId, bool> GetPathInstanceIds(ReferrerNode entry) {
			System.Collections.Generic.Dictionary<GaltaVan.Profiler.Memory.TypeInstanceId, bool> expanded = new System.Collections.Generic.Dictionary<GaltaVan.Profiler.Memory.TypeInstanceId, bool>();
			for (ReferrerNode e = entry; (e != null); e = e.c) {
				expanded.Add(e.a.InstanceId, true);
			}
			return expanded;
		}
		public override void Dispose() {
			base.Dispose();
			this.model.OJ(new GaltaVan.UI.UpdateUICommandEventHandler(this.OnUpdateUICommand));
			this.model.Os(new GaltaVan.UI.ProcessUICommandEventHandler(vs));
		}
		public GaltaVan.NetMemProfiler.Presenters.ReferersPresenterSettings Settings {
			get {
				return this.settings;
			}
		}
		/// <summary>
		/// Re-raises the event with this presenter as sender; no handler is called when none is
		/// subscribed.
		/// </summary>
		private void OnReferersChanged(object sender, System.EventArgs e) {
			if ((this.referersChangedHandlers != null)) {
				this.referersChangedHandlers.Invoke(this, e);
			}
		}
		private void OnRefreshed(object sender, System.EventArgs e) {
			if ((this.refreshedHandlers != null)) {
				this.refreshedHandlers.Invoke(this, e);
			}
		}
		static ReferersPresenter() {
			logger = GaltaVan.Diagnostics.LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.ReferersPresenter");
		}
	}
}

namespace GaltaVan.NetMemProfiler.Presenters {
	public partial class InstanceRootPathsBrowser : ProfilerBrowser<GaltaVan.Profiler.Memory.InstanceRootPath> {
		/// <summary>
		/// Passes null as the third base argument, keeps the view's i as the item view, and
		/// attaches the command handlers through Of and OW.
		/// </summary>
		public InstanceRootPathsBrowser(MainPresenter mainPresenter, App.Profiling.Ui.ER<GaltaVan.Profiler.Memory.TypeInstanceId> browserView) : 
				base(mainPresenter, browserView, null) {
			this.m_itemView = browserView.i;
			this.m_itemView.Of(new GaltaVan.UI.ProcessUICommandEventHandler(this.itemView_ProcessUICommand));
			this.m_itemView.OW(new GaltaVan.UI.UpdateUICommandEventHandler(this.itemView_UpdateUICommand));
		}
		/// <summary>
		/// Handles command S only when a snapshot navigator exists: for zx.T rows rooted in a GC
		/// handle it navigates to the handle instance, and for zx.i rows to the entry's instance
		/// id.
		/// </summary>
		private void itemView_ProcessUICommand(object source, GaltaVan.UI.ProcessUICommandEventArgs e) {
			if (((e.Command == App.Profiling.Ui.UiCommands.S) 
						&& (this.SnapshotNavigator != null))) {
				e.Handled = true;
				RootPathViewItem<GaltaVan.Profiler.Memory.TypeInstanceId> viewItem = this.m_itemView.P;
				if ((viewItem != null)) {
					if ((viewItem.ItemType == App.Profiling.Ui.zx.T)) {
						if (((viewItem.RootReferer != null) 
									&& (viewItem.RootReferer.RootType == RootType.GcHandleReference))) {
							GaltaVan.Profiler.Memory.GCHandleRootReferrer gcHandleReferrer = ((GaltaVan.Profiler.Memory.GCHandleRootReferrer)(viewItem.RootReferer));
							// An Empty handle instance id leads to no navigation, though the
							// command is still marked handled.
							if ((gcHandleReferrer.GcHandleInstanceId 
										!= GaltaVan.Profiler.Memory.TypeInstanceId.Empty)) {
								this.SnapshotNavigator.de(gcHandleReferrer.GcHandleInstanceId, true, true);
							}
						}
					} else if ((viewItem.ItemType == App.Profiling.Ui.zx.i)) {
						GaltaVan.Profiler.Memory.RootPathEntry<GaltaVan.Profiler.Memory.TypeInstanceId> entry = this.m_itemView.P.Entry;
						if ((entry != null)) {
							GaltaVan.Profiler.Memory.TypeInstanceId instanceId = entry.Value;
							this.SnapshotNavigator.de(instanceId, true, true);
						}
					}
				}
			}
		}
		/// <summary>
		/// Enables command S for zx.i rows or for rows whose root referrer is a
		/// GCHandleRootReferrer, and sets its text from zY.JC.
		/// </summary>
		private void itemView_UpdateUICommand(object source, GaltaVan.UI.UpdateUICommandEventArgs e) {
			if ((e.Command == App.Profiling.Ui.UiCommands.S)) {
				e.Handled = true;
				e.CommandUpdater.Enabled = ((this.m_itemView.P != null) 
							&& ((this.m_itemView.P.ItemType == App.Profiling.Ui.zx.i) 
							|| (this.m_itemView.P.RootReferer is GaltaVan.Profiler.Memory.GCHandleRootReferrer)));
				e.CommandUpdater.Text = App.Profiling.Ui.zY.JC;
			}
		}
		/// <summary>
		/// Re-applies the selected entry so the view picks up the changed preferences.
		/// </summary>
		protected internal override void PreferencesChanged() {
			base.PreferencesChanged();
			this.UpdateEntry(this.SelectedEntry);
		}
		/// <summary>
		/// Stores the new paths and retrieves entries at once; because UseAsyncRetrieve is false,
		/// RetrieveEntries returns this array directly.
		/// </summary>
		public void UpdateRootPaths(GaltaVan.Profiler.Memory.InstanceRootPath[] rootPaths, GaltaVan.Profiler.Memory.InstanceRootPathLevel[] rootPathLevels, GaltaVan.Profiler.Memory.TypeInstanceId toInstance) {
			this.m_currentRootPaths = rootPaths;
			this.RetrieveAndUpdateEntries();
		}
		/// <summary>
		/// Clears the stored paths, so RetrieveEntries returns null until UpdateRootPaths is called
		/// again.
		/// </summary>
		public override void Reset() {
			base.Reset();
			this.m_currentRootPaths = null;
		}
		protected override bool UseAsyncRetrieve {
			get {
				return false;
			}
		}
		/// <summary>
		/// Returns the array set by UpdateRootPaths as-is, or null after Reset or before any
		/// update.
		/// </summary>
		protected override System.Collections.Generic.IList<GaltaVan.Profiler.Memory.InstanceRootPath> RetrieveEntries() {
			return this.m_currentRootPaths;
		}
	}
}
