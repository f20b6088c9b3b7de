/*
 * Small borderless white window showing the application logo above a centred, wrapping status
 * label, inside a bordered panel that fills the form. It has no icon, no taskbar entry and no
 * minimize or maximize box, and its label text is fixed in InitializeComponent.
 */
#region Using

using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

using GaltaVan.Threading;

#endregion

namespace GaltaVan.NetMemProfiler.UI
{
    public class SmallWaitForm : Form
    {
        #region Fields

		private System.ComponentModel.IContainer components;
		private DevExpress.XtraEditors.PictureEdit logo;
		private DevExpress.XtraEditors.LabelControl handleLabel;
		private DevExpress.XtraEditors.PanelControl vCont;

        #endregion

        #region Constructors

		public SmallWaitForm()
		{
			InitializeComponent();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Disposes the component container when one exists, then the form itself.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.logo = new DevExpress.XtraEditors.PictureEdit();
            this.handleLabel = new DevExpress.XtraEditors.LabelControl();
            this.vCont = new DevExpress.XtraEditors.PanelControl();
            ((System.ComponentModel.ISupportInitialize)(this.logo.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.vCont)).BeginInit();
            this.vCont.SuspendLayout();
            this.SuspendLayout();
            // 
            // logo
            // 
            this.logo.EditValue = global::GaltaVan.NetMemProfiler.Properties.Resources.Logo;
            this.logo.Location = new System.Drawing.Point(14, 1);
            this.logo.Name = "logo";
            this.logo.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.logo.Properties.ShowMenu = false;
            this.logo.Size = new System.Drawing.Size(64, 64);
            this.logo.TabIndex = 0;
            // 
            // handleLabel
            // 
            this.handleLabel.Appearance.BackColor = System.Drawing.Color.White;
            this.handleLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.handleLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.handleLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.handleLabel.Location = new System.Drawing.Point(3, 61);
            this.handleLabel.Name = "handleLabel";
            this.handleLabel.Size = new System.Drawing.Size(89, 26);
            this.handleLabel.TabIndex = 1;
            this.handleLabel.Text = "Retrieving license information...";
            // 
            // vCont
            // 
            this.vCont.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.vCont.Controls.Add(this.handleLabel);
            this.vCont.Controls.Add(this.logo);
            this.vCont.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vCont.Location = new System.Drawing.Point(0, 0);
            this.vCont.Name = "vCont";
            this.vCont.Size = new System.Drawing.Size(93, 94);
            this.vCont.TabIndex = 2;
            // 
            // SmallWaitForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(93, 94);
            this.Controls.Add(this.vCont);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SmallWaitForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "SmallWaitForm";
            ((System.ComponentModel.ISupportInitialize)(this.logo.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.vCont)).EndInit();
            this.vCont.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		#endregion

		#endregion
	}            
}
