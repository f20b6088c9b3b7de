/*
 * Collects a memory dump file path and, where offered, whether the dump goes into the current
 * profiling session or a new one. ImportFromSessionOnly and HasActiveSession drive
 * UpdateImportTarget, which shows or hides the target radios and then refreshes the description.
 * Edits to the path box or either radio go through OnInputChanged. The button panel's accept is
 * relayed as ImportRequested, after which the host reads DumpFilePath and CreatesNewSession.
 */
namespace App.Memory.Presenters {
    using System;
    using System.IO;
    using System.Windows.Forms;
    using GaltaVan.Profiler;
    using t;
    
    public partial class MemoryDumpImportView : ProfilerPageBase, IDumpImportView {
        private DevExpress.XtraEditors.PanelControl headerPanel;
        private DevExpress.XtraEditors.LabelControl titleLabel;
        private System.Windows.Forms.PictureBox iconPictureBox;
        private DialogButtonPanel buttonPanel;
        private DevExpress.XtraEditors.SimpleButton browseButton;
        private DevExpress.XtraEditors.ComboBoxEdit filePathComboBox;
        private DevExpress.XtraEditors.LabelControl filePathLabel;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private DevExpress.XtraEditors.LabelControl descriptionLabel;
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.CheckEdit existingSessionCheckEdit;
        private DevExpress.XtraEditors.CheckEdit newSessionCheckEdit;
        private DevExpress.XtraEditors.GroupControl importTargetGroup;
        /// <summary>
        /// Both flags start false; their setters call UpdateImportTarget only when the value
        /// changes, so assigning the current value leaves the controls untouched.
        /// </summary>
        private bool importFromSessionOnly;
        private bool hasActiveSession;

        /// <summary>
        /// Decides whether the target choice is visible and which radio is checked. In session-only
        /// mode without an active session, the only choice is a new session, so the group is
        /// hidden. Outside session-only mode, the group is always hidden.
        /// </summary>
        private void UpdateImportTarget() {
            if (importFromSessionOnly) {
                if (!hasActiveSession) {
                    newSessionCheckEdit.Checked = true;
                    importTargetGroup.Visible = false;
                } else {
                    importTargetGroup.Visible = true;
                }
            } else {
                importTargetGroup.Visible = false;
                // Both branches here check the new-session radio, so outside session-only mode the
                // hidden radios and the description always show a new-session import.
                if (hasActiveSession) {
                    newSessionCheckEdit.Checked = true;
                } else {
                    // The new-session radio is checked so the description matches the import.
                    // CreatesNewSession still reports true here, because session-only mode is off.
                    newSessionCheckEdit.Checked = true;
                    existingSessionCheckEdit.Checked = false;
                }
            }
            UpdateDescription();
        }

        /// <summary>
        /// The existing-session radio takes priority, then the new-session radio; the last text
        /// appears only when neither is checked.
        /// </summary>
        private void UpdateDescription() {
            if (existingSessionCheckEdit.Checked) {
                descriptionLabel.Text = ".NET Memory Profiler will import the memory dump file as a snapshot in the current profiling session.";
            } else if (newSessionCheckEdit.Checked) {
                descriptionLabel.Text = ".NET Memory Profiler will import the memory dump file as a snapshot in a new profiling session.";
            } else {
                descriptionLabel.Text = "ERROR! .NET Memory Profiler will not import the memory dump file.";
            }
        }

#region Properties

		public string DumpFilePath {
			get {
				return filePathComboBox.Text;
			}
		}

		/// <summary>
		/// In session-only mode this follows the new-session radio: session-only on, a session
		/// active and the existing-session radio picked gives false.
		/// </summary>
		public bool CreatesNewSession {
			get {
				return ((!importFromSessionOnly) || newSessionCheckEdit.Checked);
			}
		}

		public bool ImportFromSessionOnly {
			get {
				return importFromSessionOnly;
			}
			set {
				if (importFromSessionOnly != value) {
					importFromSessionOnly = value;
					// Entering session-only mode preselects the existing-session radio;
					// UpdateImportTarget then switches to the new-session radio if no session is
					// active.
					if (importFromSessionOnly) {
						existingSessionCheckEdit.Checked = true;
					}
					UpdateImportTarget();
				}
			}
		}

		public bool HasActiveSession {
			get {
				return hasActiveSession;
			}
			set {
				if (hasActiveSession != value) {
					hasActiveSession = value;
					UpdateImportTarget();
				}
			}
		}

        /// <summary>
        /// Emptiness is checked before existence, so an empty path gets only the first message, and
        /// File.Exists returns false rather than throwing for a directory or malformed path. With
        /// showErrors false an invalid path keeps any earlier error text; only a valid path clears
        /// it.
        /// </summary>
        public override bool ValidateControls(bool showErrors) {
            bool isValid = true;
            if (DumpFilePath.Length == 0) {
                if (showErrors) {
                    errorProvider.SetError(filePathComboBox, "You must specify an memory dump file to import from.");
                }
                isValid = false;
            } else if (!File.Exists(DumpFilePath)) {
                if (showErrors) {
                    errorProvider.SetError(filePathComboBox, "The specified memory dump file does not exist.");
                }
                isValid = false;
            } else {
                errorProvider.SetError(filePathComboBox, null);
            }
            return isValid;
        }

#endregion Properties

		#region Private methods

		/// <summary>
		/// The error provider was created with the components container, so disposing the container
		/// releases it too.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// The path box's TextChanged and both radios' EditValueChanged go to OnInputChanged, and
		/// the button panel's g event goes to OnButtonPanelAccept. The two CheckEdits share
		/// RadioGroupIndex 0, so they act as one radio pair.
		/// </summary>
		private void InitializeComponent()
{
this.components = new System.ComponentModel.Container();
System.ComponentModel.ComponentResourceManager resourceManager = new System.ComponentModel.ComponentResourceManager(typeof(MemoryDumpImportView));
this.descriptionLabel = new DevExpress.XtraEditors.LabelControl();
this.headerPanel = new DevExpress.XtraEditors.PanelControl();
this.titleLabel = new DevExpress.XtraEditors.LabelControl();
this.iconPictureBox = new System.Windows.Forms.PictureBox();
this.buttonPanel = new DialogButtonPanel();
this.browseButton = new DevExpress.XtraEditors.SimpleButton();
this.filePathComboBox = new DevExpress.XtraEditors.ComboBoxEdit();
this.filePathLabel = new DevExpress.XtraEditors.LabelControl();
this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
this.importTargetGroup = new DevExpress.XtraEditors.GroupControl();
this.newSessionCheckEdit = new DevExpress.XtraEditors.CheckEdit();
this.existingSessionCheckEdit = new DevExpress.XtraEditors.CheckEdit();
((System.ComponentModel.ISupportInitialize)(this.headerPanel)).BeginInit();
this.headerPanel.SuspendLayout();
((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.filePathComboBox.Properties)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.importTargetGroup)).BeginInit();
this.importTargetGroup.SuspendLayout();
((System.ComponentModel.ISupportInitialize)(this.newSessionCheckEdit.Properties)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.existingSessionCheckEdit.Properties)).BeginInit();
this.SuspendLayout();
// 
// descriptionLabel
// 
this.descriptionLabel.Appearance.Options.UseTextOptions = true;
this.descriptionLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
this.descriptionLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
this.descriptionLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
this.descriptionLabel.Location = new System.Drawing.Point(20, 74);
this.descriptionLabel.Name = "F";
this.descriptionLabel.Size = new System.Drawing.Size(434, 35);
this.descriptionLabel.TabIndex = 32;
this.descriptionLabel.Text = ".NET Memory Profiler will import the memory dump file as a snapshot in a new profil" +
"ing session.";
// 
// headerPanel
// 
this.headerPanel.Appearance.BackColor = System.Drawing.SystemColors.Window;
this.headerPanel.Appearance.Options.UseBackColor = true;
this.headerPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
this.headerPanel.Controls.Add(this.titleLabel);
this.headerPanel.Controls.Add(this.iconPictureBox);
this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
this.headerPanel.Location = new System.Drawing.Point(0, 0);
this.headerPanel.Name = "h";
this.headerPanel.Size = new System.Drawing.Size(512, 60);
this.headerPanel.TabIndex = 31;
// 
// titleLabel
// 
this.titleLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
this.titleLabel.Appearance.Options.UseFont = true;
this.titleLabel.Location = new System.Drawing.Point(54, 20);
this.titleLabel.Name = "Y";
this.titleLabel.Size = new System.Drawing.Size(203, 13);
this.titleLabel.TabIndex = 1;
this.titleLabel.Text = "Specify memory dump file to import";
// 
// iconPictureBox
// 
this.iconPictureBox.Image = ((System.Drawing.Image)(resourceManager.GetObject("M.Image")));
this.iconPictureBox.Location = new System.Drawing.Point(8, 12);
this.iconPictureBox.Name = "M";
this.iconPictureBox.Size = new System.Drawing.Size(32, 32);
this.iconPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
this.iconPictureBox.TabIndex = 0;
this.iconPictureBox.TabStop = false;
// 
// buttonPanel
// 
this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
this.buttonPanel.Location = new System.Drawing.Point(0, 292);
this.buttonPanel.Name = "K";
this.buttonPanel.Size = new System.Drawing.Size(512, 44);
this.buttonPanel.TabIndex = 36;
this.buttonPanel.g += new System.EventHandler(this.OnButtonPanelAccept);
// 
// browseButton
// 
this.browseButton.Location = new System.Drawing.Point(426, 144);
this.browseButton.Name = "b";
this.browseButton.Size = new System.Drawing.Size(68, 23);
this.browseButton.TabIndex = 39;
this.browseButton.Text = "Browse...";
this.browseButton.Click += new System.EventHandler(this.OnBrowseClick);
// 
// filePathComboBox
// 
this.errorProvider.SetIconAlignment(this.filePathComboBox, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
this.filePathComboBox.Location = new System.Drawing.Point(20, 146);
this.filePathComboBox.Name = "c";
this.filePathComboBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
this.filePathComboBox.Properties.ShowPopupShadow = false;
this.filePathComboBox.Size = new System.Drawing.Size(402, 20);
this.filePathComboBox.TabIndex = 38;
this.filePathComboBox.TextChanged += new System.EventHandler(this.OnInputChanged);
// 
// filePathLabel
// 
this.filePathLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
this.filePathLabel.Appearance.Options.UseFont = true;
this.filePathLabel.Location = new System.Drawing.Point(20, 128);
this.filePathLabel.Name = "E";
this.filePathLabel.Size = new System.Drawing.Size(172, 13);
this.filePathLabel.TabIndex = 37;
this.filePathLabel.Text = "Full path to memory dump file:";
// 
// errorProvider
// 
this.errorProvider.ContainerControl = this;
// 
// importTargetGroup
// 
this.importTargetGroup.Controls.Add(this.newSessionCheckEdit);
this.importTargetGroup.Controls.Add(this.existingSessionCheckEdit);
this.importTargetGroup.Location = new System.Drawing.Point(20, 188);
this.importTargetGroup.Name = "A";
this.importTargetGroup.Size = new System.Drawing.Size(402, 80);
this.importTargetGroup.TabIndex = 41;
this.importTargetGroup.Text = "Where do you want to import the memory dump?";
// 
// newSessionCheckEdit
// 
this.newSessionCheckEdit.Location = new System.Drawing.Point(8, 52);
this.newSessionCheckEdit.Name = "D";
this.newSessionCheckEdit.Properties.Caption = "Import dump file as a snapshot in a new session";
this.newSessionCheckEdit.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
this.newSessionCheckEdit.Properties.RadioGroupIndex = 0;
this.newSessionCheckEdit.Size = new System.Drawing.Size(336, 18);
this.newSessionCheckEdit.TabIndex = 1;
this.newSessionCheckEdit.TabStop = false;
this.newSessionCheckEdit.EditValueChanged += new System.EventHandler(this.OnInputChanged);
// 
// existingSessionCheckEdit
// 
this.existingSessionCheckEdit.Location = new System.Drawing.Point(8, 28);
this.existingSessionCheckEdit.Name = "q";
this.existingSessionCheckEdit.Properties.Caption = "Import dump file as a snapshot in existing session";
this.existingSessionCheckEdit.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
this.existingSessionCheckEdit.Properties.RadioGroupIndex = 0;
this.existingSessionCheckEdit.Size = new System.Drawing.Size(294, 18);
this.existingSessionCheckEdit.TabIndex = 0;
this.existingSessionCheckEdit.TabStop = false;
this.existingSessionCheckEdit.EditValueChanged += new System.EventHandler(this.OnInputChanged);
// 
// MemoryDumpImportView
// 
this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
this.Controls.Add(this.importTargetGroup);
this.Controls.Add(this.browseButton);
this.Controls.Add(this.filePathComboBox);
this.Controls.Add(this.filePathLabel);
this.Controls.Add(this.descriptionLabel);
this.Controls.Add(this.headerPanel);
this.Controls.Add(this.buttonPanel);
this.Name = "HtU";
((System.ComponentModel.ISupportInitialize)(this.headerPanel)).EndInit();
this.headerPanel.ResumeLayout(false);
this.headerPanel.PerformLayout();
((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.filePathComboBox.Properties)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.importTargetGroup)).EndInit();
this.importTargetGroup.ResumeLayout(false);
((System.ComponentModel.ISupportInitialize)(this.newSessionCheckEdit.Properties)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.existingSessionCheckEdit.Properties)).EndInit();
this.ResumeLayout(false);
this.PerformLayout();

}		
		
		#endregion
		#region Base form specific
		
		/// <summary>
		/// These three properties pass straight through to the button panel, so the view keeps no
		/// copy of its own.
		/// </summary>
		public SessionManager SessionManager {
			get {
				return buttonPanel.r;
			}
			set {
				buttonPanel.r = value;
			}
		}

		public bool IsSnapshotDefault {
			get {
				return buttonPanel.J;
			}
			set {
				buttonPanel.J = value;
			}
		}

		public ProfilerProject Project {
			get {
				return buttonPanel.e;
			}
			set {
				buttonPanel.e = value;
			}
		}
		
		#endregion Base form specific
		#region Events
		
		public event EventHandler ImportRequested;
		
		#endregion Events
		#region Handlers
		
		private void OnBrowseClick(object sender, EventArgs e) {
			CY();
		}
		
		/// <summary>
		/// Passes on the same event arguments; nothing happens when no handler is attached.
		/// </summary>
		private void OnButtonPanelAccept(object sender, EventArgs e) {
			if (ImportRequested != null) {
				ImportRequested(this, e);
			}
		}

        private void OnInputChanged(object sender, EventArgs e) {
            // Validating with showErrors false shows no new error icons while typing, but a path
            // that has become valid clears an existing one.
            ValidateControls(false);
            UpdateDescription();
            OO(EventArgs.Empty);
        }
		
		#endregion
	}
}
