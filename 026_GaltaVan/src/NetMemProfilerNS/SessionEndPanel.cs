/*
 * Options page that chooses what happens to the session file when a session ends: ask the user,
 * save automatically to a folder under a file-name pattern, or do not save. Three CheckEdits in
 * one radio group each carry a SessionEndAction as their checked value, and their change handler
 * writes that value into options. The checkbox and text fields are bound to the _options copy that
 * OptionsToProperties fills. OnOptionsChanged enables only the controls that apply to the current
 * action, OnOptionsPropertyChanged checks the matching radio, and Validate requires an existing
 * folder and a non-empty pattern only for the automatic-save action.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using GaltaVan.Diagnostics;
using GaltaVan.Reflection;
using GaltaVan.Profiler;

namespace NetMemProfilerNS
{
	/// <summary>
	/// Summary description for SessionEndPanel.
	/// </summary>
	public class SessionEndPanel : ContentPanel
	{
		DevExpress.XtraEditors.LabelControl labelControl2;
        DevExpress.XtraEditors.GroupControl groupControl1;
		DevExpress.XtraEditors.TextEdit autosaveFilePattern;
        DevExpress.XtraEditors.LabelControl label4;
        DevExpress.XtraEditors.SimpleButton autoSaveBrowse;
		DevExpress.XtraEditors.TextEdit autosaveFolderText;
		DevExpress.XtraEditors.CheckEdit selectSaveSnapShots;
		DevExpress.XtraEditors.CheckEdit terminateDontSave;
		DevExpress.XtraEditors.CheckEdit terminateContinue;
		DevExpress.XtraEditors.CheckEdit terminateSave;
		DevExpress.XtraEditors.LabelControl label2;
        DevExpress.XtraEditors.GroupControl terminationBox;
        DevExpress.XtraEditors.RadioGroup terminateRxnGroup;
		System.Windows.Forms.ErrorProvider errorProvider;
        private System.ComponentModel.IContainer components;

        public SessionEndPanel()
		{
			//
			// Required for Windows Form Designer support
			//
            InitializeComponent();

            // Setting ValueChecked makes each radio's EditValue equal its action when checked,
            // which terminateSelection_EditValueChanged relies on; RadioGroupIndex 0 keeps just
            // one of the three checked.
            terminateSave.Properties.ValueChecked = SessionEndAction.Ask;
            this.terminateContinue.Properties.ValueChecked = SessionEndAction.Terminate;
            this.terminateDontSave.Properties.ValueChecked = SessionEndAction.DontTerminate;

            initializeBindings();
		}

        private void initializeBindings()
        {
            // The bindings target _options rather than options, so they reflect what
            // OptionsToProperties last copied in.
            selectSaveSnapShots.DataBindings.Add( "Checked", _options,
                "SelectSaveSnapShots" );
            autosaveFilePattern.DataBindings.Add( "Text", _options,
                "AutosaveFilePattern" );
            autosaveFolderText.DataBindings.Add( "Text", _options,
                "AutosaveFolder" );
        }

        protected override void OptionsToProperties()
        {
            // Copies the four settings this page edits from options into _options, the object the
            // bindings read from.
            this._options.SessionEndAction = this.options.SessionEndAction;
            this._options.SelectSaveSnapShots = this.options.SelectSaveSnapShots;
            this._options.AutosaveFilePattern = this.options.AutosaveFilePattern;
            this._options.AutosaveFolder = this.options.AutosaveFolder;
        }

        protected override void OnOptionsChanged()
        {
            base.OnOptionsChanged ();
            if ( options != null )
            {
                // The folder and file-name controls matter only for automatic save, the action
                // carried by terminateContinue.
                bool saveEnabled = ( options.SessionEndAction == SessionEndAction.Terminate );
                this.autosaveFolderText.Enabled = saveEnabled;
                this.label4.Enabled = saveEnabled;
                this.autoSaveBrowse.Enabled = saveEnabled;
                this.autosaveFilePattern.Enabled = saveEnabled;
                this.label2.Enabled = saveEnabled;
                // Choosing snapshots applies only when the user is asked at session end.
                this.selectSaveSnapShots.Enabled = (options.SessionEndAction == SessionEndAction.Ask);
            }
        }

        protected override void OnOptionsPropertyChanged(System.EventArgs e )
        {
            base.OnOptionsPropertyChanged( e );
            if( options != null )
            {
                // Checks the radio whose action matches options; an unknown value leaves the
                // current radio alone.
                switch( options.SessionEndAction )
                {
                    case SessionEndAction.Ask:
                        this.terminateSave.Checked = true;
                        break;
                    case SessionEndAction.Terminate:
                        this.terminateContinue.Checked = true;
                        break;
                    case SessionEndAction.DontTerminate:
                        this.terminateDontSave.Checked = true;
                        break;
                    default:
                        break;
                }
            }
        }

        public override bool Validate( bool sendNotify )
		{
			// With no options attached, nothing is checked and the page counts as valid.
			if( options == null )
				return true;

            bool result = true;
            // Folder and pattern are checked only for automatic save; under the other actions the
            // result is always true.
            if( options.SessionEndAction == SessionEndAction.Terminate )
            {
                if( options.AutosaveFolder.Length == 0 )
                {
                    result = false;
                    // The error icon is set only when sendNotify is true, but a valid field always
                    // has its error cleared.
                    if( sendNotify ) this.errorProvider.SetError( this.autosaveFolderText,
                        "Folder for autosave must be entered." );
                }
                else if( !Directory.Exists( options.AutosaveFolder ) )
                {
                    result = false;
                    if( sendNotify ) this.errorProvider.SetError( this.autosaveFolderText,
                        "The autosave folder does not exist." );
                }
                else
                {
                    this.errorProvider.SetError( this.autosaveFolderText, null );
                }

                // The file-name pattern is checked separately, so a single call can flag both
                // fields.
                if( options.AutosaveFilePattern.Length == 0 )
                {
                    result = false;
                    if( sendNotify ) this.errorProvider.SetError( this.autosaveFilePattern,
                        "Autosave file name must be entered." );
                }
                else
                {
                    this.errorProvider.SetError( this.autosaveFilePattern, null );
                }
            }

			return result;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
            base.Dispose (disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
            this.autosaveFilePattern = new DevExpress.XtraEditors.TextEdit();
            this.label2 = new DevExpress.XtraEditors.LabelControl();
            this.autoSaveBrowse = new DevExpress.XtraEditors.SimpleButton();
            this.autosaveFolderText = new DevExpress.XtraEditors.TextEdit();
            this.label4 = new DevExpress.XtraEditors.LabelControl();
            this.selectSaveSnapShots = new DevExpress.XtraEditors.CheckEdit();
            this.terminateDontSave = new DevExpress.XtraEditors.CheckEdit();
            this.terminateContinue = new DevExpress.XtraEditors.CheckEdit();
            this.terminateSave = new DevExpress.XtraEditors.CheckEdit();
            this.terminationBox = new DevExpress.XtraEditors.GroupControl();
            this.terminateRxnGroup = new DevExpress.XtraEditors.RadioGroup();
            this.errorProvider = new System.Windows.Forms.ErrorProvider( this.components );
            ( (System.ComponentModel.ISupportInitialize)( this.groupControl1 ) ).BeginInit();
            this.groupControl1.SuspendLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.autosaveFilePattern.Properties ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.autosaveFolderText.Properties ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.selectSaveSnapShots.Properties ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.terminateDontSave.Properties ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.terminateContinue.Properties ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.terminateSave.Properties ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.terminationBox ) ).BeginInit();
            this.terminationBox.SuspendLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.terminateRxnGroup.Properties ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.errorProvider ) ).BeginInit();
            this.SuspendLayout();
            // 
            // labelControl2
            // 
            this.labelControl2.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.labelControl2.Appearance.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (System.Byte)( 0 ) ) );
            this.labelControl2.Appearance.Options.UseFont = true;
            this.labelControl2.LineVisible = true;
            this.labelControl2.Location = new System.Drawing.Point( 0, 0 );
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size( 65, 13 );
            this.labelControl2.TabIndex = 1;
            this.labelControl2.Text = "Session File";
            // 
            // groupControl1
            // 
            this.groupControl1.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.groupControl1.Controls.Add( this.autosaveFilePattern );
            this.groupControl1.Controls.Add( this.label2 );
            this.groupControl1.Controls.Add( this.autoSaveBrowse );
            this.groupControl1.Controls.Add( this.autosaveFolderText );
            this.groupControl1.Controls.Add( this.label4 );
            this.groupControl1.Controls.Add( this.selectSaveSnapShots );
            this.groupControl1.Controls.Add( this.terminateDontSave );
            this.groupControl1.Controls.Add( this.terminateContinue );
            this.groupControl1.Controls.Add( this.terminateSave );
            this.groupControl1.Location = new System.Drawing.Point( 0, 26 );
            this.groupControl1.Name = "groupControl1";
            this.groupControl1.Size = new System.Drawing.Size( 402, 220 );
            this.groupControl1.TabIndex = 2;
            this.groupControl1.Text = "When session is ended...";
            this.groupControl1.UseDisabledStatePainter = false;
            // 
            // autosaveFilePattern
            // 
            this.autosaveFilePattern.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.errorProvider.SetIconAlignment( this.autosaveFilePattern, System.Windows.Forms.ErrorIconAlignment.MiddleLeft );
            this.autosaveFilePattern.Location = new System.Drawing.Point( 30, 162 );
            this.autosaveFilePattern.Name = "autosaveFilePattern";
            this.autosaveFilePattern.Size = new System.Drawing.Size( 290, 20 );
            this.autosaveFilePattern.TabIndex = 16;
            this.autosaveFilePattern.TextChanged += new System.EventHandler( this.terminateSelection_EditValueChanged );
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point( 30, 144 );
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size( 86, 13 );
            this.label2.TabIndex = 15;
            this.label2.Text = "Session file name:";
            // 
            // autoSaveBrowse
            // 
            this.autoSaveBrowse.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.autoSaveBrowse.Location = new System.Drawing.Point( 326, 116 );
            this.autoSaveBrowse.Name = "autoSaveBrowse";
            this.autoSaveBrowse.Size = new System.Drawing.Size( 68, 23 );
            this.autoSaveBrowse.TabIndex = 14;
            this.autoSaveBrowse.Text = "Browse...";
            this.autoSaveBrowse.Click += new System.EventHandler( this.browseButton_Clicked );
            // 
            // autosaveFolderText
            // 
            this.autosaveFolderText.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.errorProvider.SetIconAlignment( this.autosaveFolderText, System.Windows.Forms.ErrorIconAlignment.MiddleLeft );
            this.autosaveFolderText.Location = new System.Drawing.Point( 30, 118 );
            this.autosaveFolderText.Name = "autosaveFolderText";
            this.autosaveFolderText.Size = new System.Drawing.Size( 290, 20 );
            this.autosaveFolderText.TabIndex = 5;
            this.autosaveFolderText.TextChanged += new System.EventHandler( this.terminateSelection_EditValueChanged );
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point( 30, 100 );
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size( 72, 13 );
            this.label4.TabIndex = 4;
            this.label4.Text = "Save to folder:";
            // 
            // selectSaveSnapShots
            // 
            this.selectSaveSnapShots.Location = new System.Drawing.Point( 26, 48 );
            this.selectSaveSnapShots.Name = "selectSaveSnapShots";
            this.selectSaveSnapShots.Properties.Caption = "When saving session, allow the user to select snapshots to save";
            this.selectSaveSnapShots.Size = new System.Drawing.Size( 368, 18 );
            this.selectSaveSnapShots.TabIndex = 3;
            this.selectSaveSnapShots.CheckedChanged += new System.EventHandler( this.terminateSelection_EditValueChanged );
            // 
            // terminateDontSave
            // 
            this.terminateDontSave.Location = new System.Drawing.Point( 10, 190 );
            this.terminateDontSave.Name = "terminateDontSave";
            this.terminateDontSave.Properties.Caption = "Do not save session";
            this.terminateDontSave.Properties.CheckStyle = ( (DevExpress.XtraEditors.Controls.CheckStyles)( ( ( ( ( DevExpress.XtraEditors.Controls.CheckStyles.Standard | DevExpress.XtraEditors.Controls.CheckStyles.Radio )
                            | DevExpress.XtraEditors.Controls.CheckStyles.StarEmpty )
                            | DevExpress.XtraEditors.Controls.CheckStyles.StarOff )
                            | DevExpress.XtraEditors.Controls.CheckStyles.StarOn ) ) );
            this.terminateDontSave.Properties.RadioGroupIndex = 0;
            this.terminateDontSave.Size = new System.Drawing.Size( 290, 18 );
            this.terminateDontSave.TabIndex = 2;
            this.terminateDontSave.TabStop = false;
            this.terminateDontSave.EditValueChanged += new System.EventHandler( this.terminateSelection_EditValueChanged );
            // 
            // terminateContinue
            // 
            this.terminateContinue.Location = new System.Drawing.Point( 10, 76 );
            this.terminateContinue.Name = "terminateContinue";
            this.terminateContinue.Properties.Caption = "Save session (if a heap snapshot or real-time data has been collected)";
            this.terminateContinue.Properties.CheckStyle = ( (DevExpress.XtraEditors.Controls.CheckStyles)( ( ( ( ( DevExpress.XtraEditors.Controls.CheckStyles.Standard | DevExpress.XtraEditors.Controls.CheckStyles.Radio )
                            | DevExpress.XtraEditors.Controls.CheckStyles.StarEmpty )
                            | DevExpress.XtraEditors.Controls.CheckStyles.StarOff )
                            | DevExpress.XtraEditors.Controls.CheckStyles.StarOn ) ) );
            this.terminateContinue.Properties.RadioGroupIndex = 0;
            this.terminateContinue.Size = new System.Drawing.Size( 380, 18 );
            this.terminateContinue.TabIndex = 1;
            this.terminateContinue.TabStop = false;
            this.terminateContinue.EditValueChanged += new System.EventHandler( this.terminateSelection_EditValueChanged );
            // 
            // terminateSave
            // 
            this.terminateSave.Location = new System.Drawing.Point( 10, 26 );
            this.terminateSave.Name = "terminateSave";
            this.terminateSave.Properties.Caption = "Ask user if session file should be created";
            this.terminateSave.Properties.CheckStyle = ( (DevExpress.XtraEditors.Controls.CheckStyles)( ( ( ( ( DevExpress.XtraEditors.Controls.CheckStyles.Standard | DevExpress.XtraEditors.Controls.CheckStyles.Radio )
                            | DevExpress.XtraEditors.Controls.CheckStyles.StarEmpty )
                            | DevExpress.XtraEditors.Controls.CheckStyles.StarOff )
                            | DevExpress.XtraEditors.Controls.CheckStyles.StarOn ) ) );
            this.terminateSave.Properties.RadioGroupIndex = 0;
            this.terminateSave.Size = new System.Drawing.Size( 290, 18 );
            this.terminateSave.TabIndex = 0;
            this.terminateSave.TabStop = false;
            this.terminateSave.EditValueChanged += new System.EventHandler( this.terminateSelection_EditValueChanged );
            // 
            // terminationBox
            // 
            this.terminationBox.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.terminationBox.Controls.Add( this.terminateRxnGroup );
            this.terminationBox.Location = new System.Drawing.Point( 0, 252 );
            this.terminationBox.Name = "terminationBox";
            this.terminationBox.Size = new System.Drawing.Size( 402, 102 );
            this.terminationBox.TabIndex = 4;
            this.terminationBox.Text = "Process termination";
            this.terminationBox.UseDisabledStatePainter = false;
            this.terminationBox.Visible = false;
            // 
            // terminateRxnGroup
            // 
            this.terminateRxnGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.terminateRxnGroup.Location = new System.Drawing.Point( 2, 18 );
            this.terminateRxnGroup.Name = "terminateRxnGroup";
            this.terminateRxnGroup.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.terminateRxnGroup.Properties.Appearance.Options.UseBackColor = true;
            this.terminateRxnGroup.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.terminateRxnGroup.Properties.Items.AddRange( new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Ask user if process should be terminated"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Always terminate/restart the process"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Never terminate/restart the process")} );
            this.terminateRxnGroup.Size = new System.Drawing.Size( 398, 81 );
            this.terminateRxnGroup.TabIndex = 3;
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // SessionEndPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Title = "Session File";
            this.Controls.Add( this.terminationBox );
            this.Controls.Add( this.groupControl1 );
            this.Controls.Add( this.labelControl2 );
            this.Name = "SessionEndPanel";
            this.Size = new System.Drawing.Size( 402, 354 );
            ( (System.ComponentModel.ISupportInitialize)( this.groupControl1 ) ).EndInit();
            this.groupControl1.ResumeLayout( false );
            this.groupControl1.PerformLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.autosaveFilePattern.Properties ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.autosaveFolderText.Properties ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.selectSaveSnapShots.Properties ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.terminateDontSave.Properties ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.terminateContinue.Properties ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.terminateSave.Properties ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.terminationBox ) ).EndInit();
            this.terminationBox.ResumeLayout( false );
            ( (System.ComponentModel.ISupportInitialize)( this.terminateRxnGroup.Properties ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.errorProvider ) ).EndInit();
            this.ResumeLayout( false );
            this.PerformLayout();

		}
        #endregion

        private void terminateSelection_EditValueChanged( object sender, EventArgs e )
		{
            // The text edits are not CheckEdits, so for them only the modified notice below is
            // raised.
            DevExpress.XtraEditors.CheckEdit editControl = sender as DevExpress.XtraEditors.CheckEdit;
            if( editControl != null && editControl.EditValue is SessionEndAction )
            {
                // The radio that was just checked carries its ValueChecked action as its
                // EditValue, which becomes the new session-end action.
                options.SessionEndAction = ( (SessionEndAction)editControl.EditValue );
            }

            // This is a small hack to ensure that the GUI is updated
            // correctly when the SessionEndAction changes..
            RaiseModifiedChanged();
		}

        // Connected to Browse button
        private void browseButton_Clicked( object sender, EventArgs e )
        {
            using( FolderBrowserDialog dlg = new FolderBrowserDialog() )
            {
                // The dialog opens at the current autosave folder, and options changes only if the
                // user confirms with OK.
                dlg.SelectedPath = options.AutosaveFolder;
                if( dlg.ShowDialog( TopLevelControl ) == DialogResult.OK )
                {
                    options.AutosaveFolder = dlg.SelectedPath;
                }
            }
        }
	}
}
