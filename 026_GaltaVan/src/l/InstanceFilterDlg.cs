/*
 * Lets the user edit an ordered list of instance data collection rules, one editor panel per rule,
 * plus a pick list of class names that can be added to the selected rule. Collect loads a rule
 * collection and UpdatePanel builds or reuses a RulePanel for each rule. ActiveRuleIndex
 * highlights one panel, and UpdateEditorPos keeps the add/remove class buttons centred beside it.
 * Setting Session fills the class list from the session's managed types. On OK every attached
 * panel must validate before the form closes, and Export then hands back a clone of the edited
 * rules.
 */
#pragma warning disable 1591

namespace L {
    using System;
    using System.Drawing;
    using System.Collections;
    using System.ComponentModel;
    using System.Windows.Forms;
    using GaltaVan;
    using GaltaVan.Diagnostics;
    using GaltaVan.Profiler;
    using GaltaVan.UI;
    using GaltaVan.Profiler.Memory;

    /// <summary>
    /// Keeps the working rules in m_dataCollectionRules and their editors in rulePanels, matched by
    /// index. Surplus panels left after rules are removed stay in rulePanels but are detached from
    /// rulesPanel.
    /// </summary>
    public class InstanceFilterDlg : BY {
        /// <summary>
        /// Each text's position is cast to and from InstanceDataCollection by RulePanel, so the
        /// order must match that enum's numeric values.
        /// </summary>
        private static readonly String[] CollectionTexts = new String[] {
            "Always collect instances of type:",
            "Always collect instance of type, if size is less than:",
            "Never collect instances of type:",
            "Never collect instance of type, if size is greater than:"
        };

        /// <summary>
        /// Pseudo-classes shown first in classesListView. addClassButton_Click matches typed tokens
        /// against their ToString text and adds these shared instances instead of creating a named
        /// class.
        /// </summary>
        private static readonly DataCollectionClass[] SpecialClasses = new DataCollectionClass[] {
            new DataCollectionClass(CollectionClassType.Class),
            new DataCollectionClass(CollectionClassType.NamespaceAndSubtypes),
            new DataCollectionClass(CollectionClassType.AllInNamespace),
            new DataCollectionClass(CollectionClassType.AllNamespaces)};

        private GroupBox groupBox;
        private Button okButton;
        private Button cancelButton;
        private System.ComponentModel.IContainer components;
        private Panel rulesPanel;
        private Panel templateRulePanel;
        private Label bytesLabel;
        private TextBox sizeTextBox;
        private ComboBox collectionComboBox;
        private ListBox classesListBox;
        private Ph classTextBox;
        private CheckBox includeSubtypesCheckBox;
        private Button deleteRuleButton;
        private Button moveDownButton;
        private Button moveUpButton;
        private Button addRuleButton;
        private ErrorProvider errorProvider;
        private Button removeClassButton;
        private Button addClassButton;
        private Label noRulesLabel;
        private ListView classesListView;
        private ColumnHeader classColumnHeader;
        /// <summary>
        /// Grows as rules are added and is never shrunk; UpdatePanel reuses panels by position.
        /// </summary>
        private ArrayList rulePanels = new ArrayList();
        private GaltaVan.Profiler.Memory.DataCollectionRuleCollection m_dataCollectionRules = new GaltaVan.Profiler.Memory.DataCollectionRuleCollection();
        /// <summary>
        /// -1 means no rule is active, which hides the add/remove class buttons.
        /// </summary>
        private int m_activeRuleIndex = -1;
        private ProfilerSession session;
        /// <summary>
        /// Set while one of classesListView and classTextBox updates the other, so the other's
        /// handler does not undo that change.
        /// </summary>
        private bool updatingSelection;

        /// <summary>
        /// The designer's template panel is only a layout source: RulePanel copies its size and its
        /// children's bounds, so it is taken out of the visible controls. With no session yet,
        /// InitScanTypes lists only the special classes here.
        /// </summary>
        public InstanceFilterDlg() {
            InitializeComponent();
            this.rulesPanel.Controls.Remove(templateRulePanel);
            this.InitScanTypes();
        }

        protected override void ScaleControl(System.Drawing.SizeF factor, System.Windows.Forms.BoundsSpecified specified) {
            base.ScaleControl(factor, specified);
        }

        /// <summary>
        /// The list is rebuilt once a window handle exists, because column widths can only be
        /// measured with a Graphics from that handle. The Idle handler realigns the class buttons
        /// whenever the application goes idle, and is removed in OnHandleDestroyed.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e) {
            base.OnHandleCreated(e);

            this.InitScanTypes();

            System.Windows.Forms.Application.Idle += new EventHandler(this.UpdateEvent);
        }

        protected override void OnHandleDestroyed(EventArgs e) {
            System.Windows.Forms.Application.Idle -= new EventHandler(this.UpdateEvent);
            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// Rebuilds classesListView in three steps: special classes, then session type names
        /// sorted, then the column is widened to the widest measured text. Each name is the
        /// namespace, a dot and the nested name. For example, namespace "A.B" and nested name "C"
        /// give "A.B.C", and an empty namespace gives just "C".
        /// </summary>
        private void InitScanTypes() {
            GaltaVan.Metadata.NameProvider nameProvider = global::i.Ud.Vx().Vk().NameProvider;

            this.classesListView.BeginUpdate();
            this.classesListView.Items.Clear();

            int width = 0;
            // g is null before the handle exists; a using block accepts null and skips disposal,
            // and measuring is skipped.
            using (Graphics g = this.IsHandleCreated ? Graphics.FromHwnd(this.Handle) : null) {
                ListViewItem[] items = new ListViewItem[InstanceFilterDlg.SpecialClasses.Length];
                for (int i = 0; i < items.Length; i++) {
                    items[i] = new ListViewItem(InstanceFilterDlg.SpecialClasses[i].ToString());
                    if (g != null) {
                        System.Drawing.SizeF size = g.MeasureString(InstanceFilterDlg.SpecialClasses[i].ToString(), this.classesListView.Font);
                        if (size.Width > width) {
                            width = (int)size.Width;
                        }
                    }
                }
                this.classesListView.Items.AddRange(items);

                if (this.session != null) {
                    GaltaVan.Metadata.Managed.ManagedType[] types =
                        this.session.GetManagedTypes();
                    ArrayList typeNames = new ArrayList(types.Length);

                    for (int i = 0; i < types.Length; i++) {
                        GaltaVan.Metadata.Managed.StdManagedType type =
                            types[i] as GaltaVan.Metadata.Managed.StdManagedType;
                        if (type != null) {
                            string name = nameProvider.GetNamespace(type);
                            // The dot is appended only for a non-empty namespace, so types in the
                            // global namespace get no leading dot.
                            if (name.Length > 0) {
                                if (name[0] == '<' && name.IndexOf('>') >= 0) {
                                    // Skip "special" names (e.g. generated anonymous types)
                                    continue;
                                }
                                name += ".";
                            }

                            string nestedName = nameProvider.GetNestedName(type);
                            // A type with an empty nested name is never listed, whatever its
                            // namespace.
                            if (nestedName.Length > 0) {
                                if (nestedName[0] == '<' && nestedName.IndexOf('>') >= 0) {
                                    // Skip "special" names (e.g. generated anonymous types)
                                    continue;
                                }
                                name += nestedName;
                                typeNames.Add(name);

                                if (g != null) {
                                    System.Drawing.SizeF size = g.MeasureString(name, this.classesListView.Font);
                                    if (size.Width > width) {
                                        width = (int)size.Width;
                                    }
                                }
                            }
                        }
                    }

                    // Only the session type names are sorted; the special classes were added
                    // earlier and stay at the top.
                    typeNames.Sort();
                    items = new ListViewItem[typeNames.Count];
                    for (int i = 0; i < typeNames.Count; i++) {
                        items[i] = new ListViewItem(typeNames[i].ToString());
                    }
                    this.classesListView.Items.AddRange(items);

                    // Adds 8 pixels of padding to the widest text. If nothing was measured, the
                    // designer width of 185 is kept.
                    if (width > 0) {
                        this.classesListView.Columns[0].Width = width + 8;
                    }
                    this.classTextBox.Wb((string[])typeNames.ToArray(typeof(string)));
                }
                this.classesListView.EndUpdate();// Re-enables drawing and painting of the list view.
            }
        }

        /// <summary>
        /// Assigning a session rebuilds the class list at once, so it may be set before or after
        /// the handle exists.
        /// </summary>
        public ProfilerSession Session {
            get { return this.session; }
            set {
                this.session = value;
                this.InitScanTypes();
            }
        }

        /// <summary>
        /// Moves the add/remove buttons so the centre of the pair lines up with the centre of the
        /// active panel, comparing both in screen coordinates. For example, a panel at screen Y 300
        /// with height 116 has centre 358. Buttons at Y 248 and 274, with height 23, have centre
        /// (248+274+23)/2 = 272. Both buttons then move down by 86.
        /// </summary>
        private void UpdateEditorPos() {
            if (this.m_activeRuleIndex >= 0) {
                InstanceFilterDlg.RulePanel selectedPanel = (InstanceFilterDlg.RulePanel)this.rulePanels[this.m_activeRuleIndex];

                // Screen coordinates
                Point loc = selectedPanel.Parent.PointToScreen(selectedPanel.Location);
                int ruleCenter = loc.Y + selectedPanel.Height / 2;

                // Screen coordinates
                Point loc2 = addClassButton.Parent.PointToScreen(addClassButton.Location);
                Point loc3 = removeClassButton.Parent.PointToScreen(removeClassButton.Location);
                int buttonCenter = (loc2.Y + loc3.Y + removeClassButton.Height) / 2;

                int diff = ruleCenter - buttonCenter;
                addClassButton.Top += diff;
                removeClassButton.Top += diff;

                this.noRulesLabel.Visible = false;
                this.addClassButton.Visible = true;
                this.removeClassButton.Visible = true;
            }
            else {
                this.noRulesLabel.Visible = true;
                this.addClassButton.Visible = false;
                this.removeClassButton.Visible = false;
            }
        }

        /// <summary>
        /// The setter does not clamp the value; callers keep it within -1 to Count-1.
        /// </summary>
        private int ActiveRuleIndex
        {
            get { return this.m_activeRuleIndex; }
            set {
                this.m_activeRuleIndex = value;

                // Bounded by both counts so only panels that have a rule are restyled; the active
                // one gets a single border.
                for (int i = 0; i < this.m_dataCollectionRules.Count && i < this.rulePanels.Count; i++) {
                    if (this.m_activeRuleIndex == i)
                        ((Panel)this.rulePanels[i]).BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                    else
                        ((Panel)this.rulePanels[i]).BorderStyle = System.Windows.Forms.BorderStyle.None;
                }

                this.UpdateEditorPos();
            }
        }

        /// <summary>
        /// Lays the panels out top to bottom, one per rule, each dY below the previous panel's
        /// bottom. If dY is 2 and panels are 116 high, the tops are 2, 120 and 238. Scrolling is
        /// reset first because Top is in client coordinates that shift with AutoScrollPosition.
        /// </summary>
        private void UpdatePanel() {
            this.rulesPanel.SuspendLayout();
            this.rulesPanel.AutoScrollPosition = new Point(0, 0);

            int y = 0;
            int dY = SystemInformation.Border3DSize.Height;
            int i;
            
            // Update current collection rules
            for (i = 0; i < this.m_dataCollectionRules.Count; i++) {
                InstanceFilterDlg.RulePanel currentPanel;
                if (i < this.rulePanels.Count) {
                    currentPanel = (InstanceFilterDlg.RulePanel)rulePanels[i];
                    // Assigning Rule to a reused panel moves its RuleChanged subscription to the
                    // new rule and refreshes its controls.
                    currentPanel.Rule = this.m_dataCollectionRules[i];
                }
                else {
                    currentPanel = new InstanceFilterDlg.RulePanel(this, this.m_dataCollectionRules[i]);
                    currentPanel.Changed += new EventHandler(this.RulePanel_Changed);
                    rulePanels.Add(currentPanel);
                }
                currentPanel.Top = y + dY;
                y = currentPanel.Bottom;

                if (currentPanel.Parent != this.rulesPanel)
                    rulesPanel.Controls.Add(currentPanel);
            }
            // Remove any non-present collections
            for (i = this.m_dataCollectionRules.Count; i < this.rulePanels.Count; i++) {
                InstanceFilterDlg.RulePanel unusedPanel = (InstanceFilterDlg.RulePanel)rulePanels[i];
                if (unusedPanel.Parent == this.rulesPanel)
                    this.rulesPanel.Controls.Remove(unusedPanel);
            }
            // After a deletion the active index is pulled back to the last rule, or to -1 when
            // none remain.
            if (this.ActiveRuleIndex >= this.m_dataCollectionRules.Count)
                this.ActiveRuleIndex = this.m_dataCollectionRules.Count - 1;

            this.rulesPanel.ResumeLayout();
        }

        /// <summary>
        /// Loads the given rules into the dialog's own collection through Assign, then selects the
        /// first rule, or none if the collection is empty.
        /// </summary>
        public void Collect(GaltaVan.Profiler.Memory.DataCollectionRuleCollection filters) {
            this.m_dataCollectionRules.Assign(filters);

            UpdatePanel();
            ActiveRuleIndex = (this.m_dataCollectionRules.Count > 0) ? 0 : -1;
        }

        /// <summary>
        /// Returns Clone of the working collection rather than the collection the dialog keeps
        /// editing.
        /// </summary>
        public GaltaVan.Profiler.Memory.DataCollectionRuleCollection Export() {
            return this.m_dataCollectionRules.Clone();
        }

        /// <summary>
        /// Only an OK close is checked. Every attached panel is validated, without stopping at the
        /// first failure, so each invalid panel shows its error icon. Any failure cancels the
        /// close.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e) {
            base.OnClosing(e);

            if (this.DialogResult == DialogResult.OK ) {
                // Detached surplus panels past the rule count are skipped.
                for (int i = 0;i < this.m_dataCollectionRules.Count && i < this.rulePanels.Count;i++) {
                    InstanceFilterDlg.RulePanel rulePanel = (InstanceFilterDlg.RulePanel)this.rulePanels[i];
                    if (!rulePanel.Validate()) {
                        e.Cancel = true;
                    }
                }
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.groupBox = new System.Windows.Forms.GroupBox();
            this.classesListView = new System.Windows.Forms.ListView();
            this.classColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.rulesPanel = new System.Windows.Forms.Panel();
            this.noRulesLabel = new System.Windows.Forms.Label();
            this.removeClassButton = new System.Windows.Forms.Button();
            this.addClassButton = new System.Windows.Forms.Button();
            this.templateRulePanel = new System.Windows.Forms.Panel();
            this.bytesLabel = new System.Windows.Forms.Label();
            this.sizeTextBox = new System.Windows.Forms.TextBox();
            this.collectionComboBox = new System.Windows.Forms.ComboBox();
            this.classesListBox = new System.Windows.Forms.ListBox();
            this.deleteRuleButton = new System.Windows.Forms.Button();
            this.moveDownButton = new System.Windows.Forms.Button();
            this.moveUpButton = new System.Windows.Forms.Button();
            this.addRuleButton = new System.Windows.Forms.Button();
            this.includeSubtypesCheckBox = new System.Windows.Forms.CheckBox();
            this.classTextBox = new Ph();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.groupBox.SuspendLayout();
            this.rulesPanel.SuspendLayout();
            this.templateRulePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox
            // 
            this.groupBox.Controls.Add(this.classesListView);
            this.groupBox.Controls.Add(this.rulesPanel);
            this.groupBox.Controls.Add(this.deleteRuleButton);
            this.groupBox.Controls.Add(this.moveDownButton);
            this.groupBox.Controls.Add(this.moveUpButton);
            this.groupBox.Controls.Add(this.addRuleButton);
            this.groupBox.Controls.Add(this.includeSubtypesCheckBox);
            this.groupBox.Controls.Add(this.classTextBox);
            this.groupBox.Location = new System.Drawing.Point(10, 12);
            this.groupBox.Name = "groupBox";
            this.groupBox.Size = new System.Drawing.Size(606, 400);
            this.groupBox.TabIndex = 0;
            this.groupBox.TabStop = false;
            this.groupBox.Enter += new System.EventHandler(this.groupBox_Enter);
            // 
            // classesListView
            // 
            this.classesListView.Columns.AddRange(new ColumnHeader[] {
            this.classColumnHeader});
            this.classesListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.classesListView.Location = new System.Drawing.Point(406, 52);
            this.classesListView.Name = "classesListView";
            this.classesListView.Size = new System.Drawing.Size(190, 276);
            this.classesListView.TabIndex = 2;
            this.classesListView.UseCompatibleStateImageBehavior = false;
            this.classesListView.View = System.Windows.Forms.View.Details;
            this.classesListView.SelectedIndexChanged += new System.EventHandler(this.classesListView_SelectedIndexChanged);
            // 
            // classColumnHeader
            // 
            this.classColumnHeader.Text = "Class";
            this.classColumnHeader.Width = 185;
            // 
            // rulesPanel
            // 
            this.rulesPanel.AutoScroll = true;
            this.rulesPanel.Controls.Add(this.noRulesLabel);
            this.rulesPanel.Controls.Add(this.removeClassButton);
            this.rulesPanel.Controls.Add(this.addClassButton);
            this.rulesPanel.Controls.Add(this.templateRulePanel);
            this.rulesPanel.Location = new System.Drawing.Point(4, 30);
            this.rulesPanel.Name = "rulesPanel";
            this.rulesPanel.Size = new System.Drawing.Size(398, 298);
            this.rulesPanel.TabIndex = 0;
            // 
            // noRulesLabel
            // 
            this.noRulesLabel.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.noRulesLabel.Location = new System.Drawing.Point(6, 8);
            this.noRulesLabel.Name = "noRulesLabel";
            this.noRulesLabel.Size = new System.Drawing.Size(284, 52);
            this.noRulesLabel.TabIndex = 0;
            this.noRulesLabel.Text = "Click on \"Add rule\" to add an instance collection rule";
            // 
            // removeClassButton
            // 
            this.removeClassButton.Location = new System.Drawing.Point(302, 74);
            this.removeClassButton.Name = "removeClassButton";
            this.removeClassButton.Size = new System.Drawing.Size(70, 23);
            this.removeClassButton.TabIndex = 3;
            this.removeClassButton.Text = "=>";
            this.removeClassButton.Click += new System.EventHandler(this.removeClassButton_Click);
            // 
            // addClassButton
            // 
            this.addClassButton.Location = new System.Drawing.Point(302, 48);
            this.addClassButton.Name = "addClassButton";
            this.addClassButton.Size = new System.Drawing.Size(70, 23);
            this.addClassButton.TabIndex = 2;
            this.addClassButton.Text = "<=";
            this.addClassButton.Click += new System.EventHandler(this.addClassButton_Click);
            // 
            // templateRulePanel
            // 
            this.templateRulePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.templateRulePanel.Controls.Add(this.bytesLabel);
            this.templateRulePanel.Controls.Add(this.sizeTextBox);
            this.templateRulePanel.Controls.Add(this.collectionComboBox);
            this.templateRulePanel.Controls.Add(this.classesListBox);
            this.templateRulePanel.Location = new System.Drawing.Point(4, 114);
            this.templateRulePanel.Name = "templateRulePanel";
            this.templateRulePanel.Size = new System.Drawing.Size(290, 116);
            this.templateRulePanel.TabIndex = 1;
            // 
            // bytesLabel
            // 
            this.bytesLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.bytesLabel.Location = new System.Drawing.Point(72, 34);
            this.bytesLabel.Name = "bytesLabel";
            this.bytesLabel.Size = new System.Drawing.Size(36, 14);
            this.bytesLabel.TabIndex = 2;
            this.bytesLabel.Text = "bytes";
            // 
            // sizeTextBox
            // 
            this.sizeTextBox.Location = new System.Drawing.Point(2, 30);
            this.sizeTextBox.Name = "sizeTextBox";
            this.sizeTextBox.Size = new System.Drawing.Size(66, 21);
            this.sizeTextBox.TabIndex = 1;
            this.sizeTextBox.Text = "512";
            // 
            // collectionComboBox
            // 
            this.collectionComboBox.Items.AddRange(new object[] {
            "Always collect instances of class:",
            "Always collect instance of class, if size is less than:",
            "Never collect instances of class:",
            "Never collect instance of class, if size is greater than:"});
            this.collectionComboBox.Location = new System.Drawing.Point(2, 6);
            this.collectionComboBox.Name = "collectionComboBox";
            this.collectionComboBox.Size = new System.Drawing.Size(284, 21);
            this.collectionComboBox.TabIndex = 0;
            this.collectionComboBox.Text = "Never collect instance of class, if size is greater than:";
            // 
            // classesListBox
            // 
            this.classesListBox.Items.AddRange(new object[] {
            "<Any class>"});
            this.classesListBox.Location = new System.Drawing.Point(2, 52);
            this.classesListBox.Name = "classesListBox";
            this.classesListBox.Size = new System.Drawing.Size(284, 56);
            this.classesListBox.TabIndex = 3;
            // 
            // deleteRuleButton
            // 
            this.deleteRuleButton.Location = new System.Drawing.Point(204, 350);
            this.deleteRuleButton.Name = "deleteRuleButton";
            this.deleteRuleButton.Size = new System.Drawing.Size(86, 23);
            this.deleteRuleButton.TabIndex = 6;
            this.deleteRuleButton.Text = "Delete rule";
            this.deleteRuleButton.Click += new System.EventHandler(this.deleteRuleButton_Click);
            // 
            // moveDownButton
            // 
            this.moveDownButton.Location = new System.Drawing.Point(108, 362);
            this.moveDownButton.Name = "moveDownButton";
            this.moveDownButton.Size = new System.Drawing.Size(92, 23);
            this.moveDownButton.TabIndex = 5;
            this.moveDownButton.Text = "Move rule down";
            this.moveDownButton.Click += new System.EventHandler(this.moveDownButton_Click);
            // 
            // moveUpButton
            // 
            this.moveUpButton.Location = new System.Drawing.Point(108, 334);
            this.moveUpButton.Name = "moveUpButton";
            this.moveUpButton.Size = new System.Drawing.Size(92, 23);
            this.moveUpButton.TabIndex = 4;
            this.moveUpButton.Text = "Move rule up";
            this.moveUpButton.Click += new System.EventHandler(this.moveUpButton_Click);
            // 
            // addRuleButton
            // 
            this.addRuleButton.Location = new System.Drawing.Point(6, 348);
            this.addRuleButton.Name = "addRuleButton";
            this.addRuleButton.Size = new System.Drawing.Size(98, 23);
            this.addRuleButton.TabIndex = 3;
            this.addRuleButton.Text = "Add rule";
            this.addRuleButton.Click += new System.EventHandler(this.addRuleButton_Click);
            // 
            // includeSubtypesCheckBox
            // 
            this.includeSubtypesCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.includeSubtypesCheckBox.Location = new System.Drawing.Point(406, 336);
            this.includeSubtypesCheckBox.Name = "includeSubtypesCheckBox";
            this.includeSubtypesCheckBox.Size = new System.Drawing.Size(136, 18);
            this.includeSubtypesCheckBox.TabIndex = 7;
            this.includeSubtypesCheckBox.Text = "Include subtypes";
            // 
            // classTextBox
            // 
            this.classTextBox.Location = new System.Drawing.Point(406, 30);
            this.classTextBox.Name = "classTextBox";
            this.classTextBox.Size = new System.Drawing.Size(190, 21);
            this.classTextBox.TabIndex = 1;
            this.classTextBox.I += new System.EventHandler(this.classTextBox_TextChanged);
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(442, 442);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(84, 23);
            this.okButton.TabIndex = 4;
            this.okButton.Text = "OK";
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(530, 442);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(84, 23);
            this.cancelButton.TabIndex = 5;
            this.cancelButton.Text = "Cancel";
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // InstanceFilterDlg
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(624, 472);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.groupBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "InstanceFilterDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Instance Data Collection Settings";
            this.groupBox.ResumeLayout(false);
            this.groupBox.PerformLayout();
            this.rulesPanel.ResumeLayout(false);
            this.templateRulePanel.ResumeLayout(false);
            this.templateRulePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);

        }

        private void groupBox_Enter(object sender, System.EventArgs e) {

        }

        /// <summary>
        /// Raised when a control inside a panel gets focus, so clicking into a panel makes it the
        /// active rule.
        /// </summary>
        private void RulePanel_Changed(object sender,EventArgs e) {
            this.ActiveRuleIndex = this.rulePanels.IndexOf(sender);
        }

        /// <summary>
        /// Copies the selected class names into the text box joined by "; ". For example, selecting
        /// "A" and "B" gives "A; B". The flag stops the text box handler from clearing the
        /// selection it came from.
        /// </summary>
        private void classesListView_SelectedIndexChanged(object sender,EventArgs e) {
            if ( !this.updatingSelection ) {
                updatingSelection = true;

                System.Text.StringBuilder sb = new System.Text.StringBuilder(100);
                bool first = true;
                foreach (ListViewItem item in this.classesListView.SelectedItems) {
                    if ( !first )
                        sb.Append("; ");

                    sb.Append(item.Text);
                    first = false;
                }

                this.classTextBox.Text = sb.ToString();
                updatingSelection = false;
            }
        }

        private void classTextBox_TextChanged(object sender, EventArgs e) {
            if ( !this.updatingSelection) {
                updatingSelection = true;

                foreach (ListViewItem item in this.classesListView.Items) {
                    item.Selected = false;
                }

                updatingSelection = false;
            }
        }

        /// <summary>
        /// Splits the text on ';' and trims each token. A token equal to a special class name,
        /// ignoring case, adds that shared instance. Any other token adds a new named class using
        /// the current "Include subtypes" state. For example, "a; b" adds "a" and "b".
        /// </summary>
        private void addClassButton_Click(object sender, EventArgs e) {
            if (this.m_activeRuleIndex >= 0) {
                GaltaVan.Profiler.Memory.DataCollectionRule filter = this.m_dataCollectionRules[m_activeRuleIndex];

                string[] tokens = this.classTextBox.Text.Split(new char[] { ';' });
                for (int i = 0; i < tokens.Length; i++) {
                    bool added = false;
                    string token = tokens[i].Trim();

                    for (int j = 0; j < InstanceFilterDlg.SpecialClasses.Length; j++) {
                        if (string.Compare(InstanceFilterDlg.SpecialClasses[j].ToString(), token, true) == 0) {
                            filter.AddClass(InstanceFilterDlg.SpecialClasses[j]);
                            added = true;
                            break;
                        }
                    }
                    if (!added){
                        filter.AddClass(new GaltaVan.Profiler.Memory.DataCollectionClass(token, this.includeSubtypesCheckBox.Checked));
                    }
                }
            }
        }

        /// <summary>
        /// UpdatePanel clamps the active index, so deleting the last rule selects the new last one.
        /// Otherwise the same position stays active and now shows the following rule.
        /// </summary>
        private void deleteRuleButton_Click(object sender, EventArgs e) {
            if (this.m_activeRuleIndex >= 0) {
                this.m_dataCollectionRules.RemoveAt(this.m_activeRuleIndex);
                this.UpdatePanel();
            }
        }

        /// <summary>
        /// Swaps the active rule with the one above it. UpdatePanel reassigns rules to panels by
        /// position, and the index is then decremented so the highlight follows the moved rule.
        /// </summary>
        private void moveUpButton_Click(object sender, EventArgs e) {
            if (this.m_activeRuleIndex > 0) {
                GaltaVan.Profiler.Memory.DataCollectionRule rule = this.m_dataCollectionRules[this.m_activeRuleIndex];
                this.m_dataCollectionRules[this.m_activeRuleIndex] = this.m_dataCollectionRules[this.m_activeRuleIndex - 1];
                this.m_dataCollectionRules[this.m_activeRuleIndex - 1] = rule;

                this.UpdatePanel();
                this.ActiveRuleIndex--;
            }
        }

        /// <summary>
        /// Swaps the active rule with the one below it, when there is one, and moves the highlight
        /// down with it.
        /// </summary>
        private void moveDownButton_Click(object sender, EventArgs e) {
            if (this.m_activeRuleIndex < this.m_dataCollectionRules.Count - 1 ) {
                GaltaVan.Profiler.Memory.DataCollectionRule rule = this.m_dataCollectionRules[this.m_activeRuleIndex];
                this.m_dataCollectionRules[this.m_activeRuleIndex] = this.m_dataCollectionRules[this.m_activeRuleIndex + 1];
                this.m_dataCollectionRules[this.m_activeRuleIndex + 1] = rule;

                this.UpdatePanel();
                this.ActiveRuleIndex++;
            }
        }

        /// <summary>
        /// Appends a rule with default settings and makes it the active one.
        /// </summary>
        private void addRuleButton_Click(object sender, EventArgs e) {
            this.m_dataCollectionRules.Add( new GaltaVan.Profiler.Memory.DataCollectionRule());

            this.UpdatePanel();
            this.ActiveRuleIndex = this.m_dataCollectionRules.Count-1;
        }

        private void UpdateEvent(object sender, EventArgs e) {
            this.UpdateEditorPos();
        }

        /// <summary>
        /// The active panel removes the classes selected in its own list box.
        /// </summary>
        private void removeClassButton_Click(object sender, EventArgs e) {
            if (this.m_activeRuleIndex >= 0) {
                RulePanel rulePanel = (RulePanel)this.rulePanels[this.m_activeRuleIndex];
                rulePanel.RemoveSelectedClasses();
            }
        }

        /// <summary>
        /// Edits one rule using controls that copy bounds from the designer template.
        /// UpdateContents writes rule values into the controls, and the change handlers write
        /// control values back to the rule. m_updating blocks write-back while controls are being
        /// filled. m_valid records whether the size text last parsed as a positive integer.
        /// </summary>
        private sealed class RulePanel : Panel {
            private InstanceFilterDlg owner;
            private GaltaVan.Profiler.Memory.DataCollectionRule rule;
            private ComboBox comboBox1;
            private TextBox textBox;
            private Label label4;
            private ListBox listBox;
            private Rectangle m_baseLBBounds;
            private bool m_updating = false;
            private bool m_valid = true;

            internal event EventHandler Changed;

            internal RulePanel(InstanceFilterDlg owner, GaltaVan.Profiler.Memory.DataCollectionRule rule) {
                this.owner = owner ;
                Size = owner.templateRulePanel.Size;

                this.comboBox1 = new ComboBox();
                this.comboBox1.Bounds = owner.collectionComboBox.Bounds;
                // DropDownList lets the user choose only one of the four CollectionTexts, keeping
                // SelectedIndex within the enum range.
                this.comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
                this.comboBox1.Items.AddRange(InstanceFilterDlg.CollectionTexts);
                this.comboBox1.SelectedIndexChanged += new EventHandler(this.OnDataCollectionChanged);
                this.comboBox1.GotFocus += new EventHandler(this.OnGotControlFocus);

                this.textBox = new TextBox();
                this.textBox.Bounds = owner.sizeTextBox.Bounds;
                this.textBox.TextChanged += new EventHandler(this.OnSizeChanged);
                this.textBox.GotFocus += new EventHandler(this.OnGotControlFocus);

                this.label4 = new Label();
                this.label4.Text = owner.bytesLabel.Text;
                this.label4.Bounds = owner.bytesLabel.Bounds;

                this.listBox = new ListBox();
                this.listBox.Bounds = owner.classesListBox.Bounds;
                this.listBox.GotFocus += new EventHandler(this.OnGotControlFocus);
                // Full list box bounds with the size row shown; UpdateContents derives the shorter
                // layout from them.
                m_baseLBBounds = this.listBox.Bounds;

                this.Controls.AddRange(new Control[] { this.comboBox1, this.textBox, label4, listBox });
                this.Rule = rule;
                UpdateContents();
            }

            /// <summary>
            /// The child controls are scaled by the base call, but this stored rectangle is plain
            /// data, so it is scaled here with rounding. For example, X 10 with dx 1.25 gives
            /// (int)(12.5+0.5) = 13. Without this, UpdateContents would restore unscaled bounds.
            /// </summary>
            protected override void ScaleCore(float dx, float dy) {
                base.ScaleCore(dx, dy);

                // Keep the base list box bounds in step with the scaling.
                m_baseLBBounds.X = (int)(m_baseLBBounds.X * dx + 0.5f);
                m_baseLBBounds.Width = (int)(m_baseLBBounds.Width * dx + 0.5f);
                m_baseLBBounds.Y = (int)(m_baseLBBounds.Y * dy + 0.5f);
                m_baseLBBounds.Height = (int)(m_baseLBBounds.Height * dy + 0.5f);
            }

            /// <summary>
            /// After this panel handles a vertical scroll message, the owner realigns its class
            /// buttons.
            /// </summary>
            protected override void WndProc(ref Message m) {
                base.WndProc (ref m);
                const int WM_VSCROLL = 0x0115;
                if ( m.Msg == WM_VSCROLL ) {
                    this.owner.UpdateEditorPos();
                }
            }

            /// <summary>
            /// m_updating stops OnRuleChanged from rebuilding the list for each RemoveClass, which
            /// would clear the items while SelectedItems is being enumerated. The list is refreshed
            /// once at the end.
            /// </summary>
            internal void RemoveSelectedClasses() {
                this.m_updating = true;
                foreach (object obj in this.listBox.SelectedItems) {
                    rule.RemoveClass((GaltaVan.Profiler.Memory.DataCollectionClass)obj);
                }
                this.m_updating = false;
                UpdateContents();
            }

            /// <summary>
            /// Unsubscribing with a new delegate works because delegates compare equal by target
            /// and method. m_valid is reset so the size text is reloaded from the new rule.
            /// </summary>
            internal GaltaVan.Profiler.Memory.DataCollectionRule Rule
            {
                get { return this.rule; }
                set {
                    if (rule != null)
                        rule.RuleChanged -= new EventHandler(this.OnRuleChanged);
                    this.rule = value;
                    m_valid = true;  // Treat the external change as valid
                    rule.RuleChanged += new EventHandler(this.OnRuleChanged);
                    UpdateContents();
                }
            }

            /// <summary>
            /// Shows or clears the error icon beside the bytes label and reports whether the size
            /// entry is usable.
            /// </summary>
            internal bool Validate() {
                if (!m_valid){
                    this.owner.errorProvider.SetError(this.label4, "Invalid size entered");
                }
                else{
                    this.owner.errorProvider.SetError(this.label4, null);
                }
                return m_valid;
            }

            /// <summary>
            /// Always and Never need no size, so the size row is hidden, the list box top is raised
            /// to the text box top, and any size error is dropped. The size variants show the row
            /// and restore the full list box bounds.
            /// </summary>
            private void UpdateContents() {
                this.m_updating = true;

                switch (this.rule.DataCollection) {
                    case GaltaVan.Profiler.Memory.InstanceDataCollection.Always:
                    case GaltaVan.Profiler.Memory.InstanceDataCollection.Never:
                        this.textBox.Visible = this.label4.Visible = false;
                        Rectangle r = m_baseLBBounds;
                        GaltaVan.UI.RectangleUtil.setTop(ref r, this.textBox.Top);
                        this.listBox.Bounds = r;
                        m_valid = true;
                        this.owner.errorProvider.SetError(this.label4, null);
                        break;
                    case GaltaVan.Profiler.Memory.InstanceDataCollection.AlwaysIfSizeLessThan:
                    case GaltaVan.Profiler.Memory.InstanceDataCollection.NeverIfSizeGreaterThan:
                        this.textBox.Visible = this.label4.Visible = true;

                        this.listBox.Bounds = m_baseLBBounds;
                        break;
                }
                // Setting SelectedIndex raises SelectedIndexChanged, but m_updating keeps
                // OnDataCollectionChanged from writing it back.
                this.comboBox1.SelectedIndex = (int)this.rule.DataCollection;
                // Invalid text the user typed is left in place instead of being overwritten with
                // the rule's last good size.
                if (m_valid)
                    this.textBox.Text = this.rule.Size.ToString();

                this.listBox.BeginUpdate();
                this.listBox.Items.Clear();
                this.listBox.Items.AddRange(this.rule.GetClasses());
                this.listBox.EndUpdate();

                this.m_updating = false;
            }

            private void OnRuleChanged(object sender, EventArgs e) {
                if (!this.m_updating) {
                    this.UpdateContents();
                }
            }

            /// <summary>
            /// Maps the chosen text's position straight onto the enum, relying on the
            /// CollectionTexts order.
            /// </summary>
            private void OnDataCollectionChanged(object sender, EventArgs e) {
                if (!this.m_updating) {
                    this.rule.DataCollection = (GaltaVan.Profiler.Memory.InstanceDataCollection)this.comboBox1.SelectedIndex;
                }
            }

            /// <summary>
            /// Only a positive integer updates rule.Size; "0", "-5", "abc" and values outside int
            /// range leave the rule unchanged and mark the panel invalid. A valid entry clears the
            /// error at once, but an invalid one is flagged only when Validate runs on OK.
            /// </summary>
            private void OnSizeChanged(object sender, EventArgs e) {
                if (!this.m_updating) {
                    m_valid = false;
                    try {
                        int size = int.Parse(this.textBox.Text);
                        if (size > 0) {
                            m_valid = true;
                            this.rule.Size = size;
                        }
                    }
                    catch (System.FormatException) {}
                    catch (System.OverflowException) {}
                    if ( m_valid )
                        this.owner.errorProvider.SetError(this.label4, null);
                }
            }

            /// <summary>
            /// Any of the combo box, text box or list box getting focus raises Changed, which the
            /// owner uses to make this panel active.
            /// </summary>
            private void OnGotControlFocus(object sender, EventArgs e) {
                if ( Changed != null)
                    Changed(this, e) ;
            }
        }
    }
}
