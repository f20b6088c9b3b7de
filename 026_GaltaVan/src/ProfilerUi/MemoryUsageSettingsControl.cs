/*
 * Options page for the real-time memory limits: two numeric editors are data-bound to the
 * MaxCollectedMemory and MaxUncollectedMemory properties of the inherited settingsProxy, and
 * typing in either one reports a change through SettingsChanged. ControlDataChanged greys out both
 * editors and their four labels unless a settings object exists, its CollectRealTime is set, and
 * settingsChanging is false.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Resources;
using DevExpress.XtraEditors;
using System.Windows.Forms;


namespace ProfilerUi {
	public class MemoryUsageSettingsControl : OptionsPageBase {
		private DevExpress.XtraEditors.LabelControl lblHeading;
		private DevExpress.XtraEditors.TextEdit txtRTMaxCol;
		private DevExpress.XtraEditors.TextEdit txtRTMaxUncol;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private DevExpress.XtraEditors.LabelControl xtraLabelControl2;
		private DevExpress.XtraEditors.LabelControl xtraLabelControl1;
		private DevExpress.XtraEditors.LabelControl xtraLabelControl7;
		private DevExpress.XtraEditors.GroupControl xtraGroupBox3;
		private DevExpress.XtraEditors.LabelControl xtraLabelControl6;

		public MemoryUsageSettingsControl() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

            // The bindings are added after InitializeComponent because the editors must exist
            // before they can be bound.
            txtRTMaxCol.DataBindings.Add("EditValue", this.settingsProxy, "MaxCollectedMemory");
            txtRTMaxUncol.DataBindings.Add("EditValue", this.settingsProxy, "MaxUncollectedMemory");
            // Both editors share one handler, so an edit in either one marks the page as changed.
            txtRTMaxCol.TextChanged += new EventHandler(textBox1_TextChanged);
            txtRTMaxUncol.TextChanged += new EventHandler(textBox1_TextChanged);
		}

        protected override void ControlDataChanged()
        {
            // A null settings object counts as real-time collection being off, so the fields stay
            // disabled.
            bool rtEnabled = settings != null ? settings.CollectRealTime : false;
            // For example, CollectRealTime true with settingsChanging true still gives enabled
            // false.
            bool enabled = rtEnabled && !settingsChanging;
            xtraLabelControl2.Enabled = enabled;
            txtRTMaxCol.Enabled = enabled;
            xtraLabelControl1.Enabled = enabled;
            xtraLabelControl7.Enabled = enabled;
            txtRTMaxUncol.Enabled = enabled;
            xtraLabelControl6.Enabled = enabled;
        }
        

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				// The errorProvider was created with this container, so it is released here as
				// well.
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        #region Component Designer generated code

		private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.lblHeading = new DevExpress.XtraEditors.LabelControl();
            this.xtraLabelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.xtraLabelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.txtRTMaxCol = new DevExpress.XtraEditors.TextEdit();
            this.xtraLabelControl6 = new DevExpress.XtraEditors.LabelControl();
            this.xtraLabelControl7 = new DevExpress.XtraEditors.LabelControl();
            this.txtRTMaxUncol = new DevExpress.XtraEditors.TextEdit();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.xtraGroupBox3 = new DevExpress.XtraEditors.GroupControl();
            ((System.ComponentModel.ISupportInitialize)(this.txtRTMaxCol.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtRTMaxUncol.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.xtraGroupBox3)).BeginInit();
            this.xtraGroupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblHeading
            // 
            this.lblHeading.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblHeading.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHeading.Appearance.Options.UseFont = true;
            this.lblHeading.LineVisible = true;
            this.lblHeading.Location = new System.Drawing.Point(0, 0);
            this.lblHeading.Name = "lblHeading";
            this.lblHeading.Size = new System.Drawing.Size(56, 13);
            this.lblHeading.TabIndex = 0;
            this.lblHeading.Text = "Real-time";
            // 
            // xtraLabelControl2
            // 
            this.xtraLabelControl2.Appearance.Options.UseTextOptions = true;
            this.xtraLabelControl2.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.xtraLabelControl2.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.xtraLabelControl2.Location = new System.Drawing.Point(11, 25);
            this.xtraLabelControl2.Name = "xtraLabelControl2";
            this.xtraLabelControl2.Size = new System.Drawing.Size(176, 26);
            this.xtraLabelControl2.TabIndex = 0;
            this.xtraLabelControl2.Text = "Maximum memory to use for global statistics and types in graph:";
            // 
            // xtraLabelControl1
            // 
            this.xtraLabelControl1.Location = new System.Drawing.Point(303, 33);
            this.xtraLabelControl1.Name = "xtraLabelControl1";
            this.xtraLabelControl1.Size = new System.Drawing.Size(33, 13);
            this.xtraLabelControl1.TabIndex = 2;
            this.xtraLabelControl1.Text = "KBytes";
            // 
            // txtRTMaxCol
            // 
            this.txtRTMaxCol.Location = new System.Drawing.Point(197, 29);
            this.txtRTMaxCol.Name = "txtRTMaxCol";
            this.txtRTMaxCol.Properties.Appearance.Options.UseTextOptions = true;
            this.txtRTMaxCol.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.txtRTMaxCol.Properties.DisplayFormat.FormatString = "N0";
            this.txtRTMaxCol.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.txtRTMaxCol.Properties.Mask.EditMask = "N0";
            this.txtRTMaxCol.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.txtRTMaxCol.Size = new System.Drawing.Size(100, 20);
            this.txtRTMaxCol.TabIndex = 1;
            // 
            // xtraLabelControl6
            // 
            this.xtraLabelControl6.Location = new System.Drawing.Point(303, 69);
            this.xtraLabelControl6.Name = "xtraLabelControl6";
            this.xtraLabelControl6.Size = new System.Drawing.Size(33, 13);
            this.xtraLabelControl6.TabIndex = 5;
            this.xtraLabelControl6.Text = "KBytes";
            // 
            // xtraLabelControl7
            // 
            this.xtraLabelControl7.Appearance.Options.UseTextOptions = true;
            this.xtraLabelControl7.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.xtraLabelControl7.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.xtraLabelControl7.Location = new System.Drawing.Point(11, 61);
            this.xtraLabelControl7.Name = "xtraLabelControl7";
            this.xtraLabelControl7.Size = new System.Drawing.Size(164, 26);
            this.xtraLabelControl7.TabIndex = 3;
            this.xtraLabelControl7.Text = "Maximum memory to use for types not in graph:";
            // 
            // txtRTMaxUncol
            // 
            this.txtRTMaxUncol.Location = new System.Drawing.Point(197, 65);
            this.txtRTMaxUncol.Name = "txtRTMaxUncol";
            this.txtRTMaxUncol.Properties.Appearance.Options.UseTextOptions = true;
            this.txtRTMaxUncol.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.txtRTMaxUncol.Properties.DisplayFormat.FormatString = "N0";
            this.txtRTMaxUncol.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.txtRTMaxUncol.Properties.Mask.AutoComplete = DevExpress.XtraEditors.Mask.AutoCompleteType.None;
            this.txtRTMaxUncol.Properties.Mask.EditMask = "N0";
            this.txtRTMaxUncol.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.txtRTMaxUncol.Size = new System.Drawing.Size(100, 20);
            this.txtRTMaxUncol.TabIndex = 4;
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // xtraGroupBox3
            // 
            this.xtraGroupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.xtraGroupBox3.Controls.Add(this.xtraLabelControl2);
            this.xtraGroupBox3.Controls.Add(this.xtraLabelControl6);
            this.xtraGroupBox3.Controls.Add(this.txtRTMaxCol);
            this.xtraGroupBox3.Controls.Add(this.xtraLabelControl7);
            this.xtraGroupBox3.Controls.Add(this.txtRTMaxUncol);
            this.xtraGroupBox3.Controls.Add(this.xtraLabelControl1);
            this.xtraGroupBox3.Location = new System.Drawing.Point(0, 24);
            this.xtraGroupBox3.Name = "xtraGroupBox3";
            this.xtraGroupBox3.Size = new System.Drawing.Size(402, 100);
            this.xtraGroupBox3.TabIndex = 1;
            this.xtraGroupBox3.Text = "Real-time data memory usage";
            // 
            // MemoryUsageSettingsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CategoryName = "Real-time";
            this.Controls.Add(this.xtraGroupBox3);
            this.Controls.Add(this.lblHeading);
            this.Name = "MemoryUsageSettingsControl";
            this.Size = new System.Drawing.Size(402, 372);
            ((System.ComponentModel.ISupportInitialize)(this.txtRTMaxCol.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtRTMaxUncol.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.xtraGroupBox3)).EndInit();
            this.xtraGroupBox3.ResumeLayout(false);
            this.xtraGroupBox3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion
        private void textBox1_TextChanged(object sender, System.EventArgs e) {
            this.SettingsChanged();
        }
	}
}
