/*
 * A dialog through which a presenter asks which abandoned session folders to remove, reading the
 * answer back as a SessionFolderFilter. The presenter fills the dialog through
 * SetLatestSessionFolder and the Enabled and Text properties, then reads FolderFilter after the
 * dialog closes. Four CheckEdits share RadioGroupIndex 0 and act as one radio group, and two
 * sub-controls refine the "all" and "latest" choices. Pressing OK raises ClosingDialog so handlers
 * can veto closing; the Close button closes through its own DialogResult.Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using GaltaVan.Profiler.Presenters;

namespace NetMemProfilerBase
{
	public class AbandonedSessionFilesForm : Form, IAbandonedSessionFilesDialogView
	{
		private System.ComponentModel.IContainer components = null;

		#region IAbandonedSessionFilesDialogView Members

		public event CancelEventHandler ClosingDialog;

		/// <summary>
		/// Example: a folder 60 days old gives a limit of latest + 730 days, which is now + 670
		/// days and is kept. A folder 500 days old gives now + 230 days, so the limit is raised to
		/// now + 365 days. The label and limit checkbox start hidden, and nothing here hides them
		/// again.
		/// </summary>
		public void SetLatestSessionFolder(DateTime? latestFolderDate)
		{
			if (latestFolderDate.HasValue)
			{
				m_latestOrFilterLabel.Text = String.Format(ProfilerCultureInfo.CurrentCulture,
					Resources.AbandonedSessionFilesFormLatestFolderMessage, latestFolderDate);
				// Only folders older than 30 days reveal the limit option.
				if (DateTime.Now - latestFolderDate.Value > TimeSpan.FromDays(30))
				{
					DateTime limitDate = latestFolderDate.Value + TimeSpan.FromDays(365 * 2);
					if (limitDate < DateTime.Now + TimeSpan.FromDays(365))
						limitDate = DateTime.Now + TimeSpan.FromDays(365);
					labelControl2.Text = String.Format(ProfilerCultureInfo.CurrentCulture,
						Resources.AbandonedSessionFilesFormLatestFilterDateMessage, latestFolderDate.Value + TimeSpan.FromDays(365), limitDate);
					labelControl2.Visible = true;
					m_showTotalRowHeightLimitCheckbox.Visible = true;
				}
			}
			else
			{
				m_latestOrFilterLabel.Text = Resources.AbandonedSessionFilesFormNoLatestFolderMessage;
			}
		}

		/// <summary>
		/// The getter tests the radios in a fixed order. The limit checkbox counts only while
		/// visible, because it starts checked and would otherwise turn every "all" choice into
		/// AllSessionsWithLimit.
		/// </summary>
		public SessionFolderFilter FolderFilter
		{
			get
			{
				if (m_allFilterCheckBox.Checked)
				{
					if (m_showTotalRowHeightLimitCheckbox.Visible && m_showTotalRowHeightLimitCheckbox.Checked)
						return SessionFolderFilter.AllSessionsWithLimit;
					return SessionFolderFilter.AllSessions;
				}
				else if (m_allLastFilterCheckBox.Checked)
					return SessionFolderFilter.AllLast;
				else if (m_latestCheckBox.Checked)
					return m_latestFilterCheckBox.Checked ? SessionFolderFilter.OneLast : SessionFolderFilter.OneLastUnfiltered;
				else
					return SessionFolderFilter.Filtered;
			}
			set
			{
				switch (value)
				{
					// Both values check the same radio and leave the limit checkbox as it is, so
					// the getter may return the other value.
					case SessionFolderFilter.AllSessions:
					case SessionFolderFilter.AllSessionsWithLimit:
						m_allFilterCheckBox.Checked = true;
						break;
					case SessionFolderFilter.AllLast:
						m_allLastFilterCheckBox.Checked = true;
						break;
					// OneLast and OneLastUnfiltered share one radio button and differ only by the
					// sub-checkbox. The getter reads the sub-checkbox to tell them apart.
					case SessionFolderFilter.OneLast:
						m_latestCheckBox.Checked = true;
						m_latestFilterCheckBox.Checked = true;
						break;
					case SessionFolderFilter.OneLastUnfiltered:
						m_latestCheckBox.Checked = true;
						m_latestFilterCheckBox.Checked = false;
						break;
					case SessionFolderFilter.Filtered:
						m_filterCheckBox.Checked = true;
						break;
				}
			}
		}

		public bool FilterOptionEnabled
		{
			get { return false; }
			set { }
		}

		/// <summary>
		/// The radio and its sub-checkbox are enabled together, but the getter reads only the
		/// radio.
		/// </summary>
		public bool LatestFilterEnabled
		{
			get { return m_latestCheckBox.Enabled; }
			set
			{
				m_latestCheckBox.Enabled = value;
				m_latestFilterCheckBox.Enabled = value;
			}
		}

		/// <summary>
		/// The text box is enabled with its radio, and the getter reads only the radio.
		/// </summary>
		public bool AllLastFilterEnabled
		{
			get { return m_allLastFilterCheckBox.Enabled; }
			set
			{
				m_allLastFilterCheckBox.Enabled = value;
				m_latestFilterInfoTextEdit.Enabled = value;
			}
		}

		public string AllLastFilterText
		{
			get { return m_latestFilterInfoTextEdit.Text; }
			set { m_latestFilterInfoTextEdit.Text = value; }
		}

		void IAbandonedSessionFilesDialogView.CloseView()
		{
			Close();
		}

		#endregion
		public AbandonedSessionFilesForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// The OK button has no DialogResult of its own, so only the assignment below closes the
		/// modal dialog. Enter also comes here because the button is the AcceptButton. A subscriber
		/// that sets Cancel keeps the dialog open.
		/// </summary>
		private void okButton_Click(object sender, System.EventArgs e)
		{
			CancelEventArgs args = new CancelEventArgs();
			if (ClosingDialog != null)
				ClosingDialog(this, args);
			if (!args.Cancel)
			{
				this.DialogResult = DialogResult.OK;
			}
		}

		private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			HelpManager.ShowAbandonedSessionFilesHelp();
		}

		private void textEdit1_EditValueChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AbandonedSessionFilesForm));
			this.m_cancelButton = new System.Windows.Forms.Button();
			this.m_okButton = new System.Windows.Forms.Button();
			this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
			this.m_latestOrFilterLabel = new DevExpress.XtraEditors.LabelControl();
			this.m_allFilterCheckBox = new DevExpress.XtraEditors.CheckEdit();
			this.m_allLastFilterCheckBox = new DevExpress.XtraEditors.CheckEdit();
			this.m_filterCheckBox = new DevExpress.XtraEditors.CheckEdit();
			this.m_latestCheckBox = new DevExpress.XtraEditors.CheckEdit();
			this.m_latestFilterCheckBox = new DevExpress.XtraEditors.CheckEdit();
			this.m_AbandonedSessionFilesFormFilterLabel = new DevExpress.XtraEditors.LabelControl();
			this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
			this.m_latestFilterInfoLabel = new DevExpress.XtraEditors.LabelControl();
			this.m_latestFilterInfoTextEdit = new DevExpress.XtraEditors.TextEdit();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.groupControl1 = new DevExpress.XtraEditors.PanelControl();
			this.m_showTotalRowHeightLimitCheckbox = new DevExpress.XtraEditors.CheckEdit();
			this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
			((System.ComponentModel.ISupportInitialize)(this.m_allFilterCheckBox.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_allLastFilterCheckBox.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_filterCheckBox.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_latestCheckBox.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_latestFilterCheckBox.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_latestFilterInfoTextEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
			this.groupControl1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_showTotalRowHeightLimitCheckbox.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// m_cancelButton
			// 
			this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_cancelButton.Location = new System.Drawing.Point(378, 14);
			this.m_cancelButton.Name = "m_cancelButton";
			this.m_cancelButton.Size = new System.Drawing.Size(75, 23);
			this.m_cancelButton.TabIndex = 12;
			this.m_cancelButton.Text = Resources.CloseButtonName;
			// 
			// m_okButton
			// 
			this.m_okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_okButton.Location = new System.Drawing.Point(297, 14);
			this.m_okButton.Name = "m_okButton";
			this.m_okButton.Size = new System.Drawing.Size(75, 23);
			this.m_okButton.TabIndex = 11;
			this.m_okButton.Text = Resources.RemoveButtonName;
			this.m_okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// labelControl1
			// 
			this.labelControl1.AllowHtmlString = true;
			this.labelControl1.Location = new System.Drawing.Point(12, 12);
			this.labelControl1.Name = "labelControl1";
			this.labelControl1.Size = new System.Drawing.Size(292, 15);
			this.labelControl1.TabIndex = 0;
			this.labelControl1.Text = Resources.AbandonedSessionFilesFormInfoText;
			// 
			// m_latestOrFilterLabel
			// 
			this.m_latestOrFilterLabel.AllowHtmlString = true;
			this.m_latestOrFilterLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.m_latestOrFilterLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.m_latestOrFilterLabel.Location = new System.Drawing.Point(12, 32);
			this.m_latestOrFilterLabel.Name = "m_latestOr";
			this.m_latestOrFilterLabel.Size = new System.Drawing.Size(441, 56);
			this.m_latestOrFilterLabel.TabIndex = 1;
			this.m_latestOrFilterLabel.Text = resources.GetString("m_latestOr.Text");
			// 
			// m_allFilterCheckBox
			// 
			this.m_allFilterCheckBox.EditValue = true;
			this.m_allFilterCheckBox.Location = new System.Drawing.Point(12, 89);
			this.m_allFilterCheckBox.Name = "m_allFilterCheckBox";
			this.m_allFilterCheckBox.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.m_allFilterCheckBox.Properties.Appearance.Options.UseFont = true;
			this.m_allFilterCheckBox.Properties.Caption = Resources.AbandonedSessionFilesFormAllFilterPrefix;
			this.m_allFilterCheckBox.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
			this.m_allFilterCheckBox.Properties.RadioGroupIndex = 0;
			this.m_allFilterCheckBox.Size = new System.Drawing.Size(231, 19);
			this.m_allFilterCheckBox.TabIndex = 2;
			// 
			// m_allLastFilterCheckBox
			// 
			this.m_allLastFilterCheckBox.Location = new System.Drawing.Point(12, 180);
			this.m_allLastFilterCheckBox.Name = "m_allLastFilterCheckBox";
			this.m_allLastFilterCheckBox.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.m_allLastFilterCheckBox.Properties.Appearance.Options.UseFont = true;
			this.m_allLastFilterCheckBox.Properties.Caption = Resources.AbandonedSessionFilesFormAllLastFilterPrefix;
			this.m_allLastFilterCheckBox.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
			this.m_allLastFilterCheckBox.Properties.RadioGroupIndex = 0;
			this.m_allLastFilterCheckBox.Size = new System.Drawing.Size(287, 19);
			this.m_allLastFilterCheckBox.TabIndex = 4;
			this.m_allLastFilterCheckBox.TabStop = false;
			// 
			// m_filterCheckBox
			// 
			this.m_filterCheckBox.Location = new System.Drawing.Point(12, 283);
			this.m_filterCheckBox.Name = "m_filterCheckBox";
			this.m_filterCheckBox.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.m_filterCheckBox.Properties.Appearance.Options.UseFont = true;
			this.m_filterCheckBox.Properties.Caption = Resources.AbandonedSessionFilesFormFilterPrefix;
			this.m_filterCheckBox.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
			this.m_filterCheckBox.Properties.RadioGroupIndex = 0;
			this.m_filterCheckBox.Size = new System.Drawing.Size(200, 19);
			this.m_filterCheckBox.TabIndex = 9;
			this.m_filterCheckBox.TabStop = false;
			// 
			// m_latestCheckBox
			// 
			this.m_latestCheckBox.Location = new System.Drawing.Point(12, 240);
			this.m_latestCheckBox.Name = "m_latestCheckBox";
			this.m_latestCheckBox.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.m_latestCheckBox.Properties.Appearance.Options.UseFont = true;
			this.m_latestCheckBox.Properties.Caption = Resources.AbandonedSessionFilesFormLatestPrefix;
			this.m_latestCheckBox.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
			this.m_latestCheckBox.Properties.RadioGroupIndex = 0;
			this.m_latestCheckBox.Size = new System.Drawing.Size(348, 19);
			this.m_latestCheckBox.TabIndex = 7;
			this.m_latestCheckBox.TabStop = false;
			// 
			// m_latestFilterCheckBox
			// 
			this.m_latestFilterCheckBox.EditValue = true;
			this.m_latestFilterCheckBox.Location = new System.Drawing.Point(28, 259);
			this.m_latestFilterCheckBox.Name = "m_latestFilter";
			this.m_latestFilterCheckBox.Properties.Caption = Resources.AbandonedSessionFilesFormLatestFilterPrefix;
			this.m_latestFilterCheckBox.Size = new System.Drawing.Size(216, 19);
			this.m_latestFilterCheckBox.TabIndex = 8;
			// 
			// m_AbandonedSessionFilesFormFilterLabel
			// 
			this.m_AbandonedSessionFilesFormFilterLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
			this.m_AbandonedSessionFilesFormFilterLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.m_AbandonedSessionFilesFormFilterLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
			this.m_AbandonedSessionFilesFormFilterLabel.Location = new System.Drawing.Point(30, 303);
			this.m_AbandonedSessionFilesFormFilterLabel.Name = "m_AbandonedSessionFilesFormFilterLabel";
			this.m_AbandonedSessionFilesFormFilterLabel.Size = new System.Drawing.Size(365, 33);
			this.m_AbandonedSessionFilesFormFilterLabel.TabIndex = 10;
			this.m_AbandonedSessionFilesFormFilterLabel.Text = Resources.AbandonedSessionFilesFormFilterLabelText;
			// 
			// labelControl3
			// 
			this.labelControl3.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
			this.labelControl3.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.labelControl3.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.labelControl3.Location = new System.Drawing.Point(30, 108);
			this.labelControl3.Name = "labelControl3";
			this.labelControl3.Size = new System.Drawing.Size(365, 13);
			this.labelControl3.TabIndex = 3;
			this.labelControl3.Text = Resources.AbandonedSessionFilesFormAllFilterLabel;
			// 
			// m_latestFilterInfoLabel
			// 
			this.m_latestFilterInfoLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
			this.m_latestFilterInfoLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.m_latestFilterInfoLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.m_latestFilterInfoLabel.Location = new System.Drawing.Point(30, 199);
			this.m_latestFilterInfoLabel.Name = "m_labelControl2";
			this.m_latestFilterInfoLabel.Size = new System.Drawing.Size(365, 13);
			this.m_latestFilterInfoLabel.TabIndex = 5;
			this.m_latestFilterInfoLabel.Text = Resources.AbandonedSessionFilesFormLatestFilterLabel;
			// 
			// m_latestFilterInfoTextEdit
			// 
			this.m_latestFilterInfoTextEdit.Location = new System.Drawing.Point(30, 218);
			this.m_latestFilterInfoTextEdit.Name = "m_latestCreationDateFilterTextEdit";
			this.m_latestFilterInfoTextEdit.Properties.Mask.EditMask = Resources.AbandonedSessionFilesFormDateTextMask;
			this.m_latestFilterInfoTextEdit.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.RegEx;
			this.m_latestFilterInfoTextEdit.Properties.Mask.ShowPlaceHolders = false;
			this.m_latestFilterInfoTextEdit.Size = new System.Drawing.Size(255, 20);
			this.m_latestFilterInfoTextEdit.TabIndex = 6;
			this.m_latestFilterInfoTextEdit.EditValueChanged += new System.EventHandler(this.textEdit1_EditValueChanged);
			// 
			// linkLabel1
			// 
			this.linkLabel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.linkLabel1.AutoSize = true;
			this.linkLabel1.LinkArea = new System.Windows.Forms.LinkArea(31, 40);
			this.linkLabel1.Location = new System.Drawing.Point(10, 42);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(372, 17);
			this.linkLabel1.TabIndex = 13;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = Resources.AbandonedSessionFilesFormLinkLabelText;
			this.linkLabel1.UseCompatibleTextRendering = true;
			this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			// 
			// groupControl1
			// 
			this.groupControl1.Appearance.BackColor = System.Drawing.SystemColors.Control;
			this.groupControl1.Appearance.Options.UseBackColor = true;
			this.groupControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.groupControl1.Controls.Add(this.linkLabel1);
			this.groupControl1.Controls.Add(this.m_okButton);
			this.groupControl1.Controls.Add(this.m_cancelButton);
			this.groupControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.groupControl1.Location = new System.Drawing.Point(0, 346);
			this.groupControl1.Name = "panel1";
			this.groupControl1.Size = new System.Drawing.Size(480, 60);
			this.groupControl1.TabIndex = 14;
			// 
			// m_showTotalRowHeightLimitCheckbox
			// 
			this.m_showTotalRowHeightLimitCheckbox.EditValue = true;
			this.m_showTotalRowHeightLimitCheckbox.Location = new System.Drawing.Point(27, 153);
			this.m_showTotalRowHeightLimitCheckbox.Name = "m_showTotalRowHeightLimitCheckbox";
			this.m_showTotalRowHeightLimitCheckbox.Properties.Caption = Resources.AbandonedSessionFilesFormLatestFilterPrefix2;
			this.m_showTotalRowHeightLimitCheckbox.Size = new System.Drawing.Size(271, 19);
			this.m_showTotalRowHeightLimitCheckbox.TabIndex = 23;
			this.m_showTotalRowHeightLimitCheckbox.Visible = false;
			// 
			// labelControl2
			// 
			this.labelControl2.AllowHtmlString = true;
			this.labelControl2.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
			this.labelControl2.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.labelControl2.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.labelControl2.Location = new System.Drawing.Point(30, 124);
			this.labelControl2.Name = "labelControl2";
			this.labelControl2.Size = new System.Drawing.Size(423, 28);
			this.labelControl2.TabIndex = 22;
			this.labelControl2.Text = Resources.AbandonedSessionFilesFormLargeRowsInfoText;
			this.labelControl2.Visible = false;
			// 
			// AbandonedSessionFilesForm
			// 
			this.AcceptButton = this.m_okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.CancelButton = this.m_cancelButton;
			this.ClientSize = new System.Drawing.Size(480, 406);
			this.Controls.Add(this.m_showTotalRowHeightLimitCheckbox);
			this.Controls.Add(this.labelControl2);
			this.Controls.Add(this.m_latestFilterInfoTextEdit);
			this.Controls.Add(this.m_latestFilterInfoLabel);
			this.Controls.Add(this.m_latestFilterCheckBox);
			this.Controls.Add(this.m_AbandonedSessionFilesFormFilterLabel);
			this.Controls.Add(this.m_filterCheckBox);
			this.Controls.Add(this.m_latestCheckBox);
			this.Controls.Add(this.labelControl1);
			this.Controls.Add(this.m_latestOrFilterLabel);
			this.Controls.Add(this.labelControl3);
			this.Controls.Add(this.m_allFilterCheckBox);
			this.Controls.Add(this.m_allLastFilterCheckBox);
			this.Controls.Add(this.groupControl1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AbandonedSessionFilesForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = Resources.AbandonedSessionFilesFormTitle;
			((System.ComponentModel.ISupportInitialize)(this.m_allFilterCheckBox.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_allLastFilterCheckBox.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_filterCheckBox.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_latestCheckBox.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_latestFilterCheckBox.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_latestFilterInfoTextEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
			this.groupControl1.ResumeLayout(false);
			this.groupControl1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_showTotalRowHeightLimitCheckbox.Properties)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private System.Windows.Forms.Button m_cancelButton;
		private System.Windows.Forms.Button m_okButton;
		private DevExpress.XtraEditors.LabelControl labelControl1;
		private DevExpress.XtraEditors.LabelControl m_latestOrFilterLabel;
		/// <summary>
		/// This radio starts checked, so FolderFilter returns AllSessions until something else is
		/// chosen.
		/// </summary>
		private DevExpress.XtraEditors.CheckEdit m_allFilterCheckBox;
		private DevExpress.XtraEditors.CheckEdit m_allLastFilterCheckBox;
		private DevExpress.XtraEditors.CheckEdit m_filterCheckBox;
		private DevExpress.XtraEditors.CheckEdit m_latestCheckBox;
		private DevExpress.XtraEditors.CheckEdit m_latestFilterCheckBox;
		private DevExpress.XtraEditors.LabelControl m_AbandonedSessionFilesFormFilterLabel;
		private DevExpress.XtraEditors.LabelControl labelControl3;
		private DevExpress.XtraEditors.LabelControl m_latestFilterInfoLabel;
		private DevExpress.XtraEditors.TextEdit m_latestFilterInfoTextEdit;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private DevExpress.XtraEditors.PanelControl groupControl1;
		/// <summary>
		/// This starts checked but hidden, and it only becomes visible through
		/// SetLatestSessionFolder.
		/// </summary>
		private DevExpress.XtraEditors.CheckEdit m_showTotalRowHeightLimitCheckbox;
		private DevExpress.XtraEditors.LabelControl labelControl2;
	}
}
