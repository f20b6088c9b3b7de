/*
 * Lets the user choose where the runtime data access library for an imported memory dump comes
 * from: a symbol store with an optional cache folder, or a specific file on disk, plus an optional
 * SOS.dll path. The three text editors are bound through bindingSource1, which wraps whatever
 * settings object is assigned, while the two radio-style check edits are turned into the Location
 * value by UpdateCurrentSettings. settingsChangingCount is a reentrancy guard: while code is
 * pushing values into controls, OnSettingsChanged ignores the resulting events. OK closes the
 * dialog with DialogResult.OK only when ValidateData passes.
 */
namespace App.Profiling.Ui
{
   using System;
   using System.Linq;
   using System.Windows.Forms;
using System.IO;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using DevExpress.XtraEditors;

   /// <summary>
   /// A form for specifying how the MSCORDACWKS.dll should be retrieved.
   /// </summary>
   /// <threadsafety static="true" instance="false"/>
   internal sealed class RuntimeMismatchDialog : DialogBase
   {
      private DevExpress.XtraEditors.LabelControl lblMessage1;
      private DevExpress.XtraEditors.LabelControl lblSymbolStoreFolder;
      private DevExpress.XtraEditors.LabelControl label1;
      private DevExpress.XtraEditors.CheckEdit chkLocal;
      private DevExpress.XtraEditors.TextEdit edtSpecifiedMscordacwks;
      private DevExpress.XtraEditors.CheckEdit chkSymbolStore;
      private DevExpress.XtraEditors.SimpleButton btnBrowseSymbolStoreFolder;
      private DevExpress.XtraEditors.SimpleButton btnBrowseSpecifiedMscordacwks;
      private DevExpress.XtraEditors.SimpleButton btnOk;
      private DevExpress.XtraEditors.SimpleButton btnCancel;
      private DevExpress.XtraEditors.TextEdit edtSymbolStoreFolder;
      private DevExpress.XtraEditors.DXErrorProvider.DXErrorProvider errorProvider;
      private System.ComponentModel.IContainer components;

      /// <summary>
      /// A counter rather than a flag so the nested guarded sections (Settings setter,
      /// EnableControls, EnableControlsForRetrievalLocation) can each increment and decrement it
      /// without releasing the guard early; OnSettingsChanged does nothing while it is above zero.
      /// </summary>
      private int settingsChangingCount = 0;

      private DataAccessLibrarySettings settings;
      private GaltaVan.Diagnostics.MemoryDumpInfo memoryDump;
      private DevExpress.XtraEditors.LabelControl labelControl2;
      private DevExpress.XtraEditors.SimpleButton btnBrowseSosFile;
      private DevExpress.XtraEditors.TextEdit edtSosFile;
      private DevExpress.XtraEditors.LabelControl labelControl3;
      private DevExpress.XtraEditors.LabelControl labelControl4;
      /// <summary>
      /// Created with the element type up front so the constructor can add data bindings before any
      /// settings object has been assigned.
      /// </summary>
      private SelectionBindingList bindingSource1 = new SelectionBindingList( typeof( DataAccessLibrarySettings ) );

      #region Constructors

      /// <summary>
      /// Creates a new instance of the <see cref="RuntimeMismatchDialog"/> class.
      /// </summary>
      internal RuntimeMismatchDialog()
      {
         this.InitializeComponent();
         // OnPropertyChanged pushes every keystroke into the bound property instead of waiting for
         // the editor to lose focus or validate.
         this.edtSymbolStoreFolder.DataBindings.Add( new System.Windows.Forms.Binding( "Text", this.bindingSource1, "SymbolStoreCacheFolder", false, DataSourceUpdateMode.OnPropertyChanged ) );
         this.edtSpecifiedMscordacwks.DataBindings.Add( new System.Windows.Forms.Binding( "Text", this.bindingSource1, "SpecifiedFile", false, DataSourceUpdateMode.OnPropertyChanged ) );
         this.edtSosFile.DataBindings.Add( new System.Windows.Forms.Binding( "Text", this.bindingSource1, "SosFile", false, DataSourceUpdateMode.OnPropertyChanged ) );
         // At this point settings and memoryDump are both null, so both options start unchecked,
         // every path editor and its Browse button is disabled, and the generic caption is shown.
         this.EnableControls();
         this.UpdateControls();
      }

      #endregion Constructors

      #region Properties

      /// <summary>
      /// Reading this first copies the radio selection into Location, so callers see the current
      /// choice; it returns null if no settings were ever assigned.
      /// </summary>
      internal DataAccessLibrarySettings Settings
      {
         get
         {
            this.UpdateCurrentSettings();
            return this.settings;
         }
         set
         {
            // Reference comparison, so assigning the same instance again does nothing.
            if( this.settings != value )
            {
               this.settings = value;
               // Swapping the wrapped object can change editor text and raise TextChanged; without
               // the guard OnSettingsChanged would write the old radio state into the new
               // settings' Location.
               this.settingsChangingCount++;
               try
               {
                  this.bindingSource1.WrappedValue = this.settings;
               }
               finally
               {
                  this.settingsChangingCount--;
               }
               // Runs after the new object is in place so the radio buttons reflect its Location
               // rather than the previous settings.
               this.EnableControls();
            }
         }
      }      

      /// <summary>
      /// Gets or sets the memory dump information.
      /// </summary>
      internal GaltaVan.Diagnostics.MemoryDumpInfo DumpInfo
      {
         get { return this.memoryDump; }
         set 
         {
            // Captions are only rebuilt when a different dump is assigned; null restores the
            // generic texts.
            if (this.memoryDump != value)
            {
               this.memoryDump = value;
               UpdateControls();
            }
         }
      }

      #endregion Properties

      #region Private methods


      /// <summary>
      /// Updates the labels specifying the runtime version.
      /// </summary>
      private void UpdateControls()
      {
         if (this.memoryDump != null)
         {
            // For a 64-bit dump with runtime 2.0.50727.4029 the caption reads "should be
            // v2.0.50727.4029, 64 bit" and the hint points to Framework64\v2.0.50727; the folder
            // name omits the revision.
            System.Version v = this.memoryDump.DumpRuntimeVersion;
            this.chkLocal.Text = string.Format(CultureHelper.FormatCulture,
               "Use this mscordacwks.dll file (should be v{0}.{1}.{2}.{3}, {4} bit)",
                v.Major, v.Minor, v.Build, v.Revision, this.memoryDump.Is64BitProcess ? "64" : "32");
            this.labelControl2.Text = string.Format(CultureHelper.FormatCulture,
               "<i>(can be found in the \"C:\\Windows\\Microsoft.NET\\{0}\\v{1}.{2}.{3}\" folder on the machine where the memory dump was created)</i>", 
                this.memoryDump.Is64BitProcess ? "Framework64" : "Framework", v.Major, v.Minor, v.Build);
         }
         else
         {
            this.chkLocal.Text = "Use this mscordacwks.dll file";
            this.labelControl2.Text = "";
         }
      }

      /// <summary>
      /// Updates the current settings using the values from the controls.
      /// </summary>
      private void UpdateCurrentSettings()
      {
         // Symbol store is tested first; if neither option is checked, Location keeps its previous
         // value.
         if (this.settings != null)
         {
            if (this.chkSymbolStore.Checked)
            {
               this.settings.Location = DataAccessLibraryLocation.SymbolStore;
            }
            else if (this.chkLocal.Checked)
            {
               this.settings.Location = DataAccessLibraryLocation.SpecifiedFile;
            }
         }
      }

      /// <summary>
      /// Sets the displayed settings to the values of the current settings.
      /// </summary>
      private void EnableControls()
      {
         // Setting Checked raises CheckedChanged, so the guard keeps OnSettingsChanged from
         // writing the values back into settings while they are being displayed.
         this.settingsChangingCount++;
         try
         {
            bool chkLocalChecked = (this.settings != null) && (this.settings.Location == DataAccessLibraryLocation.SpecifiedFile);
            this.chkLocal.Checked = chkLocalChecked;

            bool chkSymbolStoreChecked = (this.settings != null) && (this.settings.Location == DataAccessLibraryLocation.SymbolStore);
            this.chkSymbolStore.Checked = chkSymbolStoreChecked;

            this.EnableControlsForRetrievalLocation();
         }
         finally
         {
            this.settingsChangingCount--;
         }
      }

      private void EnableControlsForRetrievalLocation()
      {
         this.settingsChangingCount++;
         try
         {
            // Only the editor and Browse button belonging to the selected option are enabled; with
            // null settings both groups are disabled.
            bool enableLocal = (this.settings != null) && ( this.settings.Location == DataAccessLibraryLocation.SpecifiedFile);
            this.edtSpecifiedMscordacwks.Enabled  = enableLocal;
            this.btnBrowseSpecifiedMscordacwks.Enabled = enableLocal;

            bool enableSymbolStore = (this.settings != null) && (this.settings.Location == DataAccessLibraryLocation.SymbolStore);
            this.edtSymbolStoreFolder.Enabled = enableSymbolStore;
            this.btnBrowseSymbolStoreFolder.Enabled = enableSymbolStore;            
         }
         finally
         {
            this.settingsChangingCount--;
         }
      }

      /// <summary>
      /// Returns true when the selected option is usable and expects settings to be non-null. With
      /// showError false, problems are not marked but a valid field has its earlier error cleared,
      /// so live edits remove stale errors and only OK adds them.
      /// </summary>
      private bool ValidateData(bool showError)
      {
         bool invalid = false;
         UpdateCurrentSettings();

         switch (this.settings.Location)
         {
            case DataAccessLibraryLocation.SymbolStore:
               // An empty cache folder is accepted because caching is optional; only non-empty
               // text is checked.
               if (this.edtSymbolStoreFolder.Text.Length > 0)
               {
                  if (!PathChecks.IsValidCacheFolder(this.edtSymbolStoreFolder.Text))
                  {
                     invalid = true;
                     if( showError )
                        this.errorProvider.SetError(this.edtSymbolStoreFolder, "The specified directory is not valid.");
                  }
                  else
                  {
                     this.errorProvider.SetError(this.edtSymbolStoreFolder, null);
                  }
               }
               break;
            case DataAccessLibraryLocation.SpecifiedFile:
               bool exists = false;
               // Any non-fatal exception from the existence check leaves exists false, so the
               // field is treated as an invalid file.
               try
               {
                  exists = System.IO.File.Exists(this.edtSpecifiedMscordacwks.Text);
               }
               catch (Exception x)
               {
                  if (ExceptionManager.IsFatalException(x))
                     throw;
               }
               if (exists)
               {
                  this.errorProvider.SetError(this.edtSpecifiedMscordacwks, null);
               }
               else
               {
                  invalid = true;
                  if( showError )
                     this.errorProvider.SetError(this.edtSpecifiedMscordacwks, "The specified file is not valid.");
               }
               break;
            // With nothing selected, the error is attached to the symbol store option.
            case DataAccessLibraryLocation.None:
               invalid = true;
               if (showError)
                  this.errorProvider.SetError(this.chkSymbolStore, "You must select how MSCORDACWKS.dll should be retrieved.");
               break;
         }

         return !invalid;
      }

      /// <summary>
      /// components owns the error provider, so disposing it releases that as well.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }


      #region Generated code

      #region Component Designer generated code

      /// <summary>
      /// Required method for Designer support - do not modify 
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         this.chkLocal = new DevExpress.XtraEditors.CheckEdit();
         this.lblMessage1 = new DevExpress.XtraEditors.LabelControl();
         this.edtSpecifiedMscordacwks = new DevExpress.XtraEditors.TextEdit();
         this.chkSymbolStore = new DevExpress.XtraEditors.CheckEdit();
         this.btnBrowseSpecifiedMscordacwks = new DevExpress.XtraEditors.SimpleButton();
         this.label1 = new DevExpress.XtraEditors.LabelControl();
         this.lblSymbolStoreFolder = new DevExpress.XtraEditors.LabelControl();
         this.btnBrowseSymbolStoreFolder = new DevExpress.XtraEditors.SimpleButton();
         this.edtSymbolStoreFolder = new DevExpress.XtraEditors.TextEdit();
         this.btnOk = new DevExpress.XtraEditors.SimpleButton();
         this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
         this.errorProvider = new DevExpress.XtraEditors.DXErrorProvider.DXErrorProvider( this.components );
         this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
         this.btnBrowseSosFile = new DevExpress.XtraEditors.SimpleButton();
         this.edtSosFile = new DevExpress.XtraEditors.TextEdit();
         this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
         this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
         ( (System.ComponentModel.ISupportInitialize)( this.chkLocal.Properties ) ).BeginInit();
         ( (System.ComponentModel.ISupportInitialize)( this.edtSpecifiedMscordacwks.Properties ) ).BeginInit();
         ( (System.ComponentModel.ISupportInitialize)( this.chkSymbolStore.Properties ) ).BeginInit();
         ( (System.ComponentModel.ISupportInitialize)( this.edtSymbolStoreFolder.Properties ) ).BeginInit();
         ( (System.ComponentModel.ISupportInitialize)( this.errorProvider ) ).BeginInit();
         ( (System.ComponentModel.ISupportInitialize)( this.edtSosFile.Properties ) ).BeginInit();
         this.SuspendLayout();
         // 
         // chkLocal
         // 
         this.chkLocal.Location = new System.Drawing.Point( 8, 182 );
         this.chkLocal.Name = "chkLocal";
         this.chkLocal.Properties.AllowHtmlString = true;
         this.chkLocal.Properties.Caption = "Use this mscordacwks.dll file (v2.0.50727.4029, 64 bit)";
         this.chkLocal.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
         this.chkLocal.Properties.RadioGroupIndex = 0;
         this.chkLocal.Size = new System.Drawing.Size( 363, 19 );
         this.chkLocal.TabIndex = 6;
         this.chkLocal.TabStop = false;
         this.chkLocal.CheckedChanged += new System.EventHandler( this.OnSettingsChanged );
         // 
         // lblMessage1
         // 
         this.lblMessage1.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
         this.lblMessage1.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
         this.lblMessage1.Location = new System.Drawing.Point( 12, 12 );
         this.lblMessage1.Name = "lblMessage1";
         this.lblMessage1.Size = new System.Drawing.Size( 352, 26 );
         this.lblMessage1.TabIndex = 0;
         this.lblMessage1.Text = "The .NET runtime version of the imported memory dump does not match the version of" +
    " the currently installed .NET runtime. ";
         // 
         // edtSpecifiedMscordacwks
         // 
         this.edtSpecifiedMscordacwks.Location = new System.Drawing.Point( 28, 202 );
         this.edtSpecifiedMscordacwks.Name = "edtSpecifiedMscordacwks";
         this.edtSpecifiedMscordacwks.Size = new System.Drawing.Size( 342, 20 );
         this.edtSpecifiedMscordacwks.TabIndex = 7;
         this.edtSpecifiedMscordacwks.TextChanged += new System.EventHandler( this.OnSettingsChanged );
         // 
         // chkSymbolStore
         // 
         this.chkSymbolStore.Location = new System.Drawing.Point( 8, 106 );
         this.chkSymbolStore.Name = "chkSymbolStore";
         this.chkSymbolStore.Properties.Caption = "Retrieve from the Microsoft symbol store (http://msdl.microsoft.com/download/sym" +
    "bols)";
         this.chkSymbolStore.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
         this.chkSymbolStore.Properties.RadioGroupIndex = 0;
         this.chkSymbolStore.Size = new System.Drawing.Size( 444, 19 );
         this.chkSymbolStore.TabIndex = 2;
         this.chkSymbolStore.TabStop = false;
         this.chkSymbolStore.CheckedChanged += new System.EventHandler( this.OnSettingsChanged );
         // 
         // btnBrowseSpecifiedMscordacwks
         // 
         this.btnBrowseSpecifiedMscordacwks.Location = new System.Drawing.Point( 376, 199 );
         this.btnBrowseSpecifiedMscordacwks.Name = "btnBrowseSpecifiedMscordacwks";
         this.btnBrowseSpecifiedMscordacwks.Size = new System.Drawing.Size( 75, 23 );
         this.btnBrowseSpecifiedMscordacwks.TabIndex = 8;
         this.btnBrowseSpecifiedMscordacwks.Text = "Browse";
         this.btnBrowseSpecifiedMscordacwks.Click += new System.EventHandler( this.btnBrowseSpecifiedMscordacwks_Click );
         // 
         // label1
         // 
         this.label1.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
         this.label1.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
         this.label1.Location = new System.Drawing.Point( 12, 50 );
         this.label1.Name = "label1";
         this.label1.Size = new System.Drawing.Size( 352, 39 );
         this.label1.TabIndex = 1;
         this.label1.Text = "In order to import the memory dump, the correct version of the .NET runtime file " +
    "MSCORDACWKS.dll must be available. Please specify how this file should be locate" +
    "d.";
         // 
         // lblSymbolStoreFolder
         // 
         this.lblSymbolStoreFolder.Location = new System.Drawing.Point( 28, 132 );
         this.lblSymbolStoreFolder.Name = "lblSymbolStoreFolder";
         this.lblSymbolStoreFolder.Size = new System.Drawing.Size( 271, 13 );
         this.lblSymbolStoreFolder.TabIndex = 3;
         this.lblSymbolStoreFolder.Text = "Cache files from symbol store in this directory (optional):";
         // 
         // btnBrowseSymbolStoreFolder
         // 
         this.btnBrowseSymbolStoreFolder.Location = new System.Drawing.Point( 376, 148 );
         this.btnBrowseSymbolStoreFolder.Name = "btnBrowseSymbolStoreFolder";
         this.btnBrowseSymbolStoreFolder.Size = new System.Drawing.Size( 75, 23 );
         this.btnBrowseSymbolStoreFolder.TabIndex = 5;
         this.btnBrowseSymbolStoreFolder.Text = "Browse";
         this.btnBrowseSymbolStoreFolder.Click += new System.EventHandler( this.btnBrowseSymbolStoreFolder_Click );
         // 
         // edtSymbolStoreFolder
         // 
         this.edtSymbolStoreFolder.Location = new System.Drawing.Point( 28, 150 );
         this.edtSymbolStoreFolder.Name = "edtSymbolStoreFolder";
         this.edtSymbolStoreFolder.Size = new System.Drawing.Size( 342, 20 );
         this.edtSymbolStoreFolder.TabIndex = 4;
         this.edtSymbolStoreFolder.TextChanged += new System.EventHandler( this.OnSettingsChanged );
         // 
         // btnOk
         // 
         this.btnOk.Location = new System.Drawing.Point( 296, 382 );
         this.btnOk.Name = "btnOk";
         this.btnOk.Size = new System.Drawing.Size( 75, 23 );
         this.btnOk.TabIndex = 14;
         this.btnOk.Text = "OK";
         this.btnOk.Click += new System.EventHandler( this.btnOk_Click );
         // 
         // btnCancel
         // 
         this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this.btnCancel.Location = new System.Drawing.Point( 376, 382 );
         this.btnCancel.Name = "btnCancel";
         this.btnCancel.Size = new System.Drawing.Size( 75, 23 );
         this.btnCancel.TabIndex = 15;
         this.btnCancel.Text = "Cancel";
         // 
         // errorProvider
         // 
         this.errorProvider.ContainerControl = this;
         // 
         // labelControl2
         // 
         this.labelControl2.AllowHtmlString = true;
         this.labelControl2.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
         this.labelControl2.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
         this.labelControl2.Location = new System.Drawing.Point( 28, 224 );
         this.labelControl2.Name = "labelControl2";
         this.labelControl2.Size = new System.Drawing.Size( 339, 42 );
         this.labelControl2.TabIndex = 9;
         this.labelControl2.Text = "<i>(can be found in the \"C:\\Windows\\Microsoft.NET\\Framework64\\v2.0.50727\" folder on" +
    " the machine where the memory dump was created)</i>";
         // 
         // btnBrowseSosFile
         // 
         this.btnBrowseSosFile.Location = new System.Drawing.Point( 373, 323 );
         this.btnBrowseSosFile.Name = "btnBrowseSosFile";
         this.btnBrowseSosFile.Size = new System.Drawing.Size( 75, 23 );
         this.btnBrowseSosFile.TabIndex = 12;
         this.btnBrowseSosFile.Text = "Browse";
         this.btnBrowseSosFile.Click += new System.EventHandler( this.btnBrowseSosFile_Click );
         // 
         // edtSosFile
         // 
         this.edtSosFile.Location = new System.Drawing.Point( 10, 326 );
         this.edtSosFile.Name = "edtSosFile";
         this.edtSosFile.Size = new System.Drawing.Size( 355, 20 );
         this.edtSosFile.TabIndex = 11;
         // 
         // labelControl3
         // 
         this.labelControl3.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
         this.labelControl3.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
         this.labelControl3.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Horizontal;
         this.labelControl3.Location = new System.Drawing.Point( 10, 295 );
         this.labelControl3.Name = "labelControl3";
         this.labelControl3.Size = new System.Drawing.Size( 438, 28 );
         this.labelControl3.TabIndex = 10;
         this.labelControl3.Text = "It is also recommended that the version of the SOS.dll file matches. If there is " +
    "a problem with the import, please specify where the SOS.dll file can be found:";
         // 
         // labelControl4
         // 
         this.labelControl4.AllowHtmlString = true;
         this.labelControl4.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
         this.labelControl4.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
         this.labelControl4.Location = new System.Drawing.Point( 10, 348 );
         this.labelControl4.Name = "labelControl4";
         this.labelControl4.Size = new System.Drawing.Size( 339, 14 );
         this.labelControl4.TabIndex = 13;
         this.labelControl4.Text = "<i>(can be found in the same folder as the MSCORDACWKS.dll file)</i>";
         // 
         // RuntimeMismatchDialog
         // 
         this.AcceptButton = this.btnOk;
         this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.CancelButton = this.btnCancel;
         this.ClientSize = new System.Drawing.Size( 460, 412 );
         this.Controls.Add( this.labelControl4 );
         this.Controls.Add( this.btnBrowseSosFile );
         this.Controls.Add( this.edtSosFile );
         this.Controls.Add( this.labelControl3 );
         this.Controls.Add( this.labelControl2 );
         this.Controls.Add( this.btnCancel );
         this.Controls.Add( this.btnOk );
         this.Controls.Add( this.btnBrowseSymbolStoreFolder );
         this.Controls.Add( this.edtSymbolStoreFolder );
         this.Controls.Add( this.lblSymbolStoreFolder );
         this.Controls.Add( this.label1 );
         this.Controls.Add( this.btnBrowseSpecifiedMscordacwks );
         this.Controls.Add( this.chkSymbolStore );
         this.Controls.Add( this.edtSpecifiedMscordacwks );
         this.Controls.Add( this.lblMessage1 );
         this.Controls.Add( this.chkLocal );
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "RuntimeMismatchDialog";
         this.ShowInTaskbar = false;
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
         this.Text = ".NET Runtime Version Mismatch";
         ( (System.ComponentModel.ISupportInitialize)( this.chkLocal.Properties ) ).EndInit();
         ( (System.ComponentModel.ISupportInitialize)( this.edtSpecifiedMscordacwks.Properties ) ).EndInit();
         ( (System.ComponentModel.ISupportInitialize)( this.chkSymbolStore.Properties ) ).EndInit();
         ( (System.ComponentModel.ISupportInitialize)( this.edtSymbolStoreFolder.Properties ) ).EndInit();
         ( (System.ComponentModel.ISupportInitialize)( this.errorProvider ) ).EndInit();
         ( (System.ComponentModel.ISupportInitialize)( this.edtSosFile.Properties ) ).EndInit();
         this.ResumeLayout( false );
         this.PerformLayout();

      }

      #endregion

      #endregion
      
      #region Event handlers


      /// <summary>
      /// The browser opens at the current text; on OK the new path is assigned, which raises
      /// TextChanged and flows through OnSettingsChanged and the binding.
      /// </summary>
      private void btnBrowseSymbolStoreFolder_Click(object sender, EventArgs e)
      {
         using (FolderBrowserDialog dialog = new FolderBrowserDialog())
         {
            dialog.SelectedPath = this.edtSymbolStoreFolder.Text;
            if (dialog.ShowDialog(this) == DialogResult.OK)
               this.edtSymbolStoreFolder.Text = dialog.SelectedPath;
         }
      }

      private void btnBrowseSosFile_Click(object sender, EventArgs e)
      {
         using (OpenFileDialog dialog = new OpenFileDialog())
         {
            dialog.Filter = "Library files (*.dll)|*.dll|All files (*.*)|*.*";

            // With a path such as C:\x\sos.dll the dialog starts in C:\x with sos.dll preselected;
            // Path methods can throw on malformed text, and non-fatal failures simply leave the
            // dialog at its default location.
            string fileSpec = this.edtSosFile.Text;            
            if (fileSpec.Length > 0)
            {
               try
               {
                  string fileName = Path.GetFileName(fileSpec);
                  string folderPath = Path.GetDirectoryName(fileSpec);
                  dialog.FileName = fileName;
                  dialog.InitialDirectory = folderPath;
               }
               catch (Exception x)
               {
                  if (ExceptionManager.IsFatalException(x))
                     throw;
               }
            }
            else
            {
               // When no SOS path is entered yet, the dialog starts in the folder of the chosen
               // mscordacwks file, matching the hint that both files live together.
               string fileSpec2 = this.edtSpecifiedMscordacwks.Text;
               if (!string.IsNullOrEmpty(fileSpec2))
               {
                  try
                  {
                     string folderPath = Path.GetDirectoryName(fileSpec2);
                     dialog.InitialDirectory = folderPath;
                  }
                  catch (Exception x)
                  {
                     if (ExceptionManager.IsFatalException(x))
                        throw;
                  }
               }
            }


            // The dialog only accepts a file that exists on disk.
            dialog.CheckFileExists = true;
      
            if (dialog.ShowDialog(this) == DialogResult.OK)
               this.edtSosFile.Text = dialog.FileName;
         }
      }

      /// <summary>
      /// Works like the SOS browse, but has no fallback folder when the text is empty.
      /// </summary>
      private void btnBrowseSpecifiedMscordacwks_Click(object sender, EventArgs e)
      {
         using (OpenFileDialog dialog = new OpenFileDialog())
         {
            dialog.Filter = "Library files (*.dll)|*.dll|All files (*.*)|*.*";

            string fileSpec = this.edtSpecifiedMscordacwks.Text;
            if (fileSpec.Length > 0)
            {
               try
               {
                  string fileName = Path.GetFileName(fileSpec);
                  string folderPath = Path.GetDirectoryName(fileSpec);
                  dialog.FileName = fileName;
                  dialog.InitialDirectory = folderPath;
               }
               catch (Exception x)
               {
                  if (ExceptionManager.IsFatalException(x))
                     throw;
               }
            }
            dialog.CheckFileExists = true;
      
            if (dialog.ShowDialog(this) == DialogResult.OK)
               this.edtSpecifiedMscordacwks.Text = dialog.FileName;
         }
      }

      /// <summary>
      /// If validation fails the dialog stays open with the error markers shown.
      /// </summary>
      private void btnOk_Click(object sender, EventArgs e)
      {
         if (this.ValidateData(true))
            this.DialogResult = DialogResult.OK;
      }

      /// <summary>
      /// Order matters: Location is updated first so the enable step and silent validation both see
      /// the option just picked.
      /// </summary>
      private void OnSettingsChanged(object sender, EventArgs e)
      {
         if( this.settingsChangingCount > 0 )
            return;
         UpdateCurrentSettings();
         this.EnableControlsForRetrievalLocation();
         this.ValidateData(false);
      }

      #endregion Event handlers

      #endregion Generated code
   }



}
