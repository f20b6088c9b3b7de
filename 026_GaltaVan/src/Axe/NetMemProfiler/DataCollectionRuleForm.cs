/*
 * Edits an ordered list of instance data collection rules in a dialog, with one PanelRuleSelector
 * per rule stacked in a scrolling panel. SetRules loads the rules and GetRules hands back a clone.
 * In between, buttons add, delete and reorder rules, and the type list and lookup box feed class
 * names into the selected rule. The form keeps rules and rulePanels aligned by index, and
 * selectedRuleIndex points into both or is -1. Each panel writes user edits straight into its rule
 * and redraws when the rule raises RuleChanged, while refreshing flags on the form and on the
 * panel stop events from echoing back.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.UI;

namespace Axe.NetMemProfiler
{
	/// <summary>
	/// Instance data collection rules dialog.
	/// </summary>
	public class DataCollectionRuleForm : BaseForm
	{
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel scrolledPanel;
        private System.Windows.Forms.Panel newRulePanel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textNewRuleSize;
        private System.Windows.Forms.ComboBox newRuleComboCollection;
        private System.Windows.Forms.ListBox newRuleClassList;
        /// <summary>
        /// Working rule list; its order is the order shown on screen, and panel i always displays
        /// rules[i].
        /// </summary>
        private DataCollectionRuleCollection rules = new DataCollectionRuleCollection();
        /// <summary>
        /// Grows but never shrinks: panels left over after a rule is deleted are detached from
        /// scrolledPanel and kept for reuse, so its Count can exceed rules.Count.
        /// </summary>
        private ArrayList rulePanels = new ArrayList();
        private System.Windows.Forms.ListView listManagedTypes;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private ProfilerSession session;
        /// <summary>
        /// Set while one of the type list or lookup box is being updated from the other, so their
        /// change handlers don't trigger each other.
        /// </summary>
        private bool refreshing = false;
        private int selectedRuleIndex = -1;
        private ClassLookupControl lookupSubClass;
        private System.Windows.Forms.CheckBox chkIncludeSubTypes;
        private System.Windows.Forms.Button btnRemoveClasses;
        private System.Windows.Forms.Button btnMoveDown;
        private System.Windows.Forms.Button btnMoveUp;
        private System.Windows.Forms.Button btnAddClasses;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.Label lblDescription;

        /// <summary>
        /// Creates a new data collection rule dialog.
        /// </summary>
        public DataCollectionRuleForm()
        {
            InitializeComponent();

            // The designer panel only serves as a template whose sizes and bounds each
            // PanelRuleSelector copies, so it is taken off screen but kept alive.
            this.scrolledPanel.Controls.Remove(this.newRulePanel);
            // No handle exists yet, so no text is measured and, with no session, only the special
            // classes are listed; OnHandleCreated repeats the fill once measuring is possible.
            UpdateManagedTypes();
        }

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            UpdateManagedTypes();

            // Buttons are realigned on every idle pass because panel positions change with
            // scrolling and layout without an event this form handles.
            Application.Idle += new EventHandler(Application_Idle);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // A new delegate for the same method and target compares equal, so this removes the
            // handler added in OnHandleCreated.
            Application.Idle -= new EventHandler(Application_Idle);
     
            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// Fills the type list with the special classes first, in their fixed order, then the
        /// session's managed types as sorted full names, and widens the column to the widest text
        /// measured plus 8. A type with namespace "System" and nested name "String" becomes
        /// "System.String"; an empty namespace gives the nested name with no dot. Names whose
        /// namespace or nested name begins with '&lt;' and contains '&gt;' are skipped, as are
        /// types with an empty nested name.
        /// </summary>
        private void UpdateManagedTypes()
        {
            NameProvider nameProvider = FormsManager.Instance.CreateDefaultLookupList().NameProvider;

            listManagedTypes.BeginUpdate();
            listManagedTypes.Items.Clear();

            // Calc width
            int maxSizeWidth = 0;
            // A using block accepts a null resource, so without a handle g is null, measuring is
            // skipped and the column width stays as it was.
            using (Graphics g = this.IsHandleCreated ? Graphics.FromHwnd(this.Handle) : null)
            {
                ListViewItem[] items = new ListViewItem[specialClasses.Length];
                for (int i = 0; i < items.Length; ++i)
                {
                    items[i] = new ListViewItem(specialClasses[i].ToString());

                    if( g != null)
                    {
                        SizeF sz = g.MeasureString(specialClasses[i].ToString(), listManagedTypes.Font);
                        if (sz.Width > maxSizeWidth)
                            maxSizeWidth = (int) sz.Width;
                    }
                }

                listManagedTypes.Items.AddRange(items);

                if (session != null)
                {
                    ManagedType[] mTypes = session.GetManagedTypes();
                    ArrayList itemList = new ArrayList(mTypes.Length);

                    for (int i = 0; i < mTypes.Length; ++i)
                    {
                        StdManagedType mType = mTypes[i] as StdManagedType;

                        if (mType != null)
                        {
                            string ns = nameProvider.GetNamespace(mType);
                            if (ns.Length > 0)
                            {
                                // Filtering out hidden classes
                                if (ns[0] == '<' && ns.IndexOf('>') >= 0)
                                    continue;

                                ns += ".";
                            }

                            string nn = nameProvider.GetNestedName(mType);
                            if (nn.Length > 0)
                            {
                                // Filtering out hidden classes
                                if (nn[0] != '<' || nn.IndexOf('>') < 0)
                                {
                                    string fullName = ns + nn;

                                    itemList.Add(fullName);

                                    if( g != null)
                                    {
                                        SizeF sz = g.MeasureString(fullName, listManagedTypes.Font);
                                        if (sz.Width > maxSizeWidth)
                                            maxSizeWidth = (int)sz.Width;
                                    }
                                }
                            }
                        }
                    }

                    itemList.Sort();

                    items = new ListViewItem[itemList.Count];
                    for (int i = 0; i < itemList.Count; ++i)
                    {
                        items[i] = new ListViewItem(itemList[i].ToString());
                    }

                    listManagedTypes.Items.AddRange(items);

                    if (maxSizeWidth > 0)
                        listManagedTypes.Columns[0].Width = maxSizeWidth + 8;

                    // The lookup box gets only the managed type names, not the special classes.
                    this.lookupSubClass.SetTypeNames((string[])itemList.ToArray(typeof(string)));
                }
            }

            listManagedTypes.EndUpdate();
        }

        public GaltaVan.Profiler.ProfilerSession ProfilerSession
        {
            // Each assignment rebuilds the type list from the new session, or clears it back to
            // the special classes when given null.
            set 
            { 
                session = value;
                UpdateManagedTypes();
            }
            get { return session; }
        }


        #region Rule Panels

        /// <summary>
        /// Centres the add and remove class buttons vertically on the selected panel, comparing
        /// screen coordinates because the controls have different parents. Example: panel at screen
        /// Y 100 with height 116 gives a centre of 158; buttons at 148 and 174 with height 23 give
        /// (148+174+23)/2 = 172, so both move up by 14.
        /// </summary>
        private void UpdateMovementButtons()
        {
            if (selectedRuleIndex >= 0)
            {
                // Requires selectedRuleIndex < rulePanels.Count, which holds because every index
                // it is set to comes from rules after UpdateRulePanels has made a panel for each
                // rule.
                PanelRuleSelector panelSelector = (PanelRuleSelector)rulePanels[selectedRuleIndex];
                Point pt = panelSelector.Parent.PointToScreen(panelSelector.Location);
                int pY = pt.Y + panelSelector.Height / 2;

                Point p1 = this.btnAddClasses.Parent.PointToScreen(this.btnAddClasses.Location);
                Point p2 = this.btnRemoveClasses.Parent.PointToScreen(this.btnRemoveClasses.Location);

                int pY2 = (p1.Y + p2.Y + btnRemoveClasses.Height) / 2;

                int translateY = pY - pY2;

                this.btnAddClasses.Top += translateY;
                this.btnRemoveClasses.Top += translateY;

                lblDescription.Visible = false;
                this.btnAddClasses.Visible = true;
                this.btnRemoveClasses.Visible = true;
            }
            else
            {
                lblDescription.Visible = true;
                this.btnAddClasses.Visible = false;
                this.btnRemoveClasses.Visible = false;
            }
        }

        private int SelectedRuleIndex
        {
            get { return selectedRuleIndex; }
            // Draws a single border around the selected panel only; -1 leaves every panel
            // borderless and hides the class buttons.
            set 
            {
                selectedRuleIndex = value;

                // Bounded by both counts so detached leftover panels are not touched.
                for (int i = 0; i < rules.Count && i < rulePanels.Count; ++i)
                {
                    if( selectedRuleIndex == i)
                        ((Panel)rulePanels[i]).BorderStyle = BorderStyle.FixedSingle;
                    else
                        ((Panel)rulePanels[i]).BorderStyle = BorderStyle.None;
                }

                UpdateMovementButtons();
            }
        }

        /// <summary>
        /// Binds panel i to rules[i], reusing existing panels and creating new ones as needed,
        /// stacks them top to bottom, and detaches the surplus. Example with a 2-pixel 3D border
        /// and 116-pixel panels: tops are 2, 120, 238.
        /// </summary>
        private void UpdateRulePanels()
        {
            scrolledPanel.SuspendLayout();
            // Scrolling back to the origin first makes the Top values below unscrolled
            // coordinates.
            scrolledPanel.AutoScrollPosition = new Point(0, 0);
            int nextTop = 0;
            int topBorder = SystemInformation.Border3DSize.Height;
            for (int i = 0; i < rules.Count; ++i)
            {
                PanelRuleSelector newPanel;
                if (i < rulePanels.Count)
                {
                    newPanel = (PanelRuleSelector)rulePanels[i];
                    newPanel.ProfilerRule = rules[i];
                }
                else
                {
                    newPanel = new PanelRuleSelector(this, rules[i]);
                    newPanel.PanelSelected +=new EventHandler(panel_PanelSelected);
                    rulePanels.Add(newPanel);
                }

                newPanel.Top = nextTop + topBorder;
                nextTop = newPanel.Bottom;

                if (newPanel.Parent != scrolledPanel)
                    scrolledPanel.Controls.Add(newPanel);
            }

            for( int i = rules.Count; i < rulePanels.Count; ++i)
            {
                PanelRuleSelector extraPanel = (PanelRuleSelector)rulePanels[i];
                if (extraPanel.Parent == scrolledPanel)
                    scrolledPanel.Controls.Remove(extraPanel);
				
            }

			
            // Make sure that selected rule index is alway valid
            if( SelectedRuleIndex >= rules.Count)
                SelectedRuleIndex = rules.Count - 1;

            scrolledPanel.ResumeLayout();
        }

        /// <summary>
        /// Selects the first rule after loading, or -1 when the list is empty.
        /// </summary>
        public void SetRules(DataCollectionRuleCollection rules)
        {
            this.rules.Assign(rules);

            UpdateRulePanels();
            SelectedRuleIndex = this.rules.Count > 0 ? 0 : -1;
        }

        public DataCollectionRuleCollection GetRules()
        {
            // Hands out the result of Clone on the working collection rather than the field
            // itself.
            return rules.Clone();
        }

 
        #endregion
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing (e);
			// Only an OK close is checked; setting e.Cancel keeps the dialog open for correction,
			// and detached leftover panels are ignored.
			if (this.DialogResult == DialogResult.OK)
			{
                foreach (PanelRuleSelector panel in rulePanels)
                {
                    // Every shown panel is validated, not just the first failing one, so all
                    // invalid sizes get an error mark.
                    if (panel.Parent == scrolledPanel && !panel.Validate())
                        e.Cancel = true;
                }			
			}	
		}

        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        /// <summary>
        /// Besides the visible layout, this builds the newRulePanel template whose combo, size box,
        /// label and class list bounds every rule panel copies. The button named btnMoveDown is
        /// labelled "Move rule up" and btnMoveUp "Move rule down".
        /// </summary>
        private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
		    this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.listManagedTypes = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.scrolledPanel = new System.Windows.Forms.Panel();
			this.lblDescription = new System.Windows.Forms.Label();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.newRulePanel = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.textNewRuleSize = new System.Windows.Forms.TextBox();
            this.newRuleComboCollection = new System.Windows.Forms.ComboBox();
            this.newRuleClassList = new System.Windows.Forms.ListBox();
			this.btnMoveDown = new System.Windows.Forms.Button();
			this.btnMoveUp = new System.Windows.Forms.Button();
			this.btnRemoveClasses = new System.Windows.Forms.Button();
			this.btnAddClasses = new System.Windows.Forms.Button();
			this.chkIncludeSubTypes = new System.Windows.Forms.CheckBox();
			this.lookupSubClass = new Axe.NetMemProfiler.ClassLookupControl();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.groupBox1.SuspendLayout();
			this.scrolledPanel.SuspendLayout();
			this.newRulePanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.listManagedTypes);
			this.groupBox1.Controls.Add(this.scrolledPanel);
			this.groupBox1.Controls.Add(this.btnAdd);
			this.groupBox1.Controls.Add(this.btnRemove);
			this.groupBox1.Controls.Add(this.btnMoveDown);
			this.groupBox1.Controls.Add(this.btnMoveUp);
			this.groupBox1.Controls.Add(this.chkIncludeSubTypes);
			this.groupBox1.Controls.Add(this.lookupSubClass);
			this.groupBox1.Location = new System.Drawing.Point(10, 12);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(606, 400);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Enter += new System.EventHandler(this.groupBox1_Enter);
			// 
			// listManagedTypes
			// 
			this.listManagedTypes.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.columnHeader1});
			this.listManagedTypes.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.listManagedTypes.Location = new System.Drawing.Point(406, 52);
			this.listManagedTypes.Name = "listManagedTypes";
			this.listManagedTypes.Size = new System.Drawing.Size(190, 276);
			this.listManagedTypes.TabIndex = 2;
			this.listManagedTypes.UseCompatibleStateImageBehavior = false;
			this.listManagedTypes.View = System.Windows.Forms.View.Details;
			this.listManagedTypes.SelectedIndexChanged += new System.EventHandler(this.listManagedTypes_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Class";
			this.columnHeader1.Width = 185;
			// 
			// scrolledPanel
			// 
			this.scrolledPanel.AutoScroll = true;
			this.scrolledPanel.Controls.Add(this.lblDescription);
			this.scrolledPanel.Controls.Add(this.btnRemoveClasses);
			this.scrolledPanel.Controls.Add(this.btnAddClasses);
			this.scrolledPanel.Controls.Add(this.newRulePanel);
			this.scrolledPanel.Location = new System.Drawing.Point(4, 30);
			this.scrolledPanel.Name = "scrolledPanel";
			this.scrolledPanel.Size = new System.Drawing.Size(398, 298);
			this.scrolledPanel.TabIndex = 0;
			// 
			// lblDescription
			// 
			this.lblDescription.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblDescription.Location = new System.Drawing.Point(6, 8);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new System.Drawing.Size(284, 52);
			this.lblDescription.TabIndex = 0;
			this.lblDescription.Text = "Click on \"Add rule\" to add an instance collection rule";
			// 
			// btnRemoveClasses
			// 
			this.btnRemoveClasses.Location = new System.Drawing.Point(302, 74);
			this.btnRemoveClasses.Name = "btnRemoveClasses";
			this.btnRemoveClasses.Size = new System.Drawing.Size(70, 23);
			this.btnRemoveClasses.TabIndex = 3;
			this.btnRemoveClasses.Text = "=>";
			this.btnRemoveClasses.Click += new System.EventHandler(this.btnDeleteClasses_Click);
			// 
			// btnAddClasses
			// 
			this.btnAddClasses.Location = new System.Drawing.Point(302, 48);
			this.btnAddClasses.Name = "btnAddClasses";
			this.btnAddClasses.Size = new System.Drawing.Size(70, 23);
			this.btnAddClasses.TabIndex = 2;
			this.btnAddClasses.Text = "<=";
			this.btnAddClasses.Click += new System.EventHandler(this.btnMoveToRule_Click);
			// 
			// newRulePanel
			// 
			this.newRulePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.newRulePanel.Controls.Add(this.label2);
			this.newRulePanel.Controls.Add(this.textNewRuleSize);
			this.newRulePanel.Controls.Add(this.newRuleComboCollection);
			this.newRulePanel.Controls.Add(this.newRuleClassList);
			this.newRulePanel.Location = new System.Drawing.Point(4, 114);
			this.newRulePanel.Name = "newRulePanel";
			this.newRulePanel.Size = new System.Drawing.Size(290, 116);
			this.newRulePanel.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label2.Location = new System.Drawing.Point(72, 34);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(36, 14);
			this.label2.TabIndex = 2;
			this.label2.Text = "bytes";
			// 
			// textNewRuleSize
			// 
			this.textNewRuleSize.Location = new System.Drawing.Point(2, 30);
			this.textNewRuleSize.Name = "textNewRuleSize";
			this.textNewRuleSize.Size = new System.Drawing.Size(66, 21);
			this.textNewRuleSize.TabIndex = 1;
			this.textNewRuleSize.Text = "512";
			// 
			// newRuleComboCollection
			// 
			this.newRuleComboCollection.Items.AddRange(new object[] {
																	"Always collect instances of class:",
																	"Always collect instance of class, if size is less than:",
																	"Never collect instances of class:",
																	"Never collect instance of class, if size is greater than:"});
			this.newRuleComboCollection.Location = new System.Drawing.Point(2, 6);
			this.newRuleComboCollection.Name = "newRuleComboCollection";
			this.newRuleComboCollection.Size = new System.Drawing.Size(284, 21);
			this.newRuleComboCollection.TabIndex = 0;
			this.newRuleComboCollection.Text = "Never collect instance of class, if size is greater than:";
			// 
			// newRuleClassList
			// 
			this.newRuleClassList.Items.AddRange(new object[] {
																  "<Any class>"});
			this.newRuleClassList.Location = new System.Drawing.Point(2, 52);
			this.newRuleClassList.Name = "newRuleClassList";
			this.newRuleClassList.Size = new System.Drawing.Size(284, 56);
			this.newRuleClassList.TabIndex = 3;
			// 
			// btnMoveDown
			// 
			this.btnMoveDown.Location = new System.Drawing.Point(108, 334);
			this.btnMoveDown.Name = "btnMoveDown";
			this.btnMoveDown.Size = new System.Drawing.Size(92, 23);
			this.btnMoveDown.TabIndex = 4;
			this.btnMoveDown.Text = "Move rule up";
			this.btnMoveDown.Click += new System.EventHandler(this.btnMoveDown_Click);
			// 
			// btnMoveUp
			// 
			this.btnMoveUp.Location = new System.Drawing.Point(108, 362);
			this.btnMoveUp.Name = "btnMoveUp";
			this.btnMoveUp.Size = new System.Drawing.Size(92, 23);
			this.btnMoveUp.TabIndex = 5;
			this.btnMoveUp.Text = "Move rule down";
			this.btnMoveUp.Click += new System.EventHandler(this.btnMoveUp_Click);
			// 
			// btnAdd
			// 
			this.btnAdd.Location = new System.Drawing.Point(6, 348);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(98, 23);
			this.btnAdd.TabIndex = 3;
			this.btnAdd.Text = "Add rule";
			this.btnAdd.Click += new System.EventHandler(this.btnNewRule_Click);
			// 
			// btnRemove
			// 
			this.btnRemove.Location = new System.Drawing.Point(204, 350);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Size = new System.Drawing.Size(86, 23);
			this.btnRemove.TabIndex = 6;
			this.btnRemove.Text = "Delete rule";
			this.btnRemove.Click += new System.EventHandler(this.btnRemoveRule_Click);
			// 
			// chkIncludeSubTypes
			// 
			this.chkIncludeSubTypes.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkIncludeSubTypes.Location = new System.Drawing.Point(406, 336);
			this.chkIncludeSubTypes.Name = "chkIncludeSubTypes";
			this.chkIncludeSubTypes.Size = new System.Drawing.Size(136, 18);
			this.chkIncludeSubTypes.TabIndex = 7;
			this.chkIncludeSubTypes.Text = "Include subtypes";
			// 
			// lookupSubClass
			// 
			this.lookupSubClass.Location = new System.Drawing.Point(406, 30);
			this.lookupSubClass.Name = "lookupSubClass";
			this.lookupSubClass.Size = new System.Drawing.Size(190, 21);
			this.lookupSubClass.TabIndex = 1;
			this.lookupSubClass.TypeSelected += new System.EventHandler(this.lookupSubClass_TypeSelected);
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(442, 442);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(84, 23);
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(530, 442);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(84, 23);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// DataCollectionRuleForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(624, 472);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "DataCollectionRuleForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Instance Data Collection Settings";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.scrolledPanel.ResumeLayout(false);
			this.newRulePanel.ResumeLayout(false);
			this.newRulePanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);

        }

        private void groupBox1_Enter(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Position i must equal the InstanceDataCollection value i, because panels cast between
        /// the combo's SelectedIndex and the enum.
        /// </summary>
        private static readonly string[] comboMatchingTypes = new string[] { 
                                                           "Always collect instances of type:",
                                                           "Always collect instance of type, if size is less than:",
                                                           "Never collect instances of type:",
                                                           "Never collect instance of type, if size is greater than:" };

        /// <summary>
        /// Pseudo-classes listed ahead of real types; their ToString text is what the list shows
        /// and what btnMoveToRule_Click matches, and these same instances are added to rules.
        /// </summary>
        private static readonly DataCollectionClass[] specialClasses = new DataCollectionClass[]
                                                                       {
                                                                           new DataCollectionClass(CollectionClassType.Unmanaged),
                                                                           new DataCollectionClass(CollectionClassType.Array),
                                                                           new DataCollectionClass(CollectionClassType.System),
                                                                           new DataCollectionClass(CollectionClassType.Root),
                                                                       };

        private void panel_PanelSelected(object sender, EventArgs e)
        {
            // IndexOf gives -1 for a sender not in rulePanels, which clears the selection.
            SelectedRuleIndex = rulePanels.IndexOf(sender);
        }

        private void Application_Idle(object sender, EventArgs e)
        {
            UpdateMovementButtons();
        }

        /// <summary>
        /// Copies the selected list entries into the lookup box joined by "; ", so selecting "A"
        /// and "B" gives "A; B".
        /// </summary>
        private void listManagedTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!refreshing)
            {
                refreshing = true;
                System.Text.StringBuilder builder = new System.Text.StringBuilder(100);

                bool first = true;
                foreach (ListViewItem item in listManagedTypes.SelectedItems)
                {
                    if (!first)
                        builder.Append("; ");

                    builder.Append(item.Text);
                    first = false;
                }

                lookupSubClass.Text = builder.ToString();

                refreshing = false;
            }
        }

        /// <summary>
        /// Typing or picking in the lookup box clears the list selection so the two don't disagree.
        /// </summary>
        private void lookupSubClass_TypeSelected(object sender, EventArgs e)
        {
            if (!refreshing)
            {
                refreshing = true;
                foreach (ListViewItem item in listManagedTypes.Items)
                {
                    item.Selected = false;
                }
                refreshing = false;
            }
        }

        /// <summary>
        /// Adds every ';'-separated, trimmed entry of the lookup text to the selected rule. Entries
        /// matching a special class name, ignoring case, add that shared instance and ignore the
        /// subtypes box; any other text becomes a new class with the subtypes flag. Empty lookup
        /// text splits into one empty entry, which goes down the non-special path. The form calls
        /// no panel refresh here; the selected panel depends on its RuleChanged subscription.
        /// </summary>
        private void btnMoveToRule_Click(object sender, EventArgs e)
        {
 
            if( SelectedRuleIndex >= 0)
            {
                DataCollectionRule currRule = rules[SelectedRuleIndex];
                string[] strs = lookupSubClass.Text.Split(new char[] {';'});

                for( int i = 0; i < strs.Length; ++i)
                {
                    bool specialClass = false;
                    string classText = strs[i].Trim();
                    for( int j = 0; j < specialClasses.Length; ++j)
                    {
                        if( String.Compare(specialClasses[j].ToString(), classText, true) == 0)
                        {
                            currRule.AddClass( specialClasses[j] );
                            specialClass = true;
                            break;
                        }
                    }

                    if( !specialClass )
                    {
                        currRule.AddClass( new DataCollectionClass( classText, chkIncludeSubTypes.Checked ) );
                    }
                }
            }
        }

        private void btnRemoveRule_Click(object sender, EventArgs e)
        {
            if( SelectedRuleIndex >= 0)
            {
                // UpdateRulePanels pulls the selection back to the new last rule if it now points
                // past the end, or to -1 when no rules remain.
                rules.RemoveAt(SelectedRuleIndex);
                UpdateRulePanels();
            }
        }
        /// <summary>
        /// Swaps the selected rule with the one before it, rebinds panels, then moves the selection
        /// so it stays on the same rule. Example: selected index 2 ends at 1. The &gt; 0 test also
        /// excludes -1.
        /// </summary>
        private void btnMoveDown_Click(object sender, EventArgs e)
        {
            if (SelectedRuleIndex > 0)
            {
                DataCollectionRule rule = rules[SelectedRuleIndex];
                rules[SelectedRuleIndex] = rules[SelectedRuleIndex - 1];
                rules[SelectedRuleIndex - 1] = rule;

                UpdateRulePanels();

                SelectedRuleIndex--;
            }
        }

        /// <summary>
        /// Swaps the selected rule with the one after it and moves the selection with it. Example:
        /// with 3 rules, index 0 ends at 1; the last rule stays put.
        /// </summary>
        private void btnMoveUp_Click(object sender, EventArgs e)
        {
            if (SelectedRuleIndex < rules.Count - 1)
            {
                DataCollectionRule rule = rules[SelectedRuleIndex];
                rules[SelectedRuleIndex] = rules[SelectedRuleIndex + 1];
                rules[SelectedRuleIndex + 1] = rule;

                UpdateRulePanels();

                SelectedRuleIndex++;
            }
        }

        /// <summary>
        /// Appends a rule constructed with default settings and selects it, which also shows the
        /// class buttons beside its panel.
        /// </summary>
        private void btnNewRule_Click(object sender, EventArgs e)
        {
            rules.Add(new GaltaVan.Profiler.Memory.DataCollectionRule());
            UpdateRulePanels();

            SelectedRuleIndex = rules.Count - 1;
        }

        /// <summary>
        /// Removal works on the panel's list selection, so the panel's RemoveClasses does the work.
        /// </summary>
        private void btnDeleteClasses_Click(object sender, EventArgs e)
        {
            if (SelectedRuleIndex >= 0)
            {
                DataCollectionRule currRule = rules[SelectedRuleIndex];
                PanelRuleSelector selectorPanel = (PanelRuleSelector)rulePanels[SelectedRuleIndex];
                selectorPanel.RemoveClasses();
            }
        }
	
		#region PanelRuleSelector Class

		/// <summary>
		/// Panel that edits one rule: a combo for the collection mode, a size box shown only for
		/// the two size modes, and the rule's class list. User edits go straight into the rule, and
		/// the rule's RuleChanged redraws the panel, with refreshing suppressing the echo both
		/// ways.
		/// </summary>
		private sealed class PanelRuleSelector : Panel
		{
            private DataCollectionRuleForm parent;
			private DataCollectionRule rule;
            private bool refreshing;
            /// <summary>
            /// False while the size text is not a positive Int32; it keeps the text from being
            /// overwritten and makes Validate report an error.
            /// </summary>
            private bool validSize;
			private ComboBox panelComboCollection;
			private TextBox panelSize;
			private Label panelLabel;
			private ListBox panelClassList;
			/// <summary>
			/// Class list bounds used when the size box is visible; without it the same rectangle
			/// is raised to the size box's top. As a plain rectangle it isn't scaled by WinForms,
			/// hence ScaleCore.
			/// </summary>
			private Rectangle panelSizeBounds;

            internal event EventHandler PanelSelected;
			
			internal PanelRuleSelector(DataCollectionRuleForm parent, DataCollectionRule rule)
			{
				this.parent = parent;
                this.Size = parent.newRulePanel.Size;

				this.panelComboCollection = new ComboBox();
				this.panelComboCollection.Bounds = parent.newRuleComboCollection.Bounds;
                // DropDownList allows only the four fixed entries, so SelectedIndex always maps to
                // an enum value.
                this.panelComboCollection.DropDownStyle = ComboBoxStyle.DropDownList;
				this.panelComboCollection.Items.AddRange( comboMatchingTypes);
                this.panelComboCollection.SelectedIndexChanged += new EventHandler(panelComboCollection_SelectedIndexChanged);
                // Focus on the combo, size box or class list raises PanelSelected so clicking into
                // a panel selects its rule.
                this.panelComboCollection.GotFocus += new EventHandler(PanelGotFocus);

				this.panelSize = new TextBox();
				this.panelSize.Bounds = parent.textNewRuleSize.Bounds;

				this.panelSize.TextChanged +=new EventHandler(panelSize_TextChanged);
                this.panelSize.GotFocus += new EventHandler(PanelGotFocus);

				this.panelLabel = new Label();
				this.panelLabel.Text = parent.label2.Text;
				this.panelLabel.Bounds = parent.label2.Bounds;				

				this.panelClassList = new ListBox();
				this.panelClassList.Bounds = parent.newRuleClassList.Bounds;
                this.panelClassList.GotFocus+=new EventHandler(PanelGotFocus);
				this.panelSizeBounds = this.panelClassList.Bounds;

                this.Controls.AddRange(new Control[] { panelComboCollection, panelSize, panelLabel, panelClassList });

				this.ProfilerRule = rule;

                UpdateLayout();
			}

            /// <summary>
            /// Scales the stored rectangle with rounding to nearest. Example: X 2 with dx 1.25
            /// gives (int)(2.5 + 0.5) = 3.
            /// </summary>
            protected override void ScaleCore(float dx, float dy)
            {
                base.ScaleCore(dx, dy);

                this.panelSizeBounds.X = (int)(panelSizeBounds.X * dx + 0.5f);
                this.panelSizeBounds.Width = (int)(panelSizeBounds.Width * dx + 0.5f);
                this.panelSizeBounds.Y = (int)(panelSizeBounds.Y * dy + 0.5f);
                this.panelSizeBounds.Height = (int)(panelSizeBounds.Height * dy + 0.5f);
            }

            protected override void WndProc(ref Message m)
            {
                base.WndProc (ref m);

                const int WM_VSCROLL    = 0x0115;
                if( m.Msg == WM_VSCROLL)
                {
                    // Base handling runs first so the scroll has moved the controls before the
                    // buttons are realigned.
                    parent.UpdateMovementButtons();
                }

            }

            internal void RemoveClasses()
			{
                // Guards the loop so that any RuleChanged raised by RemoveClass doesn't run
                // UpdateLayout, which would clear Items while SelectedItems is being enumerated;
                // one UpdateLayout afterwards redraws the result.
                refreshing = true;
                foreach (DataCollectionClass collectionClass in panelClassList.SelectedItems)
                {
                    rule.RemoveClass(collectionClass);
                }

                refreshing = false;

                UpdateLayout();

			}

			internal DataCollectionRule ProfilerRule
			{
				get { return rule; }
				set 
                {
                    // Detaching from the previous rule stops changes to it redrawing this panel
                    // once the panel is reused for another rule.
                    if( rule != null)
                        rule.RuleChanged -= new EventHandler(this.rule_RuleChanged);
					
                    rule = value; 
                    // Reset so UpdateLayout writes the new rule's size into the box. The value
                    // must not be null, since it is dereferenced next.
                    this.validSize = true;
                    rule.RuleChanged += new EventHandler(this.rule_RuleChanged);
                    UpdateLayout();
                }
			}

            /// <summary>
            /// Sets or clears the error mark beside the bytes label and reports whether the size
            /// text is usable; called by the form when closing with OK.
            /// </summary>
            internal bool Validate()
            {
                if(!validSize)
                    parent.errorProvider.SetError(panelLabel, "Invalid size entered");
                else
                    parent.errorProvider.SetError(panelLabel, null);

                return validSize;
            }

			private void UpdateLayout()
			{
                // Prevents the combo and size box change handlers from writing the displayed
                // values back into the rule.
                refreshing = true;
				switch (rule.DataCollection)
				{
					case  InstanceDataCollection.OnlyCollectWhenSizeLessThan:
					case  InstanceDataCollection.NeverCollectWhenSizeGreaterThan:
						panelSize.Visible = true;
						panelLabel.Visible = true;
						this.panelClassList.Bounds = this.panelSizeBounds;
						break;
					default:
						panelSize.Visible = false;
						panelLabel.Visible = false;
						Rectangle rect = panelSizeBounds;
						RectangleUtil.setTop(ref rect, panelSize.Top);
						this.panelClassList.Bounds = rect;
                        // A size doesn't apply in these modes, so any earlier invalid text no
                        // longer blocks OK and its mark is removed.
                        this.validSize = true;
                        parent.errorProvider.SetError(panelLabel, null);
						break;
				}
				panelComboCollection.SelectedIndex = (int)rule.DataCollection;

                // An invalid entry is left in the box for the user to correct rather than replaced
                // by the rule's last good size.
                if( validSize )
                    panelSize.Text = rule.Size.ToString();

                this.panelClassList.BeginUpdate();
				panelClassList.Items.Clear();
				panelClassList.Items.AddRange(rule.GetClasses());
                this.panelClassList.EndUpdate();
                refreshing = false;
			}


			#region Controls Events

            private void rule_RuleChanged(object sender, EventArgs e)
            {
                if (!refreshing)
                    UpdateLayout();
            }

			private void panelComboCollection_SelectedIndexChanged(object sender, EventArgs e)
			{
                if( !refreshing)
				    rule.DataCollection = (InstanceDataCollection) panelComboCollection.SelectedIndex;
			}

			private void panelSize_TextChanged(object sender, EventArgs e)
			{
                if (!refreshing)
                {
                    // Only a positive Int32 reaches the rule: "512" sets Size 512, while "0",
                    // "-5", "abc", "" or a value beyond Int32 leaves validSize false and Size
                    // unchanged. An error mark is only cleared here; it is set by Validate.
                    validSize = false;
                    try
                    {
                        int newSize = Int32.Parse(panelSize.Text);

                        if (newSize > 0)
                        {
                            validSize = true;
                            rule.Size = newSize;
                        }
                    }
                    catch (FormatException) { }
                    catch (OverflowException) { }

                    if (validSize)
                        parent.errorProvider.SetError(panelLabel, null);
                }
			}
			private void PanelGotFocus(object sender, EventArgs e)
			{
                if (PanelSelected != null)
                    PanelSelected(this, e);
			}
			#endregion
		}
        #endregion

	}
}
