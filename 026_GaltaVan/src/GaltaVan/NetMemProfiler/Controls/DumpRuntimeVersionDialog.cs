/*
 * Asks how the data-access library matching a memory dump's runtime should be found: from a symbol
 * store with an optional cache folder, or from a file the user picks, plus an optional SOS file.
 * The caller assigns Settings and RuntimeInfo. Three text boxes write into the settings object
 * through a SimpleBindingSource, while the store choice is copied by hand in RetrieveFromUI. Edits
 * to either radio or to the file and cache boxes run ctrl_Changed, which copies the choice,
 * enables or disables the cache controls and validates without error marks. OK validates again
 * with marks and closes only when the check passes.
 */
namespace GaltaVan.NetMemProfiler.Controls
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using GaltaVan.IO;
	using DevExpress.XtraEditors;
	using GaltaVan.Profiler;
	using GaltaVan.Profiler.Presenters;
	using GaltaVan.Profiler.Runtime;

	internal class DumpRuntimeVersionDialog : BaseForm
	{
		#region Class Data Members

		/// <summary>
		/// Created for the settings type so the constructor's bindings can exist before any
		/// settings object is given; the Settings setter later supplies the real DataSource.
		/// </summary>
		private SimpleBindingSource m_settingsBinding = new SimpleBindingSource(typeof(DataAccessLibrarySettings));
		private LabelControl labelControl1;
		private LabelControl labelControl2;
		private LabelControl labelControl3;
		private CheckEdit retrieveFromDirectoryButton;
		private TextEdit directoryEdit;
		private CheckEdit retrieveFromMicrosoftButton;
		private SimpleButton directoryBrowseButton;
		private SimpleButton cacheBrowseButton;
		private TextEdit cacheEdit;
		private SimpleButton okButton;
		private SimpleButton cancelButton;
		private DevExpress.XtraEditors.DXErrorProvider.DXErrorProvider errorProvider;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Raised and lowered in pairs by UpdateBindings and UpdateUI inside try/finally, so it
		/// returns to its prior value even if they throw.
		/// </summary>
		private int m_updatingUI;
		private DataAccessLibrarySettings m_settings;
		private RuntimeInfo runtimeInfo;
		private LabelControl specifiedFileInfoLabel;
		private SimpleButton sosBrowseButton;
		private TextEdit sosEdit;
		private LabelControl sosLabel;
		private LabelControl labelControl5;
		#endregion

		#region Constructors and Destructor

        /// <summary>
        /// InitializeComponent must run first because the bindings attach to controls it creates.
        /// With no settings yet, UpdateBindings only disables the cache controls, and
        /// UpdateDumpInfo writes the generic caption because runtimeInfo is still null.
        /// </summary>
        internal DumpRuntimeVersionDialog()
		{
			// Required to support the Windows Forms Designer
			this.InitializeComponent();

			// Set up data-bindings
			this.cacheEdit.DataBindings.Add(
				new System.Windows.Forms.Binding(
					"Text",
					this.m_settingsBinding,
					"SymbolStoreCacheFolder",
					false,
					DataSourceUpdateMode.OnPropertyChanged));

			this.directoryEdit.DataBindings.Add(
				new System.Windows.Forms.Binding(
					"Text",
					this.m_settingsBinding,
					"SpecifiedFile",
					false,
					DataSourceUpdateMode.OnPropertyChanged));

			this.sosEdit.DataBindings.Add(
				new System.Windows.Forms.Binding(
					"Text",
					this.m_settingsBinding,
					"SosFile",
					false,
					DataSourceUpdateMode.OnPropertyChanged));

			this.UpdateBindings();

            this.UpdateDumpInfo();
		}

		#endregion

        internal DataAccessLibrarySettings Settings
		{
			set
			{
				// Reassigning the same object does nothing, so the radios are not reset from the
				// settings a second time.
				if (this.m_settings != value)
				{
					this.m_settings = value;
					this.m_settingsBinding.DataSource = this.m_settings;
					this.UpdateBindings();
				}
			}
			get
			{
				// The bound text fields update the settings as the user types, so only the radio
				// choice needs copying before the object is handed out.
				this.RetrieveFromUI();
				return this.m_settings;
			}
		}

        internal RuntimeInfo RuntimeInfo 
        {
            get { return this.runtimeInfo; }
            set
            {
                // Only a different object refreshes the caption and folder hint.
                if( this.runtimeInfo != value)
                {
                    this.runtimeInfo = value;
                    UpdateDumpInfo();
                }
            }
        }

        /// <summary>
        /// Example: an X64 runtime of version 4.0.30319.1 gives the caption "v4.0.30319.1, 64 bit"
        /// and the folder hint "Framework64\v4.0.30319"; the folder leaves out Revision. Any
        /// architecture other than X64 is shown as 32 bit and "Framework".
        /// </summary>
        private void UpdateDumpInfo()
        {
            var info = this.runtimeInfo;
            if (info != null)
            {
                bool is64Bit = info.Architecture == Architecture.X64;
                Version version = info.Version;

                this.retrieveFromDirectoryButton.Text = string.Format(
                        ProfilerCultureInfo.CurrentCulture,
                        "Use this mscordacwks.dll file (should be v{0}.{1}.{2}.{3}, {4} bit)",
                        version.Major,
                        version.Minor,
                        version.Build,
                        version.Revision,
                        is64Bit ? "64" : "32");

                // The label has AllowHtmlString set, so the i tags render as italics rather than
                // as text.
                this.specifiedFileInfoLabel.Text = string.Format(
                    ProfilerCultureInfo.CurrentCulture,
                    "<i>(can be found in the \"C:\\Windows\\Microsoft.NET\\{0}\\v{1}.{2}.{3}\" folder on the machine where the memory dump was created)</i>",
                    is64Bit ? "Framework64" : "Framework",
                    version.Major,
                    version.Minor,
                    version.Build);
            }
            else
            {
                // Without runtime info the caption loses its version part and the hint is cleared.
                this.retrieveFromDirectoryButton.Text = "Use this mscordacwks.dll file";
                this.specifiedFileInfoLabel.Text = "";
            }
        }

		/// <summary>
		/// Only the store choice is copied by hand here. The cache folder, the specified file and
		/// the SOS file reach the settings through the data bindings as the text changes.
		/// </summary>
		private void RetrieveFromUI()
		{
			if (this.m_settings != null)
			{
				this.m_settings.AllowMicrosoftSymbolStore = this.retrieveFromMicrosoftButton.Checked;
			}
		}

		private void UpdateBindings()
		{
			this.m_updatingUI++;

			try
			{
				// The radios show the given settings; a click on them is left as the user made it.
				if (this.m_settings != null)
				{
					// Both radios share RadioGroupIndex 0. Each assignment can raise
					// CheckedChanged and run ctrl_Changed, which reads the microsoft radio back
					// into the settings; because that radio is set first, the value copied back is
					// the one just shown.
					this.retrieveFromMicrosoftButton.Checked = this.m_settings.AllowMicrosoftSymbolStore;
					this.retrieveFromDirectoryButton.Checked = !this.m_settings.AllowMicrosoftSymbolStore;
				}
				this.UpdateUI();
			}
			finally
			{
				this.m_updatingUI--;
			}
		}

		private void UpdateUI()
		{
			this.m_updatingUI++;

			try
			{
				var hasSettings = this.m_settings != null;
				// With no settings this is false, so the cache field and its browse button are
				// enabled only when settings exist and the store option is on.
				bool allowMicrosoft = hasSettings && this.m_settings.AllowMicrosoftSymbolStore;
				this.cacheEdit.Enabled = allowMicrosoft;
				this.cacheBrowseButton.Enabled = allowMicrosoft;
            }
			finally
			{
				this.m_updatingUI--;
			}
		}

		/// <summary>
		/// Returns true when valid. Only the cache folder is checked, and only when the store
		/// option is on and the field is not empty, so an empty cache folder passes. A valid path
		/// clears the mark whatever setError is; with setError false an invalid path adds no mark.
		/// </summary>
		private bool ValidateSettings(bool setError)
		{
			bool invalid = false;
			// Copies the radio first so the check uses the choice currently on screen.
			this.RetrieveFromUI();

			if (this.m_settings.AllowMicrosoftSymbolStore &&
				this.cacheEdit.Text.Length > 0)
			{
				if (FileUtilities.IsValidPath(this.cacheEdit.Text))
				{
					this.errorProvider.SetError( this.cacheEdit, null);
				}
				else
				{
					invalid = true;

					if (setError)
					{
						this.errorProvider.SetError( this.cacheEdit, "The specified directory is not valid.");
					}
				}
			}

			return !invalid;
		}
			
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components holds the error provider, so disposing the container also disposes it.
			if( disposing )
			{
				if (this.components != null) 
				{
					this.components.Dispose();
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
            this.retrieveFromDirectoryButton = new DevExpress.XtraEditors.CheckEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.directoryEdit = new DevExpress.XtraEditors.TextEdit();
            this.retrieveFromMicrosoftButton = new DevExpress.XtraEditors.CheckEdit();
            this.directoryBrowseButton = new DevExpress.XtraEditors.SimpleButton();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.cacheBrowseButton = new DevExpress.XtraEditors.SimpleButton();
            this.cacheEdit = new DevExpress.XtraEditors.TextEdit();
            this.okButton = new DevExpress.XtraEditors.SimpleButton();
            this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
            this.errorProvider = new DevExpress.XtraEditors.DXErrorProvider.DXErrorProvider(this.components);
            this.specifiedFileInfoLabel = new DevExpress.XtraEditors.LabelControl();
            this.sosBrowseButton = new DevExpress.XtraEditors.SimpleButton();
            this.sosEdit = new DevExpress.XtraEditors.TextEdit();
            this.sosLabel = new DevExpress.XtraEditors.LabelControl();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.retrieveFromDirectoryButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.directoryEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.retrieveFromMicrosoftButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cacheEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sosEdit.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // retrieveFromDirectoryButton
            // 
            this.retrieveFromDirectoryButton.Location = new System.Drawing.Point(8, 182);
            this.retrieveFromDirectoryButton.Name = "retrieveFromDirectoryButton";
            this.retrieveFromDirectoryButton.Properties.AllowHtmlDraw = DevExpress.Utils.DefaultBoolean.True;
            this.retrieveFromDirectoryButton.Properties.Caption = "Use this mscordacwks.dll file (v2.0.50727.4029, 64 bit)";
            this.retrieveFromDirectoryButton.Properties.CheckStyle = (DevExpress.XtraEditors.Controls.CheckStyles)(-1);
            this.retrieveFromDirectoryButton.Properties.RadioGroupIndex = 0;
            this.retrieveFromDirectoryButton.Size = new System.Drawing.Size(363, 19);
            this.retrieveFromDirectoryButton.TabIndex = 6;
            this.retrieveFromDirectoryButton.TabStop = false;
            this.retrieveFromDirectoryButton.CheckedChanged += new System.EventHandler(this.ctrl_Changed);
            // 
            // labelControl1
            // 
            this.labelControl1.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl1.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl1.Location = new System.Drawing.Point(12, 12);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(352, 26);
            this.labelControl1.TabIndex = 0;
            this.labelControl1.Text = "The .NET runtime version of the imported memory dump does not match the version o" +
    "f the currently installed .NET runtime. ";
            // 
            // directoryEdit
            // 
            this.directoryEdit.Location = new System.Drawing.Point(28, 202);
            this.directoryEdit.Name = "directoryEdit";
            this.directoryEdit.Size = new System.Drawing.Size(342, 20);
            this.directoryEdit.TabIndex = 7;
            this.directoryEdit.TextChanged += new System.EventHandler(this.ctrl_Changed);
            // 
            // retrieveFromMicrosoftButton
            // 
            this.retrieveFromMicrosoftButton.Location = new System.Drawing.Point(8, 106);
            this.retrieveFromMicrosoftButton.Name = "retrieveFromMicrosoftButton";
            this.retrieveFromMicrosoftButton.Properties.Caption = "Retrieve from the Microsoft symbol store (http://msdl.microsoft.com/download/symb" +
    "ols)";
            this.retrieveFromMicrosoftButton.Properties.CheckStyle = (DevExpress.XtraEditors.Controls.CheckStyles)(-1);
            this.retrieveFromMicrosoftButton.Properties.RadioGroupIndex = 0;
            this.retrieveFromMicrosoftButton.Size = new System.Drawing.Size(444, 19);
            this.retrieveFromMicrosoftButton.TabIndex = 2;
            this.retrieveFromMicrosoftButton.TabStop = false;
            this.retrieveFromMicrosoftButton.CheckedChanged += new System.EventHandler(this.ctrl_Changed);
            // 
            // directoryBrowseButton
            // 
            this.directoryBrowseButton.Location = new System.Drawing.Point(376, 199);
            this.directoryBrowseButton.Name = "directoryBrowseButton";
            this.directoryBrowseButton.Size = new System.Drawing.Size(75, 23);
            this.directoryBrowseButton.TabIndex = 8;
            this.directoryBrowseButton.Text = "Browse";
            this.directoryBrowseButton.Click += new System.EventHandler(this.directoryBrowseButton_Click);
            // 
            // labelControl2
            // 
            this.labelControl2.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl2.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl2.Location = new System.Drawing.Point(12, 50);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(352, 39);
            this.labelControl2.TabIndex = 1;
            this.labelControl2.Text = "In order to import the memory dump, the correct version of the .NET runtime file " +
    "MSCORDACWKS.dll must be available. Please specify how this file should be locate" +
    "d.";
            // 
            // labelControl3
            // 
            this.labelControl3.Location = new System.Drawing.Point(28, 132);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(271, 13);
            this.labelControl3.TabIndex = 3;
            this.labelControl3.Text = "Cache files from symbol store in this directory (optional):";
            // 
            // cacheBrowseButton
            // 
            this.cacheBrowseButton.Location = new System.Drawing.Point(376, 148);
            this.cacheBrowseButton.Name = "cacheBrowseButton";
            this.cacheBrowseButton.Size = new System.Drawing.Size(75, 23);
            this.cacheBrowseButton.TabIndex = 5;
            this.cacheBrowseButton.Text = "Browse";
            this.cacheBrowseButton.Click += new System.EventHandler(this.cacheBrowseButton_Click);
            // 
            // cacheEdit
            // 
            this.cacheEdit.Location = new System.Drawing.Point(28, 150);
            this.cacheEdit.Name = "cacheEdit";
            this.cacheEdit.Size = new System.Drawing.Size(342, 20);
            this.cacheEdit.TabIndex = 4;
            this.cacheEdit.TextChanged += new System.EventHandler(this.ctrl_Changed);
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(296, 382);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 14;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(376, 382);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 15;
            this.cancelButton.Text = "Cancel";
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // specifiedFileInfoLabel
            // 
            this.specifiedFileInfoLabel.AllowHtmlString = true;
            this.specifiedFileInfoLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.specifiedFileInfoLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.specifiedFileInfoLabel.Location = new System.Drawing.Point(28, 224);
            this.specifiedFileInfoLabel.Name = "specifiedFileInfoLabel";
            this.specifiedFileInfoLabel.Size = new System.Drawing.Size(339, 42);
            this.specifiedFileInfoLabel.TabIndex = 9;
            this.specifiedFileInfoLabel.Text = "<i>(can be found in the \"C:\\Windows\\Microsoft.NET\\Framework64\\v2.0.50727\" folder" +
    " on the machine where the memory dump was created)</i>";
            // 
            // sosBrowseButton
            // 
            this.sosBrowseButton.Location = new System.Drawing.Point(373, 323);
            this.sosBrowseButton.Name = "sosBrowseButton";
            this.sosBrowseButton.Size = new System.Drawing.Size(75, 23);
            this.sosBrowseButton.TabIndex = 12;
            this.sosBrowseButton.Text = "Browse";
            this.sosBrowseButton.Click += new System.EventHandler(this.sosBrowseButton_Click);
            // 
            // sosEdit
            // 
            this.sosEdit.Location = new System.Drawing.Point(10, 326);
            this.sosEdit.Name = "sosEdit";
            this.sosEdit.Size = new System.Drawing.Size(355, 20);
            this.sosEdit.TabIndex = 11;
            // 
            // sosLabel
            // 
            this.sosLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.sosLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.sosLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.sosLabel.Location = new System.Drawing.Point(10, 295);
            this.sosLabel.Name = "labelControl4";
            this.sosLabel.Size = new System.Drawing.Size(438, 28);
            this.sosLabel.TabIndex = 10;
            this.sosLabel.Text = "It is also recommended that the version of the SOS.dll file matches. If there is " +
    "a problem with the import, please specify where the SOS.dll file can be found:";
            // 
            // labelControl5
            // 
            this.labelControl5.AllowHtmlString = true;
            this.labelControl5.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl5.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl5.Location = new System.Drawing.Point(10, 348);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Size = new System.Drawing.Size(339, 14);
            this.labelControl5.TabIndex = 13;
            this.labelControl5.Text = "<i>(can be found in the same folder as the MSCORDACWKS.dll file)</i>";
            // 
            // DumpRuntimeVersionDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(460, 412);
            this.Controls.Add(this.labelControl5);
            this.Controls.Add(this.sosBrowseButton);
            this.Controls.Add(this.sosEdit);
            this.Controls.Add(this.sosLabel);
            this.Controls.Add(this.specifiedFileInfoLabel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cacheBrowseButton);
            this.Controls.Add(this.cacheEdit);
            this.Controls.Add(this.labelControl3);
            this.Controls.Add(this.labelControl2);
            this.Controls.Add(this.directoryBrowseButton);
            this.Controls.Add(this.retrieveFromMicrosoftButton);
            this.Controls.Add(this.directoryEdit);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.retrieveFromDirectoryButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DumpRuntimeVersionDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = ".NET Runtime Version Mismatch";
            ((System.ComponentModel.ISupportInitialize)(this.retrieveFromDirectoryButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.directoryEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.retrieveFromMicrosoftButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cacheEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sosEdit.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

		#region Event Handlers
		private void cacheBrowseButton_Click(object sender, EventArgs e)
		{
			// Initialize the dialog with the text from the field (in case the user has already entered a specified directory).
			using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
			{
				// The picker opens at whatever is already typed; a chosen folder goes into Text,
				// which the binding pushes into SymbolStoreCacheFolder and which raises
				// TextChanged.
				folderDialog.SelectedPath = this.cacheEdit.Text;
				if (folderDialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
				{
					this.cacheEdit.Text = folderDialog.SelectedPath;
				}
			}
		}
		private void sosBrowseButton_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog fileDialog = new OpenFileDialog())
			{
				fileDialog.Filter = "Library files (*.dll)|*.dll|All files (*.*)|*.*";

				string filename = this.sosEdit.Text;
				if (filename.Length > 0)
				{
					// The Path calls can throw on malformed text; non-fatal exceptions are
					// swallowed so the picker still opens, just without a preset name or folder.
					try
					{
						string file = System.IO.Path.GetFileName(filename);
						string dir = System.IO.Path.GetDirectoryName(filename);
						
						fileDialog.FileName = file;
						fileDialog.InitialDirectory = dir;
					}
					catch (Exception ex)
					{
						if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(ex))
							throw;
						// Exceptions are ignored.
					}
				}
                else
                {
                    // With no SOS path yet, the picker starts beside the chosen library file; for
                    // example "D:\dumps\mscordacwks.dll" gives the starting folder "D:\dumps".
                    string directory = this.directoryEdit.Text;
                    if (!string.IsNullOrEmpty(directory))
                    {
                        try
                        {
                            // If the user has specified the mscordacwks.dll file, assume
                            // that the SOS.dll file is in the same directory.
                            string dir = System.IO.Path.GetDirectoryName(directory);

                            fileDialog.InitialDirectory = dir;
                        }
                        catch (Exception ex)
                        {
                            if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(ex))
                                throw;
                            // Exceptions are ignored.
                        }
                    }
                }
				// Only an existing file can be confirmed in the picker.
				fileDialog.CheckFileExists = true;
	
				if (fileDialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
				{
					this.sosEdit.Text = fileDialog.FileName;
				}
			}
		}

		private void directoryBrowseButton_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog fileDialog = new OpenFileDialog())
			{
				fileDialog.Filter = "Library files (*.dll)|*.dll|All files (*.*)|*.*";

				// Same preset logic as the SOS picker but with no fallback folder; the field holds
				// a full file path bound to SpecifiedFile.
				string filename = this.directoryEdit.Text;
				if (filename.Length > 0)
				{
					try
					{
						string file = System.IO.Path.GetFileName(filename);
						string dir = System.IO.Path.GetDirectoryName(filename);
						
						fileDialog.FileName = file;
						fileDialog.InitialDirectory = dir;
					}
					catch (Exception ex)
					{
						if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(ex))
							throw;
						// Exceptions are ignored.
					}
				}
				fileDialog.CheckFileExists = true;
	
				if (fileDialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
				{
					this.directoryEdit.Text = fileDialog.FileName;
				}
			}
		}

		/// <summary>
		/// On an invalid cache folder the dialog stays open with the error mark beside the field;
		/// Cancel closes through its own DialogResult without validating.
		/// </summary>
		private void okButton_Click(object sender, EventArgs e)
		{
			if (this.ValidateSettings(true))
				this.DialogResult = System.Windows.Forms.DialogResult.OK;
		}

		/// <summary>
		/// Order matters: the choice is copied before UpdateUI reads it to enable the cache
		/// controls, and validation runs last without adding marks, only clearing one once the path
		/// becomes valid.
		/// </summary>
		private void ctrl_Changed(object sender, System.EventArgs e)
		{
			this.RetrieveFromUI();
			this.UpdateUI();
			this.ValidateSettings(false);
		}
		#endregion
	}
}
