/*
 * A WinForms user control that shows one memory-leak assertion at a time from the array set
 * through K, with a spin editor to pick which one. For the selected assertion it renders an RTF
 * description in CG, passes a trimmed call stack to the hKo control, and lists the leaked
 * instances either one row per instance or counted per class. Setting K, y or E, toggling the
 * group checkbox and changing the spin value all route to ShowAssertion, which draws nothing until
 * a ProfilerSession is set, so K and y may be assigned in either order. The description panel is
 * resized to fit its text up to a height cap, recomputed on scaling and on first paint. A context
 * menu copies the current assertion to the clipboard as RTF and plain text.
 */
namespace S
{
    using System.Drawing;
    using System.Windows.Forms;
    using System.ComponentModel.Design;
    using System.Collections;
    using System;
    using System.ComponentModel;
    using System.Globalization;

    using DevExpress.XtraEditors;
    using DevExpress.XtraBars;

    using GaltaVan.Profiler;
    using GaltaVan.Diagnostics;
    using GaltaVan.Metadata;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.UI;
    using GaltaVan.UI.RichTexts;

    /// <summary>
    /// Summary description for AssertionsControl.
    /// </summary>
    public class hAC : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// RTF measurements in twips for the description's hanging indent and tab stops; the wider
        /// pair is chosen when the types text contains the longer "Allow (new):" label.
        /// </summary>
        private const int WideIndent = 1200;
        private const int WideTabStop = 1150;
        private const int NormalIndent = 1000;
        private const int NormalTabStop = 950;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.CheckEdit groupByClassCheck;
        private DevExpress.XtraEditors.LabelControl instancesLabel;
        private System.Windows.Forms.ColumnHeader namespaceColumn;
        private System.Windows.Forms.ColumnHeader nameColumn;
        private System.Windows.Forms.ColumnHeader instancesColumn;

        /// <summary>
        /// K's setter replaces null with an empty array, so code reads Length here without a null
        /// check.
        /// </summary>
        private MemoryLeak[] assertions = new MemoryLeak[0];

        private ProfilerSession session;

        private System.Windows.Forms.ListView instanceListView;
        private DevExpress.XtraBars.PopupMenu popupMenu;
        private DevExpress.XtraBars.BarButtonItem copyButton;
        private DevExpress.XtraBars.BarButtonItem copyAllButton;
        private DevExpress.XtraBars.BarManager barManager;

        private bool showInstanceList = true;
        /// <summary>
        /// Zero-based index into assertions, or -1 when there are none; the spin editor shows this
        /// value plus one.
        /// </summary>
        private int currentIndex = -1;

        private DevExpress.XtraEditors.LabelControl countLabel;
        private DevExpress.XtraEditors.GroupControl assertionGroup;
        private DevExpress.XtraEditors.SplitContainerControl mainSplitContainer;
        private DevExpress.XtraEditors.SplitContainerControl descriptionSplitContainer;
        private DevExpress.XtraEditors.SpinEdit indexSpinEdit;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;

        public GaltaVan.UI.RichTextLabel CG;
        private DevExpress.XtraEditors.LabelControl callStackLabel;
        /// <summary>
        /// Upper limit in pixels for CG's height, captured from its designer height in the
        /// constructor and rescaled in ScaleControl.
        /// </summary>
        private int maxDescriptionHeight;

        private DevExpress.XtraEditors.PanelControl groupByPanel;
        /// <summary>
        /// Vertical space between the description splitter position and CG's height, measured in
        /// OnLoad and added back whenever UpdateDescriptionHeight moves the splitter.
        /// </summary>
        private int splitterOffset;
        private hKo callStackControl;

        /// <summary>
        /// UpdateDescriptionHeight does nothing until a handle exists, so the first paint gives it
        /// one guaranteed run.
        /// </summary>
        private bool firstPaint = true;

        private static readonly ILogger Log = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Controls.LeakAssertionsControl");

        public hAC()
        {
            InitializeComponent();
            // CG's designer height becomes the height cap before any scaling is applied to it.
            this.maxDescriptionHeight = ((System.Windows.Forms.Control)(this.CG)).Height;


        }


        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Measured once after loading; UpdateDescriptionHeight adds this offset to the
            // description height to get the splitter position.
            this.splitterOffset = this.descriptionSplitContainer.SplitterPosition - this.CG.Height;
            // Splits the main area evenly between the description/call-stack half and the
            // instance-list half.
            this.mainSplitContainer.SplitterPosition = this.mainSplitContainer.ClientSize.Height / 2;
            this.UpdateDescriptionFont();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            this.UpdateDescriptionFont();
        }

        protected override void OnParentFontChanged(EventArgs e)
        {
            base.OnParentFontChanged(e);
            this.UpdateDescriptionFont();
        }

        private void UpdateDescriptionFont()
        {
            // CG follows the control's font; CreateAssertionRtf also uses CG.Font as the default
            // font when building clipboard RTF.
            this.CG.Font = this.Font;
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
        }

        /// <summary>
        /// Sets FixedPanel to a different value and then restores the original, so the setting is
        /// unchanged when it returns; ScaleControl calls it on both split containers after base
        /// scaling.
        /// </summary>
        private void RefreshFixedPanel(DevExpress.XtraEditors.SplitContainerControl splitContainer)
        {
            SplitFixedPanel fixedPanel = splitContainer.FixedPanel;
            if (fixedPanel != SplitFixedPanel.Panel1)
            {
                splitContainer.FixedPanel = SplitFixedPanel.Panel1;
            }
            else
            {
                splitContainer.FixedPanel = SplitFixedPanel.Panel2;
            }
            splitContainer.FixedPanel = fixedPanel;
        }

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
            // Rounds to the nearest pixel, for example 59 at a factor of 1.25 gives 73.75 + 0.5 =
            // 74.25, stored as 74.
            this.maxDescriptionHeight = (int)(this.maxDescriptionHeight * factor.Height + 0.5);
            this.RefreshFixedPanel(this.descriptionSplitContainer);
            this.RefreshFixedPanel(this.mainSplitContainer);
            // Returns early if the handle is not yet created; the first paint recalculates in that
            // case.
            this.UpdateDescriptionHeight();
        }

        private void InitializeComponent()
        {
            this.components = (new System.ComponentModel.Container());
            System.ComponentModel.ComponentResourceManager resources = (new System.ComponentModel.ComponentResourceManager(typeof(S.hAC)));
            this.assertionGroup = (new DevExpress.XtraEditors.GroupControl());
            this.mainSplitContainer = (new DevExpress.XtraEditors.SplitContainerControl());
            this.descriptionSplitContainer = (new DevExpress.XtraEditors.SplitContainerControl());
            this.CG = (new GaltaVan.UI.RichTextLabel());
            this.callStackControl = (new hKo());
            this.callStackLabel = (new DevExpress.XtraEditors.LabelControl());
            this.instanceListView = (new System.Windows.Forms.ListView());
            this.namespaceColumn = (new System.Windows.Forms.ColumnHeader());
            this.nameColumn = (new System.Windows.Forms.ColumnHeader());
            this.instancesColumn = (new System.Windows.Forms.ColumnHeader());
            this.groupByPanel = (new DevExpress.XtraEditors.PanelControl());
            this.groupByClassCheck = (new DevExpress.XtraEditors.CheckEdit());
            this.instancesLabel = (new DevExpress.XtraEditors.LabelControl());
            this.countLabel = (new DevExpress.XtraEditors.LabelControl());
            this.indexSpinEdit = (new DevExpress.XtraEditors.SpinEdit());
            this.popupMenu = (new DevExpress.XtraBars.PopupMenu(this.components));
            this.copyButton = (new DevExpress.XtraBars.BarButtonItem());
            this.copyAllButton = (new DevExpress.XtraBars.BarButtonItem());
            this.barManager = (new DevExpress.XtraBars.BarManager(this.components));
            this.barDockControlTop = (new DevExpress.XtraBars.BarDockControl());
            this.barDockControlBottom = (new DevExpress.XtraBars.BarDockControl());
            this.barDockControlLeft = (new DevExpress.XtraBars.BarDockControl());
            this.barDockControlRight = (new DevExpress.XtraBars.BarDockControl());
            ((System.ComponentModel.ISupportInitialize)(this.assertionGroup)).BeginInit();
            this.assertionGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mainSplitContainer)).BeginInit();
            this.mainSplitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.descriptionSplitContainer)).BeginInit();
            this.descriptionSplitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.callStackControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupByPanel)).BeginInit();
            this.groupByPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupByClassCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.indexSpinEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenu)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager)).BeginInit();
            this.SuspendLayout();
            // 
            // assertionGroup
            // 
            this.assertionGroup.Controls.Add(this.mainSplitContainer);
            this.assertionGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.assertionGroup.Location = new System.Drawing.Point(0, 4);
            this.assertionGroup.Name = "N";
            this.assertionGroup.Padding = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.assertionGroup.Size = new System.Drawing.Size(481, 453);
            this.assertionGroup.TabIndex = 0;
            this.assertionGroup.Text = "Failed assertion:";
            this.assertionGroup.Paint += new System.Windows.Forms.PaintEventHandler(this.assertionGroup_Paint);
            // 
            // mainSplitContainer
            // 
            this.mainSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainSplitContainer.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.None;
            this.mainSplitContainer.Horizontal = false;
            this.mainSplitContainer.Location = new System.Drawing.Point(10, 20);
            this.mainSplitContainer.Name = "O";
            // 
            // mainSplitContainer.Panel1
            // 
            this.mainSplitContainer.Panel1.Controls.Add(this.descriptionSplitContainer);
            this.mainSplitContainer.Panel1.Padding = new System.Windows.Forms.Padding(4);
            this.mainSplitContainer.Panel1.Text = "splitContainerControl1_Panel1";
            // 
            // mainSplitContainer.Panel2
            // 
            this.mainSplitContainer.Panel2.Controls.Add(this.instanceListView);
            this.mainSplitContainer.Panel2.Controls.Add(this.groupByPanel);
            this.mainSplitContainer.Panel2.Controls.Add(this.instancesLabel);
            this.mainSplitContainer.Panel2.Padding = new System.Windows.Forms.Padding(4, 20, 4, 4);
            this.mainSplitContainer.Panel2.Text = "splitContainerControl1_Panel2";
            this.mainSplitContainer.Size = new System.Drawing.Size(461, 428);
            this.mainSplitContainer.SplitterPosition = 213;
            this.mainSplitContainer.TabIndex = 3;
            this.mainSplitContainer.Text = "splitContainerControl1";
            // 
            // descriptionSplitContainer
            // 
            this.descriptionSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.descriptionSplitContainer.Horizontal = false;
            this.descriptionSplitContainer.Location = new System.Drawing.Point(4, 4);
            this.descriptionSplitContainer.Name = "CC";
            // 
            // descriptionSplitContainer.Panel1
            // 
            this.descriptionSplitContainer.Panel1.Controls.Add(this.CG);
            this.descriptionSplitContainer.Panel1.Padding = new System.Windows.Forms.Padding(1);
            // 
            // descriptionSplitContainer.Panel2
            // 
            this.descriptionSplitContainer.Panel2.Controls.Add(this.callStackControl);
            this.descriptionSplitContainer.Panel2.Controls.Add(this.callStackLabel);
            this.descriptionSplitContainer.Panel2.Padding = new System.Windows.Forms.Padding(4, 21, 4, 4);
            this.descriptionSplitContainer.Size = new System.Drawing.Size(445, 201);
            this.descriptionSplitContainer.SplitterPosition = 65;
            this.descriptionSplitContainer.TabIndex = 5;
            // 
            // CG
            // 
            this.CG.AllowFocus = true;
            this.CG.BorderStyle = GaltaVan.UI.ControlBorderStyle.FixedSingle;
            this.CG.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CG.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.CG.Location = new System.Drawing.Point(1, 1);
            this.CG.Name = "CG";
            this.barManager.SetPopupContextMenu(this.CG, this.popupMenu);
            this.CG.RTF = resources.GetString("CG.RTF");
            this.CG.Size = new System.Drawing.Size(435, 59);
            this.CG.TabIndex = 5;
            this.CG.TabStop = true;
            this.CG.WordWrap = true;
            this.CG.Resize += new System.EventHandler(this.CG_Resize);
            // 
            // callStackControl
            // 
            this.callStackControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.callStackControl.d = false;
            this.callStackControl.Location = new System.Drawing.Point(4, 21);
            this.callStackControl.Name = "CF";
            this.callStackControl.s = null;
            this.callStackControl.Size = new System.Drawing.Size(429, 99);
            this.callStackControl.TabIndex = 1;
            // 
            // callStackLabel
            // 
            this.callStackLabel.Location = new System.Drawing.Point(4, 4);
            this.callStackLabel.Name = "CA";
            this.callStackLabel.Size = new System.Drawing.Size(138, 13);
            this.callStackLabel.TabIndex = 0;
            this.callStackLabel.Text = "Call stack of failed assertion:";
            // 
            // instanceListView
            // 
            this.instanceListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                this.namespaceColumn,
                                                                                this.nameColumn,
                                                                                this.instancesColumn});
            this.instanceListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.instanceListView.FullRowSelect = true;
            this.instanceListView.Location = new System.Drawing.Point(4, 20);
            this.instanceListView.Name = "w";
            this.instanceListView.Size = new System.Drawing.Size(445, 158);
            this.instanceListView.TabIndex = 1;
            this.instanceListView.UseCompatibleStateImageBehavior = false;
            this.instanceListView.View = System.Windows.Forms.View.Details;
            // 
            // namespaceColumn
            // 
            this.namespaceColumn.Text = "Namespace";
            this.namespaceColumn.Width = 120;
            // 
            // nameColumn
            // 
            this.nameColumn.Text = "Name";
            this.nameColumn.Width = 188;
            // 
            // instancesColumn
            // 
            this.instancesColumn.Text = "Instances";
            this.instancesColumn.Width = 95;
            // 
            // groupByPanel
            // 
            this.groupByPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.groupByPanel.Controls.Add(this.groupByClassCheck);
            this.groupByPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.groupByPanel.Location = new System.Drawing.Point(4, 178);
            this.groupByPanel.Name = "Cb";
            this.groupByPanel.Size = new System.Drawing.Size(445, 21);
            this.groupByPanel.TabIndex = 3;
            // 
            // groupByClassCheck
            // 
            this.groupByClassCheck.EditValue = true;
            this.groupByClassCheck.Location = new System.Drawing.Point(3, 2);
            this.groupByClassCheck.Name = "b";
            // 
            // groupByClassCheck.Properties
            // 
            this.groupByClassCheck.Properties.Caption = "Group by class";
            this.groupByClassCheck.Size = new System.Drawing.Size(104, 18);
            this.groupByClassCheck.TabIndex = 2;
            this.groupByClassCheck.CheckedChanged += new System.EventHandler(this.groupByClassCheck_CheckedChanged);
            // 
            // instancesLabel
            // 
            this.instancesLabel.Location = new System.Drawing.Point(8, 4);
            this.instancesLabel.Name = "X";
            this.instancesLabel.Size = new System.Drawing.Size(225, 13);
            this.instancesLabel.TabIndex = 0;
            this.instancesLabel.Text = "Instances identified as potential memory leaks:";
            // 
            // countLabel
            // 
            this.countLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.countLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.countLabel.Location = new System.Drawing.Point(152, 6);
            this.countLabel.Name = "R";
            this.countLabel.Size = new System.Drawing.Size(34, 20);
            this.countLabel.TabIndex = 2;
            this.countLabel.Text = "of 10";
            // 
            // indexSpinEdit
            // 
            this.indexSpinEdit.EditValue = new decimal(new int[] {
                                                          1,
                                                          0,
                                                          0,
                                                          0});
            this.indexSpinEdit.Location = new System.Drawing.Point(94, 6);
            this.indexSpinEdit.Name = "U";
            // 
            // indexSpinEdit.Properties
            // 
            this.indexSpinEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                                                                                                       new DevExpress.XtraEditors.Controls.EditorButton()});
            this.indexSpinEdit.Properties.DisplayFormat.FormatString = "N0";
            this.indexSpinEdit.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.indexSpinEdit.Properties.EditFormat.FormatString = "N0";
            this.indexSpinEdit.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.indexSpinEdit.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Buffered;
            this.indexSpinEdit.Properties.Mask.AutoComplete = DevExpress.XtraEditors.Mask.AutoCompleteType.None;
            this.indexSpinEdit.Properties.Mask.EditMask = "N0";
            this.indexSpinEdit.Properties.MaxValue = new decimal(new int[] {
                                                                    1,
                                                                    0,
                                                                    0,
                                                                    0});
            this.indexSpinEdit.Properties.MinValue = new decimal(new int[] {
                                                                    1,
                                                                    0,
                                                                    0,
                                                                    0});
            this.indexSpinEdit.Size = new System.Drawing.Size(54, 20);
            this.indexSpinEdit.TabIndex = 3;
            this.indexSpinEdit.EditValueChanged += new System.EventHandler(this.indexSpinEdit_EditValueChanged);
            // 
            // popupMenu
            // 
            this.popupMenu.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                                                                                            new DevExpress.XtraBars.LinkPersistInfo(this.copyButton),
                                                                                            new DevExpress.XtraBars.LinkPersistInfo(this.copyAllButton)});
            this.popupMenu.Manager = this.barManager;
            this.popupMenu.Name = "popupMenu";
            // 
            // copyButton
            // 
            this.copyButton.Caption = "Copy";
            this.copyButton.Id = 0;
            this.copyButton.ItemShortcut = new DevExpress.XtraBars.BarShortcut((System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Control));
            this.copyButton.Name = "copyButton";
            this.copyButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.copyButton_ItemClick);
            // 
            // copyAllButton
            // 
            this.copyAllButton.Caption = "Copy All";
            this.copyAllButton.Id = 1;
            this.copyAllButton.ItemShortcut = new DevExpress.XtraBars.BarShortcut((((System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Shift)
                                                                            | System.Windows.Forms.Keys.Control)));
            this.copyAllButton.Name = "copyAllButton";
            this.copyAllButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.copyAllButton_ItemClick);
            // 
            // barManager
            // 
            this.barManager.DockControls.Add(this.barDockControlTop);
            this.barManager.DockControls.Add(this.barDockControlBottom);
            this.barManager.DockControls.Add(this.barDockControlLeft);
            this.barManager.DockControls.Add(this.barDockControlRight);
            this.barManager.Form = this;
            this.barManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
                                                                         this.copyButton,
                                                                         this.copyAllButton});
            this.barManager.MaxItemId = 2;
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControlTop.Location = new System.Drawing.Point(0, 4);
            this.barDockControlTop.Size = new System.Drawing.Size(481, 0);
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControlBottom.Location = new System.Drawing.Point(0, 457);
            this.barDockControlBottom.Size = new System.Drawing.Size(481, 0);
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControlLeft.Location = new System.Drawing.Point(0, 4);
            this.barDockControlLeft.Size = new System.Drawing.Size(0, 453);
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControlRight.Location = new System.Drawing.Point(481, 4);
            this.barDockControlRight.Size = new System.Drawing.Size(0, 453);
            // 
            // hAC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.indexSpinEdit);
            this.Controls.Add(this.countLabel);
            this.Controls.Add(this.assertionGroup);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.Name = "hAC";
            this.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.Size = new System.Drawing.Size(481, 457);
            ((System.ComponentModel.ISupportInitialize)(this.assertionGroup)).EndInit();
            this.assertionGroup.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.mainSplitContainer)).EndInit();
            this.mainSplitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.descriptionSplitContainer)).EndInit();
            this.descriptionSplitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.callStackControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupByPanel)).EndInit();
            this.groupByPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupByClassCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.indexSpinEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenu)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Gets or sets whether the list of instances identified as
        /// potential memory leaks is shown.
        /// </summary>
        [DefaultValue(true)]
        public bool E
        {
            get { return this.showInstanceList; }
            set
            {
                // Only a real change re-renders; hiding Panel2 makes ShowAssertion clear the list
                // instead of filling it.
                if (this.showInstanceList != value)
                {
                    this.showInstanceList = value;
                    if (this.showInstanceList)
                    {
                        this.mainSplitContainer.PanelVisibility = SplitPanelVisibility.Both;
                    }
                    else
                    {
                        this.mainSplitContainer.PanelVisibility = SplitPanelVisibility.Panel1;
                    }
                    this.ShowAssertion(this.currentIndex);
                }
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public MemoryLeak[] K
        {
            get { return this.assertions; }
            set
            {
                // A null assignment becomes an empty array, which puts the control into its
                // no-assertion state below.
                this.assertions = value != null ? value : new MemoryLeak[0];

                // The index is set even without a session, so the assertion is drawn once a
                // session is set.
                if (this.assertions.Length > 0)
                {
                    // Any new array always selects its first assertion.
                    this.currentIndex = 0;

                    // With five assertions this shows "of 5", sets the spin maximum to 5 and its
                    // value to 1.
                    this.countLabel.Visible = (this.assertions.Length != 1);
                    this.countLabel.Text = string.Format(hCJ.W, "of {0}", this.assertions.Length);
                    this.indexSpinEdit.Properties.MaxValue = this.assertions.Length;
                    // currentIndex is set before Value, so the EditValueChanged handler sees Value
                    // equal to currentIndex + 1 and does not render a second time.
                    this.indexSpinEdit.Value = this.currentIndex + 1;
                    this.indexSpinEdit.Enabled = true;
                }
                else
                {
                    // With no assertions the spin is disabled at 1 and the index is -1, so
                    // ShowAssertion shows the placeholder.
                    this.indexSpinEdit.Enabled = false;
                    this.indexSpinEdit.Value = 1;
                    this.countLabel.Visible = false;
                    this.currentIndex = -1;
                }

                // With exactly one assertion there is nothing to choose, so both the spin editor
                // and the count label are hidden.
                if (this.assertions.Length == 1)
                {
                    this.indexSpinEdit.Visible = false;
                    this.countLabel.Visible = false;
                }
                else
                {
                    this.indexSpinEdit.Visible = true;
                }
                this.ShowAssertion(this.currentIndex);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public ProfilerSession y
        {
            get { return this.session; }
            set
            {
                // Rendering waits for a session, so assigning it after K draws the already
                // selected assertion.
                this.session = value;
                this.ShowAssertion(this.currentIndex);
            }
        }

        private void ShowAssertion(int index)
        {
            // Without a session nothing is redrawn, not even the placeholder for index -1.
            if (this.session == null)
            {
                return;
            }

            if (index >= 0)
            {
                // index must be below assertions.Length; the K setter and the spin maximum keep it
                // in range.
                MemoryLeak leak = this.assertions[index];
                CallStack callStack = leak.CallStack;
                CallStackFrame[] allFrames = this.session.GetCallStackFunctions(callStack);
                CallStackFrame[] frames;

                // The first two frames are dropped: five frames give a three-element array holding
                // frames 2 to 4, and two or fewer give an empty array.
                if (allFrames.Length > 2)
                {
                    frames = new CallStackFrame[allFrames.Length - 2];
                    for (int frameIndex = 2; frameIndex < allFrames.Length; frameIndex++)
                    {
                        frames[frameIndex - 2] = allFrames[frameIndex];
                    }
                }
                else
                {
                    frames = new CallStackFrame[0];
                }
                this.callStackControl.bD(frames, callStack.IsTruncated);
                this.CG.RTF = this.CreateAssertionRtf(leak, false);
                // The new RTF changes the text height, so the description panel is resized to
                // match.
                this.UpdateDescriptionHeight();
                if (this.showInstanceList)
                {
                    this.FillInstanceList(leak.GetInstances());
                }
                else
                {
                    this.instanceListView.Items.Clear();
                }
            }
            else
            {
                // Clears the call stack and list and shows bare labels when no assertion is
                // selected.
                this.callStackControl.bD(null, false);
                this.instanceListView.Items.Clear();
                this.CG.RTF = "Assertion: \r\nTypes:";
            }
        }

        private void FillInstanceList(InstanceAndClassPair[] instances)
        {
            // Namespace and nested names come from a NameProvider reached through u.GH.
            NameProvider nameProvider = u.GH.GH().Gx().NameProvider;
            ListViewItem[] items;
            if (this.groupByClassCheck.Checked)
            {
                // Counts instances per ManagedType; instances of types A, A, B give two rows, A
                // with 2 and B with 1, ordered by Hashtable enumeration rather than input order.
                Hashtable classCounts = new Hashtable();
                for (int instanceIndex = 0; instanceIndex < instances.Length; instanceIndex++)
                {
                    ClassCount classCount = classCounts[instances[instanceIndex].Type] as ClassCount;
                    if (classCount == null)
                    {
                        classCounts[instances[instanceIndex].Type] = new ClassCount(1);
                    }
                    else
                    {
                        // ClassCount is a reference type, so incrementing it updates the entry
                        // stored in the table without reassigning it.
                        classCount.Count++;
                    }
                }

                items = new ListViewItem[classCounts.Count];
                int itemIndex = 0;
                foreach (ManagedType type in classCounts.Keys)
                {
                    int count = ((ClassCount)classCounts[type]).Count;
                    items[itemIndex++] = new ListViewItem(new string[] { nameProvider.GetNamespace(type), nameProvider.GetNestedName(type), count.ToString(hCJ.W) });
                }
            }
            else
            {
                // Ungrouped mode gives one row per instance, with the instance id in the third
                // column.
                items = new ListViewItem[instances.Length];
                for (int instanceIndex = 0; instanceIndex < instances.Length; instanceIndex++)
                {
                    ManagedType type = instances[instanceIndex].Type;
                    TypeInstanceId instanceId = instances[instanceIndex].InstanceId;
                    string instanceText = instanceId.ToString("", hCJ.W);
                    items[instanceIndex] = new ListViewItem(new string[] { nameProvider.GetNamespace(type), nameProvider.GetNestedName(type), instanceText });
                }
            }

            // The old rows are cleared only after the new items are built, then added in one
            // AddRange call.
            this.instanceListView.Items.Clear();
            this.instanceListView.Items.AddRange(items);
        }

        private string CreateAssertionRtf(MemoryLeak leak, bool forClipboard)
        {
            string typesText = leak.TypesText;

            bool hasAllowNew = (typesText.IndexOf("Allow (new):") >= 0);
            int indent = (hasAllowNew) ? WideIndent : NormalIndent;
            int tabStop = (hasAllowNew) ? WideTabStop : NormalTabStop;

            System.Text.StringBuilder rtf = new System.Text.StringBuilder();

            // On screen, labels right-align at tabStop and values start at indent; with the normal
            // pair the prefix is "\tqr\tx950\tx1000\fi-1000\li1000 ". Clipboard text has only the
            // left stop at indent.
            if (forClipboard)
            {
                rtf.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, @"\tx{0}\fi-{0}\li{0} ", indent);
            }
            else
            {
                rtf.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, @"\tqr\tx{1}\tx{0}\fi-{0}\li{0} ", indent, tabStop);
            }

            // Bold "Assertion:" label with 60 twips after the paragraph; the screen version needs
            // an extra tab because its first stop is the right-aligned one.
            rtf.Append(@"{\sa60 {\b Assertion:}\tab ");
            if (!forClipboard)
            {
                rtf.Append(@"\tab ");
            }
            // Assertion text is converted from plain text to RTF before it is inserted.
            rtf.Append(RichText.convertPlainTextToRTF(leak.AssertionText));
            rtf.Append(@"\par }");

            // Replaces each "Label:" plus tab with formatted RTF; include and exclude become
            // lowercase italics, indented one extra tab on screen.
            if (forClipboard)
            {
                typesText = typesText.Replace("Types:\t", @"{\b Types:}\tab ");
                typesText = typesText.Replace("Type:\t", @"{\b Type:}\tab ");
                typesText = typesText.Replace("Allow:\t", @"{\b Allow:}\tab ");
                typesText = typesText.Replace("Allow (new):\t", @"{\b Allow (new):}\tab ");
                typesText = typesText.Replace("Include:\t", @"{\i include:}\tab ");
                typesText = typesText.Replace("Exclude:\t", @"{\i exclude:}\tab ");
                // Continuation lines, which start with a tab, become new paragraphs tabbed to the
                // value column.
                typesText = typesText.Replace("\r\n\t", @"\par\tab ");
            }
            else
            {
                typesText = typesText.Replace("Types:\t", @"{\b Types:}\tab\tab ");
                typesText = typesText.Replace("Type:\t", @"{\b Type:}\tab\tab ");
                typesText = typesText.Replace("Allow:\t", @"{\b Allow:}\tab\tab ");
                typesText = typesText.Replace("Allow (new):\t", @"{\b Allow (new):}\tab\tab ");
                typesText = typesText.Replace("Include:\t", @"\tab {\i include:}\tab ");
                typesText = typesText.Replace("Exclude:\t", @"\tab {\i exclude:}\tab ");
                typesText = typesText.Replace("\r\n\t", @"\par\tab\tab ");
            }

            // Runs after the "\r\n\t" replacement; reversing the order would leave a literal tab
            // at the start of continuation lines.
            typesText = typesText.Replace("\r\n", @"\par ");

            rtf.Append(typesText);

            if (forClipboard)
            {

                // Clipboard RTF is parsed with CG's font as the default and rewritten as a
                // complete RTF document; the screen version returns the fragment assigned to
                // CG.RTF.
                RtfParser parser = new RtfParser();
                parser.DefaultFont = this.CG.Font;
                parser.SetRtfString(rtf.ToString());

                RtfWriter writer = new RtfWriter(parser.GetDocumentText());
                return writer.GenerateRTFString();
            }

            return rtf.ToString();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (this.firstPaint)
            {
                this.firstPaint = false;

                // The first paint guarantees a handle, so the description height can finally be
                // measured.
                this.UpdateDescriptionHeight();
            }
        }

        private void UpdateDescriptionHeight()
        {
            if (this.IsHandleCreated)
            {
                // Measures the height the text needs at CG's current width.
                Size bestSize = this.CG.CalcBestSize(TrimDirection.Horizontal);

                int height;
                bool fitsText;

                // Text taller than the cap is clipped to the cap and Panel1 is left unfixed; text
                // that fits fixes Panel1 at its exact height.
                if (bestSize.Height > this.maxDescriptionHeight)
                {
                    height = this.maxDescriptionHeight;
                    fitsText = false;
                }
                else
                {
                    height = bestSize.Height;
                    fitsText = true;
                }

                this.descriptionSplitContainer.FixedPanel = (fitsText) ? SplitFixedPanel.Panel1 : SplitFixedPanel.None;

                int splitterPosition = height + this.splitterOffset;
                // If the splitter is already at the target, both values are bumped by one so the
                // assignment always changes the position, for example 70 becomes 71.
                if (this.descriptionSplitContainer.SplitterPosition == splitterPosition)
                {
                    splitterPosition++;
                    height++;
                }

                this.descriptionSplitContainer.SplitterPosition = splitterPosition;
                
                // Panel1 and CG heights are set directly as well as the splitter position.
                this.descriptionSplitContainer.Panel1.Height = splitterPosition;
                this.CG.Height = height;
            }
        }


        private void indexSpinEdit_EditValueChanged(object sender, EventArgs e)
        {
            // Skips events whose value already matches the current index, such as those raised by
            // K's setter, and any event while the list is empty.
            if (this.indexSpinEdit.Value != (this.currentIndex + 1) && this.assertions.Length > 0)
            {
                // Converts the one-based decimal spin value into the zero-based index.
                this.currentIndex = (int)(this.indexSpinEdit.Value - 1);
                this.ShowAssertion(this.currentIndex);
            }
        }

        private void groupByClassCheck_CheckedChanged(object sender, EventArgs e)
        {
            this.ShowAssertion(this.currentIndex);
        }

        private void assertionGroup_Paint(object sender, PaintEventArgs e)
        {
        }


        private void copyButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Does nothing when no assertion is selected.
            if (this.currentIndex >= 0)
            {
                try
                {
                    MemoryLeak leak = this.assertions[this.currentIndex];
                    string rtf = this.CreateAssertionRtf(leak, true);
                    DataObject dataObject = new DataObject();
                    // Stores RTF plus a plain-text form made of the assertion text, a newline and
                    // the types text.
                    dataObject.SetData(DataFormats.Rtf, rtf);
                    dataObject.SetData(leak.AssertionText + Environment.NewLine + leak.TypesText);
                    ClipboardHelper.SetDataObject(dataObject, true);
                }
                catch(Exception ex)
                {
                    // Fatal exceptions are rethrown; any other clipboard failure is logged as a
                    // warning and the copy is dropped.
                    if (ExceptionManager.IsFatalException(ex))
                    {
                        throw;
                    }

                    Log.Warn("Failed to copy memory assertion data to clipboard.", ex);
                }
            }
        }


        private void copyAllButton_ItemClick(object sender, ItemClickEventArgs e)
        {

        }

        private void CG_Resize(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Mutable counter boxed in the Hashtable so FillInstanceList can increment counts in
        /// place.
        /// </summary>
        private sealed class ClassCount
        {
            internal int Count;
            internal ClassCount(int count)
            {
                this.Count = count;
            }
        }
    }
}
