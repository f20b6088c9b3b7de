/*
 * Dialog that asks for a filter name and where to save it, bound to a SaveFilterSettings object
 * set by the caller. The name box is data-bound through a BindingSource, while the destination
 * radio buttons are built at run time by SetAvailableDestinations and kept in step by hand.
 * Checking a button writes its tagged storage item into DestinationItem, and any property change
 * on the settings re-checks the buttons against DestinationItem. OK raises SaveClick and closes
 * with DialogResult.OK unless a handler cancels. The group box and the form follow the height of
 * the button panel.
 */
using System;
using System.Windows.Forms;

using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Storage;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Presenters;
using System.Drawing;
using DevExpress.XtraEditors;

namespace GaltaVan.NetMemProfiler.Controls
{
    public class SaveFilterForm : BaseForm, ISaveFilterView
    {
        private SaveFilterSettings m_settings;

        /// <summary>
        /// Fixed vertical space around the button panel, taken as the group's and the form's height
        /// minus the panel's height, so both can follow the panel when its row count changes.
        /// </summary>
        int m_groupDeltaHeight;
        int m_formDeltaHeight;

        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.SimpleButton okButton;
        private DevExpress.XtraEditors.SimpleButton cancelButton;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.TextEdit filterNameEdit;
        private DevExpress.XtraEditors.GroupControl saveFilterGroup;
        private DevExpress.XtraEditors.CheckEdit saveInSessionRadio;
        private DevExpress.XtraEditors.CheckEdit checkEdit2;
        private DevExpress.XtraEditors.CheckEdit checkEdit1;
        private System.Windows.Forms.FlowLayoutPanel saveFilterPanel;
        private System.Windows.Forms.BindingSource bindingSource;

        public SaveFilterForm()
        {
            InitializeComponent();

            this.m_groupDeltaHeight = saveFilterGroup.Height - saveFilterPanel.Height;
            this.m_formDeltaHeight = this.Height - saveFilterPanel.Height;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);

            // Scaling changes the sizes of the form and its children, so the deltas are measured
            // again after scaling.
            this.m_groupDeltaHeight = saveFilterGroup.Height - saveFilterPanel.Height;
            this.m_formDeltaHeight = this.Height - saveFilterPanel.Height;
        }

        #region ISaveFilterView Members

        public SaveFilterSettings Settings
        {
            get { return m_settings; }
            set
            {
                // Assigning the same instance is a no-op; otherwise the handler moves from the old
                // settings to the new ones so a replaced object no longer drives this form.
                if (this.m_settings != value)
                {
                    if (this.m_settings != null)
                    {
                        this.m_settings.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.settings_PropertyChanged);
                    }
                    m_settings = value;
                    if (this.m_settings != null)
                    {
                        this.bindingSource.DataSource = this.m_settings;
                    }
                    else
                    {
                        // With null settings the binding is cleared, and RetrieveFromSource then
                        // unchecks every button.
                        this.bindingSource.Clear();
                    }
                    
                    if (this.m_settings != null)
                    {
                        this.m_settings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.settings_PropertyChanged);
                    }

                    RetrieveFromSource();
                }
            }
        }

        void settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.RetrieveFromSource();            
        }

        void RetrieveFromSource()
        {         
            foreach (DevExpress.XtraEditors.CheckEdit b in this.saveFilterPanel.Controls)
            {
                b.Checked = this.m_settings != null && b.Tag.Equals(this.m_settings.DestinationItem);
            }
        }

        public void SetAvailableDestinations(ProfilerStorageItem<TypeInstancesFilterDefinition>[] destinations)
        {
            this.saveFilterPanel.SuspendLayout();
            try
            {
                // Clearing drops the designer's placeholder buttons and any earlier set; each new
                // button carries one storage item as its Tag, which RetrieveFromSource and the
                // change handler read back.
                this.saveFilterPanel.Controls.Clear();

                foreach (ProfilerStorageItem<TypeInstancesFilterDefinition> item in destinations)
                {
                    DevExpress.XtraEditors.CheckEdit button = new DevExpress.XtraEditors.CheckEdit();
                    button.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
                    // Sharing radio group index 0 makes the buttons mutually exclusive, so
                    // checking one unchecks the others.
                    button.Properties.RadioGroupIndex = 0;
                    button.Properties.AutoWidth = true;
                    button.Text = item.Name;
                    button.Enabled = item.Enabled;

                    // The initial check is set before the handler is attached, so it doesn't write
                    // DestinationItem back into the settings.
                    if (this.m_settings != null && item.Equals(this.m_settings.DestinationItem))
                    {
                        button.Checked = true;
                    }

                    button.CheckedChanged += new System.EventHandler(this.destinationButton_CheckedChanged);
                    button.Tag = item;

                    this.saveFilterPanel.Controls.Add(button);
                }
            }
            finally
            {
                this.saveFilterPanel.ResumeLayout();
            }
        }

        void destinationButton_CheckedChanged(object sender, EventArgs e)
        {
            CheckEdit button = (CheckEdit)sender;
            // The button unchecked by the radio group also raises this event and is ignored; only
            // the newly checked one updates the settings.
            if (button.Checked)
            {
                if (this.m_settings != null)
                {
                    this.m_settings.DestinationItem = (ProfilerStorageItem<TypeInstancesFilterDefinition>)button.Tag;
                }
            }
        }

        public event System.ComponentModel.CancelEventHandler SaveClick;

        #endregion

        /// <summary>
        /// Example: if the panel grows from 75 to 100 pixels, the group becomes 27 + 100 = 127
        /// pixels high and the form grows by the same 25 pixels.
        /// </summary>
        private void flowLayoutPanel_SizeChanged(object sender, EventArgs e)
        {
            saveFilterGroup.Height = this.m_groupDeltaHeight + saveFilterPanel.Height;
            this.Height = this.m_formDeltaHeight + saveFilterPanel.Height;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // With no SaveClick handler OK leaves the dialog open, and a handler that sets Cancel
            // also keeps it open.
            if (this.SaveClick != null)
            {
                System.ComponentModel.CancelEventArgs args = new System.ComponentModel.CancelEventArgs();
                this.SaveClick(this, args);

                if (!args.Cancel)
                {
                    this.DialogResult = DialogResult.OK;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.okButton = new DevExpress.XtraEditors.SimpleButton();
            this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.filterNameEdit = new DevExpress.XtraEditors.TextEdit();
            this.bindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.saveFilterGroup = new DevExpress.XtraEditors.GroupControl();
            this.saveFilterPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.saveInSessionRadio = new DevExpress.XtraEditors.CheckEdit();
            this.checkEdit1 = new DevExpress.XtraEditors.CheckEdit();
            this.checkEdit2 = new DevExpress.XtraEditors.CheckEdit();
            ((System.ComponentModel.ISupportInitialize)(this.filterNameEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.saveFilterGroup)).BeginInit();
            this.saveFilterGroup.SuspendLayout();
            this.saveFilterPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.saveInSessionRadio.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit2.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.okButton.Location = new System.Drawing.Point(339, 165);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 3;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(420, 165);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = "Cancel";
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point(12, 12);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(57, 13);
            this.labelControl1.TabIndex = 0;
            this.labelControl1.Text = "Filter name:";
            // 
            // filterNameEdit
            // 
            this.filterNameEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.bindingSource, "FilterName", true));
            this.filterNameEdit.Location = new System.Drawing.Point(12, 31);
            this.filterNameEdit.Name = "filterNameEdit";
            this.filterNameEdit.Size = new System.Drawing.Size(483, 20);
            this.filterNameEdit.TabIndex = 1;
            // 
            // bindingSource
            // 
            this.bindingSource.DataSource = typeof(GaltaVan.NetMemProfiler.Presenters.SaveFilterSettings);
            // 
            // saveFilterGroup
            // 
            this.saveFilterGroup.Controls.Add(this.saveFilterPanel);
            this.saveFilterGroup.Location = new System.Drawing.Point(12, 57);
            this.saveFilterGroup.Name = "saveFilterGroup";
            this.saveFilterGroup.Size = new System.Drawing.Size(483, 102);
            this.saveFilterGroup.TabIndex = 2;
            this.saveFilterGroup.Text = "Save filter in";
            // 
            // saveFilterPanel
            // 
            this.saveFilterPanel.AutoSize = true;
            this.saveFilterPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.saveFilterPanel.Controls.Add(this.saveInSessionRadio);
            this.saveFilterPanel.Controls.Add(this.checkEdit1);
            this.saveFilterPanel.Controls.Add(this.checkEdit2);
            this.saveFilterPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.saveFilterPanel.Location = new System.Drawing.Point(7, 23);
            this.saveFilterPanel.Name = "saveFilterPanel";
            this.saveFilterPanel.Size = new System.Drawing.Size(206, 75);
            this.saveFilterPanel.TabIndex = 0;
            this.saveFilterPanel.SizeChanged += new System.EventHandler(this.flowLayoutPanel_SizeChanged);
            // 
            // saveInSessionRadio
            // 
            this.saveInSessionRadio.Location = new System.Drawing.Point(3, 3);
            this.saveInSessionRadio.Name = "saveInSessionRadio";
            this.saveInSessionRadio.Properties.AutoWidth = true;
            this.saveInSessionRadio.Properties.Caption = "Current session";
            this.saveInSessionRadio.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.saveInSessionRadio.Size = new System.Drawing.Size(97, 19);
            this.saveInSessionRadio.TabIndex = 0;
            // 
            // checkEdit1
            // 
            this.checkEdit1.Location = new System.Drawing.Point(3, 28);
            this.checkEdit1.Name = "checkEdit1";
            this.checkEdit1.Properties.Caption = "Profiler project";
            this.checkEdit1.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.checkEdit1.Size = new System.Drawing.Size(200, 19);
            this.checkEdit1.TabIndex = 1;
            // 
            // checkEdit2
            // 
            this.checkEdit2.Location = new System.Drawing.Point(3, 53);
            this.checkEdit2.Name = "checkEdit2";
            this.checkEdit2.Properties.Caption = "All sessions";
            this.checkEdit2.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.checkEdit2.Size = new System.Drawing.Size(161, 19);
            this.checkEdit2.TabIndex = 2;
            // 
            // SaveFilterForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(507, 199);
            this.Controls.Add(this.saveFilterGroup);
            this.Controls.Add(this.filterNameEdit);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SaveFilterForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Save Filter";
            ((System.ComponentModel.ISupportInitialize)(this.filterNameEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.saveFilterGroup)).EndInit();
            this.saveFilterGroup.ResumeLayout(false);
            this.saveFilterGroup.PerformLayout();
            this.saveFilterPanel.ResumeLayout(false);
            this.saveFilterPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.saveInSessionRadio.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit2.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

    }
}
