/*
 * Shows one compared resource in detail: a summary of its counts and sizes, a grid of its
 * instances and a call stack selection that follows the grid selection and back. SetResource
 * stores the resource, and UpdateResourceDetails then refreshes the summary, fetches the instance
 * ids, cuts them down to at most MaxInstances through a filter when there are more, and rebuilds
 * the grid rows. Rows are sorted here rather than by the grid, using the grid's sort columns.
 * Selection is synced both ways: grid selection picks the call stack shared by the selected
 * instances, and a call stack entry selects the instances whose stack matches it to the chosen
 * depth. An updatingState scope marks the control's own changes, so each sync does not start the
 * sync in the other direction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.UI;

namespace MemoryProfilerUi {

	public class ResourceDetailsControl : ProfilerViewBase {
		/// <summary>
		/// Upper limit on grid rows. When a resource has more ids than this,
		/// UpdateFilteredInstances asks G.FilterResourceInstances for a sorted subset. For example,
		/// 5,000 ids give 2,000 rows, one placeholder row and the truncation text.
		/// </summary>
		private const int MaxInstances = 2000;

		private Label sortByLabel;
		private Label stackDepthLabel;
		private GroupBox callStackGroupBox;
		private Panel callStackPanel;
		private CallStackListBox callStackListBox;
		private InfoControl summaryInfoControl;
		private CheckBox hideZeroSortCheckBox;
		private InfoControl stackInfoControl;
		private IContainer components;
		private InstanceGridControl instancesGrid;
		private InstanceGridView instancesView;
		private GridColumn isNewColumn;
		private GridColumn instanceColumn;
		private GridColumn sizeColumn;
		private GridColumn wrappedByColumn;
		private GridColumn identifierColumn;
		private SplitContainerControl splitContainer;
		private GridColumn creationContextColumn;
		private RepositoryItemCheckEdit checkEdit2;
		private RepositoryItemCheckEdit newInstanceCheckEdit;
		private RepositoryItemImageComboBox creationContextCombo;
		private ImageCollection imageCollection;
		/// <summary>
		/// The compared resource on show, or null when there is none. With null, the grid is empty
		/// and the formatter fields read "?".
		/// </summary>
		private ComparedResourceInfo resource;
		private string statusMessage;
		/// <summary>
		/// Extra text appended under the truncation notice. Every SetResource call clears it.
		/// </summary>
		private string extraMessage;
		/// <summary>
		/// Ids actually turned into rows: the same array as allInstanceIds when it is within the
		/// cap, otherwise the filtered subset.
		/// </summary>
		private ResourceInstanceId[] filteredInstanceIds;
		/// <summary>
		/// All when nothing was cut. Truncated and TruncatedNew each add one placeholder row, built
		/// with false and true respectively.
		/// </summary>
		private RetrievedInstances retrievedInstances;
		/// <summary>
		/// Set only on the filtered path. The truncation text reads it only when retrievedInstances
		/// is not All.
		/// </summary>
		private int totalInstanceCount;
		private InstanceNavigator instanceNavigator;
		/// <summary>
		/// Designer width of the fixed creation context column. ScaleCore puts this value back
		/// after scaling.
		/// </summary>
		private int creationContextWidth;
		private LabelControl hiddenStackLabel;
		private ProgressBarControl progressBar;
		private LabelControl retrievingLabel;
		private LabelControl truncatedLabel;
		private ComboBoxEdit stackDepthCombo;
		private ComboBoxEdit sortByCombo;
		/// <summary>
		/// True while the call stack selection comes from the grid selection rather than from the
		/// user. While it holds, UpdateInstanceList re-syncs the stack after a rebuild, and
		/// OnCallStackEntrySelecting re-derives the entry.
		/// </summary>
		private bool callStackFromInstances;
		private ResourceInstanceId[] allInstanceIds = new ResourceInstanceId[0];
		/// <summary>
		/// Binding list behind the grid. Its contents are replaced as a whole through YP on every
		/// rebuild.
		/// </summary>
		private PropertyBindingList instanceEntries = new PropertyBindingList(typeof(InstanceEntry));
		/// <summary>
		/// While a BeginUpdate scope is open, IsUpdating is true. The selection and call stack
		/// handlers then skip syncing, which stops each sync from firing the one in the other
		/// direction.
		/// </summary>
		private UpdatingState updatingState = new UpdatingState();

		private static readonly ILogger log = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Controls.ResourceDetailsControl");

		public ResourceDetailsControl() {
			InitializeComponent();
			// The owner must be set before the grid raises OnChanged, because that override calls
			// back into this control.
			instancesGrid.owner = this;
			instancesGrid.DataSource = instanceEntries;
			creationContextWidth = creationContextColumn.Width;
		}

		/// <summary>
		/// The creation context column has a fixed, non-resizable width, so the scaled width is
		/// replaced with the captured one.
		/// </summary>
		protected override void ScaleCore(float dx, float dy) {
			base.ScaleCore(dx, dy);
			creationContextColumn.Width = creationContextWidth;
		}

		private void OnSelectedResourceChanged(object sender, EventArgs e) {
			SetResource(UK.J, null);
		}

		/// <summary>
		/// Clears extraMessage as well, so an older extra note never shows under a new resource.
		/// </summary>
		private void SetResource(ComparedResourceInfo newResource, string message) {
			resource = newResource;
			statusMessage = message;
			extraMessage = null;
			UpdateResourceDetails();
		}

		/// <summary>
		/// Rebuilds the rows from filteredInstanceIds. With preserveSelection, the selected ids are
		/// read first and selected again by id afterwards, because row positions change when rows
		/// are rebuilt and sorted.
		/// </summary>
		private void UpdateInstanceList(bool preserveSelection) {
			UpdateTruncatedLabel();
			ResourceInstanceId[] selectedIds = null;
			if (preserveSelection) {
				selectedIds = Array.ConvertAll<object, ResourceInstanceId>(instancesGrid.UP(), GetInstanceId);
			}
			List<InstanceEntry> entries;
			ComparedResourceInfo currentResource = resource;
			bool showSize = false;
			if (currentResource != null) {
				ResourceInstanceId[] ids = filteredInstanceIds;
				// One slot is kept spare for a possible placeholder row.
				entries = new List<InstanceEntry>(ids.Length + 1);
				for (int index = 0; index < ids.Length; index++) {
					ResourceInstanceBase instance = G.GetResourceInstance(ids[index]);
					bool isNew = instance.IsNew;
					CallStack callStack = instance.CallStack;
					bool isAssociatedMemory = false;
					MemoryResourceInstance memoryInstance = instance as MemoryResourceInstance;
					if (memoryInstance != null) {
						// A row counts as associated memory if it is nested memory, or if
						// base.t.MV() holds and it has an outer instance. OnRowStyle greys these
						// rows.
						isAssociatedMemory = memoryInstance.IsNestedMemory || base.t.MV() && ((ResourceInstanceBase)memoryInstance).OuterInstanceId.HasValue;
					}
					// An instance without a call stack gets the default CallContext.
					entries.Add(new InstanceEntry(isNew, callStack != null ? callStack.CallContext : default(CallContext), instance.InstanceId, instance.WrapperInstances.Count, instance.UnmanagedInstanceId, instance.Size, isAssociatedMemory));
				}
				// The Size column is shown for memory resources, or, when base.t.MV() holds, for
				// resources with an associated size.
				showSize = currentResource.Resource.IsMemoryResource || base.t.MV() && currentResource.HasAssociatedSize;
			} else {
				entries = new List<InstanceEntry>();
			}
			// The placeholder row stands for the instances that were left out. InstanceComparer
			// sorts it last, and OnCustomColumnDisplayText gives it its own text.
			if (retrievedInstances == RetrievedInstances.Truncated) {
				entries.Add(new InstanceEntry(false));
			} else if (retrievedInstances == RetrievedInstances.TruncatedNew) {
				entries.Add(new InstanceEntry(true));
			}
			// Clearing the selection and swapping the data would otherwise raise
			// OnGridSelectionChanged partway through the rebuild.
			using (updatingState.BeginUpdate()) {
				instancesView.BeginUpdate();
				instancesView.ClearSelection();
				instancesView.BeginDataUpdate();
				// The view's data controller does not sort rows, so this sort alone sets the
				// order. Its keys are the grid's current sort columns.
				entries.Sort(new InstanceComparer(GetSortInfo()));
				instanceEntries.YP(entries);
				instancesView.EndDataUpdate();
				if (selectedIds != null) {
					SelectInstances(selectedIds);
				}
				sizeColumn.Visible = showSize;
				instancesView.EndUpdate();
			}
			// After a rebuild the selection may cover different instances, so a stack that was
			// derived from the selection is derived again.
			if (callStackFromInstances) {
				SyncCallStackFromInstances(false);
			}
		}

		private void UpdateHiddenStackLabel() {
			hiddenStackLabel.Visible = !string.IsNullOrEmpty(HiddenStackMessage);
		}

		/// <summary>
		/// Shows the notice when rows were cut or an extra message exists, but only while a
		/// resource is set. For example, 5,000 instances give "Only the top 2,000 of 5,000
		/// instances are included.", and any extra message follows on a new line.
		/// </summary>
		private void UpdateTruncatedLabel() {
			if (retrievedInstances != RetrievedInstances.All || extraMessage != null) {
				if (resource != null) {
					StringBuilder text = new StringBuilder();
					if (retrievedInstances != RetrievedInstances.All) {
						text.AppendFormat(Localization.C, "Instance list is truncated. Only the top {0:N0} of {1:N0} instances are included.", MaxInstances, totalInstanceCount);
					}
					if (extraMessage != null) {
						if (text.Length > 0) {
							text.Append(Environment.NewLine);
						}
						text.Append(extraMessage);
					}
					truncatedLabel.Text = text.ToString();
					truncatedLabel.Visible = true;
					return;
				}
			}
			truncatedLabel.Visible = false;
		}

		/// <summary>
		/// The label text doubles as state: setting null or an empty string hides the label.
		/// </summary>
		public string HiddenStackMessage {
			get {
				return hiddenStackLabel.Text;
			}
			set {
				hiddenStackLabel.Text = value;
				UpdateHiddenStackLabel();
			}
		}

		/// <summary>
		/// Runs when forced, or when base.t.Ms() holds and no update is in progress. It selects the
		/// rows whose stack equals f.SelectedEntry's stack to depth f.X. With no entry, the null
		/// stack matches nothing and the selection ends up empty.
		/// </summary>
		private void SyncInstancesFromCallStack(bool force) {
			if (force || base.t.Ms() && !updatingState.IsUpdating) {
				using (updatingState.BeginUpdate()) {
					ComparedInstanceSetCallStack entry = f.SelectedEntry;
					if (base.t.Ms()) {
						if (entry != null) {
							int depth = f.X;
							SelectMatchingCallStack(entry.CallStack, depth);
						} else {
							SelectMatchingCallStack(null, 0);
						}
					}
					HiddenStackMessage = null;
				}
				// From here on, the stack selection no longer follows the grid.
				callStackFromInstances = false;
			}
		}

		/// <summary>
		/// Works out the stack shared by the selected rows and pushes it to f.SelectedEntry. Shared
		/// and Mixed put a notice over the stack area, and None drops the link to the grid.
		/// </summary>
		private void SyncCallStackFromInstances(bool force) {
			if (force || base.t.Ms() && !updatingState.IsUpdating) {
				using (updatingState.BeginUpdate()) {
					ComparedInstanceSetCallStack entry;
					CallStackState state = GetSelectedCallStackState(out entry);
					callStackFromInstances = true;
					switch (state) {
					case CallStackState.Shared:
						HiddenStackMessage = IconResources.Q;
						break;
					case CallStackState.Mixed:
						HiddenStackMessage = IconResources.ag;
						break;
					case CallStackState.None:
						HiddenStackMessage = null;
						callStackFromInstances = false;
						break;
					case CallStackState.Resolved:
						HiddenStackMessage = null;
						break;
					}
					// Entry is null unless the state is Resolved. The assignment runs inside the
					// update scope, so OnCallStackSelectedEntryChanged ignores it.
					f.SelectedEntry = entry;
				}
			}
		}

		/// <summary>
		/// With no rows selected, the state is None. Rows whose instance G cannot find are skipped.
		/// The first two different call stack references give Mixed. A common stack for which f.FE
		/// returns an entry gives Resolved, and every other case stays Shared.
		/// </summary>
		private CallStackState GetSelectedCallStackState(out ComparedInstanceSetCallStack entry) {
			entry = null;
			CallStackState state = CallStackState.None;
			object[] selectedRows = instancesGrid.UP();
			if (selectedRows.Length > 0) {
				CallStack commonStack = null;
				state = CallStackState.Shared;
				foreach (InstanceEntry row in selectedRows) {
					ResourceInstanceBase instance = G.GetResourceInstance(row.InstanceNo);
					if (instance != null) {
						if (commonStack == null) {
							commonStack = instance.CallStack;
						} else if ((object)commonStack != (object)instance.CallStack) {
							state = CallStackState.Mixed;
							commonStack = null;
							break;
						}
					}
				}
				if (commonStack != null) {
					entry = f.FE(commonStack);
					if (entry != null) {
						state = CallStackState.Resolved;
					}
				}
			}
			return state;
		}

		/// <summary>
		/// The selection is changed between BeginSelection and EndSelection, so it is applied as
		/// one change. The view then scrolls to the topmost visible match. When base.p is null, the
		/// selection is only cleared.
		/// </summary>
		internal void SelectInstancesMatching(Predicate<ResourceInstanceBase> predicate) {
			instancesView.BeginSelection();
			try {
				instancesView.ClearSelection();
				if (base.p != null) {
					int topIndex = int.MaxValue;
					// Walks the bound list by data index. GetRowHandle turns each index into the
					// handle the view uses for selection.
					for (int index = 0; index < instanceEntries.O; index++) {
						InstanceEntry entry = (InstanceEntry)instanceEntries[index];
						ResourceInstanceBase instance = G.GetResourceInstance(entry.InstanceNo);
						if (instance != null && predicate(instance)) {
							int rowHandle = instancesView.GetRowHandle(index);
							instancesView.SelectRow(rowHandle);
							int visibleIndex = instancesView.GetVisibleIndex(rowHandle);
							// Matches that are not visible are left out of the scroll target.
							if (visibleIndex >= 0 && visibleIndex != int.MinValue) {
								topIndex = Math.Min(topIndex, visibleIndex);
							}
						}
					}
					if (topIndex != int.MaxValue) {
						instancesView.TopRowIndex = topIndex;
					}
				}
			} finally {
				instancesView.EndSelection();
			}
		}

		/// <summary>
		/// The frames are fetched only for a non-null stack. With matchAnyFrame false, the matcher
		/// compares whole stacks with Equals to the given depth.
		/// </summary>
		internal void SelectMatchingCallStack(CallStack callStack, int depth) {
			CallStackFrame[] frames = callStack != null ? base.p.GetCallStackFunctions(callStack) : null;
			CallStackMatcher matcher = new CallStackMatcher(callStack, frames, depth, false);
			SelectInstancesMatching(matcher.Matches);
		}

		/// <summary>
		/// Each row is checked against the id array one by one, so the work grows with rows times
		/// ids.
		/// </summary>
		internal void SelectInstances(ResourceInstanceId[] instanceIds) {
			InstanceIdMatcher matcher = new InstanceIdMatcher(instanceIds);
			SelectInstancesMatching(matcher.MatchesInstance);
		}

		/// <summary>
		/// Registers the summary fields through Mt. When base.t.MV() holds it uses the Associated
		/// field names, and the byte and size fields are added only when sizes apply. Without a
		/// resource, showSize stays true.
		/// </summary>
		private void AddComparisonFields(fZ primary, fZ secondary) {
			bool showSize = true;
			bool associated = base.t.MV();
			ComparedResourceInfo currentResource = resource;
			if (currentResource != null) {
				if (associated) {
					showSize = currentResource.HasAssociatedSize;
				} else {
					showSize = currentResource.Resource.IsMemoryResource;
				}
			}
			primary.Mt(associated ? "AssociatedLiveInstancesCount" : "LiveInstancesCount");
			primary.Mt(associated ? "AssociatedDeltaLiveInstancesCount" : "DeltaLiveInstancesCount");
			if (showSize) {
				primary.Mt(associated ? "AssociatedLiveBytesCount" : "LiveBytesCount");
				primary.Mt(associated ? "AssociatedDeltaLiveBytesCount" : "DeltaLiveBytesCount");
			}
			primary.Mt(associated ? "AssociatedAllocatedInstancesCount" : "AllocatedInstancesCount");
			if (showSize) {
				primary.Mt(associated ? "AssociatedAllocatedBytesCount" : "AllocatedBytesCount");
			}
			secondary.Mt(associated ? "AssociatedNewLiveInstancesCount" : "NewLiveInstancesCount");
			secondary.Mt(associated ? "AssociatedRemovedLiveInstancesCount" : "RemovedLiveInstancesCount");
			secondary.rZ();
			if (showSize) {
				secondary.Mt(associated ? "AssociatedMaxSize" : "MaxSize");
				secondary.Mt(associated ? "AssociatedMinSize" : "MinSize");
				secondary.rZ();
			}
		}

		/// <summary>
		/// The snapshot variant lists only live counts, live bytes and the min and max sizes, with
		/// no deltas or allocations.
		/// </summary>
		private void AddSnapshotFields(fZ primary, fZ secondary) {
			bool showSize = true;
			bool associated = base.t.MV();
			ComparedResourceInfo currentResource = resource;
			if (currentResource != null) {
				if (associated) {
					showSize = currentResource.HasAssociatedSize;
				} else {
					showSize = currentResource.Resource.IsMemoryResource;
				}
			}
			primary.Mt(associated ? "AssociatedLiveInstancesCount" : "LiveInstancesCount");
			if (showSize) {
				primary.Mt(associated ? "AssociatedLiveBytesCount" : "LiveBytesCount");
			}
			if (showSize) {
				secondary.Mt(associated ? "AssociatedMaxSize" : "MaxSize");
				secondary.Mt(associated ? "AssociatedMinSize" : "MinSize");
				secondary.rZ();
			}
		}

		/// <summary>
		/// Two formatters are built: the primary one feeds MainText and PlainText, and the
		/// secondary one feeds the body. When this.i is true, the smaller snapshot field set is
		/// used.
		/// </summary>
		private void UpdateSummary() {
			ComparedResourceInfo currentResource = resource;
			// Time between the two snapshots, which the formatter divides by when it gives rates.
			// For example, 90 s minus 30 s is 60 s, so 1,200 allocations read as 20.00.
			TimeSpan elapsed = G.PrimarySnapshot.AccumulatedRuntime - G.ComparisonSnapshot.AccumulatedRuntime;
			ComparisonFieldFormatter primaryFormatter = new ComparisonFieldFormatter(currentResource, elapsed, base.c, base.D);
			ComparisonFieldFormatter secondaryFormatter = new ComparisonFieldFormatter(currentResource, elapsed, base.c, base.D);
			if (!this.i) {
				AddComparisonFields(primaryFormatter, secondaryFormatter);
			} else {
				AddSnapshotFields(primaryFormatter, secondaryFormatter);
			}
			summaryInfoControl.MainText = primaryFormatter.xt();
			summaryInfoControl.BodyText = secondaryFormatter.xt();
			summaryInfoControl.PlainText = primaryFormatter.xh();
			summaryInfoControl.BodyPlainText = secondaryFormatter.xh();
		}

		/// <summary>
		/// The summary is refreshed first. The ids, f.Resource, the New column and the rows are
		/// then updated inside one update scope. The sync from the call stack must come after that
		/// scope closes, since it does nothing while IsUpdating is true.
		/// </summary>
		private void UpdateResourceDetails() {
			ComparedResourceInfo currentResource = resource;
			try {
				callStackFromInstances = false;
				UpdateSummary();
				using (updatingState.BeginUpdate()) {
					if (currentResource != null) {
						allInstanceIds = G.GetResourceInstances(currentResource.Resource);
						f.Resource = currentResource;
					} else {
						allInstanceIds = null;
						f.Resource = null;
					}
					isNewColumn.Visible = G.HasNewAndRemovedData;
					UpdateFilteredInstances();
					UpdateInstanceList(false);
				}
				if (base.t.Ms()) {
					SyncInstancesFromCallStack(false);
				}
			} catch (OutOfMemoryException ex) {
				if (currentResource == null) {
					throw;
				}
				log.Error("OutOfMemoryException caught in UpdateTypeDetails for " + ((ComparedInstanceSetInfo)currentResource).FullName, ex);
				SetResource(null, "Not enough memory to retrieve Resource information.");
			} catch (Exception ex) {
				if (ExceptionManager.IsFatalException(ex)) {
					throw;
				}
				ExceptionManager.UnexpectedException(ex);
				if (currentResource != null)
					SetResource(null, "An error occured while retrieving Resource information.");
			}
		}

		/// <summary>
		/// Within the cap, every id is kept. Above it, the filter is given the grid's sort order
		/// and the New filter, so the kept subset is the top of what the grid would show.
		/// </summary>
		private void UpdateFilteredInstances() {
			if (allInstanceIds == null || allInstanceIds.Length <= MaxInstances) {
				filteredInstanceIds = allInstanceIds;
				retrievedInstances = RetrievedInstances.All;
				return;
			}
			ResourceInstanceFieldSortInfo[] sortInfo = GetSortInfo();
			ResourceInstancesFilter filter = new ResourceInstancesFilter();
			filter.MaxInstances = MaxInstances;
			filter.SortedFields = sortInfo;
			ColumnFilterInfo newFilter = isNewColumn.FilterInfo;
			// A null filter value, the third state of the New check edit, means no New filter.
			if (newFilter != null && newFilter.Value is bool) {
				filter.UseNewFilter = true;
				filter.NewFilter = (bool)newFilter.Value;
			}
			filteredInstanceIds = G.FilterResourceInstances(allInstanceIds, filter, out retrievedInstances, out totalInstanceCount);
		}

		/// <summary>
		/// Converts the grid's sort columns, in priority order, into instance fields and
		/// directions. A column without a mapping throws, so any new sortable column needs a case
		/// here and in InstanceComparer.
		/// </summary>
		private ResourceInstanceFieldSortInfo[] GetSortInfo() {
			GridColumnSortInfoCollection sortInfo = instancesView.SortInfo;
			List<ResourceInstanceFieldSortInfo> fields = new List<ResourceInstanceFieldSortInfo>(sortInfo.Count);
			for (int index = 0; index < sortInfo.Count; index++) {
				ResourceInstanceField field;
				GridColumnSortInfo columnSort = sortInfo[index];
				switch (columnSort.Column.FieldName) {
				case "IsNew":
					field = ResourceInstanceField.IsNew;
					break;
				case "InstanceNo":
					field = ResourceInstanceField.InstanceId;
					break;
				case "Size":
					field = ResourceInstanceField.Size;
					break;
				case "Identifier":
					field = ResourceInstanceField.Identifier;
					break;
				case "WrappedByCount":
					field = ResourceInstanceField.WrappedByCount;
					break;
				case "CreationContext":
					field = ResourceInstanceField.CreationContext;
					break;
				default:
					throw new InvalidOperationException("Unexpected field name in UpdateSortedInstances");
				}
				SortDirection direction;
				if (columnSort.SortOrder == ColumnSortOrder.Ascending) {
					direction = SortDirection.Ascending;
				} else {
					direction = SortDirection.Descending;
				}
				fields.Add(new ResourceInstanceFieldSortInfo(field, direction));
			}
			return fields.ToArray();
		}

		protected override void OnVisibleChanged(EventArgs e) {
			base.OnVisibleChanged(e);
			UpdateSummary();
		}

		protected override void OnEnabledChanged(EventArgs e) {
			base.OnEnabledChanged(e);
			UpdateSummary();
		}

		protected override void OnHandleDestroyed(EventArgs e) {
			base.OnHandleDestroyed(e);
		}

		/// <summary>
		/// First full fill of the control.
		/// </summary>
		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			UpdateResourceDetails();
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. It also wires the New check edit, the creation context click, the
		/// display text and row style handlers, and the fixed 26 and 22 widths.
		/// </summary>
		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ResourceDetailsControl));
			summaryInfoControl = new InfoControl();
			hideZeroSortCheckBox = new CheckBox();
			sortByLabel = new Label();
			stackDepthLabel = new Label();
			callStackGroupBox = new GroupBox();
			callStackPanel = new Panel();
			progressBar = new ProgressBarControl();
			retrievingLabel = new LabelControl();
			hiddenStackLabel = new LabelControl();
			callStackListBox = new CallStackListBox();
			stackInfoControl = new InfoControl();
			instancesGrid = new InstanceGridControl();
			instancesView = new InstanceGridView();
			isNewColumn = new GridColumn();
			newInstanceCheckEdit = new RepositoryItemCheckEdit();
			creationContextColumn = new GridColumn();
			creationContextCombo = new RepositoryItemImageComboBox();
			imageCollection = new ImageCollection(components);
			instanceColumn = new GridColumn();
			wrappedByColumn = new GridColumn();
			identifierColumn = new GridColumn();
			sizeColumn = new GridColumn();
			checkEdit2 = new RepositoryItemCheckEdit();
			splitContainer = new SplitContainerControl();
			truncatedLabel = new LabelControl();
			stackDepthCombo = new ComboBoxEdit();
			sortByCombo = new ComboBoxEdit();
			instanceNavigator = new InstanceNavigator();
			callStackGroupBox.SuspendLayout();
			callStackPanel.SuspendLayout();
			((ISupportInitialize)progressBar.Properties).BeginInit();
			((ISupportInitialize)callStackListBox).BeginInit();
			((ISupportInitialize)instancesGrid).BeginInit();
			((ISupportInitialize)instancesView).BeginInit();
			((ISupportInitialize)newInstanceCheckEdit).BeginInit();
			((ISupportInitialize)creationContextCombo).BeginInit();
			((ISupportInitialize)imageCollection).BeginInit();
			((ISupportInitialize)checkEdit2).BeginInit();
			((ISupportInitialize)splitContainer).BeginInit();
			splitContainer.SuspendLayout();
			((ISupportInitialize)stackDepthCombo.Properties).BeginInit();
			((ISupportInitialize)sortByCombo.Properties).BeginInit();
			base.SuspendLayout();
			// summaryInfoControl
			summaryInfoControl.BackColor = SystemColors.Info;
			summaryInfoControl.BodyPlainText = "";
			summaryInfoControl.PlainText = "Total instances: 123 etc.";
			summaryInfoControl.Dock = DockStyle.Top;
			summaryInfoControl.AutoHide = false;
			summaryInfoControl.ContentPadding = new Padding(1);
			summaryInfoControl.Location = new Point(0, 0);
			summaryInfoControl.MaxHeight = int.MaxValue;
			summaryInfoControl.Name = "summaryInfoControl";
			summaryInfoControl.Size = new Size(946, 26);
			summaryInfoControl.TabIndex = 4;
			summaryInfoControl.Text = "Total instances: 123 etc.";
			summaryInfoControl.HtmlMargin = new Padding(3);
			// hideZeroSortCheckBox
			hideZeroSortCheckBox.Checked = true;
			hideZeroSortCheckBox.CheckState = CheckState.Checked;
			hideZeroSortCheckBox.FlatStyle = FlatStyle.System;
			hideZeroSortCheckBox.Location = new Point(311, 1);
			hideZeroSortCheckBox.Name = "hideZeroSortCheckBox";
			hideZeroSortCheckBox.Size = new Size(182, 24);
			hideZeroSortCheckBox.TabIndex = 2;
			hideZeroSortCheckBox.Text = "Hide stacks with zero sort value";
			// sortByLabel
			sortByLabel.FlatStyle = FlatStyle.System;
			sortByLabel.Location = new Point(3, 6);
			sortByLabel.Name = "sortByLabel";
			sortByLabel.Size = new Size(86, 18);
			sortByLabel.TabIndex = 0;
			sortByLabel.Text = "Sort stacks by:";
			// stackDepthLabel
			stackDepthLabel.FlatStyle = FlatStyle.System;
			stackDepthLabel.Location = new Point(3, 37);
			stackDepthLabel.Name = "stackDepthLabel";
			stackDepthLabel.Size = new Size(100, 14);
			stackDepthLabel.TabIndex = 3;
			stackDepthLabel.Text = "Stack depth:";
			// callStackGroupBox
			callStackGroupBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			callStackGroupBox.Controls.Add(callStackPanel);
			callStackGroupBox.FlatStyle = FlatStyle.System;
			callStackGroupBox.Location = new Point(6, 58);
			callStackGroupBox.Name = "callStackGroupBox";
			callStackGroupBox.Padding = new Padding(6);
			callStackGroupBox.Size = new Size(479, 426);
			callStackGroupBox.TabIndex = 5;
			callStackGroupBox.TabStop = false;
			callStackGroupBox.Text = "Call stack:";
			// callStackPanel
			callStackPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			callStackPanel.Controls.Add(progressBar);
			callStackPanel.Controls.Add(retrievingLabel);
			callStackPanel.Controls.Add(hiddenStackLabel);
			callStackPanel.Controls.Add(callStackListBox);
			callStackPanel.Controls.Add(stackInfoControl);
			callStackPanel.Location = new Point(7, 27);
			callStackPanel.Name = "callStackPanel";
			callStackPanel.Size = new Size(463, 394);
			callStackPanel.TabIndex = 10;
			// progressBar
			progressBar.Anchor = AnchorStyles.None;
			progressBar.Location = new Point(185, 156);
			progressBar.Name = "progressBar";
			progressBar.Size = new Size(100, 18);
			progressBar.TabIndex = 6;
			// retrievingLabel
			retrievingLabel.Anchor = AnchorStyles.None;
			retrievingLabel.Appearance.BackColor = SystemColors.Control;
			retrievingLabel.Appearance.Options.UseBackColor = true;
			retrievingLabel.Location = new Point(159, 141);
			retrievingLabel.Name = "retrievingLabel";
			retrievingLabel.Size = new Size(142, 13);
			retrievingLabel.TabIndex = 5;
			retrievingLabel.Text = "Retrieving allocation stacks...";
			// hiddenStackLabel
			hiddenStackLabel.Anchor = AnchorStyles.None;
			hiddenStackLabel.Appearance.BackColor = SystemColors.Window;
			hiddenStackLabel.Appearance.Options.UseBackColor = true;
			hiddenStackLabel.Appearance.Options.UseTextOptions = true;
			hiddenStackLabel.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
			hiddenStackLabel.AutoSizeMode = LabelAutoSizeMode.None;
			hiddenStackLabel.Location = new Point(58, 169);
			hiddenStackLabel.Name = "hiddenStackLabel";
			hiddenStackLabel.Size = new Size(354, 27);
			hiddenStackLabel.TabIndex = 2;
			hiddenStackLabel.Text = "Allocation call stack is hidden for the selected instance(s)";
			hiddenStackLabel.Visible = false;
			// callStackListBox
			callStackListBox.Dock = DockStyle.Fill;
			callStackListBox.E = false;
			callStackListBox.HorizontalScrollbar = true;
			callStackListBox.Location = new Point(0, 0);
			callStackListBox.Name = "callStackListBox";
			callStackListBox.A = null;
			callStackListBox.Size = new Size(463, 372);
			callStackListBox.TabIndex = 0;
			// stackInfoControl
			stackInfoControl.BackColor = SystemColors.Info;
			stackInfoControl.BodyPlainText = "";
			stackInfoControl.PlainText = "infoControl1 in allocation stacks";
			stackInfoControl.Dock = DockStyle.Bottom;
			stackInfoControl.AutoHide = false;
			stackInfoControl.ContentPadding = new Padding(1);
			stackInfoControl.Location = new Point(0, 372);
			stackInfoControl.MaxHeight = int.MaxValue;
			stackInfoControl.Name = "stackInfoControl";
			stackInfoControl.Size = new Size(463, 22);
			stackInfoControl.TabIndex = 1;
			stackInfoControl.Text = "infoControl1 in allocation stacks";
			stackInfoControl.HtmlMargin = new Padding(3);
			// instancesGrid
			instancesGrid.Dock = DockStyle.Fill;
			instancesGrid.Location = new Point(3, 2);
			instancesGrid.MainView = instancesView;
			instancesGrid.Name = "instancesGrid";
			instancesGrid.RepositoryItems.AddRange(new RepositoryItem[] { newInstanceCheckEdit, checkEdit2, creationContextCombo });
			instancesGrid.Size = new Size(448, 469);
			instancesGrid.TabIndex = 4;
			instancesGrid.ViewCollection.AddRange(new BaseView[] { instancesView });
			instancesGrid.o = null;
			// instancesView
			instancesView.Columns.AddRange(new GridColumn[] { isNewColumn, creationContextColumn, instanceColumn, wrappedByColumn, identifierColumn, sizeColumn });
			instancesView.FocusRectStyle = DrawFocusRectStyle.RowFocus;
			instancesView.GridControl = instancesGrid;
			instancesView.Images = imageCollection;
			instancesView.Name = "gridView";
			instancesView.OptionsBehavior.Editable = false;
			instancesView.OptionsCustomization.AllowColumnMoving = false;
			instancesView.OptionsCustomization.AllowGroup = false;
			instancesView.OptionsFilter.AllowColumnMRUFilterList = false;
			instancesView.OptionsFilter.AllowMRUFilterList = false;
			instancesView.OptionsSelection.EnableAppearanceFocusedCell = false;
			instancesView.OptionsSelection.MultiSelect = true;
			instancesView.OptionsView.ShowAutoFilterRow = true;
			instancesView.OptionsView.ShowGroupPanel = false;
			instancesView.OptionsView.ShowIndicator = false;
			instancesView.RowHeight = 12;
			instancesView.CustomColumnDisplayText += new CustomColumnDisplayTextEventHandler(OnCustomColumnDisplayText);
			instancesView.RowStyle += new RowStyleEventHandler(OnRowStyle);
			// isNewColumn
			isNewColumn.Caption = "New";
			isNewColumn.ColumnEdit = newInstanceCheckEdit;
			isNewColumn.FieldName = "IsNew";
			isNewColumn.ImageAlignment = StringAlignment.Center;
			isNewColumn.ImageIndex = 6;
			isNewColumn.MinWidth = 26;
			isNewColumn.Name = "gcIsNew";
			isNewColumn.OptionsColumn.AllowMove = false;
			isNewColumn.OptionsColumn.AllowSize = false;
			isNewColumn.OptionsColumn.FixedWidth = true;
			isNewColumn.OptionsColumn.ShowCaption = false;
			isNewColumn.OptionsFilter.AllowFilter = false;
			isNewColumn.ToolTip = "New instance";
			isNewColumn.Visible = true;
			isNewColumn.VisibleIndex = 0;
			isNewColumn.Width = 26;
			// newInstanceCheckEdit
			newInstanceCheckEdit.AutoHeight = false;
			newInstanceCheckEdit.CheckStyle = CheckStyles.UserDefined;
			newInstanceCheckEdit.Name = "riCheckNewInstance";
			newInstanceCheckEdit.PictureChecked = (Image)resources.GetObject("t.PictureChecked");
			newInstanceCheckEdit.PictureGrayed = (Image)resources.GetObject("t.PictureGrayed");
			newInstanceCheckEdit.PictureUnchecked = (Image)resources.GetObject("t.PictureUnchecked");
			newInstanceCheckEdit.EditValueChanging += new ChangingEventHandler(OnNewInstanceEditValueChanging);
			// creationContextColumn
			creationContextColumn.Caption = "Creation context";
			creationContextColumn.ColumnEdit = creationContextCombo;
			creationContextColumn.FieldName = "CreationContext";
			creationContextColumn.MinWidth = 22;
			creationContextColumn.Name = "gcCreationContext";
			creationContextColumn.OptionsColumn.AllowMove = false;
			creationContextColumn.OptionsColumn.AllowSize = false;
			creationContextColumn.OptionsColumn.FixedWidth = true;
			creationContextColumn.OptionsColumn.ShowCaption = false;
			creationContextColumn.OptionsFilter.AllowFilter = false;
			creationContextColumn.ToolTip = "Creation context";
			creationContextColumn.Visible = true;
			creationContextColumn.VisibleIndex = 1;
			creationContextColumn.Width = 22;
			// creationContextCombo
			creationContextCombo.AllowNullInput = DefaultBoolean.True;
			creationContextCombo.AutoHeight = false;
			creationContextCombo.Items.AddRange(new ImageComboBoxItem[] {
				new ImageComboBoxItem("Creation context: Unmanaged interop", (int)CallContext.UnmanagedInterop, 3),
				new ImageComboBoxItem("Creation context: Managed runtime", (int)CallContext.ManagedRuntime, 5),
				new ImageComboBoxItem("Creation context: Other unmanaged", (int)CallContext.OtherUnmanaged, 1)});
			creationContextCombo.Name = "riComboCreationContext";
			creationContextCombo.ShowDropDown = ShowDropDown.Never;
			creationContextCombo.SmallImages = imageCollection;
			creationContextCombo.Click += new EventHandler(OnCreationContextClick);
			// imageCollection
			imageCollection.ImageStream = (ImageCollectionStreamer)resources.GetObject("H.ImageStream");
			// instanceColumn
			instanceColumn.Caption = "Instance";
			instanceColumn.DisplayFormat.FormatString = "'#'#,#";
			instanceColumn.DisplayFormat.FormatType = FormatType.Numeric;
			instanceColumn.FieldName = "InstanceNo";
			instanceColumn.Name = "gcInstance";
			instanceColumn.OptionsFilter.AllowAutoFilter = false;
			instanceColumn.OptionsFilter.AllowFilter = false;
			instanceColumn.Visible = true;
			instanceColumn.VisibleIndex = 2;
			instanceColumn.Width = 81;
			// wrappedByColumn
			wrappedByColumn.AppearanceHeader.Options.UseTextOptions = true;
			wrappedByColumn.AppearanceHeader.TextOptions.WordWrap = WordWrap.NoWrap;
			wrappedByColumn.Caption = "Wrapped by (count)";
			wrappedByColumn.FieldName = "WrappedByCount";
			wrappedByColumn.Name = "gcWrappedBy";
			wrappedByColumn.OptionsFilter.AllowAutoFilter = false;
			wrappedByColumn.OptionsFilter.AllowFilter = false;
			wrappedByColumn.Visible = true;
			wrappedByColumn.VisibleIndex = 3;
			wrappedByColumn.Width = 114;
			// identifierColumn
			identifierColumn.Caption = "Identifier";
			identifierColumn.DisplayFormat.FormatString = "\"0x\"x";
			identifierColumn.FieldName = "Identifier";
			identifierColumn.GroupFormat.FormatString = "'0x'x";
			identifierColumn.GroupFormat.FormatType = FormatType.Numeric;
			identifierColumn.Name = "gcIdentifier";
			identifierColumn.OptionsFilter.AllowAutoFilter = false;
			identifierColumn.OptionsFilter.AllowFilter = false;
			identifierColumn.Visible = true;
			identifierColumn.VisibleIndex = 4;
			identifierColumn.Width = 87;
			// sizeColumn
			sizeColumn.Caption = "Size";
			sizeColumn.DisplayFormat.FormatString = "N0";
			sizeColumn.DisplayFormat.FormatType = FormatType.Numeric;
			sizeColumn.FieldName = "Size";
			sizeColumn.Name = "gcSize";
			sizeColumn.OptionsFilter.AllowAutoFilter = false;
			sizeColumn.OptionsFilter.AllowFilter = false;
			sizeColumn.Visible = true;
			sizeColumn.VisibleIndex = 5;
			sizeColumn.Width = 76;
			// checkEdit2
			checkEdit2.AutoHeight = false;
			checkEdit2.Name = "repositoryItemCheckEdit2";
			// splitContainer
			splitContainer.Dock = DockStyle.Fill;
			splitContainer.FixedPanel = SplitFixedPanel.None;
			splitContainer.Location = new Point(0, 26);
			splitContainer.Name = "splitContainer";
			splitContainer.Panel1.Controls.Add(instancesGrid);
			splitContainer.Panel1.Controls.Add(truncatedLabel);
			splitContainer.Panel1.Padding = new Padding(3);
			splitContainer.Panel1.ShowCaption = true;
			splitContainer.Panel1.Text = "Resource instances";
			splitContainer.Panel2.Controls.Add(stackDepthCombo);
			splitContainer.Panel2.Controls.Add(sortByCombo);
			splitContainer.Panel2.Controls.Add(instanceNavigator);
			splitContainer.Panel2.Controls.Add(sortByLabel);
			splitContainer.Panel2.Controls.Add(stackDepthLabel);
			splitContainer.Panel2.Controls.Add(callStackGroupBox);
			splitContainer.Panel2.Controls.Add(hideZeroSortCheckBox);
			splitContainer.Panel2.ShowCaption = true;
			splitContainer.Panel2.Text = "Allocation stacks";
			splitContainer.Size = new Size(946, 487);
			splitContainer.SplitterPosition = 454;
			splitContainer.TabIndex = 11;
			splitContainer.Text = "splitContainerControl1";
			// truncatedLabel
			truncatedLabel.AutoSizeMode = LabelAutoSizeMode.Vertical;
			truncatedLabel.Dock = DockStyle.Bottom;
			truncatedLabel.Location = new Point(3, 471);
			truncatedLabel.Name = "truncatedLabel";
			truncatedLabel.Size = new Size(448, 13);
			truncatedLabel.TabIndex = 5;
			truncatedLabel.Text = "Instance list is truncated. The top 5000 of 123,456 instances are included.";
			// stackDepthCombo
			stackDepthCombo.Location = new Point(106, 30);
			stackDepthCombo.Name = "stackDepthCombo";
			stackDepthCombo.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
			stackDepthCombo.Size = new Size(202, 20);
			stackDepthCombo.TabIndex = 13;
			// sortByCombo
			sortByCombo.Location = new Point(106, 3);
			sortByCombo.Name = "sortByCombo";
			sortByCombo.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
			sortByCombo.Properties.TextEditStyle = TextEditStyles.HideTextEditor;
			sortByCombo.Size = new Size(202, 20);
			sortByCombo.TabIndex = 12;
			// instanceNavigator
			instanceNavigator.Buttons.Append.Visible = false;
			instanceNavigator.Buttons.CancelEdit.Visible = false;
			instanceNavigator.Buttons.Edit.Visible = false;
			instanceNavigator.Buttons.EndEdit.Visible = false;
			instanceNavigator.Buttons.NextPage.Visible = false;
			instanceNavigator.Buttons.PrevPage.Visible = false;
			instanceNavigator.Buttons.Remove.Visible = false;
			instanceNavigator.Location = new Point(106, 57);
			instanceNavigator.Name = "instanceNavigator";
			instanceNavigator.Size = new Size(202, 20);
			instanceNavigator.TabIndex = 11;
			instanceNavigator.TabStop = true;
			instanceNavigator.TextLocation = NavigatorButtonsTextLocation.End;
			instanceNavigator.TextStringFormat = "N/A of 12,345";
			// ResourceDetailsControl
			base.Controls.Add(splitContainer);
			base.Controls.Add(summaryInfoControl);
			base.Name = "ResourceDetailsControl";
			base.Size = new Size(946, 513);
			callStackGroupBox.ResumeLayout(false);
			callStackPanel.ResumeLayout(false);
			callStackPanel.PerformLayout();
			((ISupportInitialize)progressBar.Properties).EndInit();
			((ISupportInitialize)callStackListBox).EndInit();
			((ISupportInitialize)instancesGrid).EndInit();
			((ISupportInitialize)instancesView).EndInit();
			((ISupportInitialize)newInstanceCheckEdit).EndInit();
			((ISupportInitialize)creationContextCombo).EndInit();
			((ISupportInitialize)imageCollection).EndInit();
			((ISupportInitialize)checkEdit2).EndInit();
			((ISupportInitialize)splitContainer).EndInit();
			splitContainer.ResumeLayout(false);
			((ISupportInitialize)stackDepthCombo.Properties).EndInit();
			((ISupportInitialize)sortByCombo.Properties).EndInit();
			base.ResumeLayout(false);
		}

		/// <summary>
		/// With one row selected, every grid row from UG() is passed, with that row as the focus.
		/// With more, only the selected rows are passed, and the focus is the focused row or
		/// otherwise the first id. Placeholder rows are dropped in both cases.
		/// </summary>
		private void OnProcessUICommand(object sender, ProcessUICommandEventArgs e) {
			if (e.Command == CommandIds.r) {
				e.Handled = true;
				ResourceInstanceId[] selectedIds = GetInstanceIds(instancesGrid.UP());
				if (selectedIds.Length > 0) {
					ResourceInstanceId focusedId;
					ResourceInstanceId[] ids;
					if (selectedIds.Length == 1) {
						ids = GetInstanceIds(instancesGrid.UG());
						focusedId = selectedIds[0];
					} else {
						ids = selectedIds;
						InstanceEntry focusedEntry = instancesGrid.y as InstanceEntry;
						if (focusedEntry != null && focusedEntry.InstanceNo != ResourceInstanceId.Empty) {
							focusedId = focusedEntry.InstanceNo;
						} else {
							focusedId = ids[0];
						}
					}
					base.U.b(focusedId, new s.ResourceInstanceList((IList<ResourceInstanceId>)ids), true, true);
				}
			}
		}

		/// <summary>
		/// Counts the rows first so the array is exactly the right size. Non-entry rows and rows
		/// with the Empty id are skipped in both passes.
		/// </summary>
		private static ResourceInstanceId[] GetInstanceIds(object[] rows) {
			int count = 0;
			foreach (object row in rows) {
				InstanceEntry entry = row as InstanceEntry;
				if (entry != null && entry.InstanceNo != ResourceInstanceId.Empty) {
					count++;
				}
			}
			int index = 0;
			ResourceInstanceId[] ids = new ResourceInstanceId[count];
			foreach (object row in rows) {
				InstanceEntry entry = row as InstanceEntry;
				if (entry != null && entry.InstanceNo != ResourceInstanceId.Empty) {
					ids[index++] = entry.InstanceNo;
				}
			}
			return ids;
		}

		/// <summary>
		/// Records the resource, UK.W and f's sort field, filter flag, depth and selected index, so
		/// ApplyViewState can restore them.
		/// </summary>
		internal s.IReferenceSnapshot GetViewState() {
			ControlViewState viewState = new ControlViewState();
			viewState.comparedResource = resource;
			viewState.comparisonSelection = UK.W;
			viewState.selectedIndex = f.SelectedIndex;
			viewState.hideZeroSorts = f.HideZeroSortStacks;
			viewState.stackDepth = f.X;
			viewState.sortField = f.CurrentSortField;
			return viewState;
		}

		/// <summary>
		/// The resource is looked up again through G.GetComparedResource rather than reused. The
		/// sort field, the zero-sort flag and the depth are set inside BeginUpdate and EndUpdate.
		/// SelectedIndex comes last, so it indexes the list as it stands after those changes.
		/// </summary>
		internal void ApplyViewState(s.IReferenceSnapshot viewState) {
			ControlViewState state = viewState as ControlViewState;
			if (state == null) {
				throw new ArgumentException("Invalid viewState", "viewState");
			}
			ComparedResourceInfo comparedResource = G.GetComparedResource(state.comparedResource != null ? state.comparedResource.Resource : null);
			if (comparedResource != null) {
				UK.kU(comparedResource, state.comparisonSelection);
			} else {
				UK.kU(null, null);
			}
			f.BeginUpdate();
			f.CurrentSortField = state.sortField;
			f.HideZeroSortStacks = state.hideZeroSorts;
			f.X = state.stackDepth;
			f.EndUpdate();
			f.SelectedIndex = state.selectedIndex;
		}

		/// <summary>
		/// Cycles the New value from null to true to false and back to null. Null is read by
		/// UpdateFilteredInstances as no New filter.
		/// </summary>
		private void OnNewInstanceEditValueChanging(object sender, ChangingEventArgs e) {
			if (e.OldValue == null) {
				e.NewValue = true;
				return;
			}
			if ((bool)e.OldValue) {
				e.NewValue = false;
				return;
			}
			e.NewValue = null;
		}

		/// <summary>
		/// Placeholder rows show IconResources.lY in the Instance column and nothing elsewhere.
		/// Identifiers are shown in lower-case hex, so 255 reads "0xff".
		/// </summary>
		private void OnCustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e) {
			InstanceEntry entry = instancesView.GetRow(e.RowHandle) as InstanceEntry;
			if (entry != null && entry.InstanceNo == ResourceInstanceId.Empty) {
				if (e.Column == instanceColumn) {
					e.DisplayText = IconResources.lY;
					return;
				}
				e.DisplayText = "";
				return;
			}
			if (e.Value != null && e.Column == identifierColumn) {
				e.DisplayText = "0x" + ((ulong)e.Value).ToString("x", Localization.C);
			}
		}

		/// <summary>
		/// Selects the same rows as SyncInstancesFromCallStack, but with no update guard or flag
		/// handling.
		/// </summary>
		private void OnSelectCallStackInstances(object sender, EventArgs e) {
			ComparedInstanceSetCallStack entry = f.SelectedEntry;
			if (entry != null) {
				int depth = f.X;
				SelectMatchingCallStack(entry.CallStack, depth);
				return;
			}
			SelectMatchingCallStack(null, 0);
		}

		/// <summary>
		/// Row handles below zero are not data rows. Selected rows keep the selection colours, and
		/// only unselected associated memory rows are greyed.
		/// </summary>
		private void OnRowStyle(object sender, RowStyleEventArgs e) {
			int rowHandle = e.RowHandle;
			if (rowHandle >= 0 && !instancesView.IsRowSelected(rowHandle)) {
				InstanceEntry entry = instancesView.GetRow(rowHandle) as InstanceEntry;
				if (entry != null && entry.IsAssociatedMemory) {
					e.Appearance.ForeColor = SystemColors.ControlDark;
				}
			}
		}

		/// <summary>
		/// Each click steps to the next creation-context item. The value goes back to 0 once it
		/// passes the last item.
		/// </summary>
		private void OnCreationContextClick(object sender, EventArgs e) {
			ImageComboBoxEdit editor = (ImageComboBoxEdit)sender;
			// With 3 items, index 2 moves to 3 and wraps to 0. With nothing selected, -1 moves to
			// 0.
			int index = editor.SelectedIndex + 1;
			if (index >= editor.Properties.Items.Count) {
				index = 0;
			}
			editor.SelectedIndex = index;
		}

		private void OnCallStackSelectedEntryChanged(object sender, EventArgs e) {
			if (!updatingState.IsUpdating) {
				SyncInstancesFromCallStack(false);
			}
		}

		/// <summary>
		/// While the stack follows the grid and the grid has a selection, the entry is derived
		/// again from the grid, and then e.rX(true) is called.
		/// </summary>
		private void OnCallStackEntrySelecting(object sender, s.yx<ComparedInstanceSetCallStack> e) {
			ComparedInstanceSetCallStack entry;
			if (callStackFromInstances && GetSelectedCallStackState(out entry) != CallStackState.None) {
				SyncCallStackFromInstances(false);
				e.rX(true);
			}
		}

		private void OnGridSelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (updatingState.IsUpdating) {
				return;
			}
			SyncCallStackFromInstances(false);
		}

		/// <summary>
		/// The cast throws for a row that is not an InstanceEntry.
		/// </summary>
		private static ResourceInstanceId GetInstanceId(object row) {
			return ((InstanceEntry)row).InstanceNo;
		}

		/// <summary>
		/// Row object for the grid. The property names must match the columns' FieldName strings
		/// and the cases in GetSortInfo. The bool-only constructor builds the placeholder row and
		/// leaves every other field at its default.
		/// </summary>
		private sealed class InstanceEntry {
			private bool isNew;
			private CallContext creationContext;
			private ResourceInstanceId instanceNo;
			private int wrappedByCount;
			private ulong identifier;
			private long size;
			private bool isAssociatedMemory;

			internal InstanceEntry(bool isNew, CallContext creationContext, ResourceInstanceId instanceNo, int wrappedByCount, ulong identifier, long size, bool isAssociatedMemory) {
				this.isNew = isNew;
				this.creationContext = creationContext;
				this.instanceNo = instanceNo;
				this.wrappedByCount = wrappedByCount;
				this.identifier = identifier;
				this.size = size;
				this.isAssociatedMemory = isAssociatedMemory;
			}

			internal InstanceEntry(bool isNew) {
				this.isNew = isNew;
			}

			public bool IsNew {
				get { return isNew; }
			}

			/// <summary>
			/// Returned as int so it matches the (int)CallContext values of the image combo items
			/// and the int check in GetFilterDescription.
			/// </summary>
			public int CreationContext {
				get { return (int)creationContext; }
			}

			public ResourceInstanceId InstanceNo {
				get { return instanceNo; }
			}

			public int WrappedByCount {
				get { return wrappedByCount; }
			}

			public ulong Identifier {
				get { return identifier; }
			}

			public long Size {
				get { return size; }
			}

			public bool IsAssociatedMemory {
				get { return isAssociatedMemory; }
			}
		}

		/// <summary>
		/// No instance matches when either stack is null. When matchAnyFrame is set, an instance
		/// matches if it contains the first frame, and an empty frame array matches nothing.
		/// </summary>
		private sealed class CallStackMatcher {
			private CallStack callStack;
			private int depth;
			private bool matchAnyFrame;
			private CallStackFrame[] frames;

			internal CallStackMatcher(CallStack callStack, CallStackFrame[] frames, int depth, bool matchAnyFrame) {
				this.callStack = callStack;
				this.depth = depth;
				this.matchAnyFrame = matchAnyFrame;
				this.frames = frames;
			}

			internal bool Matches(ResourceInstanceBase instance) {
				CallStack instanceStack = instance.CallStack;
				if (instanceStack != null && callStack != null) {
					if (!matchAnyFrame) {
						return instanceStack.Equals(callStack, depth);
					}
					if (frames.Length > 0) {
						return instanceStack.Contains(frames[0]);
					}
				}
				return false;
			}
		}

		/// <summary>
		/// A null id array matches nothing.
		/// </summary>
		private sealed class InstanceIdMatcher {
			private ResourceInstanceId[] instanceIds;

			internal InstanceIdMatcher(ResourceInstanceId[] instanceIds) {
				this.instanceIds = instanceIds;
			}

			internal bool MatchesInstance(ResourceInstanceBase instance) {
				if (instanceIds == null) {
					return false;
				}
				ResourceInstanceId instanceId = instance.InstanceId;
				for (int index = 0; index < instanceIds.Length; index++) {
					if (instanceIds[index] == instanceId) {
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Rows with the Empty id sort after all others, whatever the direction. Otherwise the
		/// first field that differs decides, negated when descending. For example, with Size
		/// descending then InstanceId ascending, sizes 40 and 16 compare as 1, which is negated to
		/// -1, so the 40 row comes first. Equal sizes fall through to the id.
		/// </summary>
		private sealed class InstanceComparer : IComparer<InstanceEntry> {
			private ResourceInstanceFieldSortInfo[] sortInfos;

			internal InstanceComparer(ResourceInstanceFieldSortInfo[] sortInfos) {
				this.sortInfos = sortInfos;
			}

			public int Compare(InstanceEntry x, InstanceEntry y) {
				ResourceInstanceId xId = x.InstanceNo;
				ResourceInstanceId yId = y.InstanceNo;
				if (xId == ResourceInstanceId.Empty) {
					if (yId == ResourceInstanceId.Empty) {
						return 0;
					}
					return 1;
				}
				if (yId == ResourceInstanceId.Empty) {
					return -1;
				}
				for (int index = 0; index < sortInfos.Length; index++) {
					ResourceInstanceFieldSortInfo sortInfo = sortInfos[index];
					int result;
					switch (sortInfo.Field) {
					case ResourceInstanceField.IsNew:
						result = x.IsNew.CompareTo(y.IsNew);
						break;
					case ResourceInstanceField.InstanceId:
						result = xId.CompareTo(yId);
						break;
					case ResourceInstanceField.Size:
						result = x.Size.CompareTo(y.Size);
						break;
					case ResourceInstanceField.WrappedByCount:
						result = x.WrappedByCount.CompareTo(y.WrappedByCount);
						break;
					case ResourceInstanceField.Identifier:
						result = x.Identifier.CompareTo(y.Identifier);
						break;
					case ResourceInstanceField.CreationContext:
						result = x.CreationContext.CompareTo(y.CreationContext);
						break;
					default:
						throw new InvalidOperationException("Unexpected field identifier");
					}
					if (result != 0) {
						if (sortInfo.Direction == SortDirection.Descending) {
							return -result;
						}
						return result;
					}
				}
				return 0;
			}
		}

		/// <summary>
		/// Supplies the text for the four allocation fields and leaves the rest to the base. With
		/// no resource, every field reads "?". When t is true, each count becomes a per-second rate
		/// over A, with two decimals for instances and one for bytes.
		/// </summary>
		internal sealed class ComparisonFieldFormatter : fZ {
			private ComparedResourceInfo resource;

			public ComparisonFieldFormatter(ComparedResourceInfo resource, TimeSpan elapsed, bool showRates, bool showDelta) : base(resource, elapsed, showRates, showDelta) {
				this.resource = resource;
			}

			protected override string GetPlainFieldText(string fieldName, CultureInfo culture) {
				if (resource == null) {
					return "?";
				}
				switch (fieldName) {
				case "AllocatedInstancesCount":
					if (t) {
						int? count = ((ComparedInstanceSetInfo)resource).AllocatedInstancesCount;
						double seconds = A.TotalSeconds;
						// An unknown count gives an unknown rate rather than zero.
						double? rate = count.HasValue ? new double?(count.GetValueOrDefault() / seconds) : null;
						return TypeNameFormatter.i(rate, "N2", culture);
					}
					return TypeNameFormatter.J(((ComparedInstanceSetInfo)resource).AllocatedInstancesCount, culture);
				case "AllocatedBytesCount":
					if (t) {
						long? bytes = ((ComparedInstanceSetInfo)resource).AllocatedBytesCount;
						double seconds = A.TotalSeconds;
						double? rate = bytes.HasValue ? new double?(bytes.GetValueOrDefault() / seconds) : null;
						return TypeNameFormatter.i(rate, "N1", culture);
					}
					return TypeNameFormatter.Os(((ComparedInstanceSetInfo)resource).AllocatedBytesCount, culture);
				case "AssociatedAllocatedInstancesCount":
					if (t) {
						return TypeNameFormatter.i(new double?(resource.AssociatedAllocatedInstancesCount / A.TotalSeconds), "N2", culture);
					}
					return TypeNameFormatter.J(new int?(resource.AssociatedAllocatedInstancesCount), culture);
				case "AssociatedAllocatedBytesCount":
					if (t) {
						return TypeNameFormatter.i(new double?(resource.AssociatedAllocatedBytesCount / A.TotalSeconds), "N1", culture);
					}
					return TypeNameFormatter.Os(new long?(resource.AssociatedAllocatedBytesCount), culture);
				}
				return base.GetPlainFieldText(fieldName, culture);
			}
		}

		/// <summary>
		/// Builds the filter caption from the New and creation context filters. For example, New
		/// set to true with ManagedRuntime reads "Only show new managed runtime instances". With
		/// neither filter set, it returns null.
		/// </summary>
		private sealed class InstanceGridControl : GridHost {
			internal ResourceDetailsControl owner;

			public override string GetFilterDescription(ViewFilter filter) {
				bool hasNewFilter = false;
				bool newValue = false;
				ViewColumnFilterInfo filterInfo = filter[owner.isNewColumn];
				if (filterInfo != null && filterInfo.Filter.Value is bool) {
					hasNewFilter = true;
					newValue = (bool)filterInfo.Filter.Value;
				}
				filterInfo = filter[owner.creationContextColumn];
				if (filterInfo != null && filterInfo.Filter.Value is int) {
					CallContext context = (CallContext)(int)filterInfo.Filter.Value;
					switch (context) {
					case CallContext.ManagedRuntime:
						if (hasNewFilter) {
							if (newValue) {
								return "Only show new managed runtime instances";
							}
							return "Only show old managed runtime instances";
						}
						return "Only show managed runtime instances";
					case CallContext.UnmanagedInterop:
						if (hasNewFilter) {
							if (newValue) {
								return "Only show new unmanaged interop instances";
							}
							return "Only show old unmanaged interop instances";
						}
						return "Only show unmanaged interop instances";
					case CallContext.OtherUnmanaged:
						if (hasNewFilter) {
							if (newValue) {
								return "Only show new instances with other unmanaged creation context";
							}
							return "Only show old instances with other unmanaged creation context";
						}
						return "Only show instances with other unmanaged creation context";
					}
				}
				if (hasNewFilter) {
					if (newValue) {
						return "Only show new instances";
					}
					return "Only show old instances";
				}
				return null;
			}

			/// <summary>
			/// The first click on New, Wrapped by or Size sorts descending, so new rows or the
			/// largest values come first.
			/// </summary>
			protected override ColumnSortOrder GetDefaultSortOrder(string fieldName) {
				if (fieldName == "IsNew" || fieldName == "WrappedByCount" || fieldName == "Size") {
					return ColumnSortOrder.Descending;
				}
				return ColumnSortOrder.Ascending;
			}

			public override string GetColumnCaption(string fieldName) {
				switch (fieldName) {
				case "InstanceNo":
					return "Instance";
				case "CreationContext":
					return "Creation context";
				case "WrappedByCount":
					return "Wrapped by (count)";
				case "Identifier":
					return "Identifier";
				case "Size":
					return "Size";
				}
				return base.GetColumnCaption(fieldName);
			}

			public override string GetGroupCaption(string fieldName) {
				return GetColumnCaption(fieldName);
			}

			/// <summary>
			/// Any grid change refilters and rebuilds the rows, keeping the selection by id.
			/// </summary>
			protected override void OnChanged(EventArgs e) {
				base.OnChanged(e);
				owner.UpdateFilteredInstances();
				owner.UpdateInstanceList(true);
			}
		}

		/// <summary>
		/// DoSortRows is empty, so the view keeps the order built in UpdateInstanceList. The
		/// placeholder row stays last, and the rows follow the same order the filter used.
		/// </summary>
		private sealed class InstanceGridView : ColumnGridView {
			protected override BaseGridController CreateDataController() {
				return new InstanceGridDataController();
			}

			private sealed class InstanceGridDataController : GridDataController {
				protected override void DoSortRows() {
				}
			}
		}

		private sealed class ControlViewState : s.IReferenceSnapshot {
			internal ComparedResourceInfo comparedResource;
			internal s.mT comparisonSelection;
			internal string sortField;
			internal bool hideZeroSorts;
			internal int stackDepth;
			internal int selectedIndex;

			/// <summary>
			/// True when no resource was recorded.
			/// </summary>
			public override bool l {
				get { return comparedResource == null; }
			}
		}

		/// <summary>
		/// Resolved means a shared stack has an entry. None means nothing is selected. Shared means
		/// the selected rows do not differ but no entry was found. Mixed means the selected rows
		/// have different stacks.
		/// </summary>
		private enum CallStackState {
			Resolved = 0,
			None = 1,
			Shared = 2,
			Mixed = 3,
		}
	}
}
