/*
 * A modal dialog built from DevExpress editors and labels that exposes their texts as string
 * properties, plus a flag for the OK button and a flag that shows or hides a lower group panel.
 * Clicks and edits are passed on through events whose sender is the form, so callers subscribe and
 * read the properties instead of touching the controls. Pressing OK raises a cancelable event, and
 * the dialog closes with OK only if no subscriber cancels. Showing the panel switches the form
 * between two sizes: one captured after the controls are built and one fixed at design time. Both
 * sizes are updated again when the form is DPI- or font-scaled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace l
{   
    /// <summary>
    /// The public members implement FnK, and their texts and events are all backed by the controls
    /// created in InitializeComponent.
    /// </summary>
    public class FnM : Form, FnK
    {
        /// <summary>
        /// Holds the form size with the group panel hidden. It is taken once the controls are built
        /// and retaken after every scaling pass, so hiding the panel restores the current scaled
        /// size.
        /// </summary>
        private System.Drawing.Size normalSize;
        private EventHandler detailsClicked;
        private CancelEventHandler okClicking;
        private EventHandler valueChanged;
        private EventHandler extraRequested;
        
        /// <summary>
        /// Creates a new dialog instance.
        /// </summary>
        public FnM()
        {
            InitializeComponent();
            // InitializeComponent has to run first so that Size already reflects the designed
            // ClientSize when it is copied here.
            normalSize = Size;
        }

        /// <inheritdoc/>
        protected override void ScaleControl(System.Drawing.SizeF factor, BoundsSpecified specified)
        {
            // normalSize is read after base scaling so it holds the new size. expandedSize is
            // scaled by the same factor: at 1.25 it becomes 599x622, because 598.75 rounds up and
            // 622.5 rounds to even under Math.Round.
            base.ScaleControl(factor, specified);
            normalSize = Size;
            expandedSize = new System.Drawing.Size((int)Math.Round(expandedSize.Width * factor.Width),
                                         (int)Math.Round(expandedSize.Height * factor.Height));
        }

        /// <inheritdoc/>
        public string p
        {
            // Each text property reads and writes the control directly, with no separate copy, so
            // a value set here shows at once and user edits are seen on the next read.
            get { return this.lengthRangeTextEdit.Text; }
            set { this.lengthRangeTextEdit.Text = value; }
        }

        /// <inheritdoc/>
        public string S
        {
            get { return this.callStackNameMemoEdit.Text; }
            set { this.callStackNameMemoEdit.Text = value; }
        }

        /// <inheritdoc/>
        public string y
        {
            get { return this.frameTextEdit.Text; }
            set { this.frameTextEdit.Text = value; }
        }

        /// <inheritdoc/>
        public string E
        {
            get { return this.repeatingSequencesMemoEdit.Text; }
            set { this.repeatingSequencesMemoEdit.Text = value; }
        }

        /// <inheritdoc/>
        public string c
        {
            get { return this.noteSentence.Text; }
            set { this.noteSentence.Text = value; }
        }

        /// <inheritdoc/>
        public bool R
        {
            // Setting R enables or disables the OK button only. Cancel stays available either way.
            get { return this.btnOK.Enabled; }
            set { this.btnOK.Enabled = value; }
        }

        /// <summary>
        /// Design-time outer size used when the panel is shown. It is a field initializer, so it is
        /// set before the constructor and before any ScaleControl call.
        /// </summary>
        private System.Drawing.Size expandedSize = new System.Drawing.Size(479, 498);

        /// <inheritdoc/>
        public bool t { get { return groupControl1.Visible; } 
            set 
            {
                if(value)
                {
                    // The panel sits at y=260 with height 155, which runs past the 350-pixel
                    // client height, so the form must grow before the panel can be seen. The
                    // buttons and link are anchored Bottom|Left, so they move down by the same
                    // amount.
                    Size = expandedSize;
                } 
                else
                {
                    Size = this.normalSize;
                }
                groupControl1.Visible = value;
            } 
        }

        /// <inheritdoc/>
        public string m
        {
            get { return this.lblDetailsSentence.Text; }
            set { this.lblDetailsSentence.Text = value; }
        }
        
        /// <summary>
        /// Occurs when the user clicks the button in the group panel.
        /// </summary>
        public event EventHandler Q
        {
            // Swaps the delegate with compare-and-exchange and retries until no other thread has
            // replaced it in between. The other event accessors below use the same pattern.
            add { EventHandler current, original, combined; do { current = this.detailsClicked; original = current; combined = original + value; }
            while (global::System.Threading.Interlocked.CompareExchange<EventHandler>(
            ref this.detailsClicked, combined, current) != current); }
            remove { EventHandler current, original, combined; do { current = this.detailsClicked; original = current; combined = original - value; } 
            while (global::System.Threading.Interlocked.CompareExchange<EventHandler>(
            ref this.detailsClicked, combined, current) != current); }
        }

        /// <summary>
        /// Occurs when the user clicks the OK button.
        /// </summary>
        public event CancelEventHandler j
        {
            add { CancelEventHandler current, original, combined; do { current = this.okClicking; original = current; combined = original + value; } 
            while (global::System.Threading.Interlocked.CompareExchange<CancelEventHandler>
            (ref this.okClicking, combined, current) != current); }
            remove { CancelEventHandler current, original, combined; do { current = this.okClicking; original = current; combined = original - value; } 
            while (global::System.Threading.Interlocked.CompareExchange<CancelEventHandler>
            (ref this.okClicking, combined, current) != current); }
        }

        /// <summary>
        /// Occurs when the text of one of the edit boxes changes.
        /// </summary>
        public event EventHandler h
        {
            add { EventHandler current, original, combined; do { current = this.valueChanged; original = current; combined = original + value; } 
            while (global::System.Threading.Interlocked.CompareExchange<EventHandler>
            (ref this.valueChanged, combined, current) != current); }
            remove { EventHandler current, original, combined; do { current = this.valueChanged; original = current; combined = original - value; } 
            while (global::System.Threading.Interlocked.CompareExchange<EventHandler>
            (ref this.valueChanged, combined, current) != current); }
        }

        public event EventHandler f
        {
            add { EventHandler current, original, combined; do { current = this.extraRequested; original = current; combined = original + value; } 
            while (global::System.Threading.Interlocked.CompareExchange<EventHandler>
            (ref this.extraRequested, combined, current) != current); }
            remove { EventHandler current, original, combined; do { current = this.extraRequested; original = current; combined = original - value; } 
            while (global::System.Threading.Interlocked.CompareExchange<EventHandler>
            (ref this.extraRequested, combined, current) != current); }
        }

        private void RaiseExtraRequested(object sender, EventArgs e)
        {
            EventHandler handler;
            // The delegate is copied into a local first, so an unsubscribe between the null check
            // and the call cannot cause a null call.
            if ((handler = this.extraRequested) == null) { return; }
            handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// This handler and the TextChanged handler below are both attached to
        /// callStackNameMemoEdit and lengthRangeTextEdit. Either editor event raises h with the
        /// form as sender and empty arguments.
        /// </summary>
        private void oldIssueNameLengthTextBox_EditValueChanged(object sender, EventArgs e)
        {
            EventHandler handler;
            if ((handler = this.valueChanged) == null) { return; }
            handler(this, EventArgs.Empty);
        }

        private void oldIssueNameLengthTextBox_TextChanged(object sender, EventArgs e)
        {
            EventHandler handler;
            if ((handler = this.valueChanged) == null) { return; }
            handler(this, EventArgs.Empty);
        }

        private void BtnDetails_Click(object sender, EventArgs e)
        {
            EventHandler handler;
            if ((handler = this.detailsClicked) == null) { return; }
            handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// btnOK has no DialogResult of its own, unlike btnCancel, so the dialog closes only
        /// through the assignment at the end of this method. It is also the AcceptButton, so Enter
        /// follows the same path.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            CancelEventHandler handler;
            if ((handler = this.okClicking) != null)
            {
                CancelEventArgs args = new CancelEventArgs();
                handler(this, args);
                // A subscriber that sets Cancel keeps the dialog open, for example after rejecting
                // the entered values. Later subscribers in the same invocation list still run, and
                // all of them share the same args.
                if (args.Cancel) { return; }
            }
            // Setting DialogResult on a form shown modally closes it and returns OK to the caller
            // of ShowDialog.
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void helpAndSupportLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Fhu.Dq();
        }

        # region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                // components is disposed only when non-null, and only on the disposing path.
                // Finalizer calls go straight to the base class.
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }

            base.Dispose(disposing);        
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
		private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
             new System.ComponentModel.ComponentResourceManager(typeof(FnM));
            this.firstCallStackSentence = new DevExpress.XtraEditors.LabelControl();
            this.descriptionLabel = new DevExpress.XtraEditors.LabelControl();
            this.callStackNameMemoEdit = new DevExpress.XtraEditors.MemoEdit();
            this.lblCallStackName = new DevExpress.XtraEditors.LabelControl();
            this.lengthRangeTextEdit = new DevExpress.XtraEditors.TextEdit();
            this.lblCallStackLength = new DevExpress.XtraEditors.LabelControl();
            this.headerSentence = new DevExpress.XtraEditors.LabelControl();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.noteSentence = new DevExpress.XtraEditors.LabelControl();
            this.helpAndSupportLinkLabel = new System.Windows.Forms.LinkLabel();
            this.repeatingSequencesMemoEdit = new DevExpress.XtraEditors.MemoEdit();
            this.lblRepeatingSequences = new DevExpress.XtraEditors.LabelControl();
            this.frameTextEdit = new DevExpress.XtraEditors.TextEdit();
            this.lblGroupTitle = new DevExpress.XtraEditors.LabelControl();
            this.lblDetailsSentence = new DevExpress.XtraEditors.LabelControl();
            this.BtnDetails = new DevExpress.XtraEditors.SimpleButton();
            this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
            ((System.ComponentModel.ISupportInitialize)(this.callStackNameMemoEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lengthRangeTextEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repeatingSequencesMemoEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.frameTextEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
            this.groupControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // firstCallStackSentence
            // 
            this.firstCallStackSentence.AllowHtmlString = true;
            this.firstCallStackSentence.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.firstCallStackSentence.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.firstCallStackSentence.Location = new System.Drawing.Point(12, 88);
            this.firstCallStackSentence.Name = Fng.W(8, 1030887583, typeof(GaltaVan.NetMemProfiler.ViewModels.CallStackDetailsItem));
            this.firstCallStackSentence.Size = new System.Drawing.Size(449, 28);
            this.firstCallStackSentence.TabIndex = 2;
            this.firstCallStackSentence.Text = GaltaVan.NetMemProfiler.ViewModels.SortableProfilerBrowserViewModel.f(10, 0, '~', 976198243);
            this.firstCallStackSentence.Visible = false;
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.AllowHtmlString = true;
            this.descriptionLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.descriptionLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.descriptionLabel.Location = new System.Drawing.Point(12, 40);
            this.descriptionLabel.Name = GaltaVan.NetMemProfiler.Controls.AbandonedSessionFilesForm.C(1655562400, 4, 'f');
            this.descriptionLabel.Size = new System.Drawing.Size(449, 42);
            this.descriptionLabel.TabIndex = 1;
            this.descriptionLabel.Text = resources.GetString(GaltaVan.Charts.VerticalLineRenderableSeries.a(null, 2, 1608755158, 11));
            // 
            // callStackNameMemoEdit
            // 
            this.callStackNameMemoEdit.EditValue = GaltaVan.NetMemProfiler.RealTime.Presenters.TypeGcPlotter.M
                (1142506321, 5, 6);
            this.callStackNameMemoEdit.Location = new System.Drawing.Point(12, 183);
            this.callStackNameMemoEdit.Name = GaltaVan.NetMemProfiler.RealTime.Presenters.TypeGcPlotter.M
                (1142506339, 8, 6);
            this.callStackNameMemoEdit.Properties.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.callStackNameMemoEdit.Size = new System.Drawing.Size(449, 44);
            this.callStackNameMemoEdit.TabIndex = 6;
            this.callStackNameMemoEdit.EditValueChanged += 
                new System.EventHandler(this.oldIssueNameLengthTextBox_EditValueChanged);
            this.callStackNameMemoEdit.TextChanged += 
                new System.EventHandler(this.oldIssueNameLengthTextBox_TextChanged);
            // 
            // lblCallStackName
            // 
            this.lblCallStackName.Location = new System.Drawing.Point(12, 165);
            this.lblCallStackName.Name = GaltaVan.NetMemProfiler.ViewModels.ReferrersNode.NodeKey.o(600317902, 14, null, 8);
            this.lblCallStackName.Size = new System.Drawing.Size(82, 13);
            this.lblCallStackName.TabIndex = 5;
            this.lblCallStackName.Text = GaltaVan.NetMemProfiler.Presenters.IgnoreAnalysisIssuePresenter.H(null, 0, 1002963572);
            // 
            // lengthRangeTextEdit
            // 
            this.lengthRangeTextEdit.EditValue = GaltaVan.NetMemProfiler.RealTime.Presenters.TypeGcPlotter.M
                (1142506323, 8, 4);
            this.lengthRangeTextEdit.Location = new System.Drawing.Point(12, 139);
            this.lengthRangeTextEdit.Name = GaltaVan.Charts.VerticalLineRenderableSeries.a(null, 8, 1608755141, 30);
            this.lengthRangeTextEdit.Size = new System.Drawing.Size(449, 20);
            this.lengthRangeTextEdit.TabIndex = 4;
            this.lengthRangeTextEdit.EditValueChanged += 
                new System.EventHandler(this.oldIssueNameLengthTextBox_EditValueChanged);
            this.lengthRangeTextEdit.TextChanged += 
                new System.EventHandler(this.oldIssueNameLengthTextBox_TextChanged);
            // 
            // lblCallStackLength
            // 
            this.lblCallStackLength.Location = new System.Drawing.Point(12, 120);
            this.lblCallStackLength.Name = 
                GaltaVan.NetMemProfiler.Presenters.IgnoreAnalysisIssuePresenter.H(null, 3, 1002962970);
            this.lblCallStackLength.Size = new System.Drawing.Size(91, 13);
            this.lblCallStackLength.TabIndex = 3;
            this.lblCallStackLength.Text = 
                GaltaVan.NetMemProfiler.Presenters.IgnoreAnalysisIssuePresenter.H(null, 5, 1002963549);
            // 
            // headerSentence
            // 
            this.headerSentence.AllowHtmlString = true;
            this.headerSentence.Location = new System.Drawing.Point(12, 12);
            this.headerSentence.Name = 
                Fng.W(0, 1030887579, typeof(GaltaVan.NetMemProfiler.Views.RemoteFileBrowserWindow));
            this.headerSentence.Size = new System.Drawing.Size(253, 14);
            this.headerSentence.TabIndex = 0;
            this.headerSentence.Text = 
                GaltaVan.NetMemProfiler.ViewModels.SortableProfilerBrowserViewModel.f(4, 2, 'N', 976198652);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = 
                ((System.Windows.Forms.AnchorStyles)
                ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnCancel.Location = new System.Drawing.Point(390, 300);
            this.btnCancel.Name = 
                GaltaVan.NetMemProfiler.RealTime.Presenters.TypeGcPlotter.M(1142505665, 14, 3);
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Text = Fng.W(1, 1030887442, typeof(GaltaVan.NetMemProfiler.Visualization.InstanceGraphPresenter.kp));
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)
                ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnOK.Location = new System.Drawing.Point(309, 300);
            this.btnOK.Name = GaltaVan.NetMemProfiler.RealTime.Presenters.TypeGcPlotter.M(1142506326, 0, 5);
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 9;
            this.btnOK.Text = GaltaVan.NetMemProfiler.Visualization.EdgeAppearance.R(null, 696938616, 8);
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // noteSentence
            // 
            this.noteSentence.AllowHtmlString = true;
            this.noteSentence.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.noteSentence.Location = new System.Drawing.Point(12, 232);
            this.noteSentence.Name = GaltaVan.NetMemProfiler.Presenters.IgnoreAnalysisIssuePresenter.H(null, 1, 1002962972);
            this.noteSentence.Size = new System.Drawing.Size(449, 28);
            this.noteSentence.TabIndex = 7;
            this.noteSentence.Text = GaltaVan.WinInterop.AdvApi.Constants.K('è', 1, 1107787507);
            // 
            // helpAndSupportLinkLabel
            // 
            this.helpAndSupportLinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)
                ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.helpAndSupportLinkLabel.AutoSize = true;
            this.helpAndSupportLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(31, 40);
            this.helpAndSupportLinkLabel.Location = new System.Drawing.Point(12, 330);
            this.helpAndSupportLinkLabel.Name = Fng.W(6, 1030887737, typeof(GaltaVan.NetMemProfiler.Settings.SessionSettingsPage));
            this.helpAndSupportLinkLabel.Size = new System.Drawing.Size(372, 17);
            this.helpAndSupportLinkLabel.TabIndex = 11;
            this.helpAndSupportLinkLabel.TabStop = true;
            this.helpAndSupportLinkLabel.Text = GaltaVan.NetMemProfiler.Visualization.EdgeAppearance.R(null, 696939091, 1);
            this.helpAndSupportLinkLabel.UseCompatibleTextRendering = true;
            this.helpAndSupportLinkLabel.LinkClicked += 
                new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.helpAndSupportLinkLabel_LinkClicked);
            // 
            // repeatingSequencesMemoEdit
            // 
            this.repeatingSequencesMemoEdit.EditValue = GaltaVan.NetMemProfiler.RealTime.Presenters.TypeGcPlotter.M
                (1142506327, 15, 0);
            this.repeatingSequencesMemoEdit.Location = new System.Drawing.Point(7, 71);
            this.repeatingSequencesMemoEdit.Name = GaltaVan.WinInterop.AdvApi.Constants.K(';', 3, 1107787275);
            this.repeatingSequencesMemoEdit.Properties.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.repeatingSequencesMemoEdit.Size = new System.Drawing.Size(438, 44);
            this.repeatingSequencesMemoEdit.TabIndex = 3;
            // 
            // lblRepeatingSequences
            // 
            this.lblRepeatingSequences.Location = new System.Drawing.Point(7, 52);
            this.lblRepeatingSequences.Name = Fng.W(6, 1030887577, typeof(GaltaVan.NetMemProfiler.Presenters.ProfilerMainPresenter.pd));
            this.lblRepeatingSequences.Size = new System.Drawing.Size(225, 13);
            this.lblRepeatingSequences.TabIndex = 2;
            this.lblRepeatingSequences.Text = GaltaVan.NetMemProfiler.ViewModels.SortableProfilerBrowserViewModel.f(3, 5, 'm', 976198577);
            // 
            // frameTextEdit
            // 
            this.frameTextEdit.EditValue = GaltaVan.NetMemProfiler.RealTime.Presenters.TypeGcPlotter.M(1142506320, 0, 7);
            this.frameTextEdit.Location = new System.Drawing.Point(7, 26);
            this.frameTextEdit.Name = GaltaVan.NetMemProfiler.Presenters.IgnoreAnalysisIssuePresenter.H(null, 0, 1002963501);
            this.frameTextEdit.Size = new System.Drawing.Size(438, 20);
            this.frameTextEdit.TabIndex = 1;
            // 
            // lblGroupTitle
            // 
            this.lblGroupTitle.Location = new System.Drawing.Point(7, 7);
            this.lblGroupTitle.Name = GaltaVan.NetMemProfiler.Presenters.IgnoreAnalysisIssuePresenter.H(null, 8, 1002962969);
            this.lblGroupTitle.Size = new System.Drawing.Size(234, 13);
            this.lblGroupTitle.TabIndex = 0;
            this.lblGroupTitle.Text = GaltaVan.NetMemProfiler.Presenters.IgnoreAnalysisIssuePresenter.H(null, 8, 1002963497);
            // 
            // lblDetailsSentence
            // 
            this.lblDetailsSentence.Location = new System.Drawing.Point(7, 125);
            this.lblDetailsSentence.Name = GaltaVan.Charts.VerticalLineRenderableSeries.a(null, 5, 1608755148, 8);
            this.lblDetailsSentence.Size = new System.Drawing.Size(182, 13);
            this.lblDetailsSentence.TabIndex = 4;
            this.lblDetailsSentence.Text = GaltaVan.NetMemProfiler.Visualization.EdgeAppearance.R(null, 696938574, 1);
            // 
            // BtnDetails
            // 
            this.BtnDetails.Location = new System.Drawing.Point(293, 121);
            this.BtnDetails.Name = 
                GaltaVan.Charts.VerticalLineRenderableSeries.a(null, 7, 1608755138, 13);
            this.BtnDetails.Size = new System.Drawing.Size(152, 23);
            this.BtnDetails.TabIndex = 5;
            this.BtnDetails.Text = GaltaVan.NetMemProfiler.Visualization.EdgeAppearance.R(null, 696938534, 1);
            this.BtnDetails.Click += new System.EventHandler(this.BtnDetails_Click);
            // 
            // groupControl1
            // 
            this.groupControl1.Controls.Add(this.lblGroupTitle);
            this.groupControl1.Controls.Add(this.BtnDetails);
            this.groupControl1.Controls.Add(this.frameTextEdit);
            this.groupControl1.Controls.Add(this.lblDetailsSentence);
            this.groupControl1.Controls.Add(this.lblRepeatingSequences);
            this.groupControl1.Controls.Add(this.repeatingSequencesMemoEdit);
            this.groupControl1.Location = new System.Drawing.Point(9, 260);
            this.groupControl1.Name = GaltaVan.NetMemProfiler.Presenters.IgnoreAnalysisIssuePresenter.H(null, 2, 1002963479);
            this.groupControl1.ShowCaption = false;
            this.groupControl1.Size = new System.Drawing.Size(452, 155);
            this.groupControl1.TabIndex = 8;
            this.groupControl1.Visible = false;
            // 
            // FnM
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(473, 350);
            this.Controls.Add(this.groupControl1);
            this.Controls.Add(this.helpAndSupportLinkLabel);
            this.Controls.Add(this.noteSentence);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.headerSentence);
            this.Controls.Add(this.callStackNameMemoEdit);
            this.Controls.Add(this.lblCallStackName);
            this.Controls.Add(this.lengthRangeTextEdit);
            this.Controls.Add(this.lblCallStackLength);
            this.Controls.Add(this.firstCallStackSentence);
            this.Controls.Add(this.descriptionLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject(GaltaVan.NetMemProfiler.ViewModels.SortableProfilerBrowserViewModel.f(4, 0, '*', 976197948))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = GaltaVan.WinInterop.AdvApi.Constants.K('»', 8, 1107787292);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = GaltaVan.NetMemProfiler.ViewModels.SortableProfilerBrowserViewModel.f(8, 6, 'Ã', 976198503);
            ((System.ComponentModel.ISupportInitialize)(this.callStackNameMemoEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lengthRangeTextEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repeatingSequencesMemoEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.frameTextEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
            this.groupControl1.ResumeLayout(false);
            this.groupControl1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.LabelControl firstCallStackSentence;
        private DevExpress.XtraEditors.LabelControl descriptionLabel;
        /// <summary>
        /// Backs S and raises h when edited. Unlike the group panel editors, it is always visible.
        /// </summary>
        private DevExpress.XtraEditors.MemoEdit callStackNameMemoEdit;
        private DevExpress.XtraEditors.LabelControl lblCallStackName;
        private DevExpress.XtraEditors.TextEdit lengthRangeTextEdit;
        private DevExpress.XtraEditors.LabelControl lblCallStackLength;
        private DevExpress.XtraEditors.LabelControl headerSentence;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private DevExpress.XtraEditors.LabelControl noteSentence;
        private System.Windows.Forms.LinkLabel helpAndSupportLinkLabel;
        /// <summary>
        /// Backs E. It lives inside groupControl1, so it is visible only while t is true, and its
        /// edits do not raise h.
        /// </summary>
        private DevExpress.XtraEditors.MemoEdit repeatingSequencesMemoEdit;
        private DevExpress.XtraEditors.LabelControl lblRepeatingSequences;
        /// <summary>
        /// Backs y. It is inside the group panel and, like the memo above, is not wired to the
        /// change handlers.
        /// </summary>
        private DevExpress.XtraEditors.TextEdit frameTextEdit;
        private DevExpress.XtraEditors.LabelControl lblGroupTitle;
        private DevExpress.XtraEditors.LabelControl lblDetailsSentence;
        private DevExpress.XtraEditors.SimpleButton BtnDetails;
        /// <summary>
        /// Container for the group title, frame edit, repeating-sequences memo, details label and
        /// details button. It starts hidden and is shown or hidden only through t.
        /// </summary>
        private DevExpress.XtraEditors.GroupControl groupControl1;

        #endregion
    }
}
