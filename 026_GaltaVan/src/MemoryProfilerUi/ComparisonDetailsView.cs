/*
 * Hosts a details panel that switches between a type-or-filter grid (typeFilterView) and a
 * resource grid (resourceView). A header row above them holds a mode combo box, a searchable
 * lookup, a record navigator and one context button. The mode combo drives CurrentView and
 * ComparisonMode. BuildComboItems refills the lookup from lists read off M and T, and UpdateState
 * lays out the header and sets its caption. Lookup picks and navigator steps go to U, while
 * OnSelectedTypeChanged and OnSelectedResourceChanged sync the lookup and navigator positions
 * back. The m_loading counter is raised around these code-driven updates so that the edits they
 * make are not handled as user choices.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

using GaltaVan.Collections;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;

using TypeInstancesFilterDefinition = GaltaVan.Profiler.Memory.TypeInstancesFilterDefinition;
using ResourceTrackerComparedResourceInfo = GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceInfo;
using FilterArchiveComparedFilterInfo = GaltaVan.Profiler.Memory.ComparedFilterInfo;
using ComparedSingleTypeInfo = GaltaVan.Profiler.Memory.ComparedSingleTypeInfo;
using ComparedTypeInfo = GaltaVan.Profiler.Memory.ComparedTypeInfo;

namespace MemoryProfilerUi
{
    /// <summary>
    /// The view keeps one of two child controls visible below a fixed 24-pixel header. The header's
    /// mode combo box is the single source of truth for which one that is.
    /// </summary>
    public class ComparisonDetailsView : ProfilerViewBase
    {
        /// <summary>
        /// Docked to the top; its Bottom is where the active subview starts in Resize.
        /// </summary>
        private Panel panelHeader;

        /// <summary>
        /// Shown for the 'Type:' and 'Filter:' modes (ViewMode.s).
        /// </summary>
        internal TypeDetailsControl typeFilterView;
        /// <summary>
        /// Shown for the 'Resource:' mode (ViewMode.q).
        /// </summary>
        internal ResourceDetailsControl resourceView;
        private Label typeLabel;
        /// <summary>
        /// Its selected index decides CurrentView and ComparisonMode: 0 is 'Type:', 1 is 'Filter:',
        /// 2 is 'Resource:'.
        /// </summary>
        private ComboBoxEdit typeCountModeComboBoxEdit;

        #region Designer Members variables


        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Header names longer than this are cut: a 45-character name becomes its first 30
        /// characters followed by '...'.
        /// </summary>
        private const int detailsTextMaxLen = 30;
        /// <summary>
        /// A nesting counter rather than a flag. Each internal update increments it and decrements
        /// it in finally, so nested updates (BuildComboItems inside OnSelectedTypeChanged) keep it
        /// above zero until the outermost one ends. While it is non-zero, lookup edits are not
        /// forwarded as selections and ComparisonMode does not clear M.h.
        /// </summary>
        private int m_loading;
        private InstanceNavigator rightNavigatorControl;

        /// <summary>
        /// Gap between header controls, measured once from the designer layout: lookup Left 86
        /// minus combo Right 84 gives 2 pixels. UpdateState reuses it as the spacing between combo,
        /// lookup, navigator and button.
        /// </summary>
        private int m_minButtonsSpace;
        #endregion

        /// <summary>
        /// Created in lV; null before that, which is why the SelectedIndexChanged handler checks
        /// it.
        /// </summary>
        private SubviewPresenter m_typeSubview;
        private LookUpEdit typeLookUpEditBase;
        private SimpleButton showDerivedBtn;
        private SimpleButton saveFilterBtn;

        private SubviewPresenter m_resourceSubview;

        /// <summary>
        /// Filter entries last put into the lookup, or null when the lookup holds types or
        /// resources. OnSelectedTypeChanged checks it to decide whether the list must be rebuilt.
        /// </summary>
        private IList<FilterItem> m_filterItems;
        /// <summary>
        /// Wmq.K matches the 'Type:' entry and Wmq.o the 'Filter:' entry. It keeps its value while
        /// the resource mode is shown, so switching back restores the earlier entry.
        /// </summary>
        private Wmq m_comparisonMode;
        /// <summary>
        /// Snapshots taken in BuildComboItems. They are compared by reference against M.u, M.b and
        /// T.W to notice when those lists have been replaced. They start empty so Count and IndexOf
        /// work before the first build.
        /// </summary>
        private ReadOnlyCollection<ManagedType> m_types = ArrayUtilities<ManagedType>.EmptyCollection;
        private ReadOnlyCollection<TypeInstancesFilterDefinition> m_filters = ArrayUtilities<TypeInstancesFilterDefinition>.EmptyCollection;
        private s.mT m_resources = global::s.mT.p;
        /// <summary>
        /// Navigator positions within m_types or m_filters and within m_resources. -1 means no
        /// current entry: First and Prev are disabled, while Next moves to index 0 when the list is
        /// not empty.
        /// </summary>
        private int m_comparedTypeItemIndex = -1;
        private int m_comparedResourceItemIndex = -1;

        /// <summary>
        /// Creates and intializes a new instance of the ComparisonDetailsView class.
        /// </summary>
        public ComparisonDetailsView()
            : base()
        {
            // This call is required by the Windows.Forms Designer.
            this.InitializeComponent();

            // Read after InitializeComponent so it reflects the designer positions (86 - 84 = 2).
            m_minButtonsSpace = typeLookUpEditBase.Left - typeCountModeComboBoxEdit.Right;

            // Lets the lookup narrow its list while the user types; KeyPress and
            // UpdateAutoSearchOrder adjust the sort order around this.
            typeLookUpEditBase.Properties.SearchMode = SearchMode.AutoFilter;
            // Starts in the 'Type:' entry, which CurrentView maps to ViewMode.s.
            typeCountModeComboBoxEdit.SelectedIndex = 0;

            // The adapter exposes the current list's count and position to the navigator buttons
            // and turns button presses into selections.
            rightNavigatorControl.NavigatableControl = new NavigatorAdapter(this);
        }

        #region Windows Form Designer generated code

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);


        }

        /// <summary>
        /// Only the type/filter grid receives these; resourceView is not configured here.
        /// </summary>
        internal void ForwardToolTip(CommandSet commandSet, CommandRouter router, ToolTipController toolTipController)
        {
            typeFilterView.ConfigureGrid(commandSet, router, toolTipController);
        }

        /// <summary>
        /// Both subviews are first placed at y=22 under the header, and Resize later moves the
        /// visible one to panelHeader.Bottom. showDerivedBtn and saveFilterBtn share the slot at
        /// x=821, and UpdateState makes at most one of them visible.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelHeader = new Panel();
            this.showDerivedBtn = new SimpleButton();
            this.typeLookUpEditBase = new LookUpEdit();
            this.typeCountModeComboBoxEdit = new ComboBoxEdit();
            this.rightNavigatorControl = new InstanceNavigator();
            this.typeLabel = new Label();
            this.saveFilterBtn = new SimpleButton();
            this.typeFilterView = new TypeDetailsControl();
            this.resourceView = new ResourceDetailsControl();
            this.panelHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.typeLookUpEditBase.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.typeCountModeComboBoxEdit.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // panelHeader
            // 
            this.panelHeader.Controls.Add(this.showDerivedBtn);
            this.panelHeader.Controls.Add(this.typeLookUpEditBase);
            this.panelHeader.Controls.Add(this.typeCountModeComboBoxEdit);
            this.panelHeader.Controls.Add(this.rightNavigatorControl);
            this.panelHeader.Controls.Add(this.typeLabel);
            this.panelHeader.Controls.Add(this.saveFilterBtn);
            this.panelHeader.Dock = DockStyle.Top;
            this.panelHeader.Location = new Point(0, 0);
            this.panelHeader.Name = "panelHeader";
            this.panelHeader.Size = new Size(900, 24);
            this.panelHeader.TabIndex = 0;
            // 
            // showDerivedBtn
            // 
            this.showDerivedBtn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.showDerivedBtn.Location = new Point(821, 0);
            this.showDerivedBtn.Name = "showDerivedBtn";
            this.showDerivedBtn.Size = new Size(79, 23);
            this.showDerivedBtn.TabIndex = 14;
            this.showDerivedBtn.Text = "Show derived";
            this.showDerivedBtn.Click += new EventHandler(this.showDerivedBtn_Click);
            // 
            // typeLookUpEditBase
            // 
            this.typeLookUpEditBase.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.typeLookUpEditBase.Location = new Point(86, 2);
            this.typeLookUpEditBase.Name = "typeLookUpEditBase";
            this.typeLookUpEditBase.Properties.Buttons.AddRange(new EditorButton[] {
                new EditorButton(ButtonPredefines.Combo)});
            this.typeLookUpEditBase.Properties.Columns.AddRange(new LookUpColumnInfo[] {
                new LookUpColumnInfo("Name", "Name")});
            this.typeLookUpEditBase.Properties.DisplayMember = "Name";
            this.typeLookUpEditBase.Properties.NullText = "";
            this.typeLookUpEditBase.Properties.NullValuePrompt = "Select type";
            this.typeLookUpEditBase.Properties.ShowHeader = false;
            this.typeLookUpEditBase.Size = new Size(659, 20);
            this.typeLookUpEditBase.TabIndex = 13;
            this.typeLookUpEditBase.EditValueChanged += new EventHandler(this.typeRightNavigatorControl_EditValueChanged);
            this.typeLookUpEditBase.KeyPress += new KeyPressEventHandler(this.typeRightNavigatorControl_KeyPress);
            this.typeLookUpEditBase.Popup += new EventHandler(this.typeRightNavigatorControl_Popup);
            this.typeLookUpEditBase.CloseUp += new CloseUpEventHandler(this.typeRightNavigatorControl_CloseUp);
            // 
            // typeCountModeComboBoxEdit
            // 
            this.typeCountModeComboBoxEdit.Location = new Point(0, 2);
            this.typeCountModeComboBoxEdit.Name = "typeCountModeComboBoxEdit";
            this.typeCountModeComboBoxEdit.Properties.Buttons.AddRange(new EditorButton[] {
                new EditorButton(ButtonPredefines.Combo)});
            this.typeCountModeComboBoxEdit.Properties.Items.AddRange(new object[] {
                "Type:",
                "Filter:",
                "Resource:"});
            this.typeCountModeComboBoxEdit.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            this.typeCountModeComboBoxEdit.Size = new Size(84, 20);
            this.typeCountModeComboBoxEdit.TabIndex = 12;
            this.typeCountModeComboBoxEdit.SelectedIndexChanged += new EventHandler(this.typeCountModeComboBoxEdit_SelectedIndexChanged);
            // 
            // rightNavigatorControl
            // 
            this.rightNavigatorControl.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.rightNavigatorControl.BorderStyle = BorderStyles.NoBorder;
            this.rightNavigatorControl.Buttons.Append.Visible = false;
            this.rightNavigatorControl.Buttons.CancelEdit.Visible = false;
            this.rightNavigatorControl.Buttons.Edit.Visible = false;
            this.rightNavigatorControl.Buttons.EndEdit.Visible = false;
            this.rightNavigatorControl.Buttons.NextPage.Visible = false;
            this.rightNavigatorControl.Buttons.PrevPage.Visible = false;
            this.rightNavigatorControl.Buttons.Remove.Visible = false;
            this.rightNavigatorControl.ButtonStyle = BorderStyles.UltraFlat;
            this.rightNavigatorControl.Location = new Point(747, 2);
            this.rightNavigatorControl.Name = "rightNavigatorControl";
            this.rightNavigatorControl.Size = new Size(68, 20);
            this.rightNavigatorControl.TabIndex = 10;
            this.rightNavigatorControl.Text = "rightNavigator";
            // 
            // typeLabel
            // 
            this.typeLabel.FlatStyle = FlatStyle.System;
            this.typeLabel.Location = new Point(0, 4);
            this.typeLabel.Name = "typeLabel";
            this.typeLabel.Size = new Size(32, 14);
            this.typeLabel.TabIndex = 0;
            this.typeLabel.Text = "Type:";
            // 
            // saveFilterBtn
            // 
            this.saveFilterBtn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.saveFilterBtn.Image = IconResources.kU;
            this.saveFilterBtn.Location = new Point(821, 0);
            this.saveFilterBtn.Name = "saveFilterBtn";
            this.saveFilterBtn.Size = new Size(79, 23);
            this.saveFilterBtn.TabIndex = 15;
            this.saveFilterBtn.Text = "Save filter";
            this.saveFilterBtn.Click += new EventHandler(this.saveFilterBtn_Click);
            // 
            // typeFilterView
            // 
            this.typeFilterView.Location = new Point(0, 22);
            this.typeFilterView.Name = "typeFilterView";
            this.typeFilterView.n = "Class Details";
            this.typeFilterView.Size = new Size(900, 482);
            this.typeFilterView.TabIndex = 1;
            // 
            // resourceView
            // 
            this.resourceView.Location = new Point(0, 22);
            this.resourceView.Name = "resourceView";
            this.resourceView.Size = new Size(900, 482);
            this.resourceView.HiddenStackMessage = "Allocation call stack is hidden for the selected instance(s)";
            this.resourceView.TabIndex = 2;
            // 
            // ComparisonDetailsView
            // 
            this.Controls.Add(this.typeFilterView);
            this.Controls.Add(this.resourceView);
            this.Controls.Add(this.panelHeader);
            this.Name = "ComparisonDetailsView";
            this.n = "Class Details";
            this.Size = new Size(900, 504);
            this.panelHeader.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.typeLookUpEditBase.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.typeCountModeComboBoxEdit.Properties)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Builds one presenter per subview from the same load args and hands each to its detail
        /// control. TypeSubview and ResourceSubview stay null until this runs, and the mode combo
        /// handler calls wA only on presenters that exist.
        /// </summary>
        public override void lV(s.ControlLoadArgs args)
        {
            base.lV(args);

            m_typeSubview = new SubviewPresenter(this, ViewMode.s, args);
            typeFilterView.ApplyContext(m_typeSubview);

            m_resourceSubview = new SubviewPresenter(this, ViewMode.q, args);
            resourceView.lV(m_resourceSubview);

        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Lays out right away, because OnResize skips the deferred layout until a handle
            // exists.
            this.Resize();
        }

        /// <summary>
        /// Layout is posted with BeginInvoke so it runs after the current resize processing
        /// finishes. BeginInvoke needs a window handle, hence the IsHandleCreated check.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (this.IsHandleCreated)
            {
                this.BeginInvoke(new MethodInvoker(this.Resize), null);
            }
        }

        /// <summary>
        /// Fills the client area below the header with the active subview only; the hidden one
        /// keeps its old bounds. Example: a 900x504 client with header bottom 24 gives a rectangle
        /// at y=24 with height 480.
        /// </summary>
        private void Resize()
        {
            Rectangle rect = ClientRectangle;
            rect.Y = this.panelHeader.Bottom;
            rect.Height -= this.panelHeader.Bottom;

            switch(this.CurrentView)
            {
                case ViewMode.q:
                    this.resourceView.Bounds = rect;
                    break;
                case ViewMode.s:
                    this.typeFilterView.Bounds = rect;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets the caption n from the current selection, trimmed to detailsTextMaxLen. When M is
        /// null, or nothing is selected for the active mode, a generic caption is used instead.
        /// </summary>
        private void CheckHeaderText()
        {
            bool headerSet = false;

            if (this.M != null)
            {
                string name;
                switch (this.CurrentView)
                {                    
                    case ViewMode.s:
                        if (this.m_comparisonMode == Wmq.K)
                        { 
                            ManagedType type = this.M.K;

                            if (type != null)
                            {
                                name = r.GetNestedName(type);
                                // Example: a 40-character name keeps characters 0-29 and gets
                                // '...' appended, so the caption holds 33 characters of name.
                                if (name.Length > detailsTextMaxLen)
                                {
                                    name = name.Substring(0, detailsTextMaxLen) + "...";
                                }

                                this.n = String.Format(Localization.C,
                                    "Type details - {0}", name);
                                headerSet = true;
                            }
                        }
                        else
                        {
                            TypeInstancesFilterDefinition filter = 
                                this.M.h;

                            if (filter != null)
                            {
                                name = filter.Name;
                                if (name.Length > detailsTextMaxLen)
                                {
                                    name = name.Substring(0, detailsTextMaxLen) + "...";
                                }

                                this.n = String.Format(Localization.C,
                                    "Filter details - {0}", name);
                                headerSet = true;
                            }
                        }
                        break;
                    case ViewMode.q:
                        // The resource branch reads T.J, but it is still skipped entirely when M
                        // is null because the whole switch sits inside that check.
                        ResourceTrackerComparedResourceInfo resource = this.T.J;
                        if (resource != null)
                        {
                            name = resource.Resource.ResourceName;
                            if (name.Length > detailsTextMaxLen)
                            {
                                name = name.Substring(0, detailsTextMaxLen) + "...";
                            }

                            this.n = String.Format(Localization.C,
                                "Resource details - {0}", name);
                            headerSet = true;
                        }
                        break;
                }
            }
           
            // The generic caption mentions resources only when h is true, matching the combo
            // entries UpdateState builds from the same condition.
            if (!headerSet)
            {
                if (this.h)
                    this.n = "Type/Resource/Filter details";
                else
                    this.n = "Type/Filter details";

            }

        }

        /// <summary>
        /// Derived from the combo index rather than stored. Indices 0 and 1 both give ViewMode.s,
        /// and 2 gives ViewMode.q. Any other index, including -1 for no selection, throws.
        /// </summary>
        internal ViewMode CurrentView
        {
            get
            {
                switch (this.typeCountModeComboBoxEdit.SelectedIndex)
                {
                    case 0:
                    case 1:
                        return ViewMode.s; 

                    case 2:
                        return ViewMode.q;
       
                    default:
                        throw new InvalidOperationException("Unexpected combobox selection");
                }
            }
            set
            {
                // Acts only on a real change. Choosing ViewMode.s restores 'Type:' or 'Filter:'
                // according to ComparisonMode, so returning from the resource mode keeps the
                // earlier choice.
                if (value != this.CurrentView)
                {
                    switch (value)
                    {
                        case ViewMode.q:
                            this.typeCountModeComboBoxEdit.SelectedIndex = 2;
                            break;
                        case ViewMode.s:
                            if (this.m_comparisonMode == Wmq.K)
                                this.typeCountModeComboBoxEdit.SelectedIndex = 0;
                            else
                                this.typeCountModeComboBoxEdit.SelectedIndex = 1;
                            break;
                        default:
                            // Only the two known modes can be assigned.
                            throw new ArgumentException("value");
                    }                    

                    // Runs after the index is set so the lookup's placeholder text matches the new
                    // mode.
                    OnSubViewChange();
                }
            }
        }

        /// <summary>
        /// Brings the combo index and the lookup's empty-state prompt in line with CurrentView and
        /// ComparisonMode. The index is assigned even when it already matches.
        /// </summary>
        private void OnSubViewChange()
        {
            if (this.CurrentView == ViewMode.s)
            {
                if (this.m_comparisonMode == Wmq.K)
                {
                    typeCountModeComboBoxEdit.SelectedIndex = 0;
                    this.typeLookUpEditBase.Properties.NullValuePrompt = "Select type";
                }
                else 
                {
                    typeCountModeComboBoxEdit.SelectedIndex = 1;
                    this.typeLookUpEditBase.Properties.NullValuePrompt = "Select filter";
                }
            }
            else
            {
                typeCountModeComboBoxEdit.SelectedIndex = 2;
                this.typeLookUpEditBase.Properties.NullValuePrompt = "Select resource";
            }
        }


        internal Wmq ComparisonMode
        {
            get { return this.m_comparisonMode; }
            set
            {
                // Assigning the same mode does nothing, so the filter in M.h survives redundant
                // assignments.
                if (this.m_comparisonMode != value)
                {
                    this.m_comparisonMode = value;
                    // Cleared only for changes that do not come from internal updates.
                    // OnSelectedTypeChanged sets the mode from the current selection with
                    // m_loading raised, so M.h is kept there.
                    if (m_loading == 0)
                        this.M.h = null;
                    this.OnSubViewChange();
                }
            }
        }

        /// <summary>
        /// Null until lV has run.
        /// </summary>
        internal s.ControlLoadArgs TypeSubview
        {
            get { return this.m_typeSubview; }
        }

        internal s.ControlLoadArgs ResourceSubview
        {
            get { return this.m_resourceSubview; }
        }

        /// <summary>
        /// Both overrides refresh the header after the base handling.
        /// </summary>
        protected override void lY(EventArgs e)
        {
            base.lY(e);
            this.UpdateState();
        }

        protected override void lU(EventArgs e)
        {
            base.lU(e);
            this.UpdateState();
        }

        /// <summary>
        /// Recomputes the header from scratch. It rebuilds the mode entries, picks and right-aligns
        /// the one context button, puts the navigator to the button's left, and stretches the
        /// lookup across the space between the combo and the navigator.
        /// </summary>
        private void UpdateState()
        {
            this.CheckHeaderText();

            // The mode combo replaces the plain 'Type:' label, which stays hidden.
            typeCountModeComboBoxEdit.Visible = true;
            typeLabel.Visible = false;

            // Left edge for the lookup: combo Right 84 plus the 2-pixel gap gives 86.
            int controlSpace = this.typeCountModeComboBoxEdit.Right + m_minButtonsSpace;

            bool showDerivedVisible = false;
            bool showDerivedEnabled = false;
            bool saveFilterVisible = false;
            bool saveFilterEnabled = false;
            
            string[] items;

            // The 'Resource:' entry exists only when h is true.
            if(this.h)
                items = new string[] { "Type:", "Filter:", "Resource:" };
            else
                items = new string[] { "Type:", "Filter:" };

            int comboSelectedIndex = this.typeCountModeComboBoxEdit.SelectedIndex;
            // If 'Resource:' was selected and h is now false, index 2 does not fit two entries and
            // falls back to 0 ('Type:').
            if (comboSelectedIndex >= items.Length)
                comboSelectedIndex = 0;

            // Clearing the items drops the selection, so the index saved above is put back
            // afterwards.
            this.typeCountModeComboBoxEdit.Properties.Items.Clear();
            this.typeCountModeComboBoxEdit.Properties.Items.AddRange(items);
            this.typeCountModeComboBoxEdit.SelectedIndex = comboSelectedIndex;

            
            // With no button shown (the resource mode), the navigator is aligned to the header's
            // right edge.
            int filterButtonLeft = this.panelHeader.Right;                

            if (this.CurrentView == ViewMode.s)
            {
                Rectangle buttonBounds;
                if (this.ComparisonMode == Wmq.K)
                {
                    buttonBounds = this.showDerivedBtn.Bounds;
                    // Right-aligns the button: with header Right 900 and width 79, X becomes 821.
                    buttonBounds.X = this.panelHeader.Right - buttonBounds.Width;
                    this.showDerivedBtn.Bounds = buttonBounds;

                    showDerivedVisible = true;

                    ManagedType type = this.M.K;
                    if (type != null)
                    {
                        // Enabled only for a selected type that is neither a value type nor an
                        // interface; with no type selected it stays disabled.
                        showDerivedEnabled = !type.IsValueType && !type.IsInterface;                             
                    }
                }
                else
                {                    
                    buttonBounds = this.saveFilterBtn.Bounds;
                    buttonBounds.X = this.panelHeader.Right - buttonBounds.Width;
                    this.saveFilterBtn.Bounds = buttonBounds;

                    saveFilterVisible = true;

                    TypeInstancesFilterDefinition filter = this.M.h;
                    if (filter != null)
                    {
                        // Saving is enabled only when the selected filter is persistable and does
                        // not match, by Definition.Equals, any entry returned by W.Fp().
                        FilterArchiveComparedFilterInfo[] filters = this.W.Fp();
                        bool filterIsTested = Array.Find(filters,
                            delegate(FilterArchiveComparedFilterInfo filterInfo)
                            {
                                return ((ComparedTypeInfo) filterInfo).Filter.Definition.Equals(filter);
                            }) != null;
                        saveFilterEnabled = !filterIsTested && filter.IsPersistable;
                    }
                }

                filterButtonLeft = buttonBounds.X;
            }            
            
            this.showDerivedBtn.Visible = showDerivedVisible;
            this.showDerivedBtn.Enabled = showDerivedEnabled;

            this.saveFilterBtn.Visible = saveFilterVisible;
            this.saveFilterBtn.Enabled = saveFilterEnabled;

            // Navigator sits left of the button with the gap between them: 821 - 68 - 2 = 751.
            // Without a button: 900 - 68 - 2 = 830.
            this.rightNavigatorControl.Left = filterButtonLeft - this.rightNavigatorControl.Width - m_minButtonsSpace;

            filterButtonLeft = this.rightNavigatorControl.Left;

            Rectangle typeRightNavigatorBounds = this.typeLookUpEditBase.Bounds;

            // The lookup takes the remaining width, for example 751 - 86 = 665 pixels starting at
            // x=86.
            typeRightNavigatorBounds.Width = filterButtonLeft - controlSpace;
            typeRightNavigatorBounds.X = controlSpace;
            this.typeLookUpEditBase.Bounds = typeRightNavigatorBounds;

        }

        /// <summary>
        /// The same handler delegate is passed to W.j.De in Dispose.
        /// </summary>
        private void OnSessionChanged(object sender, System.EventArgs e)
        {
            this.UpdateState();
        }

        /// <summary>
        /// Ignored while the popup is open or search text is pending, so each intermediate match is
        /// not selected while the user types or scrolls; the final pick comes through CloseUp. Also
        /// ignored while m_loading is non-zero, because BuildComboItems and the selection handlers
        /// assign EditValue themselves.
        /// </summary>
        private void typeRightNavigatorControl_EditValueChanged(object sender, System.EventArgs e)
        {
            this.UpdateAutoSearchOrder();

            if (this.typeLookUpEditBase.IsPopupOpen || !string.IsNullOrEmpty(typeLookUpEditBase.AutoSearchText))
                return;


            if (m_loading == 0)
            {
                this.SelectItem(typeLookUpEditBase.EditValue as TypeItem);
            }
        }

        /// <summary>
        /// Tries the TypeItem argument first, then reads EditValue as a FilterItem or ResourceItem,
        /// stopping at the first match. The third argument is false here and true from the
        /// navigator. The list passed along is the snapshot the lookup was built from.
        /// </summary>
        private void SelectItem(TypeItem typeItem)
        {
            if (typeItem != null)
            {
                this.U.Z(typeItem.Type, m_types, false, true);
                return;
            }

            FilterItem filterItem = typeLookUpEditBase.EditValue as FilterItem;
            if (filterItem != null)
            {
                this.U.at(filterItem.Filter, m_filters, false, true);
                return;
            }

            ResourceItem resourceItem = typeLookUpEditBase.EditValue as ResourceItem;
            if (resourceItem != null)
            {
                this.U.aa(resourceItem.Resource, m_resources, false, true);
            }
        }

        /// <summary>
        /// Index 2 leaves ComparisonMode untouched so the earlier type-or-filter choice is kept.
        /// Outside internal updates, the handler shows the matching subview, rebuilds the lookup
        /// for the new mode and calls wA on each presenter that exists.
        /// </summary>
        private void typeCountModeComboBoxEdit_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (typeCountModeComboBoxEdit.SelectedIndex)
            {
                case 0:
                    this.ComparisonMode = Wmq.K;
                    break;
                case 1:
                    this.ComparisonMode = Wmq.o;
                    break;
            }

            if (this.m_loading == 0)
            {
                this.OnSubViewChanged();
                this.BuildComboItems();

                if (this.m_typeSubview != null)
                    m_typeSubview.wA();
                if (m_resourceSubview != null)
                    m_resourceSubview.wA();
            }
        }

        /// <summary>
        /// Toggles which subview is visible and re-lays it out. m_loading is raised meanwhile so
        /// side effects are not treated as user choices.
        /// </summary>
        private void OnSubViewChanged()
        {
            m_loading++;
            try
            {
                switch (this.CurrentView)
                {
                    case ViewMode.q:
                        {
                            this.resourceView.Visible = true;
                            this.typeFilterView.Visible = false;
                        }
                        break;
                    case ViewMode.s:
                        this.resourceView.Visible = false;
                        this.typeFilterView.Visible = true;
                        break;
                    default:
                        // Unreachable for valid combo indices, since CurrentView itself throws
                        // first for anything else.
                        throw new InvalidOperationException(
                            string.Format(CultureInfo.CurrentCulture,
                            "Unexpected subview '{0}'.", this.CurrentView));
                }
                Resize();
            }
            finally
            {
                m_loading--;
            }

        }

        /// <summary>
        /// Entries past the count of the current list are drawn grayed, because the lookup lists
        /// put that list first and append extra entries after it. Example: with 3 types in m_types
        /// and 10 entries, indices 3-9 use ControlDark. With an empty list, nothing is grayed.
        /// </summary>
        private void typeRightNavigatorControl_DrawItem(object sender, ListBoxDrawItemEventArgs e)
        {
            int count;
            if (this.CurrentView == ViewMode.s)
            {
                if (this.ComparisonMode == Wmq.K)
                    count = this.m_types.Count;
                else
                    count = this.m_filters.Count;
            }
            else
                count = this.m_resources.Count;

            if (count > 0 && e.Index >= count)
            {
                e.Appearance.ForeColor = SystemColors.ControlDark;

            }
            else
            {
                e.Appearance.ForeColor = SystemColors.WindowText;
            }
        }

        /// <summary>
        /// With no search text the column is unsorted, so the lookup keeps the order
        /// BuildComboItems produced. Once search text exists it sorts ascending by name.
        /// </summary>
        private void UpdateAutoSearchOrder()
        {
            // We change the behaviour of the incremental search to better handled very
            // large sorted lists - especially since the sorting may have been changed
            // by the BuildComboItems method. Here we sort on the display value as soon 
            // as the user starts with the incremental search.
            if (string.IsNullOrEmpty(typeLookUpEditBase.AutoSearchText))
            {
                LookUpColumnInfo column = typeLookUpEditBase.Properties.Columns[0];
                column.SortOrder = ColumnSortOrder.None;
            }
            else
            {
                LookUpColumnInfo column = typeLookUpEditBase.Properties.Columns[0];
                // The sort order is assigned only when it differs, to avoid resetting the column
                // on every call.
                if (column.SortOrder != ColumnSortOrder.Ascending)
                    column.SortOrder = ColumnSortOrder.Ascending;
            }


        }

        /// <summary>
        /// A cancelled popup keeps the previous selection; any other close mode selects the chosen
        /// value.
        /// </summary>
        private void typeRightNavigatorControl_CloseUp(object sender, CloseUpEventArgs e)
        {
            if (e.CloseMode != PopupCloseMode.Cancel)
            {
                this.SelectItem(e.Value as TypeItem);
            }
            this.UpdateAutoSearchOrder();
        }

        private void typeRightNavigatorControl_Popup(object sender, System.EventArgs e)
        {
            this.UpdateAutoSearchOrder();
       }

        /// <summary>
        /// Any key switches the list to ascending order before the search runs. A '.' extends the
        /// search text to the next dot in the displayed text, completing one namespace level.
        /// Example: text 'System.Collections.Generic', search 'Sys': IndexOf('.', 3) is 6, so the
        /// search becomes 'System'. With no further dot, the whole text is used.
        /// </summary>
        private void typeRightNavigatorControl_KeyPress(object sender, KeyPressEventArgs e)
        {
            LookUpColumnInfo column = typeLookUpEditBase.Properties.Columns[0];
            if (column.SortOrder != ColumnSortOrder.Ascending)
                column.SortOrder = ColumnSortOrder.Ascending;
            if (e.KeyChar == '.')
            {
                string incSearch = typeLookUpEditBase.AutoSearchText;

                int index = typeLookUpEditBase.Text.IndexOf('.', incSearch.Length);
                if (index > 0)
                    typeLookUpEditBase.AutoSearchText = typeLookUpEditBase.Text.Substring(0, index);
                else
                    typeLookUpEditBase.AutoSearchText = typeLookUpEditBase.Text;
            }
        }


        /// <summary>
        /// Only signals typeFilterView; the button is enabled in UpdateState.
        /// </summary>
        private void showDerivedBtn_Click(object sender, System.EventArgs e)
        {
            this.typeFilterView.RaiseContentChanged();
        }

        private void saveFilterBtn_Click(object sender, System.EventArgs e)
        {
            typeFilterView.RaiseSettingsChanged();
        }

        /// <summary>
        /// Detaches OnSessionChanged through W.j.De and disposes designer components, each only
        /// when present.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.W != null)
                    this.W.j.De(new EventHandler(this.OnSessionChanged));
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Rebuilds the lookup after the base handling.
        /// </summary>
        protected override void lm(EventArgs e)
        {
            base.lm(e);
            this.BuildComboItems();
        }

        #region Private helper methods

        /// <summary>
        /// Intitializes the detail type combo boxes.
        /// </summary>
        private void BuildComboItems()
        {
            // With W null the snapshots and lookup keep their earlier contents.
            if (this.W == null)
                return;

            // New snapshots; the OnSelected handlers compare against these references to decide on
            // a rebuild.
            this.m_types = this.M.u;
            this.m_filters = this.M.b;
            this.m_resources = this.T.W;
            // Navigator positions are computed against the new snapshots before the lookup is
            // filled.
            this.UpdateNavigatorIndices();

            m_loading++;
            try
            {
                this.typeLookUpEditBase.Properties.BeginUpdate();
                // Reset so only the filter branch leaves a list for OnSelectedTypeChanged to
                // search.
                this.m_filterItems = null;
                switch (this.CurrentView)
                {
                    case ViewMode.s:
                        if (this.m_comparisonMode == Wmq.K)
                        {
                            IList<TypeItem> typeItems = this.getTypeDetailsTypeItems();
                            this.typeLookUpEditBase.Properties.DataSource = typeItems;
                            ManagedType selectedType = this.M.K;
                            // A fresh TypeItem is enough to select the matching entry, because
                            // TypeItem equality depends only on Type.
                            this.typeLookUpEditBase.EditValue = selectedType != null ? new TypeItem(selectedType, r.GetFullName(selectedType)) : null;
                        }
                        else
                        {
                            this.m_filterItems = this.getTypeDetailsFilterItems();
                            this.typeLookUpEditBase.Properties.DataSource = this.m_filterItems;
                            TypeInstancesFilterDefinition selectedFilter = this.M.h;
                            this.typeLookUpEditBase.EditValue = selectedFilter != null ? new FilterItem(selectedFilter) : null;
                        }

                        this.typeFilterView.Visible = true;
                        this.resourceView.Visible = false;
                        break;
                    case ViewMode.q:
                        {
                            IList<ResourceItem> resourceItems = this.getTypeDetailsResourceItems();
                            this.typeLookUpEditBase.Properties.DataSource = resourceItems;
                            ResourceTrackerComparedResourceInfo selectedResource = this.T.J;
                            this.typeLookUpEditBase.EditValue = selectedResource != null? new ResourceItem(selectedResource.Resource) : null;

                            this.typeFilterView.Visible = false;
                            this.resourceView.Visible = true;
                            break;
                        } 
                    default:
                        break;
                }
                // EndUpdate comes before UpdateState so the header layout sees the filled lookup;
                // UpdateState still runs with m_loading raised.
                this.typeLookUpEditBase.Properties.EndUpdate();
                this.UpdateState();
            }
            finally
            {
                m_loading--;
            }
        }

        /// <summary>
        /// A selected type takes precedence over a selected filter. IndexOf gives -1 for an item
        /// missing from the snapshot, such as an appended compared-only entry, and that disables
        /// First and Prev.
        /// </summary>
        private void UpdateNavigatorIndices()
        {
            this.m_comparedTypeItemIndex = -1;
            ManagedType selectedType = this.M.K;
            TypeInstancesFilterDefinition selectedFilter = this.M.h;
            if (selectedType != null)
                this.m_comparedTypeItemIndex = this.m_types.IndexOf(selectedType);
            else if (selectedFilter != null)
                this.m_comparedTypeItemIndex = this.m_filters.IndexOf(selectedFilter);

            this.m_comparedResourceItemIndex = -1;
            ResourceTrackerComparedResourceInfo selectedResource = this.T.J;
            if (selectedResource != null)
            {
                UnmanagedResource resource = selectedResource.Resource;
                this.m_comparedResourceItemIndex = this.m_resources.IndexOf(resource);
            }

            // Makes the buttons re-query IsActionEnabled through the adapter.
            this.rightNavigatorControl.Buttons.UpdateButtonsState();
        }

        /// <summary>
        /// Order: entries of m_filters as given with repeats dropped, then filters from W.Fp() not
        /// already present sorted by name, then the selected filter inserted at the front if it is
        /// in neither. That insertion shifts every later entry by one relative to m_filters.
        /// </summary>
        private IList<FilterItem> getTypeDetailsFilterItems()
        {
            FilterArchiveComparedFilterInfo[] comparedFilters = this.W.Fp();

            List<FilterItem> newItems = new List<FilterItem>();
            HashSet<FilterItem> hash = new HashSet<FilterItem>();

            foreach (TypeInstancesFilterDefinition filter in m_filters)
            {
                FilterItem item = new FilterItem(filter);
                if (hash.Add(item))
                    newItems.Add(item);
            }

            List<FilterItem> comparedItems = new List<FilterItem>();

            // Insert compared types        
            foreach (FilterArchiveComparedFilterInfo info in comparedFilters)
            {
                // The cast to ComparedTypeInfo gives access to Filter.Definition, which identifies
                // the filter.
                FilterItem item = new FilterItem(((ComparedTypeInfo) info).Filter.Definition);
                if (hash.Add(item))
                    comparedItems.Add(item);
            }

            // The compared types should be sorted
            comparedItems.Sort(
                delegate(FilterItem i1, FilterItem i2)
                    {
                        // Culture-sensitive comparison of display names.
                        return i1.ToString().CompareTo(i2.ToString());
                    });

            newItems.AddRange(comparedItems);

            TypeInstancesFilterDefinition selectedFilter = this.M.h;
            FilterItem selectedItem = null;
            if (selectedFilter != null)
            {
                selectedItem = new FilterItem(selectedFilter);
                if (!newItems.Contains(selectedItem))
                    newItems.Insert(0, selectedItem);
            }

            return newItems;
        }

        /// <summary>
        /// Order: m_types as given, then entries from G.GetComparedTypes(), then types from
        /// p.GetManagedTypes(). The last group skips types with an element type, generic
        /// parameters, open generics and interfaces. GC handle pseudo types appear only when b is
        /// true. The HashSet keyed on Type keeps the first entry per type, so a type already in
        /// m_types keeps its plain entry without ComparedTypeInfo.
        /// </summary>
        private IList<TypeItem> getTypeDetailsTypeItems()
        {
            ComparedSingleTypeInfo[] comparedTypes = this.G.GetComparedTypes();

            List<TypeItem> newItems = new List<TypeItem>();
            HashSet<TypeItem> hash = new HashSet<TypeItem>();

            foreach (ManagedType type in m_types)
            {
                TypeItem item = new TypeItem(type, r.GetFullName(type));
                if (hash.Add(item))
                    newItems.Add(item);
            }

            // Insert compared types
            bool showCxxCli = this.b;
            foreach (ComparedSingleTypeInfo info in comparedTypes)
            {
                if (!info.TypeInfo.IsGCHandlePseudoType || showCxxCli)
                {
                    TypeItem item = new TypeItem(info, r.GetFullName(info.TypeInfo));
                    if (hash.Add(item))
                        newItems.Add(item);
                }
            }

            if (this.p != null)
            {
                foreach (ManagedType type in this.p.GetManagedTypes())
                {
                    if (!type.IsGCHandlePseudoType || showCxxCli)
                    {
                        if (!type.HasElementType && !type.IsGenericParameter && !type.ContainsGenericParameters && !type.IsInterface)
                        {
                            TypeItem item = new TypeItem(type, r.GetFullName(type));
                            if (hash.Add(item))
                                newItems.Add(item);
                        } 
                    }
                }
            }

            // Only the tail after m_types.Count is sorted, so the head stays aligned with m_types
            // for navigation. Example: 5 types and 12 entries gives Sort(5, 7, ...).
            int sortStart = m_types.Count;
            newItems.Sort(sortStart, newItems.Count - sortStart, new TypeItemComparer());

            return newItems;
        }

        private IList<ResourceItem> getTypeDetailsResourceItems()
        {
            ResourceTrackerComparedResourceInfo[] comparedResources = this.G.GetComparedResources();

            List<ResourceItem> newItems = new List<ResourceItem>();
            HashSet<ResourceItem> hash = new HashSet<ResourceItem>();

            foreach (UnmanagedResource resource in m_resources)
            {
                ResourceItem item = new ResourceItem(resource);
                if (hash.Add(item))
                    newItems.Add(item);
            }

            foreach (ResourceTrackerComparedResourceInfo info in comparedResources)
            {
                ResourceItem item = new ResourceItem(info.Resource);
                if (hash.Add(item))
                    newItems.Add(item);
            }

            // As with types, only the entries appended after m_resources are sorted by name.
            int sortStart = m_resources.Count;
            newItems.Sort(sortStart, newItems.Count - sortStart, new ResourceItemComparer());

            return newItems;
        }

        /// <summary>
        /// Entries carrying ComparedTypeInfo sort before those without it. Within each group they
        /// sort by the type's ToString; entries with a null Type compare equal.
        /// </summary>
        private class TypeItemComparer : IComparer<TypeItem>
        {
            #region IComparer<TypeItem> Members

            public int Compare(TypeItem info1, TypeItem info2)
            {
                if ((info1.ComparedTypeInfo == null) != (info2.ComparedTypeInfo == null))
                {
                    if (info1.ComparedTypeInfo == null)
                        return 1;
                    else
                        return -1;
                }

                ManagedType type1 = info1.Type;
                ManagedType type2 = info2.Type;

                if (type1 != null && type2 != null)
                    return type1.ToString().CompareTo(type2.ToString());
                else
                    return 0;
            }

            #endregion
        }

        /// <summary>
        /// Equality and hash use only Type, so items for one type with different names or
        /// ComparedTypeInfo are equal. This lets the HashSets drop repeats and lets a freshly built
        /// EditValue match a list entry. Name is the lookup's DisplayMember.
        /// </summary>
        private sealed class TypeItem : IEquatable<TypeItem>
        {
            internal readonly ManagedType Type;
            internal readonly ComparedSingleTypeInfo ComparedTypeInfo;

            internal TypeItem(ComparedSingleTypeInfo comparedTypeInfo, string name)
            {
                this.ComparedTypeInfo = comparedTypeInfo;
                this.Type = comparedTypeInfo.TypeInfo;

                this.Name = name;
            }

            internal TypeItem(ManagedType type, string name)
            {
                this.Type = type;
                this.Name = name;
            }

            public override string ToString()
            {
                return this.Name;
            }

            public string Name { get; private set; }

            #region IEquatable<TypeItem> Members

            public bool Equals(TypeItem other)
            {
                return other != null && this.Type == other.Type;
            }

            #endregion

            public override bool Equals(object obj)
            {
                return this.Equals(obj as TypeItem);
            }

            public override int GetHashCode()
            {
                return this.Type.GetHashCode();
            }



        }

        /// <summary>
        /// Equality delegates to the filter definition's own Equals and GetHashCode; Name supplies
        /// the lookup's display column.
        /// </summary>
        private sealed class FilterItem : IEquatable<FilterItem>
        {
            internal readonly TypeInstancesFilterDefinition Filter;

            internal FilterItem(TypeInstancesFilterDefinition filter)
            {
                this.Filter = filter;
            }

            public override string ToString()
            {
                return this.Filter.Name;
            }

            public string Name
            {
                get { return this.Filter.Name; }
            }

            #region IEquatable<FilterItem> Members

            public bool Equals(FilterItem other)
            {
                return other != null && this.Filter.Equals(other.Filter);
            }

            #endregion

            public override bool Equals(object obj)
            {
                return this.Equals(obj as FilterItem);
            }

            public override int GetHashCode()
            {
                return this.Filter.GetHashCode();
            }



        }

        /// <summary>
        /// Two items are equal when == holds for their Resource values; display text and sort key
        /// come from Resource.ToString().
        /// </summary>
        private sealed class ResourceItem : IEquatable<ResourceItem>
        {
            internal readonly UnmanagedResource Resource;

            internal ResourceItem(UnmanagedResource resource)
            {
                this.Resource = resource;
            }

            public override string ToString()
            {
                return this.Resource.ToString();
            }

            public string Name
            {
                get { return this.Resource.ToString(); }
            }

            #region IEquatable<ResourceItem> Members

            public bool Equals(ResourceItem other)
            {
                return other != null && this.Resource == other.Resource;
            }

            #endregion

            public override bool Equals(object obj)
            {
                return this.Equals(obj as ResourceItem);
            }

            public override int GetHashCode()
            {
                return this.Resource.GetHashCode();
            }


        }

        /// <summary>
        /// Orders by display text; a null item compares equal to anything.
        /// </summary>
        private sealed class ResourceItemComparer : IComparer<ResourceItem>
        {
            public int Compare(ResourceItem item1, ResourceItem item2)
            {
                if (item1 != null && item2 != null)
                    return item1.ToString().CompareTo(item2.ToString());
                else
                    return 0;
            }
        }

        /// <summary>
        /// Runs with m_loading raised so the mode change keeps M.h and the EditValue assignment is
        /// not forwarded back to U. A type wins over a filter. The lookup is rebuilt when the mode
        /// flipped, the snapshot list was replaced, or the filter is not among the current entries;
        /// otherwise only EditValue is replaced. In the resource mode only ComparisonMode is
        /// updated.
        /// </summary>
        private void OnSelectedTypeChanged(object sender, EventArgs e)
        {
            m_loading++;
            try
            {
                ManagedType type = this.M.K;
                TypeInstancesFilterDefinition filter = this.M.h;
                bool needListUpdate = false;
                if (type != null)
                {
                    if (this.ComparisonMode != Wmq.K)
                    {
                        needListUpdate = true;
                        this.ComparisonMode = Wmq.K;
                    }
                }
                else if (filter != null && this.ComparisonMode != Wmq.o)
                {
                    needListUpdate = true;
                    this.ComparisonMode = Wmq.o;
                }

                if (this.CurrentView == ViewMode.s)
                {
                    object newTypeItem = null;

                    if (type != null)
                    {                        
                        newTypeItem = new TypeItem(type, r.GetFullName(type));
                        // Reference comparison: a replaced list forces a rebuild even if its
                        // contents match.
                        if (this.m_types != this.M.u)
                            needListUpdate = true;
                    }
                    else if (filter != null)
                    {
                        newTypeItem = new FilterItem(filter);

                        // m_filterItems is null after a type or resource build, which also forces
                        // a rebuild.
                        if (this.m_filters != this.M.b || this.m_filterItems == null || !this.m_filterItems.Contains((FilterItem) newTypeItem))
                            needListUpdate = true;
                    }

                    if (needListUpdate)
                        BuildComboItems();
                    else
                        this.typeLookUpEditBase.EditValue = newTypeItem;
                    
                    UpdateNavigatorIndices();
                    UpdateState();
                }
            }
            finally
            {
                m_loading--;
            }
        }

        /// <summary>
        /// Acts only while the resource mode is shown. It rebuilds when T.W was replaced, or else
        /// just swaps EditValue. Only the caption is refreshed, not the full header layout.
        /// </summary>
        private void OnSelectedResourceChanged(object sender, EventArgs e)
        {
            m_loading++;
            try
            {
                if (this.CurrentView == ViewMode.q)
                {
                    if (this.m_resources != this.T.W)
                    {
                        BuildComboItems();
                    }
                    else
                    {
                        ResourceTrackerComparedResourceInfo resource = this.T.J;
                        this.typeLookUpEditBase.EditValue = resource != null ? new ResourceItem(resource.Resource) : null;
                    }

                    UpdateNavigatorIndices();
                    CheckHeaderText();
                }                
            }
            finally
            {
                m_loading--;
            }
        }

        #endregion

        #region Private classes

        /// <summary>
        /// Bridges the DevExpress navigator to the view. Count, position and actions all follow the
        /// list of the current mode: m_types, m_filters or m_resources.
        /// </summary>
        private sealed class NavigatorAdapter : INavigatableControl
        {
            private ComparisonDetailsView m_pthis;

            internal NavigatorAdapter(ComparisonDetailsView pthis)
            {
                m_pthis = pthis;
            }

            #region INavigatableControl Members

            public int Count
            {
                get
                {
                    if (m_pthis.CurrentView == ViewMode.s)
                    {
                        if (m_pthis.ComparisonMode == Wmq.K)
                            return m_pthis.m_types.Count;
                        else
                            return m_pthis.m_filters.Count;
                    }
                    else
                    {
                        return m_pthis.m_resources.Count;
                    }
                }
            }

            int INavigatableControl.RecordCount
            {
                get { return this.Count; }
            }

            /// <summary>
            /// Adding or removing navigators needs no bookkeeping here.
            /// </summary>
            public void RemoveNavigator(DevExpress.XtraEditors.INavigatorOwner navigator)
            {

            }

            /// <summary>
            /// Example: CurrentIndex 0 with Count 5 enables Next and Last only; CurrentIndex 4
            /// enables First and Prev only.
            /// </summary>
            public bool IsActionEnabled(DevExpress.XtraEditors.NavigatorButtonType type)
            {
                switch (type)
                {
                    case NavigatorButtonType.First:
                    case NavigatorButtonType.Prev:
                        return this.CurrentIndex > 0;
                    case NavigatorButtonType.Next:
                    case NavigatorButtonType.Last:
                        return this.CurrentIndex + 1 < this.Count;
                    default:
                        return false;
                }
            }

            public void AddNavigator(DevExpress.XtraEditors.INavigatorOwner navigator)
            {

            }

            public int CurrentIndex
            {
                get
                {
                    if (m_pthis.CurrentView == ViewMode.s)
                        return m_pthis.m_comparedTypeItemIndex;
                    return m_pthis.m_comparedResourceItemIndex;
                }
            }

            int INavigatableControl.Position
            {
                get { return this.CurrentIndex; }
            }

            /// <summary>
            /// Computes a target index, where -1 means no move. The new index is stored before the
            /// entry and its list are passed to U, with the third argument true, unlike SelectItem.
            /// </summary>
            public void DoAction(DevExpress.XtraEditors.NavigatorButtonType type)
            {
                int newIndex = -1;
                switch (type)
                {
                    case NavigatorButtonType.First:
                        {
                            newIndex = 0;
                            break;
                        }
                    case NavigatorButtonType.Prev:
                        {
                            if (this.CurrentIndex > 0)
                                newIndex = this.CurrentIndex - 1;
                        }
                        break;
                    case NavigatorButtonType.Next:
                        {
                            if (this.CurrentIndex + 1 < this.Count)
                                newIndex = this.CurrentIndex + 1;
                        }
                        break;
                    case NavigatorButtonType.Last:
                        {
                            // Last moves only when not already at the end, in which case the
                            // target is Count - 1.
                            if (this.CurrentIndex + 1 < this.Count)
                                newIndex = this.Count - 1;
                        }
                        break;
                }

                if (newIndex >= 0)
                {
                    if (this.m_pthis.CurrentView == ViewMode.s)
                    {
                        m_pthis.m_comparedTypeItemIndex = newIndex;
                        if (this.m_pthis.ComparisonMode == Wmq.K)
                        {
                            ManagedType newType = m_pthis.m_types[newIndex];
                            m_pthis.U.Z(newType, m_pthis.m_types, true, true);
                        }
                        else
                        {
                            TypeInstancesFilterDefinition newFilter = m_pthis.m_filters[newIndex];
                            m_pthis.U.at(newFilter, m_pthis.m_filters, true, true);
                        }
                    }
                    else
                    {
                        m_pthis.m_comparedResourceItemIndex = newIndex;
                        UnmanagedResource newResource = m_pthis.m_resources[newIndex];
                        m_pthis.U.aa(newResource, m_pthis.m_resources, true, true);
                    }
                }
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// Ties a presenter to one subview of its owner. aC first switches the owner's combo to
        /// that subview, then runs the base handling. W is true only while the base value is true
        /// and the owner shows this presenter's subview.
        /// </summary>
        private sealed class SubviewPresenter : SubviewToggleBase
        {
            private ComparisonDetailsView owner;
            private ViewMode subView;

            internal SubviewPresenter(ComparisonDetailsView owner, ViewMode subView, s.ControlLoadArgs args)
                : base(args)
            {
                this.owner = owner;
                this.subView = subView;
            }

            public override void aC()
            {
                this.owner.CurrentView = this.subView;
                base.aC();
            }

            public override bool W
            {
                get
                {
                    return base.W && this.owner.CurrentView == this.subView;
                }
            }
        }

    }
}
