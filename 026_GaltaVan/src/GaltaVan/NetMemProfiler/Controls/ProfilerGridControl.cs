/*
 * Extends the DevExpress grid control with profiler behaviour. Init collects the grid views to
 * manage, records each column's wanted visibility, fixed state and user order, and hooks the view
 * events that drive sorting, context menus, double-click activation and selection notifications.
 * Column layouts are saved as XML files named by LayoutName or GetLayoutName, and whenever that
 * name changes they are restored from the user's layout folder, falling back to the application's
 * own folder. Column availability, remembered order and wanted visibility are reapplied when the
 * outermost update bracket opened by BeginViewUpdate or BeginViewDataUpdate closes. A static
 * registry of live controls lets layout reset and auto-adjust reach all of them at once, and the
 * control answers copy, column chooser and activation commands as an IUICommandListener.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.ComponentModel;

using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Drawing;
using DevExpress.XtraGrid.Localization;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.Utils.Menu;
using GaltaVan.Profiler.Presenters;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.Mvvm;

using GaltaVan.UI;
using GaltaVan.Diagnostics;

using GaltaVan.Profiler;
using GaltaVan.IO;
using GaltaVan.Collections;

namespace GaltaVan.NetMemProfiler.Controls
{
	internal partial class ProfilerGridControl : DevExpress.XtraGrid.GridControl, IUICommandListener
    {
        /// <summary>
        /// Written as the version attribute of every saved layout. RestoreLayout rejects any file
        /// whose version string is not exactly equal to it, so changing it makes UpdateLayout fall
        /// back to the internal folder's copy, which must match as well.
        /// </summary>
        private const string CurrentLayoutVersion = "4.6.1";
        private static readonly ILogger dbgLogger = LoggerManager.GetLogger(typeof(ProfilerGridControl));

        /// <summary>
        /// Views this control manages. It stays empty until Init fills it, so the loops over it in
        /// UpdateLayout, BestFitColumns and Dispose do nothing before then.
        /// </summary>
        private DevExpress.XtraGrid.Views.Grid.GridView[] m_gridViews = GaltaVan.Collections.ArrayUtilities<DevExpress.XtraGrid.Views.Grid.GridView>.Empty;

        /// <summary>
        /// The view that AutoAdjust, copying, command state and the column chooser read. Init
        /// throws if it cannot find one.
        /// </summary>
        private DevExpress.XtraGrid.Views.Grid.GridView m_mainView;

            // Bands or columns that are fixed, which specified that they 
            // should only be made non-fixed if the 'Autoadjust' mode is on
		private List<object> m_fixedColumns;

		/// <summary>
		/// Layout name last loaded for each view, keyed by view name. UpdateLayout compares against
		/// it to skip reloading the same layout, and SaveCurrentLayout uses it as the file name.
		/// </summary>
		private Dictionary<string, string> m_currentLayoutNames = new Dictionary<string,string>();
		/// <summary>
		/// Layout names requested before the window handle existed. OnHandleCreated replays them
		/// and then clears the map.
		/// </summary>
		private Dictionary<string, string> m_pendingLayoutNames = new Dictionary<string,string>();
		/// <summary>
		/// When not empty, this name is used for every view instead of the name GetLayoutName
		/// computes from the field set.
		/// </summary>
		private string m_assignedLayoutName;
        /// <summary>
        /// When true, the Copy command copies every row, and the separate Copy All entry is taken
        /// out of the context menu.
        /// </summary>
        private bool m_alwaysCopyAll;

        /// <summary>
        /// Commands shown in the row context menu, in insertion order. Init seeds it with Copy and
        /// Copy All, plus the activation command when one is given.
        /// </summary>
        private ArrayList m_contextMenuCommands = new ArrayList();
        /// <summary>
        /// Command invoked by Enter and by double-clicking a row cell. When null, neither gesture
        /// does anything and UpdateCommand does not enable it.
        /// </summary>
        private UICommand m_activateCmd = ProfilerUICmd.ShowDetails;
        /// <summary>
        /// Decides how many selected rows enable the activation command in UpdateCommand: exactly
        /// one for Single, one or more for Multiple.
        /// </summary>
        private ItemActivate m_itemActivate = ItemActivate.Single;

        /// <summary>
        /// Source of the field set, per-second and percentage flags. The ViewState setter moves the
        /// event subscriptions from the old instance to the new one.
        /// </summary>
        private ProfilerPresenterSettings m_viewState;
        /// <summary>
        /// Availability per column name. It stays null until SetColumnAvailable is first called,
        /// and a name missing from it counts as available, so every column starts out available.
        /// </summary>
        private Dictionary<string, bool> m_availableColumns;
        /// <summary>
        /// Visibility each column should have while it is available, keyed by column name across
        /// all views. Because it is kept apart from the grid's own flag, a column hidden for being
        /// unavailable comes back in the state the user chose.
        /// </summary>
        private Dictionary<string, bool> m_columnWantedVisible = new Dictionary<string, bool>();
        /// <summary>
        /// Whether the customization form should list each column while it is available. The
        /// initial values come from the designer settings in InitView.
        /// </summary>
        private Dictionary<string, bool> m_columnWantedCustomize = new Dictionary<string, bool>();
        /// <summary>
        /// Nesting count, editor state and remembered column order for each view, keyed by view
        /// name. Two views with the same name therefore share one entry.
        /// </summary>
        private Dictionary<String, ViewData> m_viewData = new Dictionary<String, ViewData>();
        /// <summary>
        /// Chooses the layout file format for both saving and restoring. A file saved in one mode
        /// throws when read in the other: the new reader needs a visible attribute, and the old
        /// reader gives a fractional width to int.Parse.
        /// </summary>
        private bool m_useNewSerialization;
        /// <summary>
        /// Set after the first restore that applies a saved sort. Later restores keep whatever
        /// sorting is current.
        /// </summary>
        private bool m_sortingRestored;

        /// <summary>
        /// Every live control, added by its constructor and removed when it is disposed.
        /// ResetAllLayouts and AutoAdjustAll walk it.
        /// </summary>
        static ArrayList s_allGridControls = new ArrayList();

        /// <summary>
        /// Raised first by ProcessCommand. A subscriber that sets Handled stops the built-in
        /// command handling.
        /// </summary>
        public event ProcessUICommandEventHandler ProcessUICommand;
        /// <summary>
        /// Raised first by UpdateCommand. A subscriber that sets Handled replaces the built-in
        /// enable rules.
        /// </summary>
        public event UpdateUICommandEventHandler UpdateUICommand;

        /// <summary>
        /// Raised when the selection in any managed view changes, and also when focus moves to
        /// another view.
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Raised after a column header click or a sort menu item has changed the sort.
        /// </summary>
        public event EventHandler SortingChanged;

		/// <summary>
		/// Registers the control in the static list and adds Left/Right key handling for
		/// master-detail rows. Init must still be called before the control is used.
		/// </summary>
		public ProfilerGridControl()
		{
			AddGridControl(this);
            this.ProcessGridKey += new KeyEventHandler(ProfilerGridControl_ProcessGridKey);
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool UseNewSerialization
        {
            get { return m_useNewSerialization; }
            set { m_useNewSerialization = value; }
        }

        /// <summary>
        /// Right expands the focused master row and Left collapses its first detail, at relation
        /// index 0. Each happens only when the view reports that it can; other keys are left to the
        /// grid.
        /// </summary>
        private void ProfilerGridControl_ProcessGridKey(object sender, KeyEventArgs e)
        {
            if (this.FocusedView is GridView)
            {
                GridView focusedView = (GridView)this.FocusedView;

                if (e.KeyCode == Keys.Right)
                {
                    if (focusedView.CanExpandMasterRow(focusedView.FocusedRowHandle))
                    {
                        focusedView.ExpandMasterRow(focusedView.FocusedRowHandle);
                    }
                }
                else if (e.KeyCode == Keys.Left)
                {
                    if (focusedView.CanCollapseMasterRowEx(focusedView.FocusedRowHandle, 0))
                    {
                        focusedView.CollapseMasterRow(focusedView.FocusedRowHandle);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the control only once, and never when it is already disposed. Its Disposed event
        /// removes it from the list again.
        /// </summary>
        private static void AddGridControl(ProfilerGridControl gridControl)
        {
            if (!s_allGridControls.Contains(gridControl) && !gridControl.IsDisposed)
            {
                gridControl.Disposed += new EventHandler(gridControl_Disposed);
                s_allGridControls.Add(gridControl);
            }
        }

        static void gridControl_Disposed(object sender, EventArgs e)
        {
            s_allGridControls.Remove(sender);
        }

        /// <summary>
        /// Only forwards to the base class.
        /// </summary>
        public override BaseView CreateView(string name)
        {
            return base.CreateView(name);
        }

        /// <summary>
        /// Returns the entry for the view's name, creating and storing an empty one on first use,
        /// so callers never get null. Its m_orderedColumns stays null until InitView runs for that
        /// view.
        /// </summary>
        private ViewData GetViewData(BaseView view)
        {
            ViewData viewData;
            if (!this.m_viewData.TryGetValue(view.Name, out viewData))
            {
                viewData = new ViewData();
                this.m_viewData.Add(view.Name, viewData);
            }

            return viewData;
        }

        /// <summary>
        /// Per-view bookkeeping shared by the update brackets, the column order tracking and the
        /// new layout format.
        /// </summary>
        class ViewData
        {
            /// <summary>
            /// Depth of nested Begin...Update calls on this view. EndViewUpdate reapplies columns
            /// and restores the editor only when the count drops back to zero.
            /// </summary>
            internal int m_updateCount;
            /// <summary>
            /// Whether an editor was open when the outermost update began, so EndViewUpdate can
            /// reopen it afterwards.
            /// </summary>
            internal bool m_isEditing;
            /// <summary>
            /// Column names in the user's order, hidden columns included, so a column that is shown
            /// again returns near its old place. The new format saves columns in this order.
            /// </summary>
            internal List<String> m_orderedColumns;
        }

        /// <summary>
        /// Band or column state parsed from a layout file before it is applied. Bands and
        /// old-format columns are sorted by m_visibleIndex before use.
        /// </summary>
        private struct ColumnData
        {
            internal string m_name;
            internal int m_visibleIndex;
            internal bool m_visible;
            internal int m_width;

            /// <summary>
            /// Used for bands and old-format columns. The visible index is kept and visibility
            /// follows from it: a band outside the valid range, or a column with a negative index,
            /// stays hidden.
            /// </summary>
            internal ColumnData(string name, int visibleIndex, int width)
            {
                m_name = name;
                m_visibleIndex = visibleIndex;
                m_visible = false;
                m_width = width;
            }

            /// <summary>
            /// Used by the new column format, where order comes from the position in the file.
            /// m_visibleIndex is set to -1 and only the visible flag and the width are kept.
            /// </summary>
            internal ColumnData(string name, bool visible, int visibleIndex, int width)
            {
                m_name = name;
                m_visible = visible;
                m_visibleIndex = -1;
                m_width = width;
            }
        }

        /// <summary>
        /// Opens a nested update with both BeginUpdate and BeginDataUpdate. The returned object
        /// must be disposed, usually with a using block, so the matching End calls run. Only the
        /// outermost call records whether an editor was active.
        /// </summary>
        internal IDisposable BeginViewDataUpdate(BaseView gridView)
        {
            ViewData viewData = this.GetViewData(gridView);

            viewData.m_updateCount++;
            if (viewData.m_updateCount == 1)
                viewData.m_isEditing = gridView.IsEditing;

            gridView.BeginUpdate();
            gridView.BeginDataUpdate();

            return new ViewUpdater(this, gridView, true);
        }
        
        /// <summary>
        /// Like BeginViewDataUpdate but opens only BeginUpdate, so on disposal EndDataUpdate is not
        /// called.
        /// </summary>
        internal IDisposable BeginViewUpdate(BaseView gridView)
        {
            ViewData viewData = this.GetViewData(gridView);
            
            viewData.m_updateCount++;
            if(viewData.m_updateCount == 1)
                viewData.m_isEditing = gridView.IsEditing;

            gridView.BeginUpdate();
            return new ViewUpdater(this, gridView, false);
        }

        /// <summary>
        /// Handle returned by the Begin methods. Dispose has no guard, so each handle must be
        /// disposed exactly once to keep the nesting count balanced.
        /// </summary>
        private class ViewUpdater : IDisposable
        {
            private ProfilerGridControl m_owner;
            private BaseView m_view;
            private bool m_isDataUpdate;
            internal ViewUpdater(ProfilerGridControl owner, BaseView view, bool isDataUpdate)
            {
                m_owner = owner;
                m_view = view;
                m_isDataUpdate = isDataUpdate;
            }

            #region IDisposable Members

            public void Dispose()
            {
                m_owner.EndViewUpdate(m_view, m_isDataUpdate);
            }

            #endregion
        }


        /// <summary>
        /// Decrements the nesting count. At zero it reapplies column availability and order while
        /// the view is still inside BeginUpdate, so all the changes take effect together when
        /// EndUpdate runs.
        /// </summary>
        private void EndViewUpdate(BaseView gridView, bool isDataUpdate)
        {
            ViewData viewData = this.GetViewData(gridView);

            viewData.m_updateCount--;
            if (viewData.m_updateCount == 0)
            {
                this.UpdateAvailableColumnsVisibility(gridView as ColumnView);
            }

            if (isDataUpdate) gridView.EndDataUpdate();
            gridView.EndUpdate();

            // Reopens the editor after the outermost update if one was open when it began. The
            // caret is placed after the last character of a text editor's text.
            if (viewData.m_updateCount == 0 && viewData.m_isEditing)
            {
                gridView.ShowEditor();

                TextEdit textEdit = gridView.ActiveEditor as TextEdit;
                if (textEdit != null)
                    textEdit.SelectionStart = textEdit.Text.Length;
            }
        }

		/// <summary>
		/// Deletes every user layout file and then makes each live control reload its layout. A
		/// missing layout folder is ignored.
		/// </summary>
		public static void ResetAllLayouts()
		{
			string currentLayoutFolderPath = Path.Combine(ProfilerFolders.LocalApplicationDataFolder, "Layout");
			try
			{
				// A delete that fails for a non-fatal reason is logged and skipped, so the
				// remaining files are still deleted. Fatal exceptions are rethrown.
				foreach (string currentLayoutPath in Directory.GetFiles(currentLayoutFolderPath, "*.xml"))
				{
					try
					{
						File.Delete(currentLayoutPath);
					}
                    catch (Exception x)
                    {
                        if (ExceptionManager.IsFatalException(x))
                            throw;

                        dbgLogger.Warn(string.Format("Failed to delete layout file '{0}'", currentLayoutPath), x);
					}
				}
			}
			catch (DirectoryNotFoundException)
			{
			}

			// Each control reloads with reset set, which skips saving its current layout and would
			// otherwise write the deleted file back. With no user file present, the application's
			// default layout is loaded.
			foreach (ProfilerGridControl gridControl in s_allGridControls)
			{
				gridControl.ResetLayout();
			}
		}

        internal void Init(GridView gridView, UICommand activateCommand, ItemActivate itemActivate)
        {
            Init(gridView, null, activateCommand, itemActivate);
        }

        /// <summary>
        /// Uses ShowDetails as the activation command, enabled for exactly one selected row.
        /// </summary>
        internal void Init(GridView gridView)
        {
            Init(gridView, ProfilerUICmd.ShowDetails, ItemActivate.Single);
        }

        /// <summary>
        /// ViewState is assigned only after Init has run, and its setter calls UpdateLayout again.
        /// </summary>
        internal void Init(GridView gridView, ProfilerPresenterSettings viewState)
        {
            Init(gridView);

            this.ViewState = viewState;
        }

        /// <summary>
        /// Main initializer: chooses the managed views, builds the row context menu, prepares every
        /// view, then applies captions, the auto-adjust state and the saved layout, in that order.
        /// </summary>
        internal void Init(GridView gridView, ProfilerPresenterSettings viewState, UICommand activateCommand, ItemActivate itemActivate)
        {
            if (gridView != null)
            {
                // A view that belongs to a different grid control is rejected with an
                // ArgumentException.
                if (gridView.GridControl != this)
                    throw new ArgumentException("gridView");

                this.m_mainView = gridView;
                this.m_gridViews = new GridView[] { this.m_mainView }; 
            }
            else
            {
                // Without an explicit view, every view in ViewCollection is managed and MainView
                // becomes the main view. Any view that is not a GridView throws
                // NotSupportedException.
                this.m_mainView = this.MainView as GridView;
                this.m_gridViews = new GridView[this.ViewCollection.Count];
                int i = 0;
                foreach (BaseView baseView in this.ViewCollection)
                {
                    GridView gridViewChild = baseView as GridView;
                    if (gridViewChild == null)
                        throw new NotSupportedException("Current only grid views are supported");

                    this.m_gridViews[i] = gridViewChild;
                    i++;
                }
            }

            // Also thrown when no view was passed and MainView is not a GridView.
            if (this.m_mainView == null)
                throw new ArgumentNullException("gridView", "No GridView available");
            
            this.m_activateCmd = activateCommand;
			this.m_itemActivate = itemActivate;
            // The activation command is added to the menu only when it is not null.
            if (this.m_activateCmd != null)
            {
                this.m_contextMenuCommands.AddRange(new UICommand[] { UICommand.COPY, ProfilerUICmd.CopyAll, this.m_activateCmd} );
            }
            else
            {
				this.m_contextMenuCommands.AddRange(new UICommand[] { UICommand.COPY, ProfilerUICmd.CopyAll });
            }

            this.FocusedViewChanged += new ViewFocusEventHandler(ProfilerGridControl_FocusedViewChanged);

			// Per-view setup must run before the layout is loaded, because it records the fixed
			// columns and the wanted visibility that loading later reads and overwrites.
			foreach (GridView view in this.m_gridViews)
			{
				InitView(view);
			}
			if (viewState != null)
				this.ViewState = viewState;

			UpdateColumns();
            
			// Pushes the main view's ColumnAutoWidth to every view, then loads the layout named
			// for the current field set or for LayoutName.
			UpdateAutoAdjust(AutoAdjust);
			UpdateLayout();
		}

		/// <summary>
		/// Records the fixed items, the column culture and the wanted visibility of one view,
		/// builds its remembered column order and hooks its events.
		/// </summary>
		void InitView(GridView view)
		{
			view.OptionsFilter.AllowFilterEditor = false;

            // Banded views record their left-fixed bands and plain views record left-fixed
            // columns. UpdateAutoAdjust fixes these items again when auto adjust is turned off.
            if (view is BandedGridView)
            {
                foreach (GridBand band in ((BandedGridView)view).Bands)
                {
                    if (band.Fixed == FixedStyle.Left)
                    {
                        if (m_fixedColumns == null)
                            m_fixedColumns = new List<object>();

                        m_fixedColumns.Add(band);
                    }
                }
            }


            ViewData viewData = GetViewData(view);
            viewData.m_orderedColumns = new List<string>();
			foreach ( GridColumn col in view.Columns )
			{
				// Display formatting uses ProfilerCultureInfo.CurrentCulture. BuildTableString
				// replaces it for the length of a copy.
				col.DisplayFormat.Format = ProfilerCultureInfo.CurrentCulture;

                if (!(view is BandedGridView) &&
                    col.Fixed == FixedStyle.Left)
                {
                    if (m_fixedColumns == null)
                        m_fixedColumns = new List<object>();
                    
                    m_fixedColumns.Add(col);
                }

                // The designer's visibility and customization settings become the initial wanted
                // state.
                this.m_columnWantedVisible[col.Name] = col.Visible;
                this.m_columnWantedCustomize[col.Name] = col.OptionsColumn.ShowInCustomizationForm;

                // The initial order is collection order. UpdateColumnOrder merges the visible
                // order into it once a handle exists.
                viewData.m_orderedColumns.Add(col.Name);
            }

            this.UpdateColumnOrder(view);

			// The handlers are attached to the view itself, so each managed view, detail views
			// included, gets the same sorting, menu and activation behaviour.
			view.DoubleClick += new EventHandler(gridView_DoubleClick);
			view.MouseDown += new MouseEventHandler(gridView_MouseDown);
			view.MouseUp += new MouseEventHandler(gridView_MouseUp);
			view.DragObjectDrop += new DragObjectDropEventHandler(gridView_DragObjectDrop);
			view.ShowCustomizationForm += new EventHandler(gridView_ShowCustomizationForm);
			view.PopupMenuShowing += new PopupMenuShowingEventHandler(gridView_PopupMenuShowing);
			view.GridMenuItemClick += new GridMenuItemClickEventHandler(gridView_GridMenuItemClick);

			view.CustomColumnDisplayText += new CustomColumnDisplayTextEventHandler(gridView_CustomColumnDisplayText);
			view.CustomDrawFilterPanel += new CustomDrawObjectEventHandler(gridView_CustomDrawFilterPanel);

            view.CustomDrawCell += new RowCellCustomDrawEventHandler(view_CustomDrawCell);

            view.SelectionChanged += new DevExpress.Data.SelectionChangedEventHandler(gridView_SelectionChanged);

            view.Layout += new EventHandler(gridView_Layout);
        }

        /// <summary>
        /// Runs after the user changes the layout, for example by moving or hiding columns, and
        /// keeps the wanted state and the remembered order in step with the grid.
        /// </summary>
        void gridView_Layout(object sender, EventArgs e)
        {
            GridView view = sender as GridView;
            if (view != null)
            {
                foreach (GridColumn column in view.Columns)
                {
                    // A column that is not visible loses its filter, and also its sort unless it
                    // is a group column, so rows are never filtered or ordered by a column that
                    // cannot be seen.
                    if (!column.Visible)
                    {
                        column.ClearFilter();
                        if (column.GroupIndex < 0 && column.SortIndex >= 0)
                            column.SortOrder = ColumnSortOrder.None;
                    }

                    // For available columns the current visibility becomes the wanted state, which
                    // is how a change made in the customization form is remembered. Unavailable
                    // columns are forced hidden and removed from the form.
                    if (IsColumnAvailable(column))
                    {
                        this.m_columnWantedVisible[column.Name] = column.Visible;
                    }
                    else
                    {
                        column.Visible = false;
                        column.OptionsColumn.ShowInCustomizationForm = false;
                    }
                }

                this.UpdateColumnOrder(view);
            }
        }

        /// <summary>
        /// Merges the view's current visible order with the remembered order, keeping each hidden
        /// column at its old relative place. Example: remembered [A,B,C,D], visible [C,A], B and D
        /// hidden: B goes first, then C and A are flushed before D, giving [B,C,A,D].
        /// </summary>
        private void UpdateColumnOrder(GridView view)
        {
            // Skipped while there is no handle, because VisibleColumns is not meaningful yet.
            // OnHandleCreated runs it for each view.
            if (!this.IsHandleCreated)
                return;

            ViewData viewData = this.GetViewData(view);
            List<String> orderedColumns = viewData.m_orderedColumns;

            List<String> newVisibleColumns = new List<string>();
            int currentIndex = 0;
            GridColumnReadOnlyCollection visibleColumns = view.VisibleColumns;
            GridColumn currentVisibleColumn = currentIndex < visibleColumns.Count ? visibleColumns[currentIndex] : null;
            int currentVisiblColumnOrderIndex = currentVisibleColumn != null 
                ? orderedColumns.IndexOf(currentVisibleColumn.Name) 
                : int.MaxValue;
            
            // Visible columns are skipped here and come in through the inner loop instead. Each
            // hidden column first flushes every pending visible column whose remembered index is
            // at or before it, then is appended itself.
            for (int i = 0; i < orderedColumns.Count; i++)
            {
                GridColumn col = this.FindColumn(view, orderedColumns[i]);
                if (!col.Visible)
                {
                    for (; i >= currentVisiblColumnOrderIndex; currentVisiblColumnOrderIndex = currentVisibleColumn != null 
                        ? orderedColumns.IndexOf(currentVisibleColumn.Name) 
                        : int.MaxValue)
                    {
                        newVisibleColumns.Add(currentVisibleColumn.Name);
                        currentIndex++;
                        currentVisibleColumn = currentIndex < visibleColumns.Count ? visibleColumns[currentIndex] : null;
                    }
                    newVisibleColumns.Add(col.Name);
                }
            }

            // Visible columns remembered after the last hidden one, or not remembered at all, are
            // appended in their current visible order.
            while (currentIndex < visibleColumns.Count)
                newVisibleColumns.Add(visibleColumns[currentIndex++].Name);
            
            viewData.m_orderedColumns = newVisibleColumns;
        }

        /// <summary>
        /// True when no availability was ever set for the column's name.
        /// </summary>
        private bool IsColumnAvailable(GridColumn col)
        {
            bool isAvailable;
            if (this.m_availableColumns == null || !this.m_availableColumns.TryGetValue(col.Name, out isAvailable))
                return true;

            return isAvailable;
        }

        void ProfilerGridControl_FocusedViewChanged(object sender, ViewFocusEventArgs e)
        {
            if (SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }
        
        /// <summary>
        /// Marks a column name as available or not. The map is shared by all views. Inside an
        /// update bracket the change waits until the bracket closes; otherwise it is applied at
        /// once.
        /// </summary>
        public void SetColumnAvailable(GridColumn column, bool value)
        {
            GridView owner = (GridView)column.View;
            ViewData viewData = this.GetViewData(owner);

            if (this.m_availableColumns == null)
                this.m_availableColumns = new Dictionary<string, bool>();

            this.m_availableColumns[column.Name] = value;

            if (viewData.m_updateCount == 0)
                this.UpdateAvailableColumnsVisibility(owner);
        }

        protected virtual void OnInitialized()
        {
        }

		/// <summary>
		/// Derived classes supply replacement text through GetCustomCellText. A null result keeps
		/// the grid's own display text.
		/// </summary>
		void gridView_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
		{
			string text = this.GetCustomCellText(e.Column.FieldName, e.Value);
			if (text != null)
				e.DisplayText = text;
		}
		
		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool AutoAdjust
		{
			get
			{
				// Before Init, with no main view, the getter reports true and the setter does
				// nothing. The value read is the main view's ColumnAutoWidth, while a change is
				// applied to every managed view.
				if (this.m_mainView == null)
					return true;
				
				return this.m_mainView.OptionsView.ColumnAutoWidth;
			}
			set
			{
				if (this.m_mainView == null)
					return;
				
				if (value != this.AutoAdjust)
					this.UpdateAutoAdjust(value);
			}
		}

        /// <summary>
        /// Read from the main view and written to every managed view. Writes are ignored before
        /// Init.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public bool MultiSelect
        {
            get
            {
                if (this.m_mainView == null)
                    return false;

                return this.m_mainView.OptionsSelection.MultiSelect;
            }
            set
            {
                if (this.m_mainView == null)
                    return;

                foreach (GridView view in this.m_gridViews)
                {
                    view.OptionsSelection.MultiSelect = value;
                }
            }
        }

		/// <summary>
		/// Applies the auto-adjust choice to each managed view in turn.
		/// </summary>
		private void UpdateAutoAdjust(bool autoAdjust)
		{
            foreach (GridView view in this.m_gridViews)
            {
                UpdateAutoAdjust(view, autoAdjust);
            }
        }

        /// <summary>
        /// Switches ColumnAutoWidth for one view and frees or restores the fixed bands or columns.
        /// Column visible order survives the switch because it is recorded first and re-applied at
        /// the end.
        /// </summary>
        private void UpdateAutoAdjust(GridView view, bool autoAdjust)
        {
            GridColumnCollection columns = view.Columns;

            int[] visibleColumnIndices = new int[columns.Count];
            int i = 0;
            foreach (GridColumn col in columns)
            {
                visibleColumnIndices[i++] = col.VisibleIndex;
			}

            // Every column is hidden before the Fixed styles change, and then shown again from the
            // recorded indices, so the final order is the recorded one.
            foreach (GridColumn col in columns)
            {
                col.Visible = false;
            }

            int[] visibleBandIndices = null;
            GridBandCollection bands = null;
            BandedGridView bandedView = view as BandedGridView;
            if (bandedView != null)
            {
                bands = bandedView.Bands;
                visibleBandIndices = new int[bands.Count];
                i = 0;
                foreach (GridBand band in bands)
                {
                    visibleBandIndices[i++] = band.VisibleIndex;
                }
            }

            this.BeginUpdate();
			try
			{
            view.OptionsView.ColumnAutoWidth = autoAdjust;
			// With auto adjust on, nothing stays pinned on the left: all bands, or all columns in
			// a plain view, become unfixed.
			if (autoAdjust)
			{
                if (view is BandedGridView)
                {
                    foreach (GridBand band in bands)
                    {
                        band.Fixed = FixedStyle.None;
                    }
                } 
                else
                {
                    foreach (GridColumn col in columns)
                    {
                        col.Fixed = FixedStyle.None;
                    }
                }
			}
			else
			{
                if (m_fixedColumns != null)
                {
					// Only the items recorded in InitView become left-fixed again. Other bands or
					// columns keep their current Fixed value.
					int i2 = m_fixedColumns.Count;
					while ((--i2) >= 0)
					{
						object fixedItem = m_fixedColumns[i2];
						GridColumn fixedCol = fixedItem as GridColumn;
						if (fixedCol != null)
						{
							fixedCol.Fixed = FixedStyle.Left;
						}
						else
						{
							((GridBand)fixedItem).Fixed = FixedStyle.Left;
						}
					}
                }
            }

            // Array.Sort reorders the columns by their recorded indices, and the indices are then
            // reassigned in ascending order. Example: A=2, B=-1, C=0 sorts to B,C,A; B gets -1 and
            // stays hidden, C gets 0 and A gets 2.
            GridColumn[] orderedCols = ArrayUtilities.ToArray<GridColumn>(columns);
            Array.Sort(visibleColumnIndices, orderedCols);
            for (i = 0; i < orderedCols.Length; i++)
            {
                orderedCols[i].VisibleIndex = visibleColumnIndices[i];
            }
			}
			finally
			{
				this.EndUpdate();
			}
        }

        /// <summary>
        /// Reads null when there are no live controls or when they disagree, otherwise their shared
        /// value. Setting null changes nothing, and any other value is applied to every live
        /// control.
        /// </summary>
        public static bool? AutoAdjustAll
        {
            get
            {
                bool? autoAdjust = null;

                foreach (ProfilerGridControl gridControl in s_allGridControls)
                {
                    if (autoAdjust == null)
                    {
                        autoAdjust = gridControl.AutoAdjust;
                    }
                    else if (autoAdjust.Value != gridControl.AutoAdjust)
                    {
						// Undefined
                        return null;
                    }
                }
                return autoAdjust;
            }
            set
            {
                if (value != null)
                {
                    foreach (ProfilerGridControl gridControl in s_allGridControls)
                    {
                        gridControl.AutoAdjust = value.Value;
                    }
                }
            }
        }


		/// <summary>
		/// Returns Rectangle.Empty when the view info holds no cell for that row and column.
		/// </summary>
		internal static Rectangle GetCellRect(GridView view, int rowHandle, GridColumn column)
		{
			GridCellInfo cell = ((GridViewInfo)view.GetViewInfo()).GetGridCellInfo(rowHandle, column);
			if(cell != null)
			{
				return cell.Bounds;
			}
			else
			{
				return Rectangle.Empty;
			}
		}
		
		/// <summary>
		/// Short caption for a field, which depends on the per-second and percentage flags. Visible
		/// column headers use it.
		/// </summary>
		public virtual string GetColumnCaption(string fieldName)
		{
			return CommonFieldTextProvider.GetFieldCaption(fieldName, this.ShowPerSec, this.ShowUtilPercent);
		}
		
		/// <summary>
		/// Same text as GetColumnCaption here. Derived classes can return a longer form, which
		/// hidden columns in the customization form and copied header rows use.
		/// </summary>
		public virtual string GetFullColumnCaption(string fieldName)
		{
			return CommonFieldTextProvider.GetFieldCaption(fieldName, this.ShowPerSec, this.ShowUtilPercent);
		}
		
		
		/// <summary>
		/// Null keeps the column's existing format string.
		/// </summary>
		public virtual string GetFormatString(string fieldName)
		{
			return null;
		}

		/// <summary>
		/// Wraps the column format for group summaries. For example, a format string of N0 gives
		/// {0:N0}; a null format gives null, leaving the summary format unchanged.
		/// </summary>
		public virtual string GetSummaryFormatString(string fieldName)
		{
			string formatString = this.GetFormatString(fieldName);
			if (formatString != null)
			{
				return "{0:" + formatString + "}";
			}
			else
				return null;
		}
		
		/// <summary>
		/// Lets derived classes choose a layout per view; the base ignores the view and defers to
		/// the field-set overload.
		/// </summary>
		public virtual string GetLayoutName(GridView view, FieldSet fieldSet)
		{
			return this.GetLayoutName(fieldSet);
		}
		
		/// <summary>
		/// Null or empty means no layout is loaded or saved for the view.
		/// </summary>
		public virtual string GetLayoutName(FieldSet fieldSet)
		{
			return null;
		}
		
		/// <summary>
		/// Null keeps the grid's own filter panel text.
		/// </summary>
		public virtual string GetFilterText(ViewFilter filter)
		{
			return null;
		}

        protected virtual string GetCustomCellText(string fieldName, object value)
        {
            return null;
        }

        /// <summary>
        /// Changing it moves the four event subscriptions to the new instance and reloads the
        /// layout. Assigning the same instance again does nothing.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public ProfilerPresenterSettings ViewState
        {
            get
            {
                return this.m_viewState;
            }
            set
            {
                if (this.m_viewState != value)
                {
                    if (this.m_viewState != null)
                    {
                        this.m_viewState.FieldSetChanged -= new EventHandler(viewState_ClassesViewChanged);
                        this.m_viewState.ShowPerSecChanged -= new EventHandler(viewState_ShowPerSecChanged);
                        this.m_viewState.ShowUtilPercentChanged -= new EventHandler(viewState_ShowUtilPercentChanged);
                        this.m_viewState.AssociateMemoryChanged -= new EventHandler(viewState_AssociateMemoryChanged);
                    }

                    this.m_viewState = value;

                    if (this.m_viewState != null)
                    {
                        this.m_viewState.FieldSetChanged += new EventHandler(viewState_ClassesViewChanged);
                        this.m_viewState.ShowPerSecChanged += new EventHandler(viewState_ShowPerSecChanged);
                        this.m_viewState.ShowUtilPercentChanged += new EventHandler(viewState_ShowUtilPercentChanged);
                        this.m_viewState.AssociateMemoryChanged += new EventHandler(viewState_AssociateMemoryChanged);
                    }

                    this.UpdateLayout();
                }
            }
        }

        /// <summary>
        /// True when there is no view state.
        /// </summary>
        public bool ShowPerSec
        {
            get
            {
                if (this.m_viewState == null)
                    return true;
                return this.m_viewState.ShowPerSec;
            }
        }

        /// <summary>
        /// True when there is no view state.
        /// </summary>
        public bool ShowUtilPercent
        {
            get
            {
                if (this.m_viewState == null)
                    return true;
                return this.m_viewState.ShowUtilPercent;
            }
        }	

		#region Column Sorting

        /// <summary>
        /// Returns the order, <see cref="ColumnSortOrder.Descending"/> or <see cref="ColumnSortOrder.Ascending"/>
        /// that should be used when the user first clicks on the specified column.
        /// </summary>
        /// <param name="fieldName">The name of the column.</param>
        /// <returns>The initial sort order for the column.</returns>
		protected virtual ColumnSortOrder GetInitialSortOrder(string fieldName)
		{
            return ColumnSortOrder.Ascending;
		}

        /// <summary>
        /// The sample text that CalcBestWidth measures for a field. Null or empty means the column
        /// has no fitted width.
        /// </summary>
        protected virtual string GetMaxLengthString(string fieldName)
        {
            return CommonFieldTextProvider.GetMaxLengthString(fieldName);
        }

        /// <summary>
        /// Returns -1 when there is no sample text, which BestFitColumns reads as leaving the width
        /// alone. The header is measured only when its text may wrap. Example: a cell width of 52.3
        /// and no header measurement give (int)(52.3 + 1) = 53.
        /// </summary>
        protected virtual int CalcBestWidth(GraphicsCache gCache, GridColumn column)
        {
            string maxLength = this.GetMaxLengthString(column.FieldName);
            if (maxLength == null || maxLength.Length == 0)
                return -1;

            SizeF sizeCell = column.AppearanceCell.CalcTextSize(gCache, maxLength, this.Width);
            
            SizeF sizeHeader;
            if (column.AppearanceHeader.TextOptions.WordWrap != WordWrap.NoWrap)
            {
                sizeHeader = column.AppearanceHeader.CalcTextSize(gCache, this.GetColumnCaption(column.FieldName), this.Width);
            }
            else
            {
                sizeHeader = SizeF.Empty;
            }
            return (int)(Math.Max(sizeCell.Width, sizeHeader.Width) + 1);
        }
		
		/// <summary>
		/// One Graphics and GraphicsCache are shared by all views and disposed when fitting ends.
		/// </summary>
		public void BestFitColumns()
		{
            using (Graphics g = this.CreateGraphics())
            {
                using (GraphicsCache gCache = new GraphicsCache(g))
                {
                    foreach (GridView view in m_gridViews)
                    {
                        BestFitColumns(gCache, view);
                    }
                }
            }
		}


        /// <summary>
        /// Computes a fitted width for each visible column that is not fixed-width and applies the
        /// positive ones. A column counts as hidden when its owner band is hidden.
        /// </summary>
        private void BestFitColumns(GraphicsCache cache, GridView view)
		{
            int maxWidth = 0;
            int maxFittedWidth = 0;
            int nFixedWidth = 0;

            int[] widths = new int[view.Columns.Count];
            for (int i = 0; i < widths.Length; i++)
            {
                GridColumn col = view.Columns[i];
                bool isVisible = col.Visible;
                if (isVisible && col is BandedGridColumn)
                    isVisible = ((BandedGridColumn)col).OwnerBand.Visible;

                if (!isVisible)
                {
                    continue;
                }

                // Fixed-width and hidden columns keep 0 in widths, so they are never resized.
                if (col.OptionsColumn.FixedWidth)
                {
                    // Column width shouldn't be changed, but we need the original widths
                    // to calculate the total view width
                    maxWidth += col.Width;
                }
				else
				{
					// A value of -1 is stored as well, and the positive test below skips it.
					int fittedWidth = this.CalcBestWidth(cache, col);
					if (fittedWidth > 0)
					{
						maxWidth += fittedWidth;
						maxFittedWidth += fittedWidth;
					}
					else
					{
                        nFixedWidth += col.Width;
						maxWidth += col.Width;
					}
                    widths[i] = fittedWidth;
                }
            }

			view.BeginUpdate();
			try
			{
                // With auto width on, it is switched off while the widths are assigned and then
                // switched back on, so the view resumes auto width from the fitted values.
                if (view.OptionsView.ColumnAutoWidth)
                {
					view.OptionsView.ColumnAutoWidth = false;
                    for (int i = 0; i < widths.Length; i++)
                    {
                        GridColumn col = view.Columns[i];
                        bool isVisible = col.Visible;
                        if (isVisible && col is BandedGridColumn)
                            isVisible = ((BandedGridColumn)col).OwnerBand.Visible;

                        if (isVisible && !col.OptionsColumn.FixedWidth)
                        {
                            if (widths[i] > 0)
                                col.Width = widths[i];
                        }
                    }
					view.OptionsView.ColumnAutoWidth = true;
                }
                else
                {
                    for (int i = 0; i < widths.Length; i++)
                    {
                        GridColumn col = view.Columns[i];
                        bool isVisible = col.Visible;
                        if (isVisible && col is BandedGridColumn)
                            isVisible = ((BandedGridColumn)col).OwnerBand.Visible;

                        if (isVisible && !col.OptionsColumn.FixedWidth)
                        {
                            if (widths[i] > 0)
                                col.Width = widths[i];
                        }
                    }
                }
			}
			finally
			{
				view.EndUpdate();
			}
        }
		#endregion

		#region Layout Serialization

		/// <summary>
		/// Writes a GridLayout root carrying the version attribute, fills it through SaveViewLayout
		/// and saves it to the file. Errors propagate to SaveCurrentLayout.
		/// </summary>
		private void SaveLayoutToFile(GridView view, string fileName)
		{
			XmlDocument doc = new XmlDocument();

			XmlElement layoutNode = doc.CreateElement("GridLayout");
			doc.AppendChild(layoutNode);

			// Add version number
			XmlAttribute attr = doc.CreateAttribute("version");
			attr.AppendChild(doc.CreateTextNode(CurrentLayoutVersion));
			layoutNode.Attributes.Append(attr);
            
            this.SaveViewLayout(doc, layoutNode, view);


            doc.Save(fileName);
		}

        /// <summary>
        /// Writes a bands element for banded views and a columns element in either the old or the
        /// new format. RestoreViewLayout expects the same element and attribute names.
        /// </summary>
        protected virtual void SaveViewLayout(XmlDocument doc, XmlNode viewNode, GridView view)
        {
            // Add band info
            BandedGridView bandedView = view as BandedGridView;
            if (bandedView != null)
            {
                XmlElement bandsNode = doc.CreateElement("bands");
                viewNode.AppendChild(bandsNode);
                XmlElement bandNode;
                XmlAttribute attr;
                foreach (GridBand band in bandedView.Bands)
                {
                    bandNode = doc.CreateElement("band");

                    attr = doc.CreateAttribute("name");
                    attr.Value = band.Name;
                    bandNode.Attributes.Append(attr);

                    attr = doc.CreateAttribute("visibleIndex");
                    attr.Value = band.VisibleIndex.ToString(CultureInfo.InvariantCulture);
                    bandNode.Attributes.Append(attr);

					attr = doc.CreateAttribute("width");
					attr.Value = band.Width.ToString(CultureInfo.InvariantCulture);
					bandNode.Attributes.Append(attr);

                    bandsNode.AppendChild(bandNode);
                }
            }

            // Add columns info
            XmlElement columnsNode = doc.CreateElement("columns");
            viewNode.AppendChild(columnsNode);

            // The new format writes columns in the remembered user order, hidden ones included,
            // along with their wanted visibility, so RestoreViewLayout can take the order from
            // position alone.
            if (this.m_useNewSerialization)
            {
                // We save the columns in user-displayed order. Better achieve that we have the correct
                // column order, even if we later get AllowColumnMoving set to false and columns are added
                // (or renamed).
                foreach (String columnName in this.GetViewData(view).m_orderedColumns)
                {

                    GridColumn col = this.FindColumn(view, columnName);

                    XmlElement colNode = doc.CreateElement("column");

                    XmlAttribute attr = doc.CreateAttribute("name");
                    attr.Value = col.Name;
                    colNode.Attributes.Append(attr);

                    bool wantedVisible;
                    if (!this.m_columnWantedVisible.TryGetValue(columnName, out wantedVisible))
                    {
                        wantedVisible = col.Visible;
                    }
                    attr = doc.CreateAttribute("visible");
                    attr.Value = wantedVisible.ToString(CultureInfo.InvariantCulture);
                    colNode.Attributes.Append(attr);

                    attr = doc.CreateAttribute("visibleIndex");
                    attr.Value = col.VisibleIndex.ToString(CultureInfo.InvariantCulture);
                    colNode.Attributes.Append(attr);

                    // The width is persisted as a fraction of the width of the grid control.
                    attr = doc.CreateAttribute("width");

                    // Width is stored as a fraction of the control's width. Example: 150 px in a
                    // 600 px control is saved as 0.25 and restored at 800 px as 200 px.
                    attr.Value = ((double)col.Width / (double)(this.Width)).ToString(CultureInfo.InvariantCulture);

                    colNode.Attributes.Append(attr);

                    this.AppendColumnSort(col, colNode);

                    if (col is BandedGridColumn)
                    {
                        BandedGridColumn bandedCol = (BandedGridColumn)col;
                        attr = doc.CreateAttribute("colIndex");
                        attr.Value = bandedCol.ColIndex.ToString(CultureInfo.InvariantCulture);
                        colNode.Attributes.Append(attr);
                    }

                    columnsNode.AppendChild(colNode);
                }
            }
            else
            {
                // The old format writes columns in collection order with the absolute pixel width,
                // and the restore orders them by visibleIndex.
                XmlElement colNode;
                XmlAttribute attr;
                foreach (GridColumn col in view.Columns)
                {
                    colNode = doc.CreateElement("column");
                    attr = doc.CreateAttribute("name");
                    attr.Value = col.Name;
                    colNode.Attributes.Append(attr);

                    attr = doc.CreateAttribute("visibleIndex");
                    attr.Value = col.VisibleIndex.ToString(CultureInfo.InvariantCulture);
                    colNode.Attributes.Append(attr);

                    attr = doc.CreateAttribute("width");
                    attr.Value = col.Width.ToString(CultureInfo.InvariantCulture);
                    colNode.Attributes.Append(attr);

                    this.AppendColumnSort(col, colNode);

                    if (col is BandedGridColumn)
                    {
                        BandedGridColumn bandedCol = (BandedGridColumn)col;
                        attr = doc.CreateAttribute("colIndex");
                        attr.Value = bandedCol.ColIndex.ToString(CultureInfo.InvariantCulture);
                        colNode.Attributes.Append(attr);
                    }

                    columnsNode.AppendChild(colNode);
                }
            }
        }

        /// <summary>
        /// Adds sortIndex and sortOrder only for sorted columns. sortOrder is the enum name, which
        /// Enum.Parse reads back.
        /// </summary>
        private static void AppendColumnSort(GridColumn column, XmlElement colElement)
        {
            if (column.SortOrder != ColumnSortOrder.None)
            {
                XmlDocument doc = colElement.OwnerDocument;
                XmlAttribute attr = doc.CreateAttribute("sortIndex");
                attr.Value = XmlConvert.ToString(column.SortIndex);
                colElement.Attributes.Append(attr);

                attr = doc.CreateAttribute("sortOrder");
                attr.Value = column.SortOrder.ToString();
                colElement.Attributes.Append(attr);
            }
        }

        /// <summary>
        /// Returns null for plain views and for unknown names. RestoreViewLayout turns that null
        /// into an IOException.
        /// </summary>
        private GridBand FindBand(GridView view, string name)
        {
            BandedGridView bandView = view as BandedGridView;
            if (bandView != null)
            {
                foreach (GridBand band in bandView.Bands)
                {
                    if (band.Name == name)
                        return band;
                }
            }

            return null;
       }

        /// <summary>
        /// Compares Name, not FieldName, and returns null when the view is null or no column
        /// matches.
        /// </summary>
        private GridColumn FindColumn(GridView view, string name)
        {
            if (view != null)
            {
                foreach (GridColumn col in view.Columns)
                {
                    if (col.Name == name)
                        return col;
                }
            }

            return null;
        }

        /// <summary>
        /// Loads the XML and hands its root to RestoreViewLayout. It throws on a missing or
        /// different version, on malformed XML and on any missing element or attribute;
        /// UpdateLayout catches these.
        /// </summary>
        private void RestoreLayout(GridView view, string fileName)
		{
            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources referenced by the file are not fetched.
            doc.XmlResolver = null;
            doc.Load(fileName);
            
            XmlAttribute verValue = doc.DocumentElement.Attributes["version"];
            if (verValue == null || verValue.Value != CurrentLayoutVersion)
            {
                throw new XmlException("Invalid layout file");
            }

			XmlElement gridLayout = doc.DocumentElement;

            this.RestoreViewLayout(gridLayout, view);
		}

        /// <summary>
        /// Applies bands, column order, visibility, widths and the first saved sort to a view. Auto
        /// width is off during the restore and comes back on in the finally block.
        /// </summary>
        private void RestoreViewLayout(XmlNode viewNode, GridView view)
        {
            view.BeginUpdate();

			// Widths are assigned with auto width off so they are taken as given, and auto width
			// is switched back on afterwards.
			bool autoAdjust = view.OptionsView.ColumnAutoWidth;
			if (autoAdjust)
				view.OptionsView.ColumnAutoWidth = false;

			try
			{
			BandedGridView bandedView = view as BandedGridView;
			if (bandedView != null)
			{
					// All bands are hidden first, so a band absent from the file stays hidden.
					foreach (GridBand band in bandedView.Bands)
					{
						band.Visible = false;
					}
                    GridBand[] visibleBands = new GridBand[bandedView.Bands.Count];
                    XmlElement bandsNode = viewNode["bands"];

                    List<ColumnData> bands = new List<ColumnData>();

                    foreach (XmlElement bandNode in bandsNode.ChildNodes)
                    {
                        bands.Add(new ColumnData(
                            bandNode.Attributes["name"].Value,
                            int.Parse(bandNode.Attributes["visibleIndex"].Value),
                            int.Parse(bandNode.Attributes["width"].Value)));
                    }

                    // Sorting by visible index lets the bands be placed from left to right in the
                    // loop below.
                    bands.Sort(delegate(ColumnData b1, ColumnData b2)
                    {
                        return b1.m_visibleIndex.CompareTo(b2.m_visibleIndex);
                    });

                    foreach (ColumnData bandData in bands)
                    {
                        string name = bandData.m_name;
                        GridBand band = this.FindBand(view, name);
                        if (band != null)
                        {
							int visibleIndex = bandData.m_visibleIndex;
							// A band whose index lies outside 0..Count-1 stays hidden but still
							// gets its width.
							if (visibleIndex >= 0 && visibleIndex < visibleBands.Length)
							{
								band.Visible = true;
								visibleBands[visibleIndex] = band;
							}
							else
							{
								band.Visible = false;
							}
							band.Width = bandData.m_width;
                        }
                        else
                        {
                            throw new IOException("Invalid layout file.");
                        }
                    }

                    // Moves each visible band to its slot in ascending order. Empty slots are
                    // skipped.
                    for (int i = 0; i < visibleBands.Length; i++)
                    {
                        GridBand band = visibleBands[i];
                        if (band != null && band.Collection != null)
                            band.Collection.MoveTo(i, band);
                    }
				}

                XmlElement columnsNode = viewNode["columns"];
                List<ColumnData> columns = new List<ColumnData>();
                // Keyed by sortIndex, so the values come out in sort priority order. A file with
                // two columns using the same sortIndex makes Add throw.
                SortedDictionary<int, GridColumnSortInfo> sortedColumns = new SortedDictionary<int, GridColumnSortInfo>();
                foreach (XmlElement columnNode in columnsNode.ChildNodes)
                {
                    string name = columnNode.Attributes["name"].Value;
                    if(this.m_useNewSerialization) 
                    {
                        int width = (int)Math.Round(double.Parse(columnNode.Attributes["width"].Value,
                            NumberStyles.Float, CultureInfo.InvariantCulture) * this.Width);
                        ColumnData c = new ColumnData(
                            name, 
                            bool.Parse(columnNode.Attributes["visible"].Value),
                            int.Parse(columnNode.Attributes["visibleIndex"].Value, CultureInfo.InvariantCulture),
                            width);

                        columns.Add(c);
                    }
                    else
                    {
                        columns.Add(new ColumnData(
                            name,
                            int.Parse(columnNode.Attributes["visibleIndex"].Value, CultureInfo.InvariantCulture),
                            int.Parse(columnNode.Attributes["width"].Value)));
                    }

                    // Restore column sorting
                    XmlAttribute sortOrderAttr = columnNode.Attributes["sortIndex"];
                    // sortOrderAttr holds the sortIndex attribute and sortIndexAttr holds
                    // sortOrder. Both must be present for the column's sort to be collected.
                    XmlAttribute sortIndexAttr = columnNode.Attributes["sortOrder"];
                    if (sortOrderAttr != null && sortIndexAttr != null)
                    {
                        ColumnSortOrder orderValue = (ColumnSortOrder)Enum.Parse(typeof(ColumnSortOrder), sortIndexAttr.Value);

                        int sortValue = XmlConvert.ToInt32(sortOrderAttr.Value);
                        GridColumnSortInfo newSortInfo = new GridColumnSortInfo(
							this.FindColumn(view, name), orderValue);
                        sortedColumns.Add(sortValue, newSortInfo);
                    }
                }

                // New serialization just serializes the columns in visible order.
                if (!this.m_useNewSerialization)
                    columns.Sort(delegate(ColumnData c1, ColumnData c2)
                    {
                        // The old format is applied in ascending visible index, so setting each
                        // VisibleIndex builds the order from left to right.
                        return c1.m_visibleIndex.CompareTo(c2.m_visibleIndex);
                    });

                // Hides every column before applying the file. A banded column whose band is
                // hidden is left as it is.
                foreach (GridColumn col in view.Columns)
                {
                    if (col is BandedGridColumn)
                    {
                        BandedGridColumn bandedCol = (BandedGridColumn)col;
                        if (bandedCol.OwnerBand == null || bandedCol.OwnerBand.Visible)
                            bandedCol.Visible = false;
                    }
                    else
                    {
                        col.Visible = false;
                    }
                }

                if (this.m_useNewSerialization)
                {
                    // First try and prepare the columns in correct order.
                    for (int i = 0; i < columns.Count; i++)
                    {
                        GridColumn col = FindColumn(view, columns[i].m_name);
                        if (col != null)
                        {
                            // The new format first places columns by their position in the file,
                            // AbsoluteIndex included, so the order holds even when columns cannot
                            // be moved.
                            col.AbsoluteIndex = i;
                            col.VisibleIndex = i;
                        }
                    }
                }

                // Every column is first marked as wanted visible. Columns missing from the file
                // keep that mark even though they stay hidden here.
                foreach (GridColumn col in view.Columns)
                {
                    this.m_columnWantedVisible[col.Name] = true;
                }

                // An unknown column name in the file throws IOException, which UpdateLayout treats
                // as a failed load.
                foreach (ColumnData columnData in columns)
                {
                    GridColumn col = FindColumn(view, columnData.m_name);
                    if (col != null)
                    {
                        if (this.m_useNewSerialization)
                        {
                            this.m_columnWantedVisible[col.Name] = columnData.m_visible;
                            if (IsColumnAvailable(col))
                                col.Visible = columnData.m_visible;
                            else
                                col.Visible = false;

                            if (!col.OptionsColumn.FixedWidth)
                                col.Width = columnData.m_width;
                        }
                        else
                        {
                            // A negative saved index leaves the column hidden, and its width is
                            // still restored.
                            int index = columnData.m_visibleIndex;
                            if (index >= 0)
                            {
                                col.VisibleIndex = index;
                            }
                            if (!col.OptionsColumn.FixedWidth)
                                col.Width = columnData.m_width;
                        }
                    }
                    else
                    {
                        throw new IOException("Invalid layout file.");
                    }
                }

                // The saved sort is applied only on the first restore that finds one.
                if (!this.m_sortingRestored && sortedColumns.Count > 0)
                {
                    view.SortInfo.ClearAndAddRange(ArrayUtilities.ToArray(sortedColumns.Values));
                    // Restoring sorting is a heavy initial operation, which we only want to do when the grid layout
                    // is initially restored.
                    this.m_sortingRestored = true;
                }
            }
            finally
			{
                if (autoAdjust)
				    view.OptionsView.ColumnAutoWidth = true;

                view.EndUpdate();
			}
        }

        protected virtual void OnColumnLayoutChanged()
        {
        }

		/// <summary>
		/// Loads the named layout for a view when the name changed or reset is set. A null or empty
		/// name does nothing. Success or failure, captions are refreshed, the name is recorded and
		/// OnColumnLayoutChanged runs.
		/// </summary>
		void UpdateLayout(GridView view, string newLayoutName, bool reset)
		{
			if (newLayoutName != null && newLayoutName.Length > 0)
			{
				string oldLayoutName = this.GetCurrentLayoutName(view);
				if (newLayoutName != oldLayoutName || reset)
				{
                    // Without a handle the request is parked and replayed by OnHandleCreated. A
                    // later request for the same view replaces it.
                    if (!this.IsHandleCreated)
                    {
                        this.m_pendingLayoutNames[view.Name] = newLayoutName;
                        return;
                    }

					// The outgoing layout is saved under its old name before the new one loads. A
					// reset skips this so deleted files stay deleted.
					if (!reset && oldLayoutName != null && oldLayoutName.Length > 0)
					{
						SaveCurrentLayout(view);
					}

					string currentLayoutPath = Path.Combine(
                        Path.Combine(ProfilerFolders.LocalApplicationDataFolder, "Layout"), 
                        newLayoutName + ".xml");

					bool restore = false;
					// The user's file wins. A non-fatal failure to read it falls through to the
					// default copy, and fatal ones are rethrown.
					if (File.Exists(currentLayoutPath))
					{
						try
						{
							RestoreLayout(view, currentLayoutPath);
							restore = true;
						}
                        catch ( Exception x )
                        {
                            if (ExceptionManager.IsFatalException(x))
                                throw;
                        }
					}
					// The internal folder holds the defaults. A failure here is logged, fatal
					// exceptions also go to ExceptionManager.UnexpectedException, and the grid
					// keeps its current columns.
					if(!restore)
					{
						currentLayoutPath = Path.Combine(Path.Combine(ProfilerFolders.InternalApplicationDataFolder, "Layout"), newLayoutName + ".xml");
                        try
						{
							RestoreLayout(view, currentLayoutPath);
						}
						catch (Exception x)
						{
							if (ExceptionManager.IsFatalException(x))
								ExceptionManager.UnexpectedException(x);
							dbgLogger.Error("Failed to load layout from file '" + currentLayoutPath + "'");
						}
					}

					// The name is recorded even when neither file loaded, so the next switch saves
					// the current columns under it.
					UpdateColumns();
					this.m_currentLayoutNames[view.Name] = newLayoutName;
                    this.OnColumnLayoutChanged(); 
				}
			}
		}

		private string GetCurrentLayoutName(GridView view)
		{
			string name;
			this.m_currentLayoutNames.TryGetValue(view.Name, out name);
			return name;
		}

		/// <summary>
		/// Writes the view's layout to the user layout folder under its current name. Nothing is
		/// saved without a name or when ValidateFolderPath returns null. Failures are logged.
		/// </summary>
		private void SaveCurrentLayout(GridView view)
		{
			string currentLayoutName = GetCurrentLayoutName(view);
			if (currentLayoutName != null && currentLayoutName.Length > 0)
			{
				string currentLayoutFolderPath = Path.Combine(ProfilerFolders.LocalApplicationDataFolder, "Layout");
				currentLayoutFolderPath = FileUtilities.ValidateFolderPath(currentLayoutFolderPath, true);

				if (currentLayoutFolderPath != null)
				{
					String currentLayoutPath = Path.Combine(currentLayoutFolderPath, currentLayoutName + ".xml");
					try
					{
						this.SaveLayoutToFile(view, currentLayoutPath);
					}
                    catch (Exception x)
                    {
                        if (ExceptionManager.IsFatalException(x))
                            ExceptionManager.UnexpectedException(x);
						dbgLogger.Error("Failed to save layout to file '" + currentLayoutPath + "'");
                    }
                }
            }
        }
		#endregion
		
		/// <summary>
		/// Reloads each view with reset set, so the current layout is not saved first and the file
		/// is read again even when the name has not changed.
		/// </summary>
		public virtual void ResetLayout()
		{
			foreach (GridView view in this.m_gridViews)
			{
                string newLayoutName = string.IsNullOrEmpty(this.m_assignedLayoutName) ? 
                    this.GetLayoutName(view, this.m_viewState != null ? 
                    this.m_viewState.FieldSet : 0) 
                    : this.m_assignedLayoutName;
                

				this.UpdateLayout(view, newLayoutName, true);
			}
		}
		
		/// <summary>
		/// Loads each view's layout only where the computed name differs from the current one. The
		/// name is LayoutName when set, otherwise GetLayoutName with the view state's field set, or
		/// 0 without one.
		/// </summary>
		public void UpdateLayout()
		{
            foreach (GridView view in this.m_gridViews)
            {
                string newLayoutName = string.IsNullOrEmpty(this.m_assignedLayoutName) ?
                    this.GetLayoutName(view, this.m_viewState != null ? 
                    this.m_viewState.FieldSet : 0)
                    : this.m_assignedLayoutName;

                this.UpdateLayout(view, newLayoutName, false);
            }
		}

		/// <summary>
		/// Setting a different name reloads all layouts. Setting it to null or empty returns to
		/// names computed from the field set.
		/// </summary>
		public string LayoutName
		{
			get
			{
				return this.m_assignedLayoutName;
			}
			set
			{
				if (this.m_assignedLayoutName != value)
				{
					this.m_assignedLayoutName = value;
					this.UpdateLayout();
				}
			}
		}

		/// <summary>
		/// Refreshes captions and format strings for every column except the IsResource field, and
		/// group summary formats. A null from a provider keeps the current value.
		/// </summary>
		public virtual void UpdateColumns()
		{
            foreach (GridView view in this.m_gridViews)
            {
                foreach (GridColumn col in view.Columns)
                {
                    if (col.FieldName != "IsResource")
                    {
                        string caption = this.GetColumnCaption(col.FieldName);
                        if (caption != null)
                            col.Caption = caption;

                        string formatString = this.GetFormatString(col.FieldName);
                        if (formatString != null)
                            col.DisplayFormat.FormatString = formatString;
                    }
                }

                foreach (GridGroupSummaryItem summaryItem in view.GroupSummary)
                {
                    string summaryText = this.GetSummaryFormatString(summaryItem.FieldName);
                    if (summaryText != null)
                        summaryItem.DisplayFormat = summaryText;
                }
            }
		}


        /// <summary>
        /// The columns are snapshotted first because assigning AbsoluteIndex reorders view.Columns.
        /// Each call puts every column at its remembered position, with columns not remembered
        /// after them in collection order, and then reapplies visibility.
        /// </summary>
        private void UpdateAvailableColumnsVisibility(ColumnView view)
        {
            // Skipped before the handle exists, and when the view is null, which happens when
            // EndViewUpdate's cast to ColumnView fails.
            if (view == null || !this.IsHandleCreated)
                return;

            view.BeginUpdate();
            try
            {
                GridColumn[] columns = ArrayUtilities.ToArray<GridColumn>(view.Columns);
                List<String> orderedColumns = this.GetViewData(view).m_orderedColumns;
                if (orderedColumns != null)
                {
                    Array.Sort(columns, delegate(GridColumn c1, GridColumn c2)
                    {
                        int idx1 = orderedColumns.IndexOf(c1.Name);
                        int idx2 = orderedColumns.IndexOf(c2.Name);
                        if (idx1 < 0) idx1 = int.MaxValue;
                        if (idx2 < 0) idx2 = int.MaxValue;
                        return idx1 != idx2 ? idx1.CompareTo(idx2) : c1.AbsoluteIndex.CompareTo(c2.AbsoluteIndex);
                    });
                }
                for (int i = 0; i < columns.Length; i++)
                {
                    columns[i].AbsoluteIndex = i;
                    columns[i].VisibleIndex = i;
                }


                // Only available columns get their wanted visibility and customization flag back;
                // names with no recorded wish keep their current state. Unavailable columns are
                // hidden and taken off the customization form.
                for (int i = 0; i < columns.Length; i++)
                {
                    GridColumn col = columns[i];
                    if (this.IsColumnAvailable(col))
                    {
                        bool wantedVisibility;
                        if (this.m_columnWantedVisible.TryGetValue(col.Name, out wantedVisibility))
                        {
                            col.Visible = wantedVisibility;
                        }

                        bool wantedCustomization;
                        if (this.m_columnWantedCustomize.TryGetValue(col.Name, out wantedCustomization))
                        {
                            col.OptionsColumn.ShowInCustomizationForm = wantedCustomization;
                        }
                    }
                    else
                    {
                        col.Visible = false;
                        col.OptionsColumn.ShowInCustomizationForm = false;
                    }
                }
            }
            finally
            {
                view.EndUpdate();
            }
        }
        
		#region Item selection handling
		/// <summary>
		/// Non-null only when the focused view has exactly one selected row and it is a data row;
		/// group rows have negative handles.
		/// </summary>
		public object SelectedItem
		{
			get
			{
                if (this.FocusedView is GridView)
                {
                    GridView view = (GridView)this.FocusedView;
                    int[] selectedRows = view.GetSelectedRows();
                    if (selectedRows != null && selectedRows.Length == 1 && selectedRows[0] >= 0)
                    {
                        return view.GetRow(selectedRows[0]);
                    }
                }
                return null;
			}
		}
		
		/// <summary>
		/// Reads the focused view, so a focused detail view gives its own selection.
		/// </summary>
		public object[] GetSelectedItems()
		{
            return GetSelectedItems(this.FocusedView as GridView);
		}

        /// <summary>
        /// Returns the selected data rows in the order GetSelectedRows lists them, skipping
        /// negative group row handles. A null view gives an empty array.
        /// </summary>
        public static object[] GetSelectedItems(GridView view)
        {
            ArrayList items = new ArrayList();
            if (view != null)
            {
                int[] selectedRows = view.GetSelectedRows();
                if (selectedRows != null)
                {
                    for (int i = 0; i < selectedRows.Length; i++)
                    {
                        int row = selectedRows[i];
                        if (row >= 0)
                        {
                            object s = view.GetRow(row);
                            items.Add(s);
                        }
                    }
                }
            }
            return items.ToArray();
        }

        /// <summary>
        /// Zero when the focused view is not a GridView.
        /// </summary>
        public int SelectedItemsCount
        {
            get
            {
                GridView view = this.FocusedView as GridView;
                if (view == null)
                    return 0;

                return view.SelectedRowsCount;
            }
        }

        /// <summary>
        /// Gets all the items in the currently displayed grid (respecting any filter).
        /// </summary>
        /// <returns>The filtered items.</returns>
        public object[] GetFilteredItems()
        {
            return GetFilteredItems(this.FocusedView as GridView);
        }

        /// <summary>
        /// Walks visible row handles in display order from the first one until the view reports an
        /// invalid handle.
        /// </summary>
        public static object[] GetFilteredItems(GridView view)
        {
            ArrayList items = new ArrayList();
            if (view != null)
            {
                for (int row = view.GetVisibleRowHandle(0); view.IsValidRowHandle(row); row = view.GetNextVisibleRow(row))
                {
                    items.Add(view.GetRow(row));
                }
            }
            return items.ToArray();
        }
		#endregion

		#region Other Methods

        /// <summary>
        /// The main view chosen by Init, or null before Init.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public GridView GridView
		{
			get
			{
                return this.m_mainView;
			}
		}

        #endregion

        /// <summary>
        /// Turning it on removes Copy All from the context menu. Turning it off again does not add
        /// the entry back.
        /// </summary>
        public bool AlwaysCopyAll
        {
            get
            {
                return this.m_alwaysCopyAll;
            }
            set
            {
                if (this.m_alwaysCopyAll != value)
                {
                    this.m_alwaysCopyAll = value;
                    if (this.m_alwaysCopyAll)
                    {
                        this.RemoveContextMenuCommand(ProfilerUICmd.CopyAll);
                    }
                }
            }
        }

        /// <summary>
        /// Null when the focus is on a group row or on no row.
        /// </summary>
        public object FocusedItem
        {
            get
            {
                GridView view = this.FocusedView as GridView;
                if (view != null && view.FocusedRowHandle >= 0)
                {
                    return view.GetRow(view.FocusedRowHandle);
                }
                return null;
            }
        }

        /// <summary>
        /// For a focused group row, pairs the grouping column at that row's level with a data row
        /// from the group. Example: a group row at level 1 belongs to the second entry of SortInfo,
        /// the second grouping column.
        /// </summary>
        public GridGroupItem FocusedGroupItem
        {
            get
            {
                GridView view = this.FocusedView as GridView;
                if (view != null)
                {
                    int rowHandle = view.FocusedRowHandle;
                    if (view.IsGroupRow(rowHandle))
                    {
                        int dataRowIndex = view.GetDataRowHandleByGroupRowHandle(rowHandle);
                        int level = view.GetRowLevel(rowHandle);
                        if (dataRowIndex >= 0 && level >= 0)
                        {
                            return new GridGroupItem(view.SortInfo[level].Column.FieldName, view.GetRow(dataRowIndex));
                        }
                    }
                }
                return null;
            }
        }

       	/// <summary>
       	/// Visible columns get the short caption and hidden ones the full caption, which is what
       	/// the customization form lists. An open customization form is refreshed to show the
       	/// change.
       	/// </summary>
       	private void UpdateColumnCaptions(GridView view)
        {
            foreach (GridColumn col in view.Columns)
            {
                if (col.Visible)
                    col.Caption = this.GetColumnCaption(col.FieldName);
                else
                    col.Caption = this.GetFullColumnCaption(col.FieldName);
            }
            if (view.CustomizationForm != null)
                view.CustomizationForm.Refresh();
        }

        /// <summary>
        /// Finishes work that needed a handle: the remembered order is merged for each view and the
        /// layouts requested earlier are loaded.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            foreach (GridView view in this.m_gridViews)
            {
                this.UpdateColumnOrder(view);

                string newLayoutName;
                if (this.m_pendingLayoutNames.TryGetValue(view.Name, out newLayoutName))
                {
                    this.UpdateLayout(view, newLayoutName, false);
                }
            }
            this.m_pendingLayoutNames.Clear();
        }

        /// <summary>
        /// Only fixed-width columns are scaled, rounded to the nearest pixel, because other widths
        /// are fitted or auto-sized anyway. Example: 75 px at factor 1.25 gives (int)(93.75 + 0.5)
        /// = 94.
        /// </summary>
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);

            if (this.m_mainView != null)
            {
                foreach (GridView view in this.m_gridViews)
                {
                    foreach (GridColumn column in view.Columns)
                    {
                        if (column.OptionsColumn.FixedWidth)
                        {
                            column.Width = (int)(column.Width * factor.Width + 0.5f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A field set change switches the layout only when no LayoutName is assigned.
        /// </summary>
        void viewState_ClassesViewChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.m_assignedLayoutName))
                this.UpdateLayout();
        }

        /// <summary>
        /// Captions depend on the per-second flag, so they are rebuilt before the data is
        /// refreshed.
        /// </summary>
        void viewState_ShowPerSecChanged(object sender, EventArgs e)
        {
            this.UpdateColumns();
            foreach (GridView view in this.m_gridViews)
            {
                view.RefreshData();
            }
        }

        /// <summary>
        /// Captions depend on the percentage flag, so they are rebuilt before the data is
        /// refreshed.
        /// </summary>
        void viewState_ShowUtilPercentChanged(object sender, EventArgs e)
        {
            this.UpdateColumns();
            foreach (GridView view in this.m_gridViews)
            {
                view.RefreshData();
            }
        }

        /// <summary>
        /// Only the data is refreshed; captions do not depend on this setting.
        /// </summary>
        void viewState_AssociateMemoryChanged(object sender, EventArgs e)
        {
            foreach (GridView view in this.m_gridViews)
            {
                view.RefreshData();
            }
        }

		#region Grid Event Handlers

		/// <summary>
		/// The hit test uses the current mouse position converted to grid coordinates. Only
		/// double-clicks on a row cell activate, not on headers or empty space.
		/// </summary>
		void gridView_DoubleClick(object sender, EventArgs e)
		{
			GridView detailView = (GridView)sender;
			GridHitInfo info = detailView.CalcHitInfo(this.m_mainView.GridControl.PointToClient(Control.MousePosition));
			if (info.InRowCell)
			{
				this.HandeRowDoubleClick();
			}
		}

		/// <summary>
		/// Dragging a column in or out of view changes which caption it should show.
		/// </summary>
		void gridView_DragObjectDrop(object sender, DragObjectDropEventArgs e)
		{
			if (! e.Canceled)
			{
                this.UpdateColumnCaptions((GridView)sender);
			}
		}

		/// <summary>
		/// Captions are refreshed so the form lists hidden columns by their full caption.
		/// </summary>
		void gridView_ShowCustomizationForm(object sender, EventArgs e)
		{
            this.UpdateColumnCaptions((GridView)sender);
        }

		/// <summary>
		/// Toggles the setting, and the AutoAdjust setter then applies it to every managed view.
		/// </summary>
		void miAutoAdjust_Click(object sender, EventArgs e)
		{
			AutoAdjust = ! AutoAdjust;
		}

		void miBestFitAll_Click(object sender, EventArgs e)
		{
			BestFitColumns();
        }

		/// <summary>
		/// The column header menu is trimmed and extended with the auto-width and best-fit items.
		/// The row menu is built from the context menu commands.
		/// </summary>
		void gridView_PopupMenuShowing(object sender, PopupMenuShowingEventArgs e)
		{
			switch (e.MenuType)
			{
				case GridMenuType.Column:
					// Remove clear sorting, the grouping items and, unless columns can be moved, the column chooser
					for (int i = e.Menu.Items.Count; (--i) >= 0;)
					{
                        // Items are visited from the end so RemoveAt does not shift the ones still
                        // to be checked.
                        DevExpress.Utils.Menu.DXMenuItem menuItem = ((DevExpress.Utils.Menu.DXSubMenuItem)e.Menu).Items[i];
						if (menuItem.Tag is GridStringId)
						{
							GridStringId gridStringId = (GridStringId) menuItem.Tag;
							bool remove = false;
							if (gridStringId == GridStringId.MenuColumnClearSorting ||
								gridStringId == GridStringId.MenuColumnGroup ||
								gridStringId == GridStringId.MenuColumnUnGroup ||
                                gridStringId == GridStringId.MenuColumnGroupBox
                                )
							{
								remove = true;
							}
                            // The column chooser entry is kept only when the main view allows
                            // column moving.
                            if (gridStringId == GridStringId.MenuColumnColumnCustomization &&
                                !this.m_mainView.OptionsCustomization.AllowColumnMoving)
                            {
                                remove = true;
                            }

                            if (remove)
                            {
                                ((DevExpress.Utils.Menu.DXSubMenuItem)e.Menu).Items.RemoveAt(i);
                            }
						}
					}

                    // The check state mirrors the main view's ColumnAutoWidth when the menu opens.
                    DXMenuItem menuItemCheckbox = new DXMenuCheckItem("Auto adjust columns widths",
						this.m_mainView.OptionsView.ColumnAutoWidth, null, new EventHandler(this.miAutoAdjust_Click));
                    ((DXSubMenuItem)e.Menu).Items.Add(menuItemCheckbox);
                    DXMenuItem bestFitMenuItem = new DXMenuItem("Best Fit all Columns", new EventHandler(this.miBestFitAll_Click));
                    ((DXSubMenuItem)e.Menu).Items.Add(bestFitMenuItem);
					break;
				case GridMenuType.Row:
					// Each command is asked for its current state, and only visible commands are
					// added; the command's own text is used when the updater gives none. The Tag
					// carries the command for menu_click.
					foreach (UICommand cmd in this.GetContextMenuCommands())
					{
						CommandData cmdData = UICommandManager.getCommandData(cmd);
                        using (CommandUpdater cmdUpdater = UICommandManager.UpdateCommand(cmd, (Control) this.TopLevelControl, this))
                        {
                            if (cmdUpdater.Visible)
                            {
                                string menuText = cmdUpdater.Text;
                                if (menuText == null)
                                    menuText = cmdData.getText();
                                DXMenuItem menuItem = new DXMenuItem(menuText, (EventHandler)this.menu_click);
                                menuItem.Enabled = cmdUpdater.Enabled;
                                menuItem.Tag = cmd;
                                ((DXSubMenuItem)e.Menu).Items.Add(menuItem);
                            }
                        }
					}
					break;
			}
		}

		/// <summary>
		/// Replaces the built-in sort menu items so they follow the same rules as a header click
		/// and raise SortingChanged.
		/// </summary>
		void gridView_GridMenuItemClick(object sender, GridMenuItemClickEventArgs e)
		{
			if(e.MenuType == GridMenuType.Column)
			{
				GridColumn column = e.Column;
				if (e.DXMenuItem.Tag is GridStringId &&
					column != null)
				{
					GridStringId gridStringId = (GridStringId) e.DXMenuItem.Tag;
					ColumnSortOrder sortOrder = ColumnSortOrder.None;
					if (gridStringId == GridStringId.MenuColumnSortAscending)
					{
						sortOrder = ColumnSortOrder.Ascending;
					}
					else if (gridStringId == GridStringId.MenuColumnSortDescending)
					{
						sortOrder = ColumnSortOrder.Descending;
					}

					if (sortOrder != ColumnSortOrder.None)
					{
						// Only Shift alone or Control alone add to the existing sort. With both
						// held, or with none, the sort is cleared unless the column is grouped.
						switch (Control.ModifierKeys)
						{
							case Keys.Shift:
							case Keys.Control:
								// Don't remove old group- and sortorder
								break;
							default:
                                if (column.GroupIndex == -1)
                                    ((GridView)sender).ClearSorting();
								break;
						}
						column.SortOrder = sortOrder;
                        this.OnSortingChanged(EventArgs.Empty);

						// Scroll to the top, so that the user sees the values that were just sorted.
						((GridView)sender).TopRowIndex = 0;
						e.Handled = true;
					}
				}
			}
		}
		
		/// <summary>
		/// Enter activates only when exactly one data row is selected and an activation command
		/// exists.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.KeyCode == Keys.Return && SelectedItem != null && this.m_activateCmd != null)
			{
                UICommandManager.InvokeCommand(this.m_activateCmd, (CommandState) null, null, this);
			}
		}

		#endregion

		#region Context Menu handling


        /// <summary>
        /// Returns a copy, so callers cannot change the stored list.
        /// </summary>
        protected virtual UICommand[] GetContextMenuCommands()
        {
            return (UICommand[])this.m_contextMenuCommands.ToArray(typeof(UICommand));
        }

        public void AddContextMenuCommand(UICommand cmd)
        {
            this.m_contextMenuCommands.Add(cmd);
        }

        public void RemoveContextMenuCommand(UICommand cmd)
        {
            this.m_contextMenuCommands.Remove(cmd);
        }
        #endregion

        #region Mouse Event Handlers

        /// <summary>
        /// Invokes the activation command with no state. Derived classes can override this to
        /// handle double-clicks differently.
        /// </summary>
        protected virtual void HandeRowDoubleClick()
		{
            if (this.m_activateCmd != null)
                UICommandManager.InvokeCommand(this.m_activateCmd, (CommandState) null, null, this);
		}
#endregion

        /// <summary>
        /// In the auto filter row, cells of columns that do not allow filtering are painted in the
        /// control colour so they look disabled.
        /// </summary>
        private void view_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
        {
            if (e.RowHandle == GridControl.AutoFilterRowHandle)
            {
                if (!e.Column.OptionsFilter.AllowAutoFilter)
                {
                    e.Appearance.BackColor = System.Drawing.SystemColors.Control;
                    e.Appearance.BorderColor = System.Drawing.SystemColors.Control;
                }
                else
                {
                    e.Appearance.BackColor = System.Drawing.SystemColors.Window;
                }
            }
        }

        /// <summary>
        /// When GetFilterText supplies text, the text area is widened to the panel's right edge
        /// minus the 3D border width, so the longer text is not cut off early.
        /// </summary>
        void gridView_CustomDrawFilterPanel(object sender, CustomDrawObjectEventArgs e)
        {
            GridFilterPanelInfoArgs info = e.Info as GridFilterPanelInfoArgs;
            if(info != null)
            {
                GridView detailView = (GridView)sender;
                ViewFilter vi = detailView.ActiveFilter;
                
                string activeFilterText = this.GetFilterText(vi);
                if(activeFilterText != null)
                {
                    info.DisplayText = activeFilterText;
                    info.TextBounds = new Rectangle(info.TextBounds.X, 
                        info.TextBounds.Y, 
                        info.Bounds.Right - info.TextBounds.Left - SystemInformation.Border3DSize.Width, 
                        info.TextBounds.Height);
                }
            }
        }

        /// <summary>
        /// Header hit recorded on mouse down. MouseUp sorts only when the button is released over
        /// the same column header.
        /// </summary>
        GridHitInfo pressedInfo;

        private void gridView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            GridView view = (GridView)sender;
            GridHitInfo info = view.CalcHitInfo(e.X, e.Y);
            if (info.InColumnPanel && info.HitTest == GridHitTest.Column)
            {
                this.pressedInfo = info;
            }
            else
            {
                this.pressedInfo = null;
            }
        }

        /// <summary>
        /// Runs the custom header-click sort: a new sort uses the field's initial order, an
        /// existing one flips. The view then scrolls to the top and SortingChanged is raised.
        /// </summary>
        private void gridView_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {

            GridView view = (GridView)sender;
            GridHitInfo info = view.CalcHitInfo(e.X, e.Y);
            if (info.InColumnPanel &&
                info.HitTest == GridHitTest.Column &&
                this.pressedInfo != null && this.pressedInfo.Column == info.Column && info.Column != null)
            {
                GridColumn col = info.Column;
                if (col.OptionsColumn.AllowSort == DefaultBoolean.True ||
                    (col.OptionsColumn.AllowSort == DefaultBoolean.Default && view.OptionsCustomization.AllowSort))
                {
                    ColumnSortOrder sortOrder = col.SortOrder;
                    // Shift alone or Control alone keep the existing sort; otherwise it is cleared
                    // unless this column is grouped.
                    switch (Control.ModifierKeys)
                    {
                        case Keys.Shift:
                        case Keys.Control:
                            // Don't remove old group- and sortorder
                            break;
                        default:
                            if (col.GroupIndex == -1)
                                view.ClearSorting();
                            break;
                    }

                    ColumnSortOrder initSortOrder = this.GetInitialSortOrder(col.FieldName);
                    // Example: with GetInitialSortOrder returning Descending, clicks go None,
                    // Descending, Ascending, Descending, and so on.
                    switch (sortOrder)
                    {
                        case ColumnSortOrder.None:
                            col.SortOrder = initSortOrder;
                            break;
                        case ColumnSortOrder.Descending:
                            col.SortOrder = ColumnSortOrder.Ascending;
                            break;
                        case ColumnSortOrder.Ascending:
                            col.SortOrder = ColumnSortOrder.Descending;
                            break;
                    }

                    view.GetSelectedRows();
                    this.OnSortingChanged(EventArgs.Empty);

                    view.TopRowIndex = 0;
                    // Marking the DevExpress mouse event handled keeps the view from applying its
                    // own header-click sort as well.
                    if (e is DXMouseEventArgs)
                    {
                        ((DXMouseEventArgs)e).Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Derived classes can override this to react to sort changes before or instead of raising
        /// the event.
        /// </summary>
        protected virtual void OnSortingChanged(EventArgs e)
        {
            if (this.SortingChanged != null)
                this.SortingChanged(this, e);
        }

        private void gridView_SelectionChanged(object sender, DevExpress.Data.SelectionChangedEventArgs e)
        {
            if (SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }

        #region Copy Methods

        
        /// <summary>
        /// Builds a header line of full captions followed by one line per row, using the main
        /// view's visible columns. Each column's format provider is swapped for the copy culture
        /// while the text is built and put back afterwards.
        /// </summary>
        private string BuildTableString(CultureInfo copyCulture, string listSeparator, bool onlySelected)
        {
            StringBuilder sb = new StringBuilder();
            GridColumnReadOnlyCollection visCols = this.m_mainView.VisibleColumns;

            IFormatProvider[] oldFormatProviders = new IFormatProvider[visCols.Count];

            for (int i = 0; i < visCols.Count; i++)
            {
                GridColumn col = visCols[i];
                // The original providers are saved so the loop at the end can restore them.
                oldFormatProviders[i] = col.DisplayFormat.Format;
                col.DisplayFormat.Format = copyCulture;

                string text = this.GetFullColumnCaption(col.FieldName);


                if (i > 0)
                    sb.Append(listSeparator);
                sb.Append(text);
            }

            int[] selectedRows = null;
            int nRows;
            // With onlySelected the rows are the selected handles; otherwise the numbers 0 to
            // RowCount-1 are used as row handles.
            if (onlySelected)
            {
                selectedRows = this.m_mainView.GetSelectedRows();
                nRows = selectedRows.Length;
            }
            else
            {
                nRows = this.m_mainView.RowCount;
            }

            for (int i = 0; i < nRows; i++)
            {
                sb.Append(Environment.NewLine);
                int rowIndex;
                if (onlySelected)
                    rowIndex = selectedRows[i];
                else
                    rowIndex = i;

                for (int j = 0; j < visCols.Count; j++)
                {
                    if (j > 0)
                        sb.Append(listSeparator);

                    GridColumn col = visCols[j];

                    string val = this.m_mainView.GetRowCellDisplayText(rowIndex, col);

                    // Values containing the separator are wrapped in double quotes. Example: with
                    // a ; separator, a;b becomes "a;b".
                    if (val.IndexOf(listSeparator) >= 0)
                    {
                        val = "\"" + val + "\"";

                    }
                    sb.Append(val);
                }
            }

            // restore format providers
            for (int i = 0; i < visCols.Count; i++)
            {
                visCols[i].DisplayFormat.Format = oldFormatProviders[i];
            }
            

            return sb.ToString();
        }


        /// <summary>
        /// Copies the selected rows in two forms: tab-separated text and a UTF-8 CSV stream using
        /// the culture's list separator. The number group separator is emptied, so 12,345 copies as
        /// 12345.
        /// </summary>
        public void Copy()
        {
            CultureInfo copyCulture = (CultureInfo)CultureInfo.CurrentCulture.Clone();
            copyCulture.NumberFormat.NumberGroupSeparator = "";
            string csDataStr = this.BuildTableString(copyCulture, copyCulture.TextInfo.ListSeparator, true);
            string tabDataStr = this.BuildTableString(copyCulture, "\t", true);

            MemoryStream csStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(csDataStr));
            DataObject dataObj = new DataObject();
            dataObj.SetData(tabDataStr);
            dataObj.SetData(DataFormats.CommaSeparatedValue, csStream);
            ClipboardHelper.SetDataObject(dataObj, true);
        }

        /// <summary>
        /// Like Copy, but for every row, and it clones ProfilerCultureInfo.CurrentSystemCulture
        /// instead of the current culture.
        /// </summary>
        public void CopyAll()
        {
            CultureInfo copyCulture = (CultureInfo)ProfilerCultureInfo.CurrentSystemCulture.Clone();
            copyCulture.NumberFormat.NumberGroupSeparator = "";
            string csDataStr = this.BuildTableString(copyCulture, copyCulture.TextInfo.ListSeparator, false);
            string tabDataStr = this.BuildTableString(copyCulture, "\t", false);

            MemoryStream csStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(csDataStr));
            DataObject dataObj = new DataObject();
            dataObj.SetData(tabDataStr);
            dataObj.SetData(DataFormats.CommaSeparatedValue, csStream);

            ClipboardHelper.SetDataObject(dataObj, true);
        }
        #endregion

        /// <summary>
        /// The menu item's Tag holds the UICommand set when the row menu was built.
        /// </summary>
        private void menu_click(Object source, EventArgs e)
        {
            UICommandManager.InvokeCommand((UICommand)((DevExpress.Utils.Menu.DXMenuItem)source).Tag, (CommandState) null, null, this);
        }

        /// <summary>
        /// Each view's current layout is saved before the base class disposes, and this runs
        /// whether or not disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            foreach (GridView view in this.m_gridViews)
            {
                this.SaveCurrentLayout(view);
            }

            base.Dispose(disposing);
        }


        #region UI Command handling
        /// <summary>
        /// UpdateUICommand subscribers get the first say. Otherwise the column chooser is enabled
        /// only when column moving is allowed, Copy needs at least one selected row, Copy All needs
        /// at least one row, and the activation command follows m_itemActivate. Returning false
        /// means the command is not this control's.
        /// </summary>
        public virtual bool UpdateCommand(UICommand cmd, CommandUpdater cu)
        {
            if (this.UpdateUICommand != null)
            {
                UpdateUICommandEventArgs e = new UpdateUICommandEventArgs(cmd, cu);
                this.UpdateUICommand(this, e);
                if (e.Handled)
                    return true;
            }

            if (cmd == ProfilerUICmd.ColumnChooser)
            {
                if (this.m_mainView.OptionsCustomization.AllowColumnMoving)
                    cu.enable();
                return true;
            }
            else if (cmd == UICommand.COPY)
            {
                cu.Enabled = this.m_mainView.SelectedRowsCount >= 1;
                return true;
            }
            else if (cmd == ProfilerUICmd.CopyAll)
            {
                cu.Enabled = this.m_mainView.RowCount > 0;
                return true;
            }
			else if(cmd == m_activateCmd)
			{
				switch(m_itemActivate)
				{
					case ItemActivate.Single:
						cu.Enabled = this.m_mainView.SelectedRowsCount == 1;
						break;
					case ItemActivate.Multiple:
						cu.Enabled = this.m_mainView.SelectedRowsCount > 0;
						break;
				}
				return true;
			}
			else 
			{
				return false;
			}
        }

        /// <summary>
        /// ProcessUICommand subscribers get the first say. Copy honours AlwaysCopyAll. The
        /// activation command is not handled here, so it returns false; it runs through
        /// UICommandManager from Enter and double-click.
        /// </summary>
        public virtual bool ProcessCommand(UICommand cmd, CommandState cmdState)
        {
            if (this.ProcessUICommand != null)
            {
                ProcessUICommandEventArgs e = new ProcessUICommandEventArgs(cmd, cmdState);
                this.ProcessUICommand(this, e);
                if (e.Handled)
                    return true;
            }

            if (cmd == ProfilerUICmd.ColumnChooser)
            {
				if (this.m_mainView.OptionsCustomization.AllowColumnMoving)
					this.m_mainView.ShowCustomization();
                return true;
            }
            else if (cmd == UICommand.COPY)
            {
                if (this.m_alwaysCopyAll)
                    this.CopyAll();
                else
                    this.Copy();
                return true;
            }
            else if (cmd == ProfilerUICmd.CopyAll)
            {
                this.CopyAll();
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Manages every view in ViewCollection with the given activation command and no view
        /// state.
        /// </summary>
        internal void Init(UICommand uICommand, ItemActivate itemActivate)
        {
            this.Init(null, null, uICommand, itemActivate);
        }
    }
}
