/*
 * Edits what happens when a profiling session ends: one of three session-end actions, whether the
 * user may pick snapshots to save, and an autosave folder and file name. The three radio-style
 * check edits each carry a SessionEndAction as their checked value, and their shared change
 * handler copies the chosen value into OptionsObject. The snapshot check box and the two text
 * edits are data-bound to OptionsDataSource instead. UpdateEnabledStates and ValidateSettings both
 * key off SessionEndAction, and SaveToSettings copies the four options into config.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using GaltaVan.Profiler;
using DevExpress.XtraEditors;

namespace MemoryProfilerUi
{
	public class SessionSettingsPanel : SettingsEditorBase
	{
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.GroupControl groupControlAppExit;
        private DevExpress.XtraEditors.TextEdit textEditAutosaveFilePattern;
        private DevExpress.XtraEditors.SimpleButton buttonBrowseAutosaveFolder;
        private DevExpress.XtraEditors.TextEdit textEditAutosaveFolder;
        private DevExpress.XtraEditors.CheckEdit checkEditSelectSaveSnapShots;
        private DevExpress.XtraEditors.CheckEdit radioNeverSave;
        private DevExpress.XtraEditors.CheckEdit radioAlwaysSave;
        private DevExpress.XtraEditors.CheckEdit radioPromptUser;
        private DevExpress.XtraEditors.LabelControl labelAutosaveFilePattern;
        private DevExpress.XtraEditors.LabelControl labelAutosaveFolder;
        private DevExpress.XtraEditors.GroupControl groupControlApplicationShutdown;
        private DevExpress.XtraEditors.RadioGroup radioGroupTerminateOptions;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.ComponentModel.IContainer components;

		public SessionSettingsPanel()
		{
            InitializeComponent();
            // With these checked values, a ticked radio's EditValue becomes its SessionEndAction,
            // which is the value CheckEditValueOnEditValueChanged looks for. An unticked radio
            // keeps a non-enum value, so only the newly chosen radio updates the option.
            radioPromptUser.Properties.ValueChecked = SessionEndAction.Prompt;
            radioAlwaysSave.Properties.ValueChecked = SessionEndAction.SaveAndProfile;
            radioNeverSave.Properties.ValueChecked = SessionEndAction.ProfileOnly;

            // Bindings are added only after InitializeComponent has created the controls they
            // attach to.
            InitializeComponentManual();
        }

        private void InitializeComponentManual()
        {
            // SessionEndAction is not bound here; the radios set it through
            // CheckEditValueOnEditValueChanged.
            checkEditSelectSaveSnapShots.DataBindings.Add("Checked", OptionsDataSource, "SelectSaveSnapShots");
            textEditAutosaveFilePattern.DataBindings.Add("Text", OptionsDataSource, "AutosaveFilePattern");
            textEditAutosaveFolder.DataBindings.Add("Text", OptionsDataSource, "AutosaveFolder");
        }

        protected override void SaveToSettings()
        {
            // Copies the edited values from OptionsObject into config, including SessionEndAction,
            // which has no binding of its own.
            this.config.SessionEndAction = this.OptionsObject.SessionEndAction;
            this.config.SelectSaveSnapShots = this.OptionsObject.SelectSaveSnapShots;
            this.config.AutosaveFilePattern = this.OptionsObject.AutosaveFilePattern;
            this.config.AutosaveFolder = this.OptionsObject.AutosaveFolder;
        }

        /// <summary>
        /// SaveAndProfile enables only the folder and file-name controls, and Prompt enables only
        /// the snapshot-selection box. With ProfileOnly, none of them is enabled.
        /// </summary>
        protected override void UpdateEnabledStates()
        {
            base.UpdateEnabledStates();
            if( this.OptionsObject != null )
            {
                bool saveEnabled = (this.OptionsObject.SessionEndAction == SessionEndAction.SaveAndProfile);
                textEditAutosaveFolder.Enabled = saveEnabled;
                labelAutosaveFolder.Enabled = saveEnabled;
                buttonBrowseAutosaveFolder.Enabled = saveEnabled;
                textEditAutosaveFilePattern.Enabled = saveEnabled;
                labelAutosaveFilePattern.Enabled = saveEnabled;
                checkEditSelectSaveSnapShots.Enabled = (this.OptionsObject.SessionEndAction == SessionEndAction.Prompt);
            }
        }

        /// <summary>
        /// Ticks the radio for the current action; radios sharing RadioGroupIndex 0 untick each
        /// other. An action outside the three cases leaves every radio as it is.
        /// </summary>
        protected override void SyncSessionEndChecks(EventArgs e)
        {
            base.SyncSessionEndChecks (e);
            if (this.OptionsObject != null)
            {
                switch(this.OptionsObject.SessionEndAction)
                {
                    case SessionEndAction.Prompt:
                        radioPromptUser.Checked = true;
                        break;
                    case SessionEndAction.SaveAndProfile:
                        radioAlwaysSave.Checked = true;
                        break;
                    case SessionEndAction.ProfileOnly:
                        radioNeverSave.Checked = true;
                        break;
                    default:
                        break;
                }
            }
		}

        /// <summary>
        /// Checks the folder and file name only when SessionEndAction is SaveAndProfile; any other
        /// action, or a null OptionsObject, returns true. For example, an empty folder returns
        /// false with the "must be entered" message, and a folder path that is not on disk returns
        /// false with "does not exist".
        /// </summary>
        public override bool ValidateSettings(bool showErrors)
        {
            bool isValid = true;

            if (this.OptionsObject != null)
            {
                if (this.OptionsObject.SessionEndAction == SessionEndAction.SaveAndProfile)
                {
                    if (this.OptionsObject.AutosaveFolder.Length == 0)
                    {
                        isValid = false;
                        if (showErrors)
                            this.errorProvider.SetError(textEditAutosaveFolder, "Folder for autosave must be entered.");
                    }
                    else if (!Directory.Exists(this.OptionsObject.AutosaveFolder))
                    {
                        isValid = false;
                        if (showErrors)
                            this.errorProvider.SetError(textEditAutosaveFolder, "The autosave folder does not exist.");
                    }
                    else
                    {
                        // Error text is cleared even when showErrors is false, so a fixed field
                        // loses its old icon.
                        this.errorProvider.SetError(textEditAutosaveFolder, null);
                    }

                    if (this.OptionsObject.AutosaveFilePattern.Length == 0)
                    {
                        isValid = false;
                        if (showErrors)
                            this.errorProvider.SetError(textEditAutosaveFilePattern, "Autosave file name must be entered.");
                    }
                    else
                    {
                        this.errorProvider.SetError(textEditAutosaveFilePattern, null);
                    }
                }
            }
            return isValid;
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.groupControlAppExit = new DevExpress.XtraEditors.GroupControl();
            this.textEditAutosaveFilePattern = new DevExpress.XtraEditors.TextEdit();
            this.labelAutosaveFilePattern = new DevExpress.XtraEditors.LabelControl();
            this.buttonBrowseAutosaveFolder = new DevExpress.XtraEditors.SimpleButton();
            this.textEditAutosaveFolder = new DevExpress.XtraEditors.TextEdit();
            this.labelAutosaveFolder = new DevExpress.XtraEditors.LabelControl();
            this.checkEditSelectSaveSnapShots = new DevExpress.XtraEditors.CheckEdit();
            this.radioNeverSave = new DevExpress.XtraEditors.CheckEdit();
            this.radioAlwaysSave = new DevExpress.XtraEditors.CheckEdit();
            this.radioPromptUser = new DevExpress.XtraEditors.CheckEdit();
            this.radioGroupTerminateOptions = new DevExpress.XtraEditors.RadioGroup();
            this.groupControlApplicationShutdown = new DevExpress.XtraEditors.GroupControl();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.groupControlAppExit)).BeginInit();
            this.groupControlAppExit.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textEditAutosaveFilePattern.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEditAutosaveFolder.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEditSelectSaveSnapShots.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioNeverSave.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioAlwaysSave.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioPromptUser.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupTerminateOptions.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlApplicationShutdown)).BeginInit();
            this.groupControlApplicationShutdown.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // labelControl1
            // 
            this.labelControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.labelControl1.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelControl1.Appearance.Options.UseFont = true;
            this.labelControl1.LineVisible = true;
            this.labelControl1.Location = new System.Drawing.Point(0, 0);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(65, 13);
            this.labelControl1.TabIndex = 1;
            this.labelControl1.Text = "Session File";
            // 
            // groupControlAppExit
            // 
            this.groupControlAppExit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupControlAppExit.Controls.Add(this.textEditAutosaveFilePattern);
            this.groupControlAppExit.Controls.Add(this.labelAutosaveFilePattern);
            this.groupControlAppExit.Controls.Add(this.buttonBrowseAutosaveFolder);
            this.groupControlAppExit.Controls.Add(this.textEditAutosaveFolder);
            this.groupControlAppExit.Controls.Add(this.labelAutosaveFolder);
            this.groupControlAppExit.Controls.Add(this.checkEditSelectSaveSnapShots);
            this.groupControlAppExit.Controls.Add(this.radioNeverSave);
            this.groupControlAppExit.Controls.Add(this.radioAlwaysSave);
            this.groupControlAppExit.Controls.Add(this.radioPromptUser);
            this.groupControlAppExit.Location = new System.Drawing.Point(0, 26);
            this.groupControlAppExit.Name = "groupControlAppExit";
            this.groupControlAppExit.Size = new System.Drawing.Size(402, 220);
            this.groupControlAppExit.TabIndex = 2;
            this.groupControlAppExit.Text = "When session is ended...";
            this.groupControlAppExit.UseDisabledStatePainter = false;
            // 
            // textEditAutosaveFilePattern
            // 
            this.textEditAutosaveFilePattern.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.errorProvider.SetIconAlignment(this.textEditAutosaveFilePattern, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            this.textEditAutosaveFilePattern.Location = new System.Drawing.Point(30, 162);
            this.textEditAutosaveFilePattern.Name = "textEditAutosaveFilePattern";
            this.textEditAutosaveFilePattern.Size = new System.Drawing.Size(290, 20);
            this.textEditAutosaveFilePattern.TabIndex = 16;
            this.textEditAutosaveFilePattern.TextChanged += new System.EventHandler(this.CheckEditValueOnEditValueChanged);
            // 
            // labelAutosaveFilePattern
            // 
            this.labelAutosaveFilePattern.Location = new System.Drawing.Point(30, 144);
            this.labelAutosaveFilePattern.Name = "labelAutosaveFilePattern";
            this.labelAutosaveFilePattern.Size = new System.Drawing.Size(86, 13);
            this.labelAutosaveFilePattern.TabIndex = 15;
            this.labelAutosaveFilePattern.Text = "Session file name:";
            // 
            // buttonBrowseAutosaveFolder
            // 
            this.buttonBrowseAutosaveFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBrowseAutosaveFolder.Location = new System.Drawing.Point(326, 116);
            this.buttonBrowseAutosaveFolder.Name = "buttonBrowseAutosaveFolder";
            this.buttonBrowseAutosaveFolder.Size = new System.Drawing.Size(68, 23);
            this.buttonBrowseAutosaveFolder.TabIndex = 14;
            this.buttonBrowseAutosaveFolder.Text = "Browse...";
            this.buttonBrowseAutosaveFolder.Click += new System.EventHandler(this.buttonBrowseAutosaveFolder_Click);
            // 
            // textEditAutosaveFolder
            // 
            this.textEditAutosaveFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.errorProvider.SetIconAlignment(this.textEditAutosaveFolder, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            this.textEditAutosaveFolder.Location = new System.Drawing.Point(30, 118);
            this.textEditAutosaveFolder.Name = "textEditAutosaveFolder";
            this.textEditAutosaveFolder.Size = new System.Drawing.Size(290, 20);
            this.textEditAutosaveFolder.TabIndex = 5;
            this.textEditAutosaveFolder.TextChanged += new System.EventHandler(this.CheckEditValueOnEditValueChanged);
            // 
            // labelAutosaveFolder
            // 
            this.labelAutosaveFolder.Location = new System.Drawing.Point(30, 100);
            this.labelAutosaveFolder.Name = "labelAutosaveFolder";
            this.labelAutosaveFolder.Size = new System.Drawing.Size(72, 13);
            this.labelAutosaveFolder.TabIndex = 4;
            this.labelAutosaveFolder.Text = "Save to folder:";
            // 
            // checkEditSelectSaveSnapShots
            // 
            this.checkEditSelectSaveSnapShots.Location = new System.Drawing.Point(26, 48);
            this.checkEditSelectSaveSnapShots.Name = "checkEditSelectSaveSnapShots";
            this.checkEditSelectSaveSnapShots.Properties.Caption = "When saving session, allow the user to select snapshots to save";
            this.checkEditSelectSaveSnapShots.Size = new System.Drawing.Size(368, 18);
            this.checkEditSelectSaveSnapShots.TabIndex = 3;
            this.checkEditSelectSaveSnapShots.CheckedChanged += new System.EventHandler(this.CheckEditValueOnEditValueChanged);
            // 
            // radioNeverSave
            // 
            this.radioNeverSave.Location = new System.Drawing.Point(10, 190);
            this.radioNeverSave.Name = "radioNeverSave";
            this.radioNeverSave.Properties.Caption = "Do not save session";
            this.radioNeverSave.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.radioNeverSave.Properties.RadioGroupIndex = 0;
            this.radioNeverSave.Size = new System.Drawing.Size(290, 18);
            this.radioNeverSave.TabIndex = 2;
            this.radioNeverSave.TabStop = false;
            this.radioNeverSave.EditValueChanged += new System.EventHandler(this.CheckEditValueOnEditValueChanged);
            // 
            // radioAlwaysSave
            // 
            this.radioAlwaysSave.Location = new System.Drawing.Point(10, 76);
            this.radioAlwaysSave.Name = "radioAlwaysSave";
            this.radioAlwaysSave.Properties.Caption = "Save session (if a heap snapshot or real-time data has been collected)";
            this.radioAlwaysSave.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.radioAlwaysSave.Properties.RadioGroupIndex = 0;
            this.radioAlwaysSave.Size = new System.Drawing.Size(380, 18);
            this.radioAlwaysSave.TabIndex = 1;
            this.radioAlwaysSave.TabStop = false;
            this.radioAlwaysSave.EditValueChanged += new System.EventHandler(this.CheckEditValueOnEditValueChanged);
            // 
            // radioPromptUser
            // 
            this.radioPromptUser.Location = new System.Drawing.Point(10, 26);
            this.radioPromptUser.Name = "radioPromptUser";
            this.radioPromptUser.Properties.Caption = "Ask user if session file should be created";
            this.radioPromptUser.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.radioPromptUser.Properties.RadioGroupIndex = 0;
            this.radioPromptUser.Size = new System.Drawing.Size(290, 18);
            this.radioPromptUser.TabIndex = 0;
            this.radioPromptUser.TabStop = false;
            this.radioPromptUser.EditValueChanged += new System.EventHandler(this.CheckEditValueOnEditValueChanged);
            // 
            // radioGroupTerminateOptions
            // 
            this.radioGroupTerminateOptions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radioGroupTerminateOptions.Location = new System.Drawing.Point(2, 18);
            this.radioGroupTerminateOptions.Name = "radioGroupTerminateOptions";
            this.radioGroupTerminateOptions.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.radioGroupTerminateOptions.Properties.Appearance.Options.UseBackColor = true;
            this.radioGroupTerminateOptions.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.radioGroupTerminateOptions.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
                                                                                                                               new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Ask user if process should be terminated"),
                                                                                                                               new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Always terminate/restart the process"),
                                                                                                                               new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Never terminate/restart the process")});
            this.radioGroupTerminateOptions.Size = new System.Drawing.Size(398, 81);
            this.radioGroupTerminateOptions.TabIndex = 3;
            // 
            // groupControlApplicationShutdown
            // 
            this.groupControlApplicationShutdown.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupControlApplicationShutdown.Controls.Add(this.radioGroupTerminateOptions);
            this.groupControlApplicationShutdown.Location = new System.Drawing.Point(0, 252);
            this.groupControlApplicationShutdown.Name = "groupControlApplicationShutdown";
            this.groupControlApplicationShutdown.Size = new System.Drawing.Size(402, 102);
            this.groupControlApplicationShutdown.TabIndex = 4;
            this.groupControlApplicationShutdown.Text = "Process termination";
            this.groupControlApplicationShutdown.UseDisabledStatePainter = false;
            this.groupControlApplicationShutdown.Visible = false;
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // SessionSettingsPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Caption = "Session File";
            this.Controls.Add(this.groupControlApplicationShutdown);
            this.Controls.Add(this.groupControlAppExit);
            this.Controls.Add(this.labelControl1);
            this.Name = "SessionSettingsPanel";
            this.Size = new System.Drawing.Size(402, 354);
            ((System.ComponentModel.ISupportInitialize)(this.groupControlAppExit)).EndInit();
            this.groupControlAppExit.ResumeLayout(false);
            this.groupControlAppExit.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textEditAutosaveFilePattern.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEditAutosaveFolder.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEditSelectSaveSnapShots.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioNeverSave.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioAlwaysSave.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioPromptUser.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupTerminateOptions.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlApplicationShutdown)).EndInit();
            this.groupControlApplicationShutdown.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

        /// <summary>
        /// Shared by the radios, text edits and snapshot check box. Only a radio's EditValue can be
        /// a SessionEndAction, because the snapshot box holds a bool. Every change, including
        /// typing, still raises OnSettingsEdited.
        /// </summary>
        private void CheckEditValueOnEditValueChanged(object sender, EventArgs e)
        {
            CheckEdit checkEdit = sender as CheckEdit;
            if (checkEdit != null && checkEdit.EditValue is SessionEndAction)
            {
                this.OptionsObject.SessionEndAction = (SessionEndAction)checkEdit.EditValue;
            }
            OnSettingsEdited();
        }

        private void buttonBrowseAutosaveFolder_Click(object sender, System.EventArgs e)
        {
            using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
            {
                // The dialog opens at the current folder. On cancel, AutosaveFolder keeps its
                // value.
                folderDialog.SelectedPath = this.OptionsObject.AutosaveFolder;
                if (folderDialog.ShowDialog(this.TopLevelControl) == DialogResult.OK)
                {
                    this.OptionsObject.AutosaveFolder = folderDialog.SelectedPath;
                }
            }   
        }
	}
}
