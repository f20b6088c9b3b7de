/*
 * Lets the user choose what happens to a profiling session when it ends, and edit the autosave
 * folder, file name pattern and snapshot selection option. The three check editors form one radio
 * group whose checked values are SessionEndAction members, and a change in any of them writes the
 * chosen action into EditSettings. The text and checkbox fields are bound through SettingsBinding.
 * UpdateState enables only the controls that fit the chosen action, ValidateControls checks the
 * save fields, and DoApply copies the four edited values into Settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.Settings
{
	public class SessionFileSettingsPage : SessionSettingsPage
	{
		private DevExpress.XtraEditors.LabelControl labelControl1;
		private DevExpress.XtraEditors.GroupControl groupControl1;
		private DevExpress.XtraEditors.TextEdit fileNameEdit;
		private DevExpress.XtraEditors.SimpleButton browseSaveFolderButton;
		private DevExpress.XtraEditors.TextEdit saveFolderEdit;
		private DevExpress.XtraEditors.CheckEdit allowSnapshotSelectionCheckbox;
		private DevExpress.XtraEditors.CheckEdit discardSessionRadioButton;
		private DevExpress.XtraEditors.CheckEdit saveSesssionRadioButton;
		private DevExpress.XtraEditors.CheckEdit askUserRadioButton;
		private DevExpress.XtraEditors.LabelControl fileNameLabel;
		private DevExpress.XtraEditors.LabelControl saveFolderLabel;
        private DevExpress.XtraEditors.GroupControl groupControl2;
        private DevExpress.XtraEditors.RadioGroup processTerminationGroup;
        private ErrorProvider errorProvider;
        private System.ComponentModel.IContainer components;

        public SessionFileSettingsPage()
        {
            InitializeComponent();
            // When an editor is checked, its EditValue becomes this SessionEndAction, and
            // actionCtrl_EditValueChange reads that value to learn which action was picked.
            askUserRadioButton.Properties.ValueChecked = SessionEndAction.AskUser;
            saveSesssionRadioButton.Properties.ValueChecked = SessionEndAction.SaveSession;
            discardSessionRadioButton.Properties.ValueChecked = SessionEndAction.DiscardSession;
            InitBindings();
        }

        private void InitBindings()
		{
            // The bound property names are plain strings, so renaming a settings property does not
            // update them here.
            allowSnapshotSelectionCheckbox.DataBindings.Add("Checked", this.SettingsBinding, "SelectSaveSnapShots");
            fileNameEdit.DataBindings.Add("Text", this.SettingsBinding, "AutosaveFilePattern");
            saveFolderEdit.DataBindings.Add("Text", this.SettingsBinding, "AutosaveFolder");
		}

        protected override void DoApply()
		{

            // SessionEndAction has no binding; the change handler writes it, and it is copied here
            // along with the three bound values.
            this.Settings.SessionEndAction = EditSettings.SessionEndAction;
            this.Settings.SelectSaveSnapShots = EditSettings.SelectSaveSnapShots;
            this.Settings.AutosaveFilePattern = EditSettings.AutosaveFilePattern;
            this.Settings.AutosaveFolder = EditSettings.AutosaveFolder;
        }

        protected override void UpdateState()
        {
            base.UpdateState();

            if (EditSettings != null)
            {
                // The folder, file name and browse controls matter only when saving automatically,
                // while the snapshot option is enabled only for AskUser; with DiscardSession, all
                // of them are disabled.
                bool saveSession = EditSettings.SessionEndAction == SessionEndAction.SaveSession;
                saveFolderEdit.Enabled = saveSession;
                saveFolderLabel.Enabled = saveSession;
                browseSaveFolderButton.Enabled = saveSession;
                fileNameEdit.Enabled = saveSession;
                fileNameLabel.Enabled = saveSession;
                allowSnapshotSelectionCheckbox.Enabled = 
                    EditSettings.SessionEndAction == SessionEndAction.AskUser;
            }
        }

        protected override void OnSettingsAssigned(EventArgs e)
        {
            base.OnSettingsAssigned(e);

            if (EditSettings != null)
            {
                // Checking one editor in radio group 0 unchecks the others and fires
                // EditValueChanged, which writes the same action back. A value outside these three
                // cases leaves every editor as it was.
                switch (EditSettings.SessionEndAction)
                {
                    case SessionEndAction.DiscardSession:
                        this.discardSessionRadioButton.Checked = true;
                        break;
                    case SessionEndAction.SaveSession:
                        this.saveSesssionRadioButton.Checked = true;
                        break;
                    case SessionEndAction.AskUser:
                        this.askUserRadioButton.Checked = true;
                        break;
                }
            }
        }

		/// <summary>
		/// Returns true when nothing is being edited or the action is not SaveSession. Error icons
		/// are set only when setError is true, but a valid field's error is cleared either way. For
		/// example, an empty folder with pattern "x" returns false, sets the folder error and
		/// clears the file name error.
		/// </summary>
		public override bool ValidateControls(bool setError)
		{
			if (EditSettings == null)
			{
				return true;
			}
			bool valid = true;
			if (EditSettings.SessionEndAction == SessionEndAction.SaveSession)
			{
				// Expects AutosaveFolder and AutosaveFilePattern to be non-null strings.
				if (EditSettings.AutosaveFolder.Length == 0)
				{
					valid = false;
					if (setError)
						errorProvider.SetError(saveFolderEdit, "Folder for autosave must be entered.");
				}
				else if (!System.IO.Directory.Exists(EditSettings.AutosaveFolder))
				{
					valid = false;
					if (setError)
						errorProvider.SetError(saveFolderEdit, "The autosave folder does not exist.");
				}
				else
					errorProvider.SetError(saveFolderEdit, null);
				if (EditSettings.AutosaveFilePattern.Length == 0)
				{
					valid = false;
					if (setError)
						errorProvider.SetError(fileNameEdit, "Autosave file name must be entered.");
				}
				else
					errorProvider.SetError(fileNameEdit, null);
			}
			return valid;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components owns the error provider, so disposing the container releases it too.
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
            this.fileNameEdit = new DevExpress.XtraEditors.TextEdit();
            this.fileNameLabel = new DevExpress.XtraEditors.LabelControl();
            this.browseSaveFolderButton = new DevExpress.XtraEditors.SimpleButton();
            this.saveFolderEdit = new DevExpress.XtraEditors.TextEdit();
            this.saveFolderLabel = new DevExpress.XtraEditors.LabelControl();
            this.allowSnapshotSelectionCheckbox = new DevExpress.XtraEditors.CheckEdit();
            this.discardSessionRadioButton = new DevExpress.XtraEditors.CheckEdit();
            this.saveSesssionRadioButton = new DevExpress.XtraEditors.CheckEdit();
            this.askUserRadioButton = new DevExpress.XtraEditors.CheckEdit();
            this.processTerminationGroup = new DevExpress.XtraEditors.RadioGroup();
            this.groupControl2 = new DevExpress.XtraEditors.GroupControl();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
            this.groupControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fileNameEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.saveFolderEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.allowSnapshotSelectionCheckbox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.discardSessionRadioButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.saveSesssionRadioButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.askUserRadioButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.processTerminationGroup.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl2)).BeginInit();
            this.groupControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // labelControl1
            // 
            this.labelControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelControl1.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelControl1.Appearance.Options.UseFont = true;
            this.labelControl1.LineVisible = true;
            this.labelControl1.Location = new System.Drawing.Point(0, 0);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(65, 13);
            this.labelControl1.TabIndex = 1;
            this.labelControl1.Text = "Session File";
            // 
            // groupControl1
            // 
            this.groupControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupControl1.Controls.Add(this.fileNameEdit);
            this.groupControl1.Controls.Add(this.fileNameLabel);
            this.groupControl1.Controls.Add(this.browseSaveFolderButton);
            this.groupControl1.Controls.Add(this.saveFolderEdit);
            this.groupControl1.Controls.Add(this.saveFolderLabel);
            this.groupControl1.Controls.Add(this.allowSnapshotSelectionCheckbox);
            this.groupControl1.Controls.Add(this.discardSessionRadioButton);
            this.groupControl1.Controls.Add(this.saveSesssionRadioButton);
            this.groupControl1.Controls.Add(this.askUserRadioButton);
            this.groupControl1.Location = new System.Drawing.Point(0, 26);
            this.groupControl1.Name = "groupControl1";
            this.groupControl1.Size = new System.Drawing.Size(402, 220);
            this.groupControl1.TabIndex = 2;
            this.groupControl1.Text = "When session is ended...";
            this.groupControl1.UseDisabledStatePainter = false;
            // 
            // fileNameEdit
            // 
            this.fileNameEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.errorProvider.SetIconAlignment(this.fileNameEdit, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            this.fileNameEdit.Location = new System.Drawing.Point(30, 162);
            this.fileNameEdit.Name = "fileNameEdit";
            this.fileNameEdit.Size = new System.Drawing.Size(290, 20);
            this.fileNameEdit.TabIndex = 16;
            this.fileNameEdit.TextChanged += new System.EventHandler(this.actionCtrl_EditValueChange);
            // 
            // fileNameLabel
            // 
            this.fileNameLabel.Location = new System.Drawing.Point(30, 144);
            this.fileNameLabel.Name = "fileNameLabel";
            this.fileNameLabel.Size = new System.Drawing.Size(86, 13);
            this.fileNameLabel.TabIndex = 15;
            this.fileNameLabel.Text = "Session file name:";
            // 
            // browseSaveFolderButton
            // 
            this.browseSaveFolderButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseSaveFolderButton.Location = new System.Drawing.Point(326, 116);
            this.browseSaveFolderButton.Name = "browseSaveFolderButton";
            this.browseSaveFolderButton.Size = new System.Drawing.Size(68, 23);
            this.browseSaveFolderButton.TabIndex = 14;
            this.browseSaveFolderButton.Text = "Browse...";
            this.browseSaveFolderButton.Click += new System.EventHandler(this.browseSaveFolderButton_Click);
            // 
            // saveFolderEdit
            // 
            this.saveFolderEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.errorProvider.SetIconAlignment(this.saveFolderEdit, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            this.saveFolderEdit.Location = new System.Drawing.Point(30, 118);
            this.saveFolderEdit.Name = "saveFolderEdit";
            this.saveFolderEdit.Size = new System.Drawing.Size(290, 20);
            this.saveFolderEdit.TabIndex = 5;
            this.saveFolderEdit.TextChanged += new System.EventHandler(this.actionCtrl_EditValueChange);
            // 
            // saveFolderLabel
            // 
            this.saveFolderLabel.Location = new System.Drawing.Point(30, 100);
            this.saveFolderLabel.Name = "saveFolderLabel";
            this.saveFolderLabel.Size = new System.Drawing.Size(72, 13);
            this.saveFolderLabel.TabIndex = 4;
            this.saveFolderLabel.Text = "Save to folder:";
            // 
            // allowSnapshotSelectionCheckbox
            // 
            this.allowSnapshotSelectionCheckbox.Location = new System.Drawing.Point(26, 48);
            this.allowSnapshotSelectionCheckbox.Name = "allowSnapshotSelectionCheckbox";
            this.allowSnapshotSelectionCheckbox.Properties.Caption = "When saving session, allow the user to select snapshots to save";
            this.allowSnapshotSelectionCheckbox.Size = new System.Drawing.Size(368, 18);
            this.allowSnapshotSelectionCheckbox.TabIndex = 3;
            this.allowSnapshotSelectionCheckbox.CheckedChanged += new System.EventHandler(this.actionCtrl_EditValueChange);
            // 
            // discardSessionRadioButton
            // 
            this.discardSessionRadioButton.Location = new System.Drawing.Point(10, 190);
            this.discardSessionRadioButton.Name = "discardSessionRadioButton";
            this.discardSessionRadioButton.Properties.Caption = "Do not save session";
            this.discardSessionRadioButton.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Inactive;
            this.discardSessionRadioButton.Properties.RadioGroupIndex = 0;
            this.discardSessionRadioButton.Size = new System.Drawing.Size(290, 18);
            this.discardSessionRadioButton.TabIndex = 2;
            this.discardSessionRadioButton.TabStop = false;
            this.discardSessionRadioButton.EditValueChanged += new System.EventHandler(this.actionCtrl_EditValueChange);
            // 
            // saveSesssionRadioButton
            // 
            this.saveSesssionRadioButton.Location = new System.Drawing.Point(10, 76);
            this.saveSesssionRadioButton.Name = "saveSesssionRadioButton";
            this.saveSesssionRadioButton.Properties.Caption = "Save session (if a heap snapshot or real-time data has been collected)";
            this.saveSesssionRadioButton.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Inactive;
            this.saveSesssionRadioButton.Properties.RadioGroupIndex = 0;
            this.saveSesssionRadioButton.Size = new System.Drawing.Size(380, 18);
            this.saveSesssionRadioButton.TabIndex = 1;
            this.saveSesssionRadioButton.TabStop = false;
            this.saveSesssionRadioButton.EditValueChanged += new System.EventHandler(this.actionCtrl_EditValueChange);
            // 
            // askUserRadioButton
            // 
            this.askUserRadioButton.Location = new System.Drawing.Point(10, 26);
            this.askUserRadioButton.Name = "askUserRadioButton";
            this.askUserRadioButton.Properties.Caption = "Ask user if session file should be created";
            this.askUserRadioButton.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Inactive;
            this.askUserRadioButton.Properties.RadioGroupIndex = 0;
            this.askUserRadioButton.Size = new System.Drawing.Size(290, 18);
            this.askUserRadioButton.TabIndex = 0;
            this.askUserRadioButton.TabStop = false;
            this.askUserRadioButton.EditValueChanged += new System.EventHandler(this.actionCtrl_EditValueChange);
            // 
            // processTerminationGroup
            // 
            this.processTerminationGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.processTerminationGroup.Location = new System.Drawing.Point(2, 18);
            this.processTerminationGroup.Name = "processTerminationGroup";
            this.processTerminationGroup.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.processTerminationGroup.Properties.Appearance.Options.UseBackColor = true;
            this.processTerminationGroup.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.processTerminationGroup.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Ask user if process should be terminated"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Always terminate/restart the process"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Never terminate/restart the process")});
            this.processTerminationGroup.Size = new System.Drawing.Size(398, 81);
            this.processTerminationGroup.TabIndex = 3;
            // 
            // groupControl2
            // 
            this.groupControl2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupControl2.Controls.Add(this.processTerminationGroup);
            this.groupControl2.Location = new System.Drawing.Point(0, 252);
            this.groupControl2.Name = "groupControl2";
            this.groupControl2.Size = new System.Drawing.Size(402, 102);
            this.groupControl2.TabIndex = 4;
            this.groupControl2.Text = "Process termination";
            this.groupControl2.UseDisabledStatePainter = false;
            this.groupControl2.Visible = false;
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // SessionFileSettingsPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Caption = "Session File";
            this.Controls.Add(this.groupControl2);
            this.Controls.Add(this.groupControl1);
            this.Controls.Add(this.labelControl1);
            this.Name = "SessionFileSettingsPage";
            this.Size = new System.Drawing.Size(402, 354);
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
            this.groupControl1.ResumeLayout(false);
            this.groupControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fileNameEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.saveFolderEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.allowSnapshotSelectionCheckbox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.discardSessionRadioButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.saveSesssionRadioButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.askUserRadioButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.processTerminationGroup.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl2)).EndInit();
            this.groupControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	
        /// <summary>
        /// All editors on the page share this handler. The snapshot checkbox holds a bool and fails
        /// the type test, so only a radio editor whose value is a SessionEndAction sets the action.
        /// Every edit, text changes included, raises the change notice.
        /// </summary>
        private void actionCtrl_EditValueChange( object sender, EventArgs e )
		{
            DevExpress.XtraEditors.CheckEdit cc = sender as DevExpress.XtraEditors.CheckEdit;
            if ( cc != null
                  && cc.EditValue is SessionEndAction )
                EditSettings.SessionEndAction = (SessionEndAction)cc.EditValue;
            RaiseChanged();
		}

		private void browseSaveFolderButton_Click(object sender, EventArgs e)
		{
            // The dialog opens at the current folder. Cancel leaves the folder unchanged, and OK
            // writes the chosen path straight into EditSettings.
            using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
			{
                folderDialog.SelectedPath = EditSettings.AutosaveFolder;
                if (folderDialog.ShowDialog(this.TopLevelControl) == DialogResult.OK)
                {
                    EditSettings.AutosaveFolder = folderDialog.SelectedPath;
                }
			}
		}
	}
}
