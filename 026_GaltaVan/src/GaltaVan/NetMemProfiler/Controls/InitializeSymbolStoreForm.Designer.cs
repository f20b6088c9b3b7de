namespace GaltaVan.NetMemProfiler.Controls
{
    public class InitializeSymbolStoreForm : System.Windows.Forms.Form
    {
        #region " Windows Form Designer generated code "

        private ProfilerApplication application;

        private System.ComponentModel.IContainer components;
        
        public InitializeSymbolStoreForm(ProfilerApplication application)
		{
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            this.application = application;

            InitSettings();

            this.retrieveSymbols.Checked = true;
            this.optionsLinkLabel.Visible = application.IsShowOptionsModal;
            this.optionsLabel.Visible = !application.IsShowOptionsModal;
        }

        private void InitSettings()
        {
            this.retrieveSymbols.Checked = GaltaVan.Profiler.ProfilerFolders.UseMicrosoftSymbolStore;
            this.cacheEdit.Text = GaltaVan.Profiler.ProfilerFolders.SymbolStoreCacheFolder;

            UpdateUIState();
        }

        private void UpdateUIState()
        {
            var useSymbols = this.UseSymbolStore;

            this.cacheEdit.Enabled = useSymbols;
            this.cacheBrowseButton.Enabled = useSymbols;
        }

        public bool UseSymbolStore
        {
            get { return this.retrieveSymbols.Checked; }
        }

        public string SymbolStoreFolder
        {
            get { return this.cacheEdit.Text; }
        }

        private void optionsLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            if (this.application != null)
            {
                this.application.ShowOptions();
                InitSettings();
            }
        }

        private void cacheBrowseButton_Click(object sender, System.EventArgs e)
        {
            using (var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                folderBrowserDialog.SelectedPath = this.cacheEdit.Text;
                if (folderBrowserDialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    this.cacheEdit.Text = folderBrowserDialog.SelectedPath;
                }
            }
        }

        private void retrieveSymbols_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateUIState();
        }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
                if (this.components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		//NOTE: The following procedure is required by the Windows Form Designer
		//It can be modified using the Windows Form Designer.  
		//Do not modify it using the code editor.
		private void InitializeComponent()
        {
            this.cacheBrowseButton = new DevExpress.XtraEditors.SimpleButton();
            this.retrieveSymbols = new DevExpress.XtraEditors.CheckEdit();
            this.cacheEdit = new DevExpress.XtraEditors.TextEdit();
            this.cacheEditLabel = new DevExpress.XtraEditors.LabelControl();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.okButton = new DevExpress.XtraEditors.SimpleButton();
            this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
            this.optionsLinkLabel = new System.Windows.Forms.LinkLabel();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.optionsLabel = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.retrieveSymbols.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cacheEdit.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // cacheBrowseButton
            // 
            this.cacheBrowseButton.Location = new System.Drawing.Point(340, 105);
            this.cacheBrowseButton.Name = "cacheBrowseButton";
            this.cacheBrowseButton.Size = new System.Drawing.Size(75, 23);
            this.cacheBrowseButton.TabIndex = 30;
            this.cacheBrowseButton.Text = "Browse";
            this.cacheBrowseButton.Click += new System.EventHandler(this.cacheBrowseButton_Click);
            // 
            // retrieveSymbols
            // 
            this.retrieveSymbols.EditValue = true;
            this.retrieveSymbols.Location = new System.Drawing.Point(10, 52);
            this.retrieveSymbols.Name = "retrieveSymbols";
            this.retrieveSymbols.Properties.Caption = "Retrieve debug symbols from the Microsoft symbol store \r\n(http://msdl.microsoft.com/download/symbols)";
            this.retrieveSymbols.Size = new System.Drawing.Size(417, 31);
            this.retrieveSymbols.TabIndex = 29;
            this.retrieveSymbols.CheckedChanged += new System.EventHandler(this.retrieveSymbols_CheckedChanged);
            // 
            // cacheEdit
            // 
            this.cacheEdit.Location = new System.Drawing.Point(12, 108);
            this.cacheEdit.Name = "cacheEdit";
            this.cacheEdit.Size = new System.Drawing.Size(322, 20);
            this.cacheEdit.TabIndex = 28;
            // 
            // cacheEditLabel
            // 
            this.cacheEditLabel.Location = new System.Drawing.Point(12, 89);
            this.cacheEditLabel.Name = "cacheEditLabel";
            this.cacheEditLabel.Size = new System.Drawing.Size(271, 13);
            this.cacheEditLabel.TabIndex = 27;
            this.cacheEditLabel.Text = "Cache files from symbol store in this directory (optional):";
            // 
            // labelControl2
            // 
            this.labelControl2.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl2.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl2.Location = new System.Drawing.Point(12, 12);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(403, 26);
            this.labelControl2.TabIndex = 32;
            this.labelControl2.Text = "To allow the resource tracker to get accurate stack traces, it is recommended tha" +
    "t symbols are retrieved from the Microsoft symbol store.";
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(259, 198);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 33;
            this.okButton.Text = "OK";
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(340, 198);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 34;
            this.cancelButton.Text = "Cancel";
            // 
            // optionsLinkLabel
            // 
            this.optionsLinkLabel.AutoSize = true;
            this.optionsLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(55, 14);
            this.optionsLinkLabel.Location = new System.Drawing.Point(12, 131);
            this.optionsLinkLabel.Name = "optionsLinkLabel";
            this.optionsLinkLabel.Size = new System.Drawing.Size(349, 17);
            this.optionsLinkLabel.TabIndex = 35;
            this.optionsLinkLabel.TabStop = true;
            this.optionsLinkLabel.Text = "You can initialize additional symbol directories using Tools->Options.";
            this.optionsLinkLabel.UseCompatibleTextRendering = true;
            this.optionsLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.optionsLinkLabel_LinkClicked);
            // 
            // labelControl1
            // 
            this.labelControl1.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl1.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl1.Location = new System.Drawing.Point(12, 151);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(403, 26);
            this.labelControl1.TabIndex = 36;
            this.labelControl1.Text = "NOTE. Symbol files will be downloaded the first time a process is profiled, which" +
    " can cause the profiled process to run significantly slower.";
            // 
            // optionsLabel
            // 
            this.optionsLabel.Location = new System.Drawing.Point(12, 131);
            this.optionsLabel.Name = "optionsLabel";
            this.optionsLabel.Size = new System.Drawing.Size(325, 13);
            this.optionsLabel.TabIndex = 37;
            this.optionsLabel.Text = "You can initialize additional symbol directories using Tools->Options.";
            // 
            // InitializeSymbolStoreForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(438, 239);
            this.Controls.Add(this.optionsLabel);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.optionsLinkLabel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.labelControl2);
            this.Controls.Add(this.cacheBrowseButton);
            this.Controls.Add(this.retrieveSymbols);
            this.Controls.Add(this.cacheEdit);
            this.Controls.Add(this.cacheEditLabel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InitializeSymbolStoreForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Initialize Resource Tracker Symbols";
            ((System.ComponentModel.ISupportInitialize)(this.retrieveSymbols.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cacheEdit.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private DevExpress.XtraEditors.SimpleButton cacheBrowseButton;
        private DevExpress.XtraEditors.CheckEdit retrieveSymbols;
        private DevExpress.XtraEditors.TextEdit cacheEdit;
        private DevExpress.XtraEditors.LabelControl cacheEditLabel;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.SimpleButton okButton;
        private DevExpress.XtraEditors.SimpleButton cancelButton;
        private System.Windows.Forms.LinkLabel optionsLinkLabel;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.LabelControl optionsLabel;
        #endregion
	}
}
