/*
 * Shows and edits two real-time memory limits, in kilobytes, through numeric text editors bound to
 * the MaxCollectedMemory and MaxUncollectedMemory properties of Settings. Construction builds the
 * controls, binds them, and then routes every edit to UpdateDirty. EnableControls greys out the
 * editors and their labels unless real-time collection is on and the page is writable.
 */
using System;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

namespace App.Profiling.Ui {
    /// <summary>
    /// Settings page for the memory limits of real-time data.
    /// </summary>
    public class MemoryLimitPanel : OptionsPageBase {
        private DevExpress.XtraEditors.LabelControl LineLabel;
        private DevExpress.XtraEditors.TextEdit MemoryCollectedControl;
        private DevExpress.XtraEditors.TextEdit MemoryUncollectedControl;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.ErrorProvider errorProvider;

        private DevExpress.XtraEditors.LabelControl CollectedMemoryLabel;
        private DevExpress.XtraEditors.LabelControl KBytesLabel;
        private DevExpress.XtraEditors.LabelControl SystemLabel;
        private DevExpress.XtraEditors.GroupControl Group;
        private DevExpress.XtraEditors.LabelControl MemoryCollectedLabel;

        /// <summary>
        /// Handlers are attached only after DataBind, so any value the binding writes while it is
        /// being set up does not reach UpdateDirty.
        /// </summary>
        public MemoryLimitPanel() {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            DataBind();

            this.MemoryCollectedControl.EditValueChanged += new EventHandler(OnFieldChanged);
            this.MemoryUncollectedControl.EditValueChanged += new EventHandler(OnFieldChanged);
        }

        private void DataBind() {
            // The strings must match property names on Settings, because data binding looks them
            // up by name when the binding is created.
            this.MemoryCollectedControl.DataBindings.Add("EditValue",
                this.Settings, "MaxCollectedMemory");
            this.MemoryUncollectedControl.DataBindings.Add("EditValue",
                this.Settings, "MaxUncollectedMemory");
        }

        protected override void EnableControls() {
            // Both a non-null Service with CollectRealTime true and ReadOnly false are needed. For
            // example, CollectRealTime true with ReadOnly true leaves enabled false.
            bool enabled = this.Service != null ? this.Service.CollectRealTime : false;
            if (enabled && this.ReadOnly)
                enabled = false;
            this.CollectedMemoryLabel.Enabled = enabled;
            this.MemoryCollectedControl.Enabled = enabled;
            this.KBytesLabel.Enabled = enabled;
            this.MemoryCollectedLabel.Enabled = enabled;
            this.MemoryUncollectedControl.Enabled = enabled;
            this.SystemLabel.Enabled = enabled;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                // The error provider is disposed here too, because it was created with components
                // as its container.
                if (components != null)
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
            this.LineLabel = new DevExpress.XtraEditors.LabelControl();
            this.CollectedMemoryLabel = new DevExpress.XtraEditors.LabelControl();
            this.MemoryCollectedControl = new DevExpress.XtraEditors.TextEdit();
            this.KBytesLabel = new DevExpress.XtraEditors.LabelControl();
            this.SystemLabel = new DevExpress.XtraEditors.LabelControl();
            this.MemoryUncollectedControl = new DevExpress.XtraEditors.TextEdit();
            this.MemoryCollectedLabel = new DevExpress.XtraEditors.LabelControl();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(components);
            this.Group = new DevExpress.XtraEditors.GroupControl();
            ((System.ComponentModel.ISupportInitialize)(this.MemoryCollectedControl.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.MemoryUncollectedControl.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Group)).BeginInit();
            this.Group.SuspendLayout();
            this.SuspendLayout();
            // 
            // LineLabel
            // 
            this.LineLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.LineLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.LineLabel.Appearance.Options.UseFont = true;
            this.LineLabel.LineVisible = true;
            this.LineLabel.Location = new System.Drawing.Point(0, 0);
            this.LineLabel.Name = "LineLabel";
            this.LineLabel.Size = new System.Drawing.Size(56, 13);
            this.LineLabel.TabIndex = 0;
            this.LineLabel.Text = "Real-time";
            // 
            // CollectedMemoryLabel
            // 
            this.CollectedMemoryLabel.Appearance.Options.UseTextOptions = true;
            this.CollectedMemoryLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.CollectedMemoryLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.CollectedMemoryLabel.Location = new System.Drawing.Point(11, 25);
            this.CollectedMemoryLabel.Name = "CollectedMemoryLabel";
            this.CollectedMemoryLabel.Size = new System.Drawing.Size(176, 26);
            this.CollectedMemoryLabel.TabIndex = 0;
            this.CollectedMemoryLabel.Text = "Maximum memory to use for global statistics and types in graph:";
            // 
            // MemoryCollectedControl
            // 
            this.MemoryCollectedControl.Location = new System.Drawing.Point(197, 29);
            this.MemoryCollectedControl.Name = "MemoryCollectedControl";
            this.MemoryCollectedControl.Properties.Appearance.Options.UseTextOptions = true;
            this.MemoryCollectedControl.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.MemoryCollectedControl.Properties.DisplayFormat.FormatString = "N0";
            this.MemoryCollectedControl.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.MemoryCollectedControl.Properties.Mask.EditMask = "N0";
            this.MemoryCollectedControl.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.MemoryCollectedControl.Size = new System.Drawing.Size(100, 20);
            this.MemoryCollectedControl.TabIndex = 1;
            // 
            // KBytesLabel
            // 
            this.KBytesLabel.Location = new System.Drawing.Point(303, 33);
            this.KBytesLabel.Name = "KBytesLabel";
            this.KBytesLabel.Size = new System.Drawing.Size(33, 13);
            this.KBytesLabel.TabIndex = 2;
            this.KBytesLabel.Text = "KBytes";
            // 
            // SystemLabel
            // 
            this.SystemLabel.Location = new System.Drawing.Point(303, 69);
            this.SystemLabel.Name = "SystemLabel";
            this.SystemLabel.Size = new System.Drawing.Size(33, 13);
            this.SystemLabel.TabIndex = 5;
            this.SystemLabel.Text = "KBytes";
            // 
            // MemoryUncollectedControl
            // 
            this.MemoryUncollectedControl.Location = new System.Drawing.Point(197, 65);
            this.MemoryUncollectedControl.Name = "MemoryUncollectedControl";
            this.MemoryUncollectedControl.Properties.Appearance.Options.UseTextOptions = true;
            this.MemoryUncollectedControl.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.MemoryUncollectedControl.Properties.DisplayFormat.FormatString = "N0";
            this.MemoryUncollectedControl.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.MemoryUncollectedControl.Properties.Mask.AutoComplete = DevExpress.XtraEditors.Mask.AutoCompleteType.None;
            this.MemoryUncollectedControl.Properties.Mask.EditMask = "N0";
            this.MemoryUncollectedControl.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.MemoryUncollectedControl.Size = new System.Drawing.Size(100, 20);
            this.MemoryUncollectedControl.TabIndex = 4;
            // 
            // MemoryCollectedLabel
            // 
            this.MemoryCollectedLabel.Appearance.Options.UseTextOptions = true;
            this.MemoryCollectedLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.MemoryCollectedLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.MemoryCollectedLabel.Location = new System.Drawing.Point(11, 61);
            this.MemoryCollectedLabel.Name = "MemoryCollectedLabel";
            this.MemoryCollectedLabel.Size = new System.Drawing.Size(164, 26);
            this.MemoryCollectedLabel.TabIndex = 3;
            this.MemoryCollectedLabel.Text = "Maximum memory to use for types not in graph:";
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // Group
            // 
            this.Group.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.Group.Controls.Add(this.CollectedMemoryLabel);
            this.Group.Controls.Add(this.SystemLabel);
            this.Group.Controls.Add(this.MemoryCollectedControl);
            this.Group.Controls.Add(this.MemoryCollectedLabel);
            this.Group.Controls.Add(this.MemoryUncollectedControl);
            this.Group.Controls.Add(this.KBytesLabel);
            this.Group.Location = new System.Drawing.Point(0, 24);
            this.Group.Name = "Group";
            this.Group.Size = new System.Drawing.Size(402, 100);
            this.Group.TabIndex = 1;
            this.Group.Text = "Real-time data memory usage";
            // 
            // MemoryLimitPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BoundSettingName = "Real-time";
            this.Controls.Add(this.Group);
            this.Controls.Add(this.LineLabel);
            this.Name = "MemoryLimitPanel";
            this.Size = new System.Drawing.Size(402, 372);
            ((System.ComponentModel.ISupportInitialize)(this.MemoryCollectedControl.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.MemoryUncollectedControl.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Group)).EndInit();
            this.Group.ResumeLayout(false);
            this.Group.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Both editors share this handler, so either edit marks the page dirty.
        /// </summary>
        private void OnFieldChanged(object sender, EventArgs e) {
            UpdateDirty();
        }

    }
}
