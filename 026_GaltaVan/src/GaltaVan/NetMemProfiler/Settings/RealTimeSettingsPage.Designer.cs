namespace GaltaVan.NetMemProfiler.Settings {
    partial class RealTimeSettingsPage {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.TextEdit maxCollectEdit;
        private DevExpress.XtraEditors.LabelControl maxCollectLabel;
        private DevExpress.XtraEditors.LabelControl maxCollectUnit;
        private DevExpress.XtraEditors.LabelControl maxUncollectUnit;
        private DevExpress.XtraEditors.TextEdit maxUncollectEdit;
        private DevExpress.XtraEditors.GroupControl groupControl1;
        private DevExpress.XtraEditors.LabelControl maxUncollectLabel;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.maxCollectLabel = new DevExpress.XtraEditors.LabelControl();
            this.maxCollectEdit = new DevExpress.XtraEditors.TextEdit();
            this.maxCollectUnit = new DevExpress.XtraEditors.LabelControl();
            this.maxUncollectUnit = new DevExpress.XtraEditors.LabelControl();
            this.maxUncollectEdit = new DevExpress.XtraEditors.TextEdit();
            this.maxUncollectLabel = new DevExpress.XtraEditors.LabelControl();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
            ((System.ComponentModel.ISupportInitialize)(this.maxCollectEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxUncollectEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
            this.groupControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelControl1
            // 
            this.labelControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.labelControl1.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl1.Appearance.Options.UseFont = true;
            this.labelControl1.LineVisible = true;
            this.labelControl1.Location = new System.Drawing.Point(0, 0);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(56, 13);
            this.labelControl1.TabIndex = 0;
            this.labelControl1.Text = "Real-time";
            // 
            // maxCollectLabel
            // 
            this.maxCollectLabel.Appearance.Options.UseTextOptions = true;
            this.maxCollectLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.maxCollectLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.maxCollectLabel.Location = new System.Drawing.Point(11, 25);
            this.maxCollectLabel.Name = "maxCollectLabel";
            this.maxCollectLabel.Size = new System.Drawing.Size(176, 26);
            this.maxCollectLabel.TabIndex = 0;
            this.maxCollectLabel.Text = "Maximum memory to use for global statistics and types in graph:";
            // 
            // maxCollectEdit
            // 
            this.maxCollectEdit.Location = new System.Drawing.Point(197, 29);
            this.maxCollectEdit.Name = "maxCollectEdit";
            this.maxCollectEdit.Properties.Appearance.Options.UseTextOptions = true;
            this.maxCollectEdit.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.maxCollectEdit.Properties.DisplayFormat.FormatString = "N0";
            this.maxCollectEdit.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.maxCollectEdit.Properties.Mask.EditMask = "N0";
            this.maxCollectEdit.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.maxCollectEdit.Size = new System.Drawing.Size(100, 20);
            this.maxCollectEdit.TabIndex = 1;
            // 
            // maxCollectUnit
            // 
            this.maxCollectUnit.Location = new System.Drawing.Point(303, 33);
            this.maxCollectUnit.Name = "maxCollectUnit";
            this.maxCollectUnit.Size = new System.Drawing.Size(33, 13);
            this.maxCollectUnit.TabIndex = 2;
            this.maxCollectUnit.Text = "KBytes";
            // 
            // maxUncollectUnit
            // 
            this.maxUncollectUnit.Location = new System.Drawing.Point(303, 69);
            this.maxUncollectUnit.Name = "maxUncollectUnit";
            this.maxUncollectUnit.Size = new System.Drawing.Size(33, 13);
            this.maxUncollectUnit.TabIndex = 5;
            this.maxUncollectUnit.Text = "KBytes";
            // 
            // maxUncollectEdit
            // 
            this.maxUncollectEdit.Location = new System.Drawing.Point(197, 65);
            this.maxUncollectEdit.Name = "maxUncollectEdit";
            this.maxUncollectEdit.Properties.Appearance.Options.UseTextOptions = true;
            this.maxUncollectEdit.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.maxUncollectEdit.Properties.DisplayFormat.FormatString = "N0";
            this.maxUncollectEdit.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.maxUncollectEdit.Properties.Mask.AutoComplete = DevExpress.XtraEditors.Mask.AutoCompleteType.None;
            this.maxUncollectEdit.Properties.Mask.EditMask = "N0";
            this.maxUncollectEdit.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.maxUncollectEdit.Size = new System.Drawing.Size(100, 20);
            this.maxUncollectEdit.TabIndex = 4;
            // 
            // maxUncollectLabel
            // 
            this.maxUncollectLabel.Appearance.Options.UseTextOptions = true;
            this.maxUncollectLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.maxUncollectLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.maxUncollectLabel.Location = new System.Drawing.Point(11, 61);
            this.maxUncollectLabel.Name = "maxUncollectLabel";
            this.maxUncollectLabel.Size = new System.Drawing.Size(164, 26);
            this.maxUncollectLabel.TabIndex = 3;
            this.maxUncollectLabel.Text = "Maximum memory to use for types not in graph:";
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // groupControl1
            // 
            this.groupControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.groupControl1.Controls.Add(this.maxCollectLabel);
            this.groupControl1.Controls.Add(this.maxUncollectUnit);
            this.groupControl1.Controls.Add(this.maxCollectEdit);
            this.groupControl1.Controls.Add(this.maxUncollectLabel);
            this.groupControl1.Controls.Add(this.maxUncollectEdit);
            this.groupControl1.Controls.Add(this.maxCollectUnit);
            this.groupControl1.Location = new System.Drawing.Point(0, 24);
            this.groupControl1.Name = "groupControl1";
            this.groupControl1.Size = new System.Drawing.Size(402, 100);
            this.groupControl1.TabIndex = 1;
            this.groupControl1.Text = "Real-time data memory usage";
            // 
            // RealTimeSettingsPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Caption = "Real-time";
            this.Controls.Add(this.groupControl1);
            this.Controls.Add(this.labelControl1);
            this.Name = "RealTimeSettingsPage";
            this.Size = new System.Drawing.Size(402, 372);
            ((System.ComponentModel.ISupportInitialize)(this.maxCollectEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxUncollectEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
            this.groupControl1.ResumeLayout(false);
            this.groupControl1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
