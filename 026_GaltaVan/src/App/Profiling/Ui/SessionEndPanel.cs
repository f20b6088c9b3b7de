/*
 * Shows and edits what happens to a profiling session when it ends: ask, always save, or never
 * save, plus the autosave folder, the file-name pattern and whether snapshots may be picked when
 * saving. The three option boxes store a SessionEndAction as their checked value, so a click on
 * one writes that action straight into EditedServerProject, and the text fields and select
 * checkbox are data-bound to it. UpdateControlStates enables the fields that matter for the
 * current action, and ValidateInput checks them. SaveToSettings copies the four edited values onto
 * ServerProject.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using GaltaVan.Profiler;

namespace App.Profiling.Ui
{
    public class SessionEndPanel : OptionsPageBase
    {
        private DevExpress.XtraEditors.LabelControl labelControl4;
        private DevExpress.XtraEditors.GroupControl groupControl1;
        private DevExpress.XtraEditors.TextEdit autosaveNameTextBox;
        private DevExpress.XtraEditors.SimpleButton autosaveBrowseButton;
        private DevExpress.XtraEditors.TextEdit autosaveFolderTextBox;
        private DevExpress.XtraEditors.CheckEdit autosaveSelectCheckBox;
        private DevExpress.XtraEditors.CheckEdit proceedNeverAutosaveCheckBox;
        private DevExpress.XtraEditors.CheckEdit proceedAlwaysAutosaveCheckBox;
        private DevExpress.XtraEditors.CheckEdit proceedAskAutosaveCheckBox;
        private DevExpress.XtraEditors.LabelControl FileNameLabel;
        private DevExpress.XtraEditors.LabelControl autosaveFolderLabel;
        private DevExpress.XtraEditors.GroupControl termBehGroupBox;
        private DevExpress.XtraEditors.RadioGroup radioGroup1;
        private ErrorProvider autosaveErrorProvider;
        private System.ComponentModel.IContainer components;

        public SessionEndPanel()
            : base()
        {
            InitializeComponent();

            // Giving each radio-style box a SessionEndAction as its checked value lets
            // OnControlValueChanged read the chosen action from EditValue. It also lets
            // SyncRadioSelection map an action back to a box. These values must be in place before
            // any of the boxes is checked.
            this.proceedAskAutosaveCheckBox.Properties.ValueChecked = (GaltaVan.Profiler.SessionEndAction)GaltaVan.Profiler.SessionEndAction.Ask;
            this.proceedAlwaysAutosaveCheckBox.Properties.ValueChecked = (GaltaVan.Profiler.SessionEndAction)GaltaVan.Profiler.SessionEndAction.Yes;
            this.proceedNeverAutosaveCheckBox.Properties.ValueChecked = (GaltaVan.Profiler.SessionEndAction)GaltaVan.Profiler.SessionEndAction.No;

            this.SetupBindings();
        }

        #region Overrides

        private void SetupBindings()
        {
            // Binding by property name ties the checkbox and the two text boxes to
            // EditedServerProject as it is at construction time.
            this.autosaveSelectCheckBox.DataBindings.Add( "Checked", this.EditedServerProject, "SelectSaveSnapShots" );

            this.autosaveNameTextBox.DataBindings.Add( "Text", this.EditedServerProject, "AutosaveFilePattern" );
            this.autosaveFolderTextBox.DataBindings.Add( "Text", this.EditedServerProject, "AutosaveFolder" );

        }

        protected override void SaveToSettings()
        {
            // Only these four values are copied, so a new setting added to this panel must also be
            // added here or it will not reach ServerProject.
            this.ServerProject.SessionEndAction = this.EditedServerProject.SessionEndAction;
            this.ServerProject.SelectSaveSnapShots = this.EditedServerProject.SelectSaveSnapShots;
            this.ServerProject.AutosaveFilePattern = this.EditedServerProject.AutosaveFilePattern;
            this.ServerProject.AutosaveFolder = this.EditedServerProject.AutosaveFolder;
        }

        protected override void UpdateControlStates()
        {
            base.UpdateControlStates();

            if( this.EditedServerProject != null)
            {
                // The folder and file-name fields only matter when the session is always saved.
                // Example: with Ask, these five controls are disabled and only the
                // snapshot-selection checkbox is enabled.
                bool autoSave = this.EditedServerProject.SessionEndAction == SessionEndAction.Yes;
                this.autosaveFolderTextBox.Enabled = autoSave;
                this.autosaveFolderLabel.Enabled = autoSave;
                this.autosaveBrowseButton.Enabled = autoSave;
                this.autosaveNameTextBox.Enabled = autoSave;
                this.FileNameLabel.Enabled = autoSave;
                // Choosing which snapshots to save applies only when the user is asked, so this
                // checkbox is enabled for Ask alone.
                this.autosaveSelectCheckBox.Enabled = this.EditedServerProject.SessionEndAction == SessionEndAction.Ask;
            }

        }

        protected override void SyncRadioSelection(EventArgs e)
        {
            base.SyncRadioSelection(e);
            
            if( this.EditedServerProject != null )
            {
                // All three boxes share RadioGroupIndex 0, so checking one unchecks the others. If
                // a box was not already checked, setting Checked fires its EditValueChanged
                // handler. That handler writes the same action back and calls SetDirty.
                switch( this.EditedServerProject.SessionEndAction )
                {
                    case SessionEndAction.Ask:
                        this.proceedAskAutosaveCheckBox.Checked = true;
                        break;
                    case SessionEndAction.Yes:
                        this.proceedAlwaysAutosaveCheckBox.Checked = true;
                        break;
                    case SessionEndAction.No:
                        this.proceedNeverAutosaveCheckBox.Checked = true;
                        break;
                }
            }
        }

        public override bool ValidateInput(bool updateErrorProvider)
        {
            // Without a project there is nothing to check, so the page counts as valid.
            if( this.EditedServerProject == null)
                return true;

            bool valid = true;
            // The folder and name are checked only for the always-save action; Ask and No pass
            // without looking at them.
            if( this.EditedServerProject.SessionEndAction == SessionEndAction.Yes)
            {
                // An empty folder and a missing folder get different messages. The else branch
                // clears any earlier error on the folder box once the path exists.
                if( this.EditedServerProject.AutosaveFolder.Length == 0)
                {
                    valid = false;
                    if(updateErrorProvider)
                    this.autosaveErrorProvider.SetError(this.autosaveFolderTextBox,
                                                        "Folder for autosave must be entered." );
                }
                else if( !System.IO.Directory.Exists(this.EditedServerProject.AutosaveFolder) )
                {
                    // Example: a folder path that was typed but is not on disk fails here even
                    // though the text is not empty.
                    valid = false;
                    if( updateErrorProvider )
                        this.autosaveErrorProvider.SetError( this.autosaveFolderTextBox,
                                                            "The autosave folder does not exist." );
                }
                else
                {
                    this.autosaveErrorProvider.SetError( this.autosaveFolderTextBox, null );
                }


                // The file-name check runs apart from the folder check, so both errors can show at
                // once.
                if( this.EditedServerProject.AutosaveFilePattern.Length == 0 )
                {
                    valid = false;
                    if( updateErrorProvider )
                    this.autosaveErrorProvider.SetError(this.autosaveNameTextBox,
                                                        "Autosave file name must be entered.");
                }
                else
                {
                    this.autosaveErrorProvider.SetError( this.autosaveNameTextBox, null );
                }
            }

            // The result is false if either check failed, whether or not the error icons were
            // updated.
            return valid;
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if( components != null )
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
            this.autosaveNameTextBox = new DevExpress.XtraEditors.TextEdit();
            this.FileNameLabel = new DevExpress.XtraEditors.LabelControl();
            this.autosaveBrowseButton = new DevExpress.XtraEditors.SimpleButton();
            this.autosaveFolderTextBox = new DevExpress.XtraEditors.TextEdit();
            this.autosaveFolderLabel = new DevExpress.XtraEditors.LabelControl();
            this.autosaveSelectCheckBox = new DevExpress.XtraEditors.CheckEdit();
            this.proceedNeverAutosaveCheckBox = new DevExpress.XtraEditors.CheckEdit();
            this.proceedAlwaysAutosaveCheckBox = new DevExpress.XtraEditors.CheckEdit();
            this.proceedAskAutosaveCheckBox = new DevExpress.XtraEditors.CheckEdit();
            this.radioGroup1 = new DevExpress.XtraEditors.RadioGroup();
            this.termBehGroupBox = new DevExpress.XtraEditors.GroupControl();
            this.autosaveErrorProvider = new System.Windows.Forms.ErrorProvider( this.components );
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
            this.groupControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.autosaveNameTextBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.autosaveFolderTextBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.autosaveSelectCheckBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.proceedNeverAutosaveCheckBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.proceedAlwaysAutosaveCheckBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.proceedAskAutosaveCheckBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroup1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.termBehGroupBox)).BeginInit();
            this.termBehGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.autosaveErrorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // labelControl4
            // 
            this.labelControl4.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
            this.labelControl4.Appearance.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.labelControl4.Appearance.Options.UseFont = true;
            this.labelControl4.LineVisible = true;
            this.labelControl4.Location = new System.Drawing.Point( 0, 0 );
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new System.Drawing.Size( 65, 13 );
            this.labelControl4.TabIndex = 1;
            this.labelControl4.Text = "Session File";
            // 
            // groupControl1
            // 
            this.groupControl1.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
            this.groupControl1.Controls.Add( this.autosaveNameTextBox );
            this.groupControl1.Controls.Add( this.FileNameLabel );
            this.groupControl1.Controls.Add( this.autosaveBrowseButton );
            this.groupControl1.Controls.Add( this.autosaveFolderTextBox );
            this.groupControl1.Controls.Add( this.autosaveFolderLabel );
            this.groupControl1.Controls.Add( this.autosaveSelectCheckBox );
            this.groupControl1.Controls.Add( this.proceedNeverAutosaveCheckBox );
            this.groupControl1.Controls.Add( this.proceedAlwaysAutosaveCheckBox );
            this.groupControl1.Controls.Add( this.proceedAskAutosaveCheckBox );
            this.groupControl1.Location = new System.Drawing.Point( 0, 26 );
            this.groupControl1.Name = "groupControl1";
            this.groupControl1.Size = new System.Drawing.Size( 402, 220 );
            this.groupControl1.TabIndex = 2;
            this.groupControl1.Text = "When session is ended...";
            this.groupControl1.UseDisabledStatePainter = false;
            // 
            // autosaveNameTextBox
            // 
            this.autosaveNameTextBox.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
            this.autosaveErrorProvider.SetIconAlignment( this.autosaveNameTextBox, System.Windows.Forms.ErrorIconAlignment.MiddleLeft );
            this.autosaveNameTextBox.Location = new System.Drawing.Point( 30, 162 );
            this.autosaveNameTextBox.Name = "autosaveNameTextBox";
            this.autosaveNameTextBox.Size = new System.Drawing.Size( 290, 20 );
            this.autosaveNameTextBox.TabIndex = 16;
            this.autosaveNameTextBox.TextChanged += new System.EventHandler( this.OnControlValueChanged );
            // 
            // FileNameLabel
            // 
            this.FileNameLabel.Location = new System.Drawing.Point( 30, 144 );
            this.FileNameLabel.Name = "FileNameLabel";
            this.FileNameLabel.Size = new System.Drawing.Size( 86, 13 );
            this.FileNameLabel.TabIndex = 15;
            this.FileNameLabel.Text = "Session file name:";
            // 
            // autosaveBrowseButton
            // 
            this.autosaveBrowseButton.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.autosaveBrowseButton.Location = new System.Drawing.Point( 326, 116 );
            this.autosaveBrowseButton.Name = "autosaveBrowseButton";
            this.autosaveBrowseButton.Size = new System.Drawing.Size( 68, 23 );
            this.autosaveBrowseButton.TabIndex = 14;
            this.autosaveBrowseButton.Text = "Browse...";
            this.autosaveBrowseButton.Click += new System.EventHandler( this.OnBrowseAutosaveFolder );
            // 
            // autosaveFolderTextBox
            // 
            this.autosaveFolderTextBox.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
            this.autosaveErrorProvider.SetIconAlignment( this.autosaveFolderTextBox, System.Windows.Forms.ErrorIconAlignment.MiddleLeft );
            this.autosaveFolderTextBox.Location = new System.Drawing.Point( 30, 118 );
            this.autosaveFolderTextBox.Name = "autosaveFolderTextBox";
            this.autosaveFolderTextBox.Size = new System.Drawing.Size( 290, 20 );
            this.autosaveFolderTextBox.TabIndex = 5;
            this.autosaveFolderTextBox.TextChanged += new System.EventHandler( this.OnControlValueChanged );
            // 
            // autosaveFolderLabel
            // 
            this.autosaveFolderLabel.Location = new System.Drawing.Point( 30, 100 );
            this.autosaveFolderLabel.Name = "autosaveFolderLabel";
            this.autosaveFolderLabel.Size = new System.Drawing.Size( 72, 13 );
            this.autosaveFolderLabel.TabIndex = 4;
            this.autosaveFolderLabel.Text = "Save to folder:";
            // 
            // autosaveSelectCheckBox
            // 
            this.autosaveSelectCheckBox.Location = new System.Drawing.Point( 26, 48 );
            this.autosaveSelectCheckBox.Name = "autosaveSelectCheckBox";
            this.autosaveSelectCheckBox.Properties.Caption = "When saving session, allow the user to select snapshots to save";
            this.autosaveSelectCheckBox.Size = new System.Drawing.Size( 368, 18 );
            this.autosaveSelectCheckBox.TabIndex = 3;
            this.autosaveSelectCheckBox.CheckedChanged += new System.EventHandler( this.OnControlValueChanged );
            // 
            // proceedNeverAutosaveCheckBox
            // 
            this.proceedNeverAutosaveCheckBox.Location = new System.Drawing.Point( 10, 190 );
            this.proceedNeverAutosaveCheckBox.Name = "proceedNeverAutosaveCheckBox";
            this.proceedNeverAutosaveCheckBox.Properties.Caption = "Do not save session";
            this.proceedNeverAutosaveCheckBox.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.proceedNeverAutosaveCheckBox.Properties.RadioGroupIndex = 0;
            this.proceedNeverAutosaveCheckBox.Size = new System.Drawing.Size( 290, 18 );
            this.proceedNeverAutosaveCheckBox.TabIndex = 2;
            this.proceedNeverAutosaveCheckBox.TabStop = false;
            this.proceedNeverAutosaveCheckBox.EditValueChanged += new System.EventHandler( this.OnControlValueChanged );
            // 
            // proceedAlwaysAutosaveCheckBox
            // 
            this.proceedAlwaysAutosaveCheckBox.Location = new System.Drawing.Point( 10, 76 );
            this.proceedAlwaysAutosaveCheckBox.Name = "proceedAlwaysAutosaveCheckBox";
            this.proceedAlwaysAutosaveCheckBox.Properties.Caption = "Save session (if a heap snapshot or real-time data has been collected)";
            this.proceedAlwaysAutosaveCheckBox.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.proceedAlwaysAutosaveCheckBox.Properties.RadioGroupIndex = 0;
            this.proceedAlwaysAutosaveCheckBox.Size = new System.Drawing.Size( 380, 18 );
            this.proceedAlwaysAutosaveCheckBox.TabIndex = 1;
            this.proceedAlwaysAutosaveCheckBox.TabStop = false;
            this.proceedAlwaysAutosaveCheckBox.EditValueChanged += new System.EventHandler( this.OnControlValueChanged );
            // 
            // proceedAskAutosaveCheckBox
            // 
            this.proceedAskAutosaveCheckBox.Location = new System.Drawing.Point( 10, 26 );
            this.proceedAskAutosaveCheckBox.Name = "proceedAskAutosaveCheckBox";
            this.proceedAskAutosaveCheckBox.Properties.Caption = "Ask user if session file should be created";
            this.proceedAskAutosaveCheckBox.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.proceedAskAutosaveCheckBox.Properties.RadioGroupIndex = 0;
            this.proceedAskAutosaveCheckBox.Size = new System.Drawing.Size( 290, 18 );
            this.proceedAskAutosaveCheckBox.TabIndex = 0;
            this.proceedAskAutosaveCheckBox.TabStop = false;
            this.proceedAskAutosaveCheckBox.EditValueChanged += new System.EventHandler( this.OnControlValueChanged );
            // 
            // radioGroup1
            // 
            this.radioGroup1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radioGroup1.Location = new System.Drawing.Point( 2, 18 );
            this.radioGroup1.Name = "radioGroup1";
            this.radioGroup1.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.radioGroup1.Properties.Appearance.Options.UseBackColor = true;
            this.radioGroup1.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.radioGroup1.Properties.Items.AddRange( new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Ask user if process should be terminated"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Always terminate/restart the process"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Never terminate/restart the process")} );
            this.radioGroup1.Size = new System.Drawing.Size( 398, 81 );
            this.radioGroup1.TabIndex = 3;
            // 
            // termBehGroupBox
            // 
            this.termBehGroupBox.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
            this.termBehGroupBox.Controls.Add( this.radioGroup1 );
            this.termBehGroupBox.Location = new System.Drawing.Point( 0, 252 );
            this.termBehGroupBox.Name = "termBehGroupBox";
            this.termBehGroupBox.Size = new System.Drawing.Size( 402, 102 );
            this.termBehGroupBox.TabIndex = 4;
            this.termBehGroupBox.Text = "Process termination";
            this.termBehGroupBox.UseDisabledStatePainter = false;
            this.termBehGroupBox.Visible = false;
            // 
            // autosaveErrorProvider
            // 
            this.autosaveErrorProvider.ContainerControl = this;
            // 
            // SessionEndPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Caption = "Session File";
            this.Controls.Add( this.termBehGroupBox );
            this.Controls.Add( this.groupControl1 );
            this.Controls.Add( this.labelControl4 );
            this.Name = "SessionEndPanel";
            this.Size = new System.Drawing.Size( 402, 354 );
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
            this.groupControl1.ResumeLayout( false );
            this.groupControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.autosaveNameTextBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.autosaveFolderTextBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.autosaveSelectCheckBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.proceedNeverAutosaveCheckBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.proceedAlwaysAutosaveCheckBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.proceedAskAutosaveCheckBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroup1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.termBehGroupBox)).EndInit();
            this.termBehGroupBox.ResumeLayout( false );
            ((System.ComponentModel.ISupportInitialize)(this.autosaveErrorProvider)).EndInit();
            this.ResumeLayout( false );
            this.PerformLayout();

        }
        #endregion

        private void OnControlValueChanged(object sender, EventArgs e)
        {
            // All text boxes and checkboxes share this handler. Only an option box whose EditValue
            // is a SessionEndAction changes the action. The select checkbox and the text boxes
            // fall through to SetDirty alone.
            DevExpress.XtraEditors.CheckEdit check = sender as DevExpress.XtraEditors.CheckEdit;
            if(check != null && check.EditValue is GaltaVan.Profiler.SessionEndAction)
                this.EditedServerProject.SessionEndAction = (GaltaVan.Profiler.SessionEndAction)check.EditValue;
            this.SetDirty();
        }

        private void OnBrowseAutosaveFolder( object sender, EventArgs e )
        {
            using( FolderBrowserDialog dlg = new FolderBrowserDialog() )
            {
                // The dialog opens at the current folder, and the setting changes only when the
                // user confirms with OK.
                dlg.SelectedPath = this.EditedServerProject.AutosaveFolder;

                // Passing TopLevelControl as owner keeps the dialog modal to the window holding
                // this panel.
                if( dlg.ShowDialog( this.TopLevelControl ) == DialogResult.OK )
                {
                    this.EditedServerProject.AutosaveFolder = dlg.SelectedPath;
                }
            }
        }
    }
}
