/*
 * Wizard page that asks whether to enable the unmanaged resources tracker, with the same structure
 * as the real-time page. A Yes/No radio group backs a bool property, and a help link is enabled
 * only while a help system is assigned and opens this page's own help topic.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DevExpress.XtraBars;
using DevExpress.XtraEditors;

namespace App.Profiling.Ui
{
	public class UnmanagedResourcesPage : WizardPageBase
	{
		private DevExpress.XtraEditors.GroupControl gcTracker;
		private DevExpress.XtraEditors.RadioGroup rgChoice;
		private DevExpress.XtraEditors.LabelControl lStatement1;
		private DevExpress.XtraEditors.LabelControl lStatement2;
		private DevExpress.XtraEditors.PanelControl panelTitle;
		private DevExpress.XtraEditors.LabelControl lHeaderTitle;
		private System.Windows.Forms.PictureBox picHeadingIcon;
		private System.ComponentModel.IContainer components;
		private DevExpress.XtraEditors.HyperLinkEdit hlLearnMore;
		private AppServices.HelpSystem helpSystem;

		public UnmanagedResourcesPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Only index 0 (Yes) reads as true. Setting false selects index 1 (No).
		/// </summary>
		public bool UnmanagedTrackerEnabled
		{
			get
			{
				return rgChoice.SelectedIndex == 0;
			}
			set
			{
				rgChoice.SelectedIndex = value ? 0 : 1;
			}
		}

		public AppServices.HelpSystem Help
		{
			get
			{
				return helpSystem;
			}
			set
			{
				// An unchanged value leaves the link state alone, and null disables the link.
				if ( helpSystem != value )
				{
					helpSystem = value;
					hlLearnMore.Enabled = ( helpSystem != null );
				}
			}
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing && (components != null) )
			{
				components.Dispose();
			}

			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( UnmanagedResourcesPage ) );
			this.gcTracker = new DevExpress.XtraEditors.GroupControl();
			this.rgChoice = new DevExpress.XtraEditors.RadioGroup();
			this.lStatement1 = new DevExpress.XtraEditors.LabelControl();
			this.lStatement2 = new DevExpress.XtraEditors.LabelControl();
			this.panelTitle = new DevExpress.XtraEditors.PanelControl();
			this.lHeaderTitle = new DevExpress.XtraEditors.LabelControl();
			this.picHeadingIcon = new System.Windows.Forms.PictureBox();
			this.hlLearnMore = new DevExpress.XtraEditors.HyperLinkEdit();
			((System.ComponentModel.ISupportInitialize)(this.gcTracker)).BeginInit();
			this.gcTracker.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.rgChoice.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.panelTitle)).BeginInit();
			this.panelTitle.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picHeadingIcon)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.hlLearnMore.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// gcUnmanagedResources
			// 
			this.gcTracker.AppearanceCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.gcTracker.AppearanceCaption.Options.UseFont = true;
			this.gcTracker.Controls.Add(this.rgChoice);
			this.gcTracker.Location = new System.Drawing.Point(20, 175);
			this.gcTracker.Name = "gcUnmanagedResources";
			this.gcTracker.Size = new System.Drawing.Size(480, 72);
			this.gcTracker.TabIndex = 3;
			this.gcTracker.Text = "Do you want to enable the unmanaged resources tracker?";
			// 
			// rgChoice
			// 
			this.rgChoice.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rgChoice.Location = new System.Drawing.Point(2, 18);
			this.rgChoice.Name = "rgChoice";
			this.rgChoice.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
			this.rgChoice.Properties.Appearance.Options.UseBackColor = true;
			this.rgChoice.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.rgChoice.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Yes"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "No")});
			this.rgChoice.Size = new System.Drawing.Size(476, 51);
			this.rgChoice.TabIndex = 0;
			// 
			// lStatement1
			// 
			this.lStatement1.Appearance.Options.UseTextOptions = true;
			this.lStatement1.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
			this.lStatement1.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.lStatement1.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
			this.lStatement1.Location = new System.Drawing.Point(20, 110);
			this.lStatement1.Name = "lStatement1";
			this.lStatement1.Size = new System.Drawing.Size(478, 59);
			this.lStatement1.TabIndex = 2;
			this.lStatement1.Text = resources.GetString("m.Text");
			// 
			// lStatement2
			// 
			this.lStatement2.Appearance.Options.UseTextOptions = true;
			this.lStatement2.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
			this.lStatement2.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.lStatement2.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
			this.lStatement2.Location = new System.Drawing.Point(20, 74);
			this.lStatement2.Name = "lStatement2";
			this.lStatement2.Size = new System.Drawing.Size(478, 34);
			this.lStatement2.TabIndex = 1;
			this.lStatement2.Text = "The unmanaged resources tracker collects and presents information about unmanaged" +
			" resources, such as window handles, GDI handles and native memory.";
			// 
			// panelTitle
			// 
			this.panelTitle.Appearance.BackColor = System.Drawing.SystemColors.Window;
			this.panelTitle.Appearance.Options.UseBackColor = true;
			this.panelTitle.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.panelTitle.Controls.Add(this.lHeaderTitle);
			this.panelTitle.Controls.Add(this.picHeadingIcon);
			this.panelTitle.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelTitle.Location = new System.Drawing.Point(0, 0);
			this.panelTitle.Name = "panelTitle";
			this.panelTitle.Size = new System.Drawing.Size(512, 60);
			this.panelTitle.TabIndex = 0;
			// 
			// lHeaderTitle
			// 
			this.lHeaderTitle.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lHeaderTitle.Appearance.Options.UseFont = true;
			this.lHeaderTitle.Location = new System.Drawing.Point(54, 20);
			this.lHeaderTitle.Name = "lHeaderTitle";
			this.lHeaderTitle.Size = new System.Drawing.Size(245, 13);
			this.lHeaderTitle.TabIndex = 0;
			this.lHeaderTitle.Text = "Decide on the unmanaged resource tracker";
			// 
			// picHeadingIcon
			// 
			this.picHeadingIcon.Image = ((System.Drawing.Image)(resources.GetObject("f.Image")));
			this.picHeadingIcon.Location = new System.Drawing.Point(8, 12);
			this.picHeadingIcon.Name = "picHeadingIcon";
			this.picHeadingIcon.Size = new System.Drawing.Size(32, 32);
			this.picHeadingIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.picHeadingIcon.TabIndex = 0;
			this.picHeadingIcon.TabStop = false;
			// 
			// hlLearnMore
			// 
			this.hlLearnMore.EditValue = "Learn more about the unmanaged resources tracker";
			this.hlLearnMore.Enabled = false;
			this.hlLearnMore.Location = new System.Drawing.Point(20, 312);
			this.hlLearnMore.Name = "hlLearnMore";
			this.hlLearnMore.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
			this.hlLearnMore.Properties.Appearance.Options.UseBackColor = true;
			this.hlLearnMore.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.hlLearnMore.Properties.Image = ((System.Drawing.Image)(resources.GetObject("Q.Properties.Image")));
			this.hlLearnMore.Size = new System.Drawing.Size(339, 22);
			this.hlLearnMore.TabIndex = 4;
			this.hlLearnMore.OpenLink += new DevExpress.XtraEditors.Controls.OpenLinkEventHandler(this.HandleHyperLinkOpenLink);
			// 
			// UnmanagedResourcesPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.hlLearnMore);
			this.Controls.Add(this.gcTracker);
			this.Controls.Add(this.lStatement1);
			this.Controls.Add(this.lStatement2);
			this.Controls.Add(this.panelTitle);
			this.Name = "UnmanagedResourcesPage";
			((System.ComponentModel.ISupportInitialize)(this.gcTracker)).EndInit();
			this.gcTracker.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.rgChoice.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.panelTitle)).EndInit();
			this.panelTitle.ResumeLayout(false);
			this.panelTitle.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.picHeadingIcon)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.hlLearnMore.Properties)).EndInit();
			this.ResumeLayout(false);

		}

		private void HandleHyperLinkOpenLink(object sender, DevExpress.XtraEditors.Controls.OpenLinkEventArgs e)
		{
			// Setting Handled suppresses the control's default link opening whether or not a help
			// system exists.
			e.Handled = true;
			if (helpSystem != null)
				helpSystem.ShowHelpTopic( "GaltaVan.NetMemProfiler.UnmanagedResourcesTracker" );
		}
		}
	}
