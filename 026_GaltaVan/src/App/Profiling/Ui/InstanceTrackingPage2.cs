/*
 * A wizard page that lets the user pick one of three instance-tracking levels and reports the
 * choice as an InstanceTracking value through TrackingLevel. InitializeComponents builds the page
 * at construction: a title strip docked at the top, an explanatory header, a group holding three
 * option boxes with a description label under each, and a help link. The three option boxes share
 * one radio group, so checking any of them unchecks the others, and TrackingLevel reads or sets
 * that single selection. The link handler opens a help topic through the application-wide help
 * provider when one exists.
 */
using System;
using System.Drawing;
using System.Security.Principal;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.Remoting;
using GaltaVan.Profiler;
using AppServices;

namespace App.Profiling.Ui
{
    public class InstanceTrackingPage2 : WizardPageBase
    {

        #region Component Designer generated code

        /// <summary>
        /// Container that Dispose releases together with the page; Dispose only touches it when it
        /// is non-null.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // disposing is true only on an explicit Dispose call, so owned components are released
            // then and not on the finalizer path.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            // Runs in every case so the base page can release its own controls and handles after
            // this page's components.
            base.Dispose(disposing);
        }
        private DevExpress.XtraEditors.PanelControl PageTitlePanel;
        private DevExpress.XtraEditors.LabelControl SubheadingLabel;
        private System.Windows.Forms.PictureBox pictureBox1;
        private DevExpress.XtraEditors.GroupControl SelectTrackingGroup;
        private DevExpress.XtraEditors.CheckEdit FullTrackingRadioButton;
        private DevExpress.XtraEditors.CheckEdit LimitedTrackingRadioButton;
        private DevExpress.XtraEditors.CheckEdit NoTrackingRadioButton;
        private DevExpress.XtraEditors.LabelControl label1;
        private DevExpress.XtraEditors.LabelControl label2;
        private DevExpress.XtraEditors.LabelControl label3;
        private DevExpress.XtraEditors.LabelControl headerLabel;
        private DevExpress.XtraEditors.HyperLinkEdit linkLabel3;

        /// <summary>
        /// The controls are created here, so TrackingLevel can be read or set as soon as the page
        /// exists.
        /// </summary>
        public InstanceTrackingPage2()
        {
            // None of the three option boxes is given an initial checked value, so until
            // TrackingLevel is assigned the getter falls through to InstanceTracking.None.
            InitializeComponents();
        }

        private void InitializeComponents()
        {
            // Loads resources keyed to this type: the title image, the link image and the header
            // text at headerLabel.Text.
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstanceTrackingPage2));
            this.PageTitlePanel = new DevExpress.XtraEditors.PanelControl();
            this.SubheadingLabel = new DevExpress.XtraEditors.LabelControl();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.SelectTrackingGroup = new DevExpress.XtraEditors.GroupControl();
            this.label2 = new DevExpress.XtraEditors.LabelControl();
            this.label1 = new DevExpress.XtraEditors.LabelControl();
            this.NoTrackingRadioButton = new DevExpress.XtraEditors.CheckEdit();
            this.label3 = new DevExpress.XtraEditors.LabelControl();
            this.LimitedTrackingRadioButton = new DevExpress.XtraEditors.CheckEdit();
            this.FullTrackingRadioButton = new DevExpress.XtraEditors.CheckEdit();
            this.headerLabel = new DevExpress.XtraEditors.LabelControl();
            this.linkLabel3 = new DevExpress.XtraEditors.HyperLinkEdit();
            ((System.ComponentModel.ISupportInitialize)(this.PageTitlePanel)).BeginInit();
            // The BeginInit and SuspendLayout calls are paired with EndInit and ResumeLayout at
            // the end of the method, so property changes made in between are not laid out one by
            // one.
            this.PageTitlePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SelectTrackingGroup)).BeginInit();
            this.SelectTrackingGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.NoTrackingRadioButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.LimitedTrackingRadioButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.FullTrackingRadioButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.linkLabel3.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // PageTitlePanel
            // 
            this.PageTitlePanel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            // UseBackColor must be true, or the Window background colour set just above is not
            // applied.
            this.PageTitlePanel.Appearance.Options.UseBackColor = true;
            this.PageTitlePanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.PageTitlePanel.Controls.Add(this.SubheadingLabel);
            this.PageTitlePanel.Controls.Add(this.pictureBox1);
            // PageTitlePanel is the only docked control; every other control is placed at a fixed
            // Location.
            this.PageTitlePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.PageTitlePanel.Location = new System.Drawing.Point(0, 0);
            this.PageTitlePanel.Name = "PageTitlePanel";
            this.PageTitlePanel.Size = new System.Drawing.Size(512, 60);
            this.PageTitlePanel.TabIndex = 5;
            // 
            // SubheadingLabel
            // 
            this.SubheadingLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SubheadingLabel.Location = new System.Drawing.Point(54, 20);
            this.SubheadingLabel.Name = "SubheadingLabel";
            this.SubheadingLabel.Size = new System.Drawing.Size(156, 13);
            this.SubheadingLabel.TabIndex = 0;
            this.SubheadingLabel.Text = "Decide on instance tracking";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(8, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // SelectTrackingGroup
            // 
            this.SelectTrackingGroup.AppearanceCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            // Without UseFont the bold caption font set above would be ignored.
            this.SelectTrackingGroup.AppearanceCaption.Options.UseFont = true;
            this.SelectTrackingGroup.Controls.Add(this.label2);
            this.SelectTrackingGroup.Controls.Add(this.label1);
            this.SelectTrackingGroup.Controls.Add(this.NoTrackingRadioButton);
            this.SelectTrackingGroup.Controls.Add(this.label3);
            this.SelectTrackingGroup.Controls.Add(this.LimitedTrackingRadioButton);
            this.SelectTrackingGroup.Controls.Add(this.FullTrackingRadioButton);
            this.SelectTrackingGroup.Location = new System.Drawing.Point(20, 125);
            this.SelectTrackingGroup.Name = "SelectTrackingGroup";
            this.SelectTrackingGroup.Size = new System.Drawing.Size(480, 177);
            this.SelectTrackingGroup.TabIndex = 8;
            this.SelectTrackingGroup.Text = "Select instance tracking level";
            // 
            // label2
            // 
            this.label2.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            // Vertical auto-size with word wrap keeps the width at 443 and lets the label grow
            // downward when its text needs more lines.
            this.label2.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.label2.Location = new System.Drawing.Point(24, 137);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(443, 26);
            this.label2.TabIndex = 15;
            this.label2.Text = "No performance and memory overhead. No identification of instances between snapsh" +
                "ots, instance allocation call stacks not available. ";
            // 
            // label1
            // 
            this.label1.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.label1.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.label1.Location = new System.Drawing.Point(24, 39);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(443, 26);
            this.label1.TabIndex = 14;
            // Each description label sits just below its option box: label1 under Full at y 23,
            // label3 under Limited at y 71, label2 under None at y 120.
            this.label1.Text = "Noticable performance and memory overhead. Full instance identification over the " +
                "lifetime of the instance, instance allocation call stacks available. ";
            // 
            // NoTrackingRadioButton
            // 
            this.NoTrackingRadioButton.Location = new System.Drawing.Point(7, 120);
            this.NoTrackingRadioButton.Name = "NoTrackingRadioButton";
            // 
            // NoTrackingRadioButton.Properties
            // 
            this.NoTrackingRadioButton.Properties.Caption = "None";
            this.NoTrackingRadioButton.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Inactive;
            // All three option boxes use RadioGroupIndex 0, which makes them one exclusive group.
            // Changing this index on one box would let it be checked alongside the others.
            this.NoTrackingRadioButton.Properties.RadioGroupIndex = 0;
            this.NoTrackingRadioButton.Size = new System.Drawing.Size(173, 18);
            this.NoTrackingRadioButton.TabIndex = 13;
            // TabStop is false on each option box, so keyboard tabbing skips the choices.
            this.NoTrackingRadioButton.TabStop = false;
            // 
            // label3
            // 
            this.label3.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.label3.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.label3.Location = new System.Drawing.Point(26, 88);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(443, 26);
            this.label3.TabIndex = 11;
            this.label3.Text = "Minor performance and memory overhead. New and removed instances will be identifi" +
                "ed for consecutive snapshots, instance allocation call stacks not available. ";
            // 
            // LimitedTrackingRadioButton
            // 
            this.LimitedTrackingRadioButton.Location = new System.Drawing.Point(7, 71);
            this.LimitedTrackingRadioButton.Name = "LimitedTrackingRadioButton";
            // 
            // LimitedTrackingRadioButton.Properties
            // 
            this.LimitedTrackingRadioButton.Properties.Caption = "Limited";
            this.LimitedTrackingRadioButton.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Inactive;
            this.LimitedTrackingRadioButton.Properties.RadioGroupIndex = 0;
            this.LimitedTrackingRadioButton.Size = new System.Drawing.Size(173, 18);
            this.LimitedTrackingRadioButton.TabIndex = 12;
            this.LimitedTrackingRadioButton.TabStop = false;
            // 
            // FullTrackingRadioButton
            // 
            this.FullTrackingRadioButton.Location = new System.Drawing.Point(7, 23);
            this.FullTrackingRadioButton.Name = "FullTrackingRadioButton";
            // 
            // FullTrackingRadioButton.Properties
            // 
            this.FullTrackingRadioButton.Properties.Caption = "Full (recommended)";
            this.FullTrackingRadioButton.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Inactive;
            this.FullTrackingRadioButton.Properties.RadioGroupIndex = 0;
            this.FullTrackingRadioButton.Size = new System.Drawing.Size(173, 18);
            this.FullTrackingRadioButton.TabIndex = 10;
            this.FullTrackingRadioButton.TabStop = false;
            // 
            // headerLabel
            // 
            this.headerLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.headerLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.headerLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.headerLabel.Location = new System.Drawing.Point(20, 75);
            this.headerLabel.Name = "headerLabel";
            this.headerLabel.Size = new System.Drawing.Size(450, 39);
            this.headerLabel.TabIndex = 6;
            // The header text comes from the resource file instead of a literal.
            this.headerLabel.Text = resources.GetString("headerLabel.Text");
            // 
            // linkLabel3
            // 
            this.linkLabel3.EditValue = "Learn more about instance tracking";
            this.linkLabel3.Location = new System.Drawing.Point(20, 313);
            this.linkLabel3.Name = "linkLabel3";
            this.linkLabel3.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.linkLabel3.Properties.Appearance.Options.UseBackColor = true;
            this.linkLabel3.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.linkLabel3.Properties.Image = ((System.Drawing.Image)(resources.GetObject("linkLabel3.Properties.Image")));
            this.linkLabel3.Size = new System.Drawing.Size(253, 22);
            this.linkLabel3.TabIndex = 9;
            // The link opens help only through this handler.
            this.linkLabel3.OpenLink += new DevExpress.XtraEditors.Controls.OpenLinkEventHandler(this.linkLabel3_OpenLink);
            // 
            // InstanceTrackingPage2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            // The order of Controls.Add sets the z-order of the page's direct children.
            this.Controls.Add(this.linkLabel3);
            this.Controls.Add(this.SelectTrackingGroup);
            this.Controls.Add(this.headerLabel);
            this.Controls.Add(this.PageTitlePanel);
            this.Name = "InstanceTrackingPage2";
            ((System.ComponentModel.ISupportInitialize)(this.PageTitlePanel)).EndInit();
            this.PageTitlePanel.ResumeLayout(false);
            // The title panel is laid out here because its labels and picture were added while its
            // layout was suspended.
            this.PageTitlePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SelectTrackingGroup)).EndInit();
            this.SelectTrackingGroup.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.NoTrackingRadioButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.LimitedTrackingRadioButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.FullTrackingRadioButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.linkLabel3.Properties)).EndInit();
            // Layout resumes without an immediate layout pass; the page is laid out when it is
            // shown.
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// The selected level as an InstanceTracking value, mapping Full to High, Limited to Medium
        /// and None to None.
        /// </summary>
        public InstanceTracking TrackingLevel
        {
            get
            {
                // Checks Full first, then Limited. Anything else, including the state where no box
                // is checked, returns None. For example, with Limited checked the result is
                // Medium.
                if (FullTrackingRadioButton.Checked)
                    return InstanceTracking.High;
                else if (LimitedTrackingRadioButton.Checked)
                    return InstanceTracking.Medium;
                else  
                    return InstanceTracking.None;
            }
            // Checks the box that matches the value. The shared radio group unchecks the other two
            // boxes.
            set
            {
                switch (value)
                {
                    case InstanceTracking.High:
                        FullTrackingRadioButton.Checked = true;
                        break;
                    case InstanceTracking.Medium:
                        LimitedTrackingRadioButton.Checked = true;
                        break;
                    case InstanceTracking.None:
                        NoTrackingRadioButton.Checked = true;
                        break;
                    default:
                        // An undefined value, such as an integer cast to InstanceTracking, throws
                        // an ArgumentException with an empty message and the parameter name
                        // "value", and the selection stays as it was.
                        throw new ArgumentException("", "value");
                }
            }
        }

        /// <summary>
        /// Shows the help topic for instance tracking settings.
        /// </summary>
        private void linkLabel3_OpenLink(object sender, DevExpress.XtraEditors.Controls.OpenLinkEventArgs e)
        {
            // Marking the event as handled stops the hyperlink control from running its own open
            // action on the link text.
            e.Handled = true;
            // The cast to object makes this a reference comparison that bypasses any overloaded
            // operator. When there is no help provider the click does nothing.
            if ((object)ApplicationBase.GetInstance().HelpProvider != null)
                ApplicationBase.GetInstance().HelpProvider.ShowHelpTopic("GaltaVan.NetMemProfiler.InstanceTrackingSettings");
        }
    }
}
