/*
 * Lets the user choose how the data access library for an imported memory dump is located: fetched
 * from the symbol store with an optional cache folder, or loaded from a given file, plus an
 * SOS.dll path. The three path boxes are bound both ways to the current DataAccessLibrarySettings
 * through settingsDataSource. The radio choice is copied by hand into Location by
 * UpdateStorageFromControls and copied back by UpdateControlsFromProperties. The updatingControls
 * counter keeps the change handler quiet while the dialog sets its own controls. Input is checked
 * silently on every user edit and with visible errors when OK is pressed; only valid input closes
 * the dialog with OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// Dialog used to set the options for importing a memory dump.
    /// </summary>
    internal sealed class ImportOptionsDialog : ProfilerDialogBase
    {
        private LabelControl labelControl1;
        private LabelControl labelControl2;
        private LabelControl labelControl3;
        private CheckEdit mUseRelatedFileRadio;
        private TextEdit mSpecifiedFileTextEdit;
        private CheckEdit mRetrieveFromSymbolStoreRadio;
        private SimpleButton mSpecifyFileBrowseButton;
        private LabelControl labelControl5;
        private LabelControl labelControl4;
        private TextEdit mSymbolStoreCacheFolderTextEdit;
        private SimpleButton mSymbolStoreCacheFolderBrowseButton;
        private SimpleButton mOkButton;
        private SimpleButton simpleButton4;
        private DXErrorProvider dxErrorProvider1;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Built with the settings type, so the constructor can add the three text bindings while
        /// no settings object has been assigned yet; the DataAccessLibrarySettings setter later
        /// swaps the object in through Data.
        /// </summary>
        private DataSourceWrapper settingsDataSource = new DataSourceWrapper(typeof(DataAccessLibrarySettings));
        private DataAccessLibrarySettings mDataAccessLibrarySettings;
        private MemoryDumpInfo mMemoryDumpInfo;

        /// <summary>
        /// A depth counter rather than a flag, because the guarded methods nest. For example,
        /// UpdateControlsFromProperties raises it to 1 and its call to UpdateControlStates raises
        /// it to 2. The change handler returns whenever the count is above zero.
        /// </summary>
        private int updatingControls = 0;

        /// <summary>
        /// Only selects which of two messages labelControl4 shows; UpdateUserInterface reads it
        /// through SOSFileVersionMismatch.
        /// </summary>
        private bool fSOSFileVersionMismatch;
        private SimpleButton mBrowseSosFileButton;
        private TextEdit mSosFileTextEdit;
        private LabelControl labelControl8;


        /// <summary>
        /// Creates an instance of <see cref="ImportOptionsDialog"/>.
        /// </summary>
        internal ImportOptionsDialog()
        {
            InitializeComponent();

            // OnPropertyChanged writes each keystroke straight into the bound settings object, not
            // only when focus leaves the box.
            mSymbolStoreCacheFolderTextEdit.DataBindings.Add("Text", settingsDataSource,
                "SymbolStoreCacheFolder", false, DataSourceUpdateMode.OnPropertyChanged);

            mSpecifiedFileTextEdit.DataBindings.Add("Text", settingsDataSource,
                "SpecifiedFile", false, DataSourceUpdateMode.OnPropertyChanged);

            mSosFileTextEdit.DataBindings.Add("Text", settingsDataSource,
                "SosFile", false, DataSourceUpdateMode.OnPropertyChanged);

            // No settings are assigned yet at this point. Both radios end up unchecked, every
            // location box and browse button is disabled, and the radio shows its generic caption.
            this.UpdateControlsFromProperties();
            this.UpdateUserInterface();
        }

        /// <summary>
        /// Gets and sets the current memory dump settings.
        /// </summary>
        internal DataAccessLibrarySettings DataAccessLibrarySettings
        {
            // Reading has a side effect: the radio currently checked is first written into
            // Location, so callers get the user's choice even if no change event followed it.
            get { UpdateStorageFromControls(); return mDataAccessLibrarySettings; }
            set
            {
                // Compared by reference, so assigning the same instance again does nothing,
                // including no control refresh.
                if (mDataAccessLibrarySettings != value)
                {
                    mDataAccessLibrarySettings = value;
                    // Rebinding pushes the new paths into the text boxes, and their TextChanged
                    // events reach RadioEdit_CheckedChanged. Unguarded, the handler would copy the
                    // old radio state into the new object. For example, new settings with
                    // SymbolStore would be overwritten with SpecifiedPath while that radio was
                    // still checked.
                    this.updatingControls++;
                    try
                    {
                        settingsDataSource.Data = mDataAccessLibrarySettings;
                    }
                    finally
                    {
                        this.updatingControls--;
                    }
                    // Runs after the guard is released, once the new object is bound, so the
                    // radios and enabled states reflect its Location.
                    UpdateControlsFromProperties();
                }
            }
        }

        /// <summary>
        /// Gets and sets the associated memory dump.
        /// </summary>
        internal MemoryDumpInfo MemoryDumpInfo
        {
            get { return mMemoryDumpInfo; }
            set
            {
                if (mMemoryDumpInfo != value)
                {
                    this.mMemoryDumpInfo = value;
                    // Refreshes the captions, which depend on the dump's runtime version and
                    // bitness.
                    this.UpdateUserInterface();
                }
            }
        }

        /// <summary>
        /// Setting it to a different value swaps the wording of the SOS.dll prompt; setting the
        /// same value does nothing.
        /// </summary>
        internal bool SOSFileVersionMismatch
        {
            get { return this.fSOSFileVersionMismatch; }
            set
            {
                if (this.fSOSFileVersionMismatch != value)
                {
                    fSOSFileVersionMismatch = value;
                    this.UpdateUserInterface();
                }
            }
        }

        /// <summary>
        /// Rebuilds the captions that depend on the dump and on SOSFileVersionMismatch. It changes
        /// only text, not checked or enabled state, so it needs no guard.
        /// </summary>
        private void UpdateUserInterface()
        {
            if (this.mMemoryDumpInfo != null)
            {
                // For a 64-bit dump of runtime 2.0.50727.4029, the radio reads "should be
                // v2.0.50727.4029, 64 bit". The folder hint uses only three parts, giving
                // Framework64\v2.0.50727.
                Version v = mMemoryDumpInfo.DumpRuntimeVersion;

                mUseRelatedFileRadio.Text = String.Format(CultureSettings.FormatProvider, 
                    "Use this mscordacwks.dll file (should be v{0}.{1}.{2}.{3}, {4} bit)",
                        v.Major, v.Minor, v.Build, v.Revision, mMemoryDumpInfo.Is64BitProcess ? "64" : "32");

                labelControl3.Text = String.Format(
                    CultureSettings.FormatProvider, "<i>(can be found in the \"C:\\Windows\\Microsoft.NET\\{0}\\v{1}.{2}.{3}\" folder on the machine where the memory dump was created)</i>",
                    mMemoryDumpInfo.Is64BitProcess ? "Framework64" : "Framework", v.Major, v.Minor, v.Build);
            }
            else
            {
                mUseRelatedFileRadio.Text = "Use this mscordacwks.dll file";
                labelControl3.Text = "";
            }

            // When the flag is true, the label advises a matching SOS.dll. When it is false, the
            // label says no matching file was found.
            if (SOSFileVersionMismatch)
            {
                labelControl4.Text = "It is also recommended that the version of the SOS.dll file matches. If there is a problem with the import, please specify where the SOS.dll file can be found:";
            }
            else
            {
                labelControl4.Text = "A matching SOS.dll file has not been found. Please specify where the SOS.dll file can be found:";
            }
        }

        /// <summary>
        /// If neither radio is checked, Location keeps its previous value, for example Unknown.
        /// With no settings assigned, nothing is written.
        /// </summary>
        private void UpdateStorageFromControls()
        {
            if (this.mDataAccessLibrarySettings != null)
            {
                if (mRetrieveFromSymbolStoreRadio.Checked)
                {
                    mDataAccessLibrarySettings.Location = DataAccessLibraryLocation.SymbolStore;
                }
                else if (mUseRelatedFileRadio.Checked)
                {
                    mDataAccessLibrarySettings.Location = DataAccessLibraryLocation.SpecifiedPath;
                }
            }
        }

        /// <summary>
        /// With no settings, or with a Location other than the two handled values, both radios are
        /// cleared. The radios share RadioGroupIndex 0, so checking one unchecks the other, and the
        /// guard keeps those CheckedChanged events from writing back into Location.
        /// </summary>
        private void UpdateControlsFromProperties()
        {
            this.updatingControls++;

            try
            {
                bool checkFile = this.mDataAccessLibrarySettings != null &&
                    this.mDataAccessLibrarySettings.Location == DataAccessLibraryLocation.SpecifiedPath;
                this.mUseRelatedFileRadio.Checked = checkFile;
                bool checkStore = this.mDataAccessLibrarySettings != null &&
                    this.mDataAccessLibrarySettings.Location == DataAccessLibraryLocation.SymbolStore;
                this.mRetrieveFromSymbolStoreRadio.Checked = checkStore;

                this.UpdateControlStates();
            }
            finally
            {
                this.updatingControls--;
            }
        }

        /// <summary>
        /// Each path box and its Browse button are enabled only for the Location they belong to.
        /// The SOS.dll controls are left enabled in every case.
        /// </summary>
        private void UpdateControlStates()
        {
            this.updatingControls++;

            try
            {
                bool specifiedFileChecked = this.mDataAccessLibrarySettings != null &&
                    this.mDataAccessLibrarySettings.Location == DataAccessLibraryLocation.SpecifiedPath;
                this.mSpecifiedFileTextEdit.Enabled = specifiedFileChecked;
                this.mSpecifyFileBrowseButton.Enabled = specifiedFileChecked;

                bool symbolStoreChecked = this.mDataAccessLibrarySettings != null &&
                    this.mDataAccessLibrarySettings.Location == DataAccessLibraryLocation.SymbolStore;
                this.mSymbolStoreCacheFolderTextEdit.Enabled = symbolStoreChecked;
                this.mSymbolStoreCacheFolderBrowseButton.Enabled = symbolStoreChecked;
            }
            finally
            {
                this.updatingControls--;
            }
        }



        /// <summary>
        /// Pushes the radio state first, so the switch sees the user's current choice. It reads
        /// Location from the current settings object, so it relies on DataAccessLibrarySettings
        /// having been set. With showErrors false it can still clear a mark but never add one.
        /// </summary>
        private bool ValidateInput(bool showErrors)
        {
            bool fError = false;

            this.UpdateStorageFromControls();

            switch (this.mDataAccessLibrarySettings.Location)
            {
                case DataAccessLibraryLocation.SymbolStore:
                    // The cache folder is optional: an empty box passes without any check and
                    // leaves any existing mark as it is.
                    if (this.mSymbolStoreCacheFolderTextEdit.Text.Length > 0)
                    {
                        if (HILFunc.VerifyTargetFolder(mSymbolStoreCacheFolderTextEdit.Text))
                        {
                            this.dxErrorProvider1.SetError(this.mSymbolStoreCacheFolderTextEdit, null);
                        }
                        else
                        {
                            fError = true;
                            if (showErrors)
                            {
                                this.dxErrorProvider1.SetError(this.mSymbolStoreCacheFolderTextEdit, "The specified directory is not valid.");
                            }
                        }
                    }
                    break;
                case DataAccessLibraryLocation.SpecifiedPath:
                    bool fileExists = false;
                    // Path errors thrown by File.Exists, other than fatal ones, are swallowed, and
                    // the path counts as missing. An empty box therefore also fails.
                    try
                    {
                        fileExists = System.IO.File.Exists(this.mSpecifiedFileTextEdit.Text);
                    }
                    catch (Exception e)
                    {
                        if (ExceptionManager.IsFatalException(e))
                            throw;
                    }

                    if (fileExists)
                    {
                        this.dxErrorProvider1.SetError(this.mSpecifiedFileTextEdit, null);
                    }
                    else
                    {
                        fError = true;
                        if (showErrors)
                        {
                            this.dxErrorProvider1.SetError(this.mSpecifiedFileTextEdit, "The specified file is not valid.");
                        }
                    }
                    break;
                // Neither radio was ever chosen, so the error is attached to the first radio
                // shown.
                case DataAccessLibraryLocation.Unknown:
                    fError = true;
                    if (showErrors)
                    {
                        this.dxErrorProvider1.SetError(this.mRetrieveFromSymbolStoreRadio, "You must select how MSCORDACWKS.dll should be retrieved.");
                    }
                    break;
            }

            return !fError;
        }

        /// <summary>
        /// Releases the resources used by this dialog.
        /// </summary>
        /// <param name="disposing">Specifies whether or not managed resources should be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Initializes the components and the user interface for the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mUseRelatedFileRadio = new DevExpress.XtraEditors.CheckEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.mSpecifiedFileTextEdit = new DevExpress.XtraEditors.TextEdit();
            this.mRetrieveFromSymbolStoreRadio = new DevExpress.XtraEditors.CheckEdit();
            this.mSpecifyFileBrowseButton = new DevExpress.XtraEditors.SimpleButton();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this.mSymbolStoreCacheFolderBrowseButton = new DevExpress.XtraEditors.SimpleButton();
            this.mSymbolStoreCacheFolderTextEdit = new DevExpress.XtraEditors.TextEdit();
            this.mOkButton = new DevExpress.XtraEditors.SimpleButton();
            this.simpleButton4 = new DevExpress.XtraEditors.SimpleButton();
            this.dxErrorProvider1 = new DevExpress.XtraEditors.DXErrorProvider.DXErrorProvider(this.components);
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.mBrowseSosFileButton = new DevExpress.XtraEditors.SimpleButton();
            this.mSosFileTextEdit = new DevExpress.XtraEditors.TextEdit();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl8 = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.mUseRelatedFileRadio.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mSpecifiedFileTextEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mRetrieveFromSymbolStoreRadio.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mSymbolStoreCacheFolderTextEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dxErrorProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mSosFileTextEdit.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // mUseRelatedFileRadio
            // 
            this.mUseRelatedFileRadio.Location = new System.Drawing.Point(8, 182);
            this.mUseRelatedFileRadio.Name = "mUseRelatedFileRadio";
            this.mUseRelatedFileRadio.Properties.AllowHtmlString = true;
            this.mUseRelatedFileRadio.Properties.Caption = "Use this mscordacwks.dll file (v2.0.50727.4029, 64 bit)";
            this.mUseRelatedFileRadio.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.mUseRelatedFileRadio.Properties.RadioGroupIndex = 0;
            this.mUseRelatedFileRadio.Size = new System.Drawing.Size(363, 19);
            this.mUseRelatedFileRadio.TabIndex = 6;
            this.mUseRelatedFileRadio.TabStop = false;
            this.mUseRelatedFileRadio.CheckedChanged += new System.EventHandler(this.RadioEdit_CheckedChanged);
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
            // mSpecifiedFileTextEdit
            // 
            this.mSpecifiedFileTextEdit.Location = new System.Drawing.Point(28, 202);
            this.mSpecifiedFileTextEdit.Name = "mSpecifiedFileTextEdit";
            this.mSpecifiedFileTextEdit.Size = new System.Drawing.Size(342, 20);
            this.mSpecifiedFileTextEdit.TabIndex = 7;
            this.mSpecifiedFileTextEdit.TextChanged += new System.EventHandler(this.RadioEdit_CheckedChanged);
            // 
            // mRetrieveFromSymbolStoreRadio
            // 
            this.mRetrieveFromSymbolStoreRadio.Location = new System.Drawing.Point(8, 106);
            this.mRetrieveFromSymbolStoreRadio.Name = "mRetrieveFromSymbolStoreRadio";
            this.mRetrieveFromSymbolStoreRadio.Properties.Caption = "Retrieve from the Microsoft symbol store (http://msdl.microsoft.com/download/symb" +
                "ols)";
            this.mRetrieveFromSymbolStoreRadio.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.mRetrieveFromSymbolStoreRadio.Properties.RadioGroupIndex = 0;
            this.mRetrieveFromSymbolStoreRadio.Size = new System.Drawing.Size(444, 19);
            this.mRetrieveFromSymbolStoreRadio.TabIndex = 2;
            this.mRetrieveFromSymbolStoreRadio.TabStop = false;
            this.mRetrieveFromSymbolStoreRadio.CheckedChanged += new System.EventHandler(this.RadioEdit_CheckedChanged);
            // 
            // mSpecifyFileBrowseButton
            // 
            this.mSpecifyFileBrowseButton.Location = new System.Drawing.Point(376, 199);
            this.mSpecifyFileBrowseButton.Name = "mSpecifyFileBrowseButton";
            this.mSpecifyFileBrowseButton.Size = new System.Drawing.Size(75, 23);
            this.mSpecifyFileBrowseButton.TabIndex = 8;
            this.mSpecifyFileBrowseButton.Text = "Browse";
            this.mSpecifyFileBrowseButton.Click += new System.EventHandler(this.OnBrowseFileClick);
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
            // labelControl5
            // 
            this.labelControl5.Location = new System.Drawing.Point(28, 132);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Size = new System.Drawing.Size(271, 13);
            this.labelControl5.TabIndex = 3;
            this.labelControl5.Text = "Cache files from symbol store in this directory (optional):";
            // 
            // mSymbolStoreCacheFolderBrowseButton
            // 
            this.mSymbolStoreCacheFolderBrowseButton.Location = new System.Drawing.Point(376, 148);
            this.mSymbolStoreCacheFolderBrowseButton.Name = "mSymbolStoreCacheFolderBrowseButton";
            this.mSymbolStoreCacheFolderBrowseButton.Size = new System.Drawing.Size(75, 23);
            this.mSymbolStoreCacheFolderBrowseButton.TabIndex = 5;
            this.mSymbolStoreCacheFolderBrowseButton.Text = "Browse";
            this.mSymbolStoreCacheFolderBrowseButton.Click += new System.EventHandler(this.OnBrowseSymbolStoreCacheFolder);
            // 
            // mSymbolStoreCacheFolderTextEdit
            // 
            this.mSymbolStoreCacheFolderTextEdit.Location = new System.Drawing.Point(28, 150);
            this.mSymbolStoreCacheFolderTextEdit.Name = "mSymbolStoreCacheFolderTextEdit";
            this.mSymbolStoreCacheFolderTextEdit.Size = new System.Drawing.Size(342, 20);
            this.mSymbolStoreCacheFolderTextEdit.TabIndex = 4;
            this.mSymbolStoreCacheFolderTextEdit.TextChanged += new System.EventHandler(this.RadioEdit_CheckedChanged);
            // 
            // mOkButton
            // 
            this.mOkButton.Location = new System.Drawing.Point(296, 382);
            this.mOkButton.Name = "mOkButton";
            this.mOkButton.Size = new System.Drawing.Size(75, 23);
            this.mOkButton.TabIndex = 14;
            this.mOkButton.Text = "OK";
            this.mOkButton.Click += new System.EventHandler(this.OnOKButtonClick);
            // 
            // simpleButton4
            // 
            this.simpleButton4.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.simpleButton4.Location = new System.Drawing.Point(376, 382);
            this.simpleButton4.Name = "simpleButton4";
            this.simpleButton4.Size = new System.Drawing.Size(75, 23);
            this.simpleButton4.TabIndex = 15;
            this.simpleButton4.Text = "Cancel";
            // 
            // dxErrorProvider1
            // 
            this.dxErrorProvider1.ContainerControl = this;
            // 
            // labelControl3
            // 
            this.labelControl3.AllowHtmlString = true;
            this.labelControl3.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl3.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl3.Location = new System.Drawing.Point(28, 224);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(339, 42);
            this.labelControl3.TabIndex = 9;
            this.labelControl3.Text = "<i>(can be found in the \"C:\\Windows\\Microsoft.NET\\Framework64\\v2.0.50727\" folder " +
                "on the machine where the memory dump was created)</i>";
            // 
            // mBrowseSosFileButton
            // 
            this.mBrowseSosFileButton.Location = new System.Drawing.Point(373, 323);
            this.mBrowseSosFileButton.Name = "mBrowseSosFileButton";
            this.mBrowseSosFileButton.Size = new System.Drawing.Size(75, 23);
            this.mBrowseSosFileButton.TabIndex = 12;
            this.mBrowseSosFileButton.Text = "Browse";
            this.mBrowseSosFileButton.Click += new System.EventHandler(this.OnBrowseSosFileClick);
            // 
            // mSosFileTextEdit
            // 
            this.mSosFileTextEdit.Location = new System.Drawing.Point(10, 326);
            this.mSosFileTextEdit.Name = "mSosFileTextEdit";
            this.mSosFileTextEdit.Size = new System.Drawing.Size(355, 20);
            this.mSosFileTextEdit.TabIndex = 11;
            // 
            // labelControl4
            // 
            this.labelControl4.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.labelControl4.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl4.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelControl4.Location = new System.Drawing.Point(10, 295);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new System.Drawing.Size(438, 28);
            this.labelControl4.TabIndex = 10;
            this.labelControl4.Text = "It is also recommended that the version of the SOS.dll file matches. If there is " +
                "a problem with the import, please specify where the SOS.dll file can be found:";
            // 
            // labelControl8
            // 
            this.labelControl8.AllowHtmlString = true;
            this.labelControl8.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl8.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl8.Location = new System.Drawing.Point(10, 348);
            this.labelControl8.Name = "labelControl8";
            this.labelControl8.Size = new System.Drawing.Size(339, 14);
            this.labelControl8.TabIndex = 13;
            this.labelControl8.Text = "<i>(can be found in the same folder as the MSCORDACWKS.dll file)</i>";
            // 
            // ImportOptionsDialog
            // 
            this.AcceptButton = this.mOkButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.simpleButton4;
            this.ClientSize = new System.Drawing.Size(460, 412);
            this.Controls.Add(this.labelControl8);
            this.Controls.Add(this.mBrowseSosFileButton);
            this.Controls.Add(this.mSosFileTextEdit);
            this.Controls.Add(this.labelControl4);
            this.Controls.Add(this.labelControl3);
            this.Controls.Add(this.simpleButton4);
            this.Controls.Add(this.mOkButton);
            this.Controls.Add(this.mSymbolStoreCacheFolderBrowseButton);
            this.Controls.Add(this.mSymbolStoreCacheFolderTextEdit);
            this.Controls.Add(this.labelControl5);
            this.Controls.Add(this.labelControl2);
            this.Controls.Add(this.mSpecifyFileBrowseButton);
            this.Controls.Add(this.mRetrieveFromSymbolStoreRadio);
            this.Controls.Add(this.mSpecifiedFileTextEdit);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.mUseRelatedFileRadio);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImportOptionsDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = ".NET Runtime Version Mismatch";
            ((System.ComponentModel.ISupportInitialize)(this.mUseRelatedFileRadio.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mSpecifiedFileTextEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mRetrieveFromSymbolStoreRadio.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mSymbolStoreCacheFolderTextEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dxErrorProvider1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mSosFileTextEdit.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// The dialog opens at the current box text. The box is written only on OK, and that write
        /// fires TextChanged, which updates the binding and revalidates.
        /// </summary>
        private void OnBrowseSymbolStoreCacheFolder(object sender, EventArgs e)
        {
            using (FolderBrowserDialog fb = new FolderBrowserDialog())
            {
                fb.SelectedPath = this.mSymbolStoreCacheFolderTextEdit.Text;

                if (fb.ShowDialog(this) == DialogResult.OK)
                {
                    this.mSymbolStoreCacheFolderTextEdit.Text = fb.SelectedPath;
                }
            }
        }

        /// <summary>
        /// When the SOS box is empty, the dialog starts in the folder of the chosen
        /// mscordacwks.dll, where labelControl8 says SOS.dll normally sits. Bad paths that make the
        /// Path calls throw are ignored, leaving the dialog's defaults.
        /// </summary>
        private void OnBrowseSosFileClick(object sender, EventArgs e)
        {
            using (OpenFileDialog fd = new OpenFileDialog())
            {
                fd.Filter = "Library files (*.dll)|*.dll|All files (*.*)|*.*";

                string sosFile = this.mSosFileTextEdit.Text;
                if (sosFile.Length > 0)
                {
                    try
                    {
                        string fileName = System.IO.Path.GetFileName(sosFile);
                        string initialDirectory = System.IO.Path.GetDirectoryName(sosFile);
                        fd.FileName = fileName;
                        fd.InitialDirectory = initialDirectory;
                    }
                    catch (Exception x)
                    {
                        if (ExceptionManager.IsFatalException(x))
                            throw;
                    }
                }
                else
                {
                    string sdacFile = this.mSpecifiedFileTextEdit.Text;
                    if (!String.IsNullOrEmpty(sdacFile))
                    {
                        try
                        {
                            string initialDirectory = System.IO.Path.GetDirectoryName(sdacFile);
                            fd.InitialDirectory = initialDirectory;
                        }
                        catch (Exception x)
                        {
                            if (ExceptionManager.IsFatalException(x))
                                throw;
                        }
                    }
                }

                // The open dialog itself refuses names of files that do not exist, so a picked
                // path exists at the moment of picking.
                fd.CheckFileExists = true;

                if (fd.ShowDialog(this) == DialogResult.OK)
                {
                    this.mSosFileTextEdit.Text = fd.FileName;
                }
            }
        }

        /// <summary>
        /// Starts at the file already typed, if any. Choosing a file sets the box text, which fires
        /// TextChanged and so revalidates.
        /// </summary>
        private void OnBrowseFileClick(object sender, EventArgs e)
        {
            using (OpenFileDialog fd = new OpenFileDialog())
            {
                fd.Filter = "Library files (*.dll)|*.dll|All files (*.*)|*.*";
                string dacFile = this.mSpecifiedFileTextEdit.Text;
                if (dacFile.Length > 0)
                {
                    try
                    {
                        string fileName = System.IO.Path.GetFileName(dacFile);
                        string initialDirectory = System.IO.Path.GetDirectoryName(dacFile);
                        fd.FileName = fileName;
                        fd.InitialDirectory = initialDirectory;
                    }
                    catch (Exception x)
                    {
                        if (ExceptionManager.IsFatalException(x))
                            throw;
                    }
                }

                fd.CheckFileExists = true;

                if (fd.ShowDialog(this) == DialogResult.OK)
                {
                    this.mSpecifiedFileTextEdit.Text = fd.FileName;
                }
            }
        }

        /// <summary>
        /// Setting DialogResult closes the modal dialog. On invalid input it stays open with the
        /// error marks shown, and the user can fix them or press Cancel.
        /// </summary>
        private void OnOKButtonClick(object sender, EventArgs e)
        {
            if (this.ValidateInput(true))
            {
                this.DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// This runs on every radio toggle and text change made by the user, not while the dialog
        /// updates its own controls. Validation here passes showErrors as
        /// false, so it can only clear error marks that OK has set; new errors appear only when OK
        /// is pressed.
        /// </summary>
        private void RadioEdit_CheckedChanged(object sender, EventArgs e)
        {
            if (this.updatingControls > 0)
                return;
            // Order matters: Location is updated first, so that UpdateControlStates and
            // ValidateInput both act on the user's new choice rather than the previous one.
            UpdateStorageFromControls();
            UpdateControlStates();
            this.ValidateInput(false);
        }
    }
}
