/*
 * A wizard-style page asking whether to enable the unmanaged resources tracker, with the answer
 * read and written as a bool through a Yes/No radio group. The help link starts disabled and
 * becomes usable only once a non-null help service is assigned; clicking it asks that service for
 * a fixed topic.
 */
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraBars.Ribbon.ViewInfo;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraNavBar;
using swf = System.Windows.Forms;
using SD = System.Drawing;

namespace V
{
public class nYF : nnF {
    private GroupControl wrapperPanel;
    private RadioGroup radioGroup;
    private LabelControl detailsLabel;
    private LabelControl introLabel;
    private PanelControl titlePanel;
    private LabelControl titleLabel;
    private swf::PictureBox imageBox;
    private System.ComponentModel.IContainer components;
    private HyperLinkEdit helpLink;
    private S.VA helpService;

    public nYF() {
      this.InitializeComponent();
    }

    public bool EnableUnmanagedResourcesTracker
    {
      get {
        // Index 0 is the "Yes" item, so "No" (1) and no selection (-1) both read as false.
        return this.radioGroup.SelectedIndex == 0;
      }
      set {
        this.radioGroup.SelectedIndex = (value ? 0 : 1);
      }
    }

    public S.VA HelpService
    {
      get { return this.helpService; }
      set {
        if (this.helpService != value) {
          this.helpService = value;
          this.helpLink.Enabled = this.helpService != null;
        }
      }
    }

    protected override void Dispose(bool disposing) {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager getString =
          new System.ComponentModel.ComponentResourceManager(
              typeof(nYF));
      this.wrapperPanel = new GroupControl();
      this.radioGroup = new RadioGroup();
      this.detailsLabel = new LabelControl();
      this.introLabel = new LabelControl();
      this.titlePanel = new PanelControl();
      this.titleLabel = new LabelControl();
      this.imageBox = new System.Windows.Forms.PictureBox();
      this.helpLink = new HyperLinkEdit();
      ((System.ComponentModel.ISupportInitialize)(this.wrapperPanel))
          .BeginInit();
      this.wrapperPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.radioGroup.Properties))
          .BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.titlePanel)).BeginInit();
      this.titlePanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.imageBox)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.helpLink.Properties))
          .BeginInit();
      this.SuspendLayout();

      this.wrapperPanel.AppearanceCaption.Font =
          new System.Drawing.Font("Tahoma", 8.25f,
                                  System.Drawing.FontStyle.Bold);
      this.wrapperPanel.AppearanceCaption.Options.UseFont = true;
      this.wrapperPanel.Controls.Add(this.radioGroup);
      this.wrapperPanel.Location = new System.Drawing.Point(20, 175);
      this.wrapperPanel.Name = "b";
      this.wrapperPanel.Size = new System.Drawing.Size(480, 72);
      this.wrapperPanel.TabIndex = 3;
      this.wrapperPanel.Text =
          "Do you want to enable the unmanaged resources tracker?";

      this.radioGroup.Dock = swf::DockStyle.Fill;
      this.radioGroup.Location = new System.Drawing.Point(2, 18);
      this.radioGroup.Name = "c";
      this.radioGroup.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
      this.radioGroup.Properties.Appearance.Options.UseBackColor = true;
      this.radioGroup.Properties.BorderStyle = BorderStyles.NoBorder;
      this.radioGroup.Properties.Items.AddRange(new RadioGroupItem[] {
          new RadioGroupItem(null, "Yes"),
          new RadioGroupItem(null, "No")});
      this.radioGroup.Size = new System.Drawing.Size(476, 51);
      this.radioGroup.TabIndex = 0;

      this.detailsLabel.Appearance.Options.UseTextOptions = true;
      this.detailsLabel.Appearance.TextOptions.VAlignment =
          DevExpress.Utils.VertAlignment.Top;
      this.detailsLabel.Appearance.TextOptions.WordWrap =
          DevExpress.Utils.WordWrap.Wrap;
      this.detailsLabel.AutoSizeMode = LabelAutoSizeMode.None;
      this.detailsLabel.Location = new System.Drawing.Point(20, 110);
      this.detailsLabel.Name = "K";
      this.detailsLabel.Size = new System.Drawing.Size(478, 59);
      this.detailsLabel.TabIndex = 2;
      this.detailsLabel.Text = getString.GetString("K.Text");

      this.introLabel.Appearance.Options.UseTextOptions = true;
      this.introLabel.Appearance.TextOptions.VAlignment =
          DevExpress.Utils.VertAlignment.Top;
      this.introLabel.Appearance.TextOptions.WordWrap =
          DevExpress.Utils.WordWrap.Wrap;
      this.introLabel.AutoSizeMode = LabelAutoSizeMode.None;
      this.introLabel.Location = new System.Drawing.Point(20, 74);
      this.introLabel.Name = "G";
      this.introLabel.Size = new System.Drawing.Size(478, 34);
      this.introLabel.TabIndex = 1;
      this.introLabel.Text =
          "The unmanaged resources tracker collects and presents information"
            + " about unmanaged resources, such as window handles, GDI"
            + " handles and native memory.";
      this.titlePanel.Appearance.BackColor = System.Drawing.SystemColors.Window;
      this.titlePanel.Appearance.Options.UseBackColor = true;
      this.titlePanel.BorderStyle = BorderStyles.NoBorder;
      this.titlePanel.Controls.Add(this.titleLabel);
      this.titlePanel.Controls.Add(this.imageBox);
      this.titlePanel.Dock = swf::DockStyle.Top;
      this.titlePanel.Location = new System.Drawing.Point(0, 0);
      this.titlePanel.Name = "Y";
      this.titlePanel.Size = new System.Drawing.Size(512, 60);
      this.titlePanel.TabIndex = 0;
      this.titleLabel.Appearance.Font =
          new System.Drawing.Font("Tahoma", 8.25f,
                                  System.Drawing.FontStyle.Bold,
                                  System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.titleLabel.Appearance.Options.UseFont = true;
      this.titleLabel.Location = new System.Drawing.Point(54, 20);
      this.titleLabel.Name = "J";
      this.titleLabel.Size = new System.Drawing.Size(245, 13);
      this.titleLabel.TabIndex = 0;
      this.titleLabel.Text = "Decide on the unmanaged resource tracker";

      this.imageBox.Image = ((System.Drawing.Image)(getString.GetObject("A.Image")));
      this.imageBox.Location = new System.Drawing.Point(8, 12);
      this.imageBox.Name = "A";
      this.imageBox.Size = new System.Drawing.Size(32, 32);
      this.imageBox.SizeMode = swf::PictureBoxSizeMode.AutoSize;
      this.imageBox.TabIndex = 0;
      this.imageBox.TabStop = false;

      this.helpLink.EditValue = "Learn more about the unmanaged resources tracker";
      this.helpLink.Enabled = false;
      this.helpLink.Location = new System.Drawing.Point(20, 312);
      this.helpLink.Name = "q";
      this.helpLink.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
      this.helpLink.Properties.Appearance.Options.UseBackColor = true;
      this.helpLink.Properties.BorderStyle = BorderStyles.NoBorder;
      this.helpLink.Properties.Image = ((System.Drawing.Image)(getString.GetObject("q.Properties.Image")));
      this.helpLink.Size = new System.Drawing.Size(339, 22);
      this.helpLink.TabIndex = 4;
      this.helpLink.OpenLink += new OpenLinkEventHandler(this.OnHelpLinkOpenLink);
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = swf::AutoScaleMode.Font;
      this.Controls.Add(this.helpLink);
      this.Controls.Add(this.wrapperPanel);
      this.Controls.Add(this.detailsLabel);
      this.Controls.Add(this.introLabel);
      this.Controls.Add(this.titlePanel);
      this.Name = "nYF";
      ((System.ComponentModel.ISupportInitialize)(this.wrapperPanel))
          .EndInit();
      this.wrapperPanel.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.radioGroup.Properties))
          .EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.titlePanel)).EndInit();
      this.titlePanel.ResumeLayout(false);
      this.titlePanel.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.imageBox)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.helpLink.Properties))
          .EndInit();
      this.ResumeLayout(false);
    }

    private void OnHelpLinkOpenLink(object sender, OpenLinkEventArgs e) {
      // Handled is set before the null check, so the editor skips its own link handling even when
      // no service is set.
      e.Handled = true;
      if (helpService != null)
        this.helpService.ShowHelpTopic("GaltaVan.NetMemProfiler.UnmanagedResourcesTracker");
    }
  }
}
