/*
 * A wizard-style page asking whether to enable real-time data collection, exposed as
 * UseRealTimeCollection, where true maps to radio index 0 ("Yes") and false to 1 ("No"). The help
 * link stays disabled until a non-null help service is assigned, then opens a fixed topic through
 * it.
 */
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
public class nYd : nnF {
    private GroupControl wrapperPanel;
    private RadioGroup radioGroup;
    private LabelControl topLabel;
    private PanelControl titlePanel;
    private LabelControl titleLabel;
    private swf::PictureBox imageBox;
    private System.ComponentModel.IContainer components;
    private HyperLinkEdit helpLink;
    private S.VA helpService;

    public nYd() {
      this.InitializeComponent();
    }

    public bool UseRealTimeCollection {
      get {
        // An unselected group (-1) reads as false, the same as "No".
        return this.radioGroup.SelectedIndex == 0;
      }
      set {
        this.radioGroup.SelectedIndex = (value ? 0 : 1);
      }
    }

    public S.VA HelpService {
      get { return this.helpService; }
      set {
        if (this.helpService != value) {
          this.helpService = value;
          // Assigning null again disables the link, keeping its state matched to the service.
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
              typeof(nYd));
      this.wrapperPanel = new GroupControl();
      this.radioGroup = new RadioGroup();
      this.topLabel = new LabelControl();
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
      this.wrapperPanel.Location = new System.Drawing.Point(20, 163);
      this.wrapperPanel.Name = "I";
      this.wrapperPanel.Size = new System.Drawing.Size(480, 72);
      this.wrapperPanel.TabIndex = 2;
      this.wrapperPanel.Text =
          "Do you want to enable real-time data collection?";

      this.radioGroup.Dock = swf::DockStyle.Fill;
      this.radioGroup.Location = new System.Drawing.Point(2, 22);
      this.radioGroup.Name = "W";
      this.radioGroup.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
      this.radioGroup.Properties.Appearance.Options.UseBackColor = true;
      this.radioGroup.Properties.BorderStyle = BorderStyles.NoBorder;
      this.radioGroup.Properties.Items.AddRange(new RadioGroupItem[] {
          new RadioGroupItem(null, "Yes"),
          new RadioGroupItem(null, "No")});
      this.radioGroup.Size = new System.Drawing.Size(476, 48);
      this.radioGroup.TabIndex = 0;

      this.topLabel.Appearance.Options.UseTextOptions = true;
      this.topLabel.Appearance.TextOptions.VAlignment =
          DevExpress.Utils.VertAlignment.Top;
      this.topLabel.Appearance.TextOptions.WordWrap =
          DevExpress.Utils.WordWrap.Wrap;
      this.topLabel.AutoSizeMode = LabelAutoSizeMode.None;
      this.topLabel.Location = new System.Drawing.Point(20, 74);
      this.topLabel.Name = "S";
      this.topLabel.Size = new System.Drawing.Size(478, 90);
      this.topLabel.TabIndex = 1;
      this.topLabel.Text = getString.GetString("S.Text");
      this.titlePanel.Appearance.BackColor = System.Drawing.SystemColors.Window;
      this.titlePanel.Appearance.Options.UseBackColor = true;
      this.titlePanel.BorderStyle = BorderStyles.NoBorder;
      this.titlePanel.Controls.Add(this.titleLabel);
      this.titlePanel.Controls.Add(this.imageBox);
      this.titlePanel.Dock = swf::DockStyle.Top;
      this.titlePanel.Location = new System.Drawing.Point(0, 0);
      this.titlePanel.Name = "Q";
      this.titlePanel.Size = new System.Drawing.Size(512, 60);
      this.titlePanel.TabIndex = 0;
      this.titleLabel.Appearance.Font =
          new System.Drawing.Font("Tahoma", 8.25f,
                                  System.Drawing.FontStyle.Bold,
                                  System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.titleLabel.Appearance.Options.UseFont = true;
      this.titleLabel.Location = new System.Drawing.Point(54, 20);
      this.titleLabel.Name = "d";
      this.titleLabel.Size = new System.Drawing.Size(197, 13);
      this.titleLabel.TabIndex = 0;
      this.titleLabel.Text = "Decide on real-time data collection";

      this.imageBox.Image = ((System.Drawing.Image)(getString.GetObject("b.Image")));
      this.imageBox.Location = new System.Drawing.Point(8, 12);
      this.imageBox.Name = "b";
      this.imageBox.Size = new System.Drawing.Size(32, 32);
      this.imageBox.SizeMode = swf::PictureBoxSizeMode.AutoSize;
      this.imageBox.TabIndex = 0;
      this.imageBox.TabStop = false;
      this.helpLink.EditValue = "Learn more about real-time data collection";
      this.helpLink.Enabled = false;
      this.helpLink.Location = new System.Drawing.Point(20, 312);
      this.helpLink.Name = "P";
      this.helpLink.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
      this.helpLink.Properties.Appearance.Options.UseBackColor = true;
      this.helpLink.Properties.BorderStyle = BorderStyles.NoBorder;
      this.helpLink.Properties.Image = ((System.Drawing.Image)(getString.GetObject("P.Properties.Image")));
      this.helpLink.Size = new System.Drawing.Size(337, 22);
      this.helpLink.TabIndex = 3;
      this.helpLink.OpenLink += new OpenLinkEventHandler(this.OnHelpLinkOpenLink);
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = swf::AutoScaleMode.Font;
      this.Controls.Add(this.helpLink);
      this.Controls.Add(this.wrapperPanel);
      this.Controls.Add(this.topLabel);
      this.Controls.Add(this.titlePanel);
      this.Name = "nYd";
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
      // Marking the event handled stops the editor's default link action, so only the help service
      // reacts.
      e.Handled = true;
      if (helpService != null)
        this.helpService.ShowHelpTopic("GaltaVan.NetMemProfiler.RealTimePage");
    }
  }
}
