/*
 * Shows a modal choice between fetching mscordacwks.dll from the symbol store, with an optional
 * cache folder, and using a file the user names, plus an optional SOS.dll path. The three text
 * boxes are bound through a ClientObjectBinder to a DataAccessLibrarySettings object. The radio
 * choice is not bound: UpdateSource pushes settings.Location into the radios, and UpdateClient
 * copies the radios back into Location. Callers assign Settings and MemoryDump before showing the
 * dialog. Every radio or path edit runs CheckBothChanged, and OK closes the dialog only after
 * ValidateInput(true) passes.
 */
using System;
using System.Windows.Forms;

using GaltaVan.Diagnostics;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;

namespace GaltaVan.Profiler.Controls
{
	/// <summary>
	/// Lets the user specify how the data access library of an imported memory dump should be located.
	/// </summary>
	internal sealed class RuntimeVersionMismatchDialog : DialogBase
	{
       private LabelControl introLabel;
       private LabelControl explanationLabel;
       private LabelControl cacheFolderLabel;
       private CheckEdit specifiedFileCheck;
       private TextEdit specifiedFileEdit;
       private CheckEdit symbolStoreCheck;
       private SimpleButton browseSpecifiedButton;
       private SimpleButton browseCacheFolderButton;
       private TextEdit cacheFolderEdit;
       private SimpleButton okButton;
       private SimpleButton cancelButton;
       private DXErrorProvider errorProvider;
       private System.ComponentModel.IContainer components;
       /// <summary>
       /// Nesting counter raised around UpdateSource and UpdateEnabledState; the finally blocks
       /// restore it even when a step throws.
       /// </summary>
       private int updateCount;
       private DataAccessLibrarySettings settings;
       private GaltaVan.Diagnostics.MemoryDumpInfo memoryDump;
       private LabelControl specifiedFileHintLabel;
       private SimpleButton browseSosButton;
       private TextEdit sosFileEdit;
       private LabelControl sosLabel;
       private LabelControl sosHintLabel;
       
      /// <summary>
      /// The bindings target this binder rather than the settings object, so they are created once
      /// in the constructor and keep working when the Settings setter swaps ClientObject.
      /// </summary>
      private ClientObjectBinder binder = 
         new ClientObjectBinder(typeof(DataAccessLibrarySettings));
      
		internal RuntimeVersionMismatchDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// OnPropertyChanged writes each keystroke straight through to the bound property, so
			// the settings hold the same text that ValidateInput reads from the editors.
			this.cacheFolderEdit.DataBindings.Add(new Binding("Text", 
             binder, "SymbolStoreCacheFolder", false, DataSourceUpdateMode.OnPropertyChanged));
		   this.specifiedFileEdit.DataBindings.Add(new Binding("Text", 
             binder, "SpecifiedFile", false, DataSourceUpdateMode.OnPropertyChanged));
		   this.sosFileEdit.DataBindings.Add(new Binding("Text", 
             binder, "SosFile", false, DataSourceUpdateMode.OnPropertyChanged));

         // Settings is still null here, so both radios start unchecked, all four path controls are
         // disabled and the caption is the generic one.
         this.UpdateSource();
         this.UpdateInfo();
		}

      internal DataAccessLibrarySettings Settings
      {
         get
         {
            // Location is not data-bound, so the current radio choice is flushed into the settings
            // before they are handed out; the path strings are already current through the binder.
            this.UpdateClient();
            return settings;
         }
         set
         {
            // Reference comparison: assigning the same object again does not refresh the radios.
            if (settings != value)
            {
               settings = value;
               binder.ClientObject = settings;
               this.UpdateSource();
            }
         }
      }

      internal MemoryDumpInfo MemoryDump
      {
         get { return memoryDump; }
         set 
         { 
            if (memoryDump != value)
            {
               memoryDump = value; 
               // Refreshes the version captions for the new dump, or restores the generic text
               // when set to null.
               this.UpdateInfo();
            }
         }
      }

      private void UpdateInfo()
      {
         if (memoryDump != null)
         {
            System.Version ver = memoryDump.DumpRuntimeVersion;

            // For a 64-bit dump of v2.0.50727.4029 the caption ends "should be v2.0.50727.4029, 64
            // bit" and the hint names Framework64\v2.0.50727; the folder hint leaves out Revision.
            specifiedFileCheck.Text = string.Format(CultureUtil.FormatProvider,
               "Use this mscordacwks.dll file (should be v{0}.{1}.{2}.{3}, {4} bit)",
               ver.Major, ver.Minor, ver.Build, ver.Revision, 
               memoryDump.Is64BitProcess ? "64" : "32");

            specifiedFileHintLabel.Text = string.Format(CultureUtil.FormatProvider,
               @"<i>(can be found in the ""C:\Windows\Microsoft.NET\{0}\v{1}.{2}.{3}"" folder on the machine where the memory dump was created)</i>",
               memoryDump.Is64BitProcess ? "Framework64" : "Framework", ver.Major, ver.Minor, ver.Build);
         }
         else
         {
            specifiedFileCheck.Text = "Use this mscordacwks.dll file";
            specifiedFileHintLabel.Text = "";
         }
      }

      /// <summary>
      /// Leaves Location unchanged when neither radio is checked; the symbol store is tested first,
      /// so it wins if both were checked.
      /// </summary>
      private void UpdateClient()
      {
         if (settings != null)
         {
            if (symbolStoreCheck.Checked)
               settings.Location = DataAccessLibraryLocation.SymbolStore;
            else if (specifiedFileCheck.Checked)
               settings.Location = DataAccessLibraryLocation.SpecifiedFile;
         }
      }

      /// <summary>
      /// Normal or null settings leaves both radios unchecked. Setting Checked can raise
      /// CheckedChanged, which re-enters CheckBothChanged.
      /// </summary>
      private void UpdateSource()
      {
         updateCount++;
         try
         {
            bool enableFile = 
               settings != null && settings.Location == DataAccessLibraryLocation.SpecifiedFile;
            this.specifiedFileCheck.Checked = enableFile;
            bool enableFolder = 
               settings != null && settings.Location == DataAccessLibraryLocation.SymbolStore;
            this.symbolStoreCheck.Checked = enableFolder;
            this.UpdateEnabledState();
         }
         finally
         {
            updateCount--;
         }
      }

      /// <summary>
      /// Enables only the edit and Browse pair that belongs to the current Location. The SOS edit
      /// and its button are not touched, so they stay enabled whatever is chosen.
      /// </summary>
      private void UpdateEnabledState()
      {
         updateCount++;
         try
         {
            bool enableFile = 
               settings != null && settings.Location == DataAccessLibraryLocation.SpecifiedFile;
            this.specifiedFileEdit.Enabled = enableFile;
            this.browseSpecifiedButton.Enabled = enableFile;
            bool enableFolder = 
               settings != null && settings.Location == DataAccessLibraryLocation.SymbolStore;
            this.cacheFolderEdit.Enabled = enableFolder;
            this.browseCacheFolderButton.Enabled = enableFolder;
         }
         finally
         {
            updateCount--;
         }
      }

      /// <summary>
      /// Returns true only when the inputs for the chosen location pass, and it needs Settings to
      /// be assigned first. A passing field always has its error cleared, but new errors are shown
      /// only when showErrors is true. Live edits can therefore remove stale marks without flagging
      /// text that is still being typed.
      /// </summary>
      private bool ValidateInput(bool showErrors)
      {
         bool error = false;
         this.UpdateClient();
         switch (settings.Location)
         {
            case DataAccessLibraryLocation.SymbolStore:
               // An empty cache folder is accepted because the folder is optional; only non-empty
               // text is checked as a directory path.
               if (this.cacheFolderEdit.Text.Length > 0)
               {
                  if (FileUtil.IsValidDirectoryPath(this.cacheFolderEdit.Text))
                  {
                     errorProvider.SetError(this.cacheFolderEdit, null);
                  }
                  else
                  {
                     error = true;
                     if (showErrors)
                        errorProvider.SetError(this.cacheFolderEdit, "The specified directory is not valid.");
                  }
               }
               break;
            case DataAccessLibraryLocation.SpecifiedFile:
               bool fileExists = false;
               try
               {
                  // File.Exists returns false for empty or malformed paths. Non-fatal exceptions
                  // are swallowed and count as a missing file.
                  fileExists = System.IO.File.Exists(this.specifiedFileEdit.Text);
               }
               catch (System.Exception ex)
               {
                  if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(ex))
                     throw;
               }

               if (fileExists)
               {
                  errorProvider.SetError(this.specifiedFileEdit, null);
               }
               else
               {
                  error = true;
                  if (showErrors)
                     errorProvider.SetError(this.specifiedFileEdit, "The specified file is not valid.");
               }
               break;
            // Normal means neither radio was chosen, which always fails, and the message is
            // attached to the symbol store radio.
            case DataAccessLibraryLocation.Normal:
               error = true;
               if (showErrors)
                  errorProvider.SetError(this.symbolStoreCheck, "You must select how MSCORDACWKS.dll should be retrieved.");
               break;
         }
         return !error;
      }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components owns the error provider, so disposing it releases that too.
			if( disposing )
			{
				if(components != null)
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
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="This is C# designer code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="This is C# designer code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode", Justification = "This is C# designer code.")]
        private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.specifiedFileCheck = new DevExpress.XtraEditors.CheckEdit();
            this.introLabel = new DevExpress.XtraEditors.LabelControl();
            this.specifiedFileEdit = new DevExpress.XtraEditors.TextEdit();
            this.symbolStoreCheck = new DevExpress.XtraEditors.CheckEdit();
            this.browseSpecifiedButton = new DevExpress.XtraEditors.SimpleButton();
            this.explanationLabel = new DevExpress.XtraEditors.LabelControl();
            this.cacheFolderLabel = new DevExpress.XtraEditors.LabelControl();
            this.browseCacheFolderButton = new DevExpress.XtraEditors.SimpleButton();
            this.cacheFolderEdit = new DevExpress.XtraEditors.TextEdit();
            this.okButton = new DevExpress.XtraEditors.SimpleButton();
            this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
            this.errorProvider = new DevExpress.XtraEditors.DXErrorProvider.DXErrorProvider(this.components);
            this.specifiedFileHintLabel = new DevExpress.XtraEditors.LabelControl();
            this.browseSosButton = new DevExpress.XtraEditors.SimpleButton();
            this.sosFileEdit = new DevExpress.XtraEditors.TextEdit();
            this.sosLabel = new DevExpress.XtraEditors.LabelControl();
            this.sosHintLabel = new DevExpress.XtraEditors.LabelControl();
            this.specifiedFileCheck.Properties.BeginInit();
            this.specifiedFileEdit.Properties.BeginInit();
            this.symbolStoreCheck.Properties.BeginInit();
            this.cacheFolderEdit.Properties.BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.sosFileEdit.Properties.BeginInit();
            this.SuspendLayout();
            // 
            // specifiedFileCheck
            // 
            this.specifiedFileCheck.Location = new System.Drawing.Point(8, 182);
            this.specifiedFileCheck.Name = "Q";
            this.specifiedFileCheck.Properties.AllowHtmlString = true;
            this.specifiedFileCheck.Properties.Caption = "Use this mscordacwks.dll file (v2.0.50727.4029, 64 bit)";
            this.specifiedFileCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.specifiedFileCheck.Properties.RadioGroupIndex = 0;
            this.specifiedFileCheck.Size = new System.Drawing.Size(363, 19);
            this.specifiedFileCheck.TabIndex = 6;
            this.specifiedFileCheck.TabStop = false;
            this.specifiedFileCheck.CheckedChanged += new System.EventHandler(this.CheckBothChanged);
            // 
            // introLabel
            // 
            this.introLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.introLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.introLabel.Location = new System.Drawing.Point(12, 12);
            this.introLabel.Name = "i";
            this.introLabel.Size = new System.Drawing.Size(352, 26);
            this.introLabel.TabIndex = 0;
            this.introLabel.Text = "The .NET runtime version of the imported memory dump does not match the version o" +
                "f the currently installed .NET runtime. ";
            // 
            // specifiedFileEdit
            // 
            this.specifiedFileEdit.Location = new System.Drawing.Point(28, 202);
            this.specifiedFileEdit.Name = "J";
            this.specifiedFileEdit.Size = new System.Drawing.Size(342, 20);
            this.specifiedFileEdit.TabIndex = 7;
            this.specifiedFileEdit.TextChanged += new System.EventHandler(this.CheckBothChanged);
            // 
            // symbolStoreCheck
            // 
            this.symbolStoreCheck.Location = new System.Drawing.Point(8, 106);
            this.symbolStoreCheck.Name = "U";
            this.symbolStoreCheck.Properties.Caption = "Retrieve from the Microsoft symbol store (http://msdl.microsoft.com/download/sym" +
                "bols)";
            this.symbolStoreCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.symbolStoreCheck.Properties.RadioGroupIndex = 0;
            this.symbolStoreCheck.Size = new System.Drawing.Size(444, 19);
            this.symbolStoreCheck.TabIndex = 2;
            this.symbolStoreCheck.TabStop = false;
            this.symbolStoreCheck.CheckedChanged += new System.EventHandler(this.CheckBothChanged);
            // 
            // browseSpecifiedButton
            // 
            this.browseSpecifiedButton.Location = new System.Drawing.Point(376, 199);
            this.browseSpecifiedButton.Name = "o";
            this.browseSpecifiedButton.Size = new System.Drawing.Size(75, 23);
            this.browseSpecifiedButton.TabIndex = 8;
            this.browseSpecifiedButton.Text = "Browse";
            this.browseSpecifiedButton.Click += new System.EventHandler(this.browseSpecified_Click);
            // 
            // explanationLabel
            // 
            this.explanationLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.explanationLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.explanationLabel.Location = new System.Drawing.Point(12, 50);
            this.explanationLabel.Name = "P";
            this.explanationLabel.Size = new System.Drawing.Size(352, 39);
            this.explanationLabel.TabIndex = 1;
            this.explanationLabel.Text = "In order to import the memory dump, the correct version of the .NET runtime file M" +
                "SCORDACWKS.dll must be available. Please specify how this file should be located" +
                ".";
            // 
            // cacheFolderLabel
            // 
            this.cacheFolderLabel.Location = new System.Drawing.Point(28, 132);
            this.cacheFolderLabel.Name = "c";
            this.cacheFolderLabel.Size = new System.Drawing.Size(271, 13);
            this.cacheFolderLabel.TabIndex = 3;
            this.cacheFolderLabel.Text = "Cache files from symbol store in this directory (optional):";
            // 
            // browseCacheFolderButton
            // 
            this.browseCacheFolderButton.Location = new System.Drawing.Point(376, 148);
            this.browseCacheFolderButton.Name = "A";
            this.browseCacheFolderButton.Size = new System.Drawing.Size(75, 23);
            this.browseCacheFolderButton.TabIndex = 5;
            this.browseCacheFolderButton.Text = "Browse";
            this.browseCacheFolderButton.Click += new System.EventHandler(this.browseCacheFolder_Click);
            // 
            // cacheFolderEdit
            // 
            this.cacheFolderEdit.Location = new System.Drawing.Point(28, 150);
            this.cacheFolderEdit.Name = "x";
            this.cacheFolderEdit.Size = new System.Drawing.Size(342, 20);
            this.cacheFolderEdit.TabIndex = 4;
            this.cacheFolderEdit.TextChanged += new System.EventHandler(this.CheckBothChanged);
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(296, 382);
            this.okButton.Name = "G";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 14;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.OK_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(376, 382);
            this.cancelButton.Name = "Y";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 15;
            this.cancelButton.Text = "Cancel";
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // specifiedFileHintLabel
            // 
            this.specifiedFileHintLabel.AllowHtmlString = true;
            this.specifiedFileHintLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.specifiedFileHintLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.specifiedFileHintLabel.Location = new System.Drawing.Point(28, 224);
            this.specifiedFileHintLabel.Name = "n";
            this.specifiedFileHintLabel.Size = new System.Drawing.Size(339, 42);
            this.specifiedFileHintLabel.TabIndex = 9;
            this.specifiedFileHintLabel.Text = "<i>(can be found in the \"C:\\Windows\\Microsoft.NET\\Framework64\\v2.0.50727\" folder o" +
                "n the machine where the memory dump was created)</i>";
            // 
            // browseSosButton
            // 
            this.browseSosButton.Location = new System.Drawing.Point(373, 323);
            this.browseSosButton.Name = "l";
            this.browseSosButton.Size = new System.Drawing.Size(75, 23);
            this.browseSosButton.TabIndex = 12;
            this.browseSosButton.Text = "Browse";
            this.browseSosButton.Click += new System.EventHandler(this.browseSosPath_Click);
            // 
            // sosFileEdit
            // 
            this.sosFileEdit.Location = new System.Drawing.Point(10, 326);
            this.sosFileEdit.Name = "W";
            this.sosFileEdit.Size = new System.Drawing.Size(355, 20);
            this.sosFileEdit.TabIndex = 11;
            // 
            // sosLabel
            // 
            this.sosLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.sosLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.sosLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.sosLabel.Location = new System.Drawing.Point(10, 295);
            this.sosLabel.Name = "e";
            this.sosLabel.Size = new System.Drawing.Size(438, 28);
            this.sosLabel.TabIndex = 10;
            this.sosLabel.Text = "It is also recommended that the version of the SOS.dll file matches. If there is " +
                "a problem with the import, please specify where the SOS.dll file can be found:";
            // 
            // sosHintLabel
            // 
            this.sosHintLabel.AllowHtmlString = true;
            this.sosHintLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.sosHintLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.sosHintLabel.Location = new System.Drawing.Point(10, 348);
            this.sosHintLabel.Name = "R";
            this.sosHintLabel.Size = new System.Drawing.Size(339, 14);
            this.sosHintLabel.TabIndex = 13;
            this.sosHintLabel.Text = "<i>(can be found in the same folder as the MSCORDACWKS.dll file)</i>";
            // 
            // RuntimeVersionMismatchDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(460, 412);
            this.Controls.Add(this.sosHintLabel);
            this.Controls.Add(this.browseSosButton);
            this.Controls.Add(this.sosFileEdit);
            this.Controls.Add(this.sosLabel);
            this.Controls.Add(this.specifiedFileHintLabel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.browseCacheFolderButton);
            this.Controls.Add(this.cacheFolderEdit);
            this.Controls.Add(this.cacheFolderLabel);
            this.Controls.Add(this.explanationLabel);
            this.Controls.Add(this.browseSpecifiedButton);
            this.Controls.Add(this.symbolStoreCheck);
            this.Controls.Add(this.specifiedFileEdit);
            this.Controls.Add(this.introLabel);
            this.Controls.Add(this.specifiedFileCheck);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Ynj";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = ".NET Runtime Version Mismatch";
            this.specifiedFileCheck.Properties.EndInit();
            this.specifiedFileEdit.Properties.EndInit();
            this.symbolStoreCheck.Properties.EndInit();
            this.cacheFolderEdit.Properties.EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.sosFileEdit.Properties.EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
		
      /// <summary>
      /// The folder browser opens at the current text; a cancelled browse leaves the edit as it
      /// was, and an accepted one raises TextChanged.
      /// </summary>
      private void browseCacheFolder_Click(object sender, System.EventArgs e)
      {
         using (FolderBrowserDialog fbd = new FolderBrowserDialog())
         {
            fbd.SelectedPath = this.cacheFolderEdit.Text;

            if (fbd.ShowDialog(this) == DialogResult.OK)
               this.cacheFolderEdit.Text = fbd.SelectedPath;
         }
      }

      /// <summary>
      /// Picks the starting point in order: the current SOS path, else the folder of the chosen
      /// mscordacwks.dll. For "C:\x\sos.dll", FileName becomes "sos.dll" and InitialDirectory
      /// becomes "C:\x". If the path cannot be parsed, the dialog opens at its default location.
      /// </summary>
      private void browseSosPath_Click(object sender, System.EventArgs e)
      {
         using (OpenFileDialog ofd = new OpenFileDialog())
         {
            ofd.Filter = "Library files (*.dll)|*.dll|All files (*.*)|*.*";

            // first try to use our own SOS path
            string sosPath = this.sosFileEdit.Text;
            if (sosPath.Length > 0)
            {
               try
               {
                  string sosFile = System.IO.Path.GetFileName(sosPath);
                  string sosFolder = System.IO.Path.GetDirectoryName(sosPath);

                  ofd.FileName = sosFile;
                  ofd.InitialDirectory = sosFolder;
               }
               catch (Exception ex)
               {
                  if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(ex))
                     throw;
               }
            }
            else
            {
               // then try to use the existing mscordacwks.dll location
               string dllFile = this.specifiedFileEdit.Text;
               if (!System.String.IsNullOrEmpty(dllFile))
               {
                  try
                  {
                     string mscordacworksFolder = System.IO.Path.GetDirectoryName(dllFile);

                     ofd.InitialDirectory = mscordacworksFolder;
                  }
                  catch (Exception ex)
                  {
                     if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(ex))
                        throw;
                  }
               }
            }

            // The picker refuses names that do not exist, so a browsed path is never a missing
            // file. The SOS edit has no TextChanged handler, so its value reaches the settings
            // only through the binding and is never validated.
            ofd.CheckFileExists = true;

            if (ofd.ShowDialog(this) == DialogResult.OK)
               this.sosFileEdit.Text = ofd.FileName;
         }
      }

      private void browseSpecified_Click(object sender, System.EventArgs e)
      {
         using (OpenFileDialog ofd = new OpenFileDialog())
         {
            ofd.Filter = "Library files (*.dll)|*.dll|All files (*.*)|*.*";

            // Reopens the picker on the current file and its folder; a path that cannot be parsed
            // falls back to the dialog's defaults.
            string text = this.specifiedFileEdit.Text;
            if (text.Length > 0)
            {
               try
               {
                  string fileName = System.IO.Path.GetFileName(text);
                  string initDir = System.IO.Path.GetDirectoryName(text);
                  ofd.FileName = fileName;
                  ofd.InitialDirectory = initDir;
               }
               catch (Exception ex)
               {
                  if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(ex))
                     throw;
               }
            }

            ofd.CheckFileExists = true;

            if (ofd.ShowDialog(this) == DialogResult.OK)
               this.specifiedFileEdit.Text = ofd.FileName;
         }
      }

      /// <summary>
      /// The OK button has no DialogResult of its own, so the form stays open until validation
      /// succeeds; Cancel closes it directly through its DialogResult.
      /// </summary>
      private void OK_Click(object sender, System.EventArgs e)
      {
         if (ValidateInput(true))
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
      }

      /// <summary>
      /// The order matters: Location must reflect the radios before controls are enabled from it
      /// and before validation switches on it.
      /// </summary>
      private void CheckBothChanged(object sender, System.EventArgs e)
      {
         UpdateClient();
         UpdateEnabledState();
         this.ValidateInput(false);
      }
	}
}
