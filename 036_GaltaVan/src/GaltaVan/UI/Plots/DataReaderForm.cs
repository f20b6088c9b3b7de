/*
 * A borderless, info-coloured window that shows a plot's label, X and Y values, start and end
 * indices, and a rich text area used in ruler mode. Most child controls are internal, so code in
 * the assembly fills in the labels directly. The window is created hidden, the PlotLabel setter
 * resizes the form to fit wrapped text, and RulerMode widens the form and shows the rich text
 * area.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace GaltaVan.UI.Plots
{
  public class DataReaderForm : System.Windows.Forms.Form
  {
    private System.Windows.Forms.Panel panel3;
    internal System.Windows.Forms.Panel indicesPanel;
    internal System.Windows.Forms.Label endIndexTextLabel;
    internal System.Windows.Forms.Label endIndexLabel;
    internal System.Windows.Forms.Label startIndexLabel;
    internal System.Windows.Forms.Label startIndexTextLabel;
    private System.Windows.Forms.Panel panel2;
    private System.Windows.Forms.Label label4;
    internal System.Windows.Forms.Label yLabel;
    internal System.Windows.Forms.Label xLabel;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label plotLabel;
    private System.Windows.Forms.Panel labelPanel;        
    internal DevExpress.XtraEditors.PanelControl panelRTF;
    private Panel panel1;
    internal RichTextLabel richTextLabel;

    int originalWidth;
    bool rulerMode;

    public DataReaderForm()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();


      // Captured right after InitializeComponent as the base width that RulerMode scales from.
      originalWidth = this.Width;
      
      // The rich text label fills panelRTF and is anchored on all sides so it resizes with the
      // panel; the panel stays hidden until ruler mode is turned on.
      richTextLabel = new RichTextLabel();
      richTextLabel.Bounds = panelRTF.Bounds;
      panelRTF.Controls.Add(richTextLabel);
      richTextLabel.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
      panelRTF.Visible = false;
    }


    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    internal string PlotLabel
    {
      get
      {
        return plotLabel.Text;
      }
      set
      {
        // Skipping unchanged text avoids measuring again and resizing the form.
        if(value != plotLabel.Text)
        {
          plotLabel.Text = value;
          // Adjust the height of the plot label if the new text doesn't fit on one line.
          using(Graphics g=plotLabel.CreateGraphics())
          {
            // The text is measured wrapped at the label width. The difference from the current
            // label height is applied to both the label panel and the form, so the form can grow
            // or shrink. For example, a measured 29 against a label height of 16 adds 13 to each.
            SizeF size=g.MeasureString(value,plotLabel.Font,plotLabel.Width,StringFormat.GenericDefault);
            int labelHeight=(int) size.Height;
            int diffHeight=labelHeight-plotLabel.Height;
            labelPanel.Height+=diffHeight;
            this.Height+=diffHeight;
          }
        }
      }
    }

    internal bool RulerMode
    {
      get
      {
        return rulerMode;
      }
      set
      {
        rulerMode=value;        
        // With the designer width of 152, ruler mode makes the form 228 wide, and turning it off
        // returns to 152.
        int newWidth=(rulerMode)?(int)((double)originalWidth*1.5):(originalWidth);
        if(this.Width!=newWidth)
        {
          this.Width=newWidth;
          // Update repaints at once, so the wider window does not show stale content.
          this.Update();
        }
        panelRTF.Visible=rulerMode;
      }
    }
    private void label2_click(object source, EventArgs e)
    {
    }

    protected override CreateParams CreateParams
    {
      get
      {
        CreateParams createParams = base.CreateParams;
        // Remove WS_VISIBLE.
        createParams.Style &= ~0x10000000;
        return createParams;
      }
    }

    #region Windows Form Designer generated code
    // <summary>
    // Required method for Designer support - do not modify
    // the contents of this method with the code editor.
    // </summary>
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    private void InitializeComponent()
    {
      this.panel1 = new System.Windows.Forms.Panel();
      this.panel3 = new System.Windows.Forms.Panel();
      this.indicesPanel = new System.Windows.Forms.Panel();
      this.endIndexTextLabel = new System.Windows.Forms.Label();
      this.endIndexLabel = new System.Windows.Forms.Label();
      this.startIndexLabel = new System.Windows.Forms.Label();
      this.startIndexTextLabel = new System.Windows.Forms.Label();
      this.panel2 = new System.Windows.Forms.Panel();
      this.label4 = new System.Windows.Forms.Label();
      this.yLabel = new System.Windows.Forms.Label();
      this.xLabel = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.labelPanel = new System.Windows.Forms.Panel();
      this.plotLabel = new System.Windows.Forms.Label();
      this.panelRTF = new DevExpress.XtraEditors.PanelControl();
      this.panel1.SuspendLayout();
      this.panel3.SuspendLayout();
      this.indicesPanel.SuspendLayout();
      this.labelPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.panelRTF)).BeginInit();
      this.SuspendLayout();
      // 
      // panel1
      // 
      this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.panel1.Controls.Add(this.panel3);
      this.panel1.Controls.Add(this.labelPanel);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panel1.Location = new System.Drawing.Point(0, 0);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(152, 92);
      this.panel1.TabIndex = 0;
      this.panel1.Text = "panel1";
      // 
      // panel3
      // 
      this.panel3.Controls.Add(this.panelRTF);
      this.panel3.Controls.Add(this.indicesPanel);
      this.panel3.Controls.Add(this.panel2);
      this.panel3.Controls.Add(this.label4);
      this.panel3.Controls.Add(this.yLabel);
      this.panel3.Controls.Add(this.xLabel);
      this.panel3.Controls.Add(this.label2);
      this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panel3.Location = new System.Drawing.Point(0, 20);
      this.panel3.Name = "panel3";
      this.panel3.Size = new System.Drawing.Size(150, 70);
      this.panel3.TabIndex = 7;
      // 
      // indicesPanel
      // 
      this.indicesPanel.Controls.Add(this.endIndexTextLabel);
      this.indicesPanel.Controls.Add(this.endIndexLabel);
      this.indicesPanel.Controls.Add(this.startIndexLabel);
      this.indicesPanel.Controls.Add(this.startIndexTextLabel);
      this.indicesPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.indicesPanel.Location = new System.Drawing.Point(0, 38);
      this.indicesPanel.Name = "indicesPanel";
      this.indicesPanel.Size = new System.Drawing.Size(150, 32);
      this.indicesPanel.TabIndex = 12;
      this.indicesPanel.Text = "panel3";
      // 
      // endIndexTextLabel
      // 
      this.endIndexTextLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold);
      this.endIndexTextLabel.Location = new System.Drawing.Point(4, 15);
      this.endIndexTextLabel.Name = "endIndexTextLabel";
      this.endIndexTextLabel.Size = new System.Drawing.Size(72, 15);
      this.endIndexTextLabel.TabIndex = 0;
      this.endIndexTextLabel.Text = "End index:";
      // 
      // endIndexLabel
      // 
      this.endIndexLabel.Location = new System.Drawing.Point(89, 18);
      this.endIndexLabel.Name = "endIndexLabel";
      this.endIndexLabel.Size = new System.Drawing.Size(46, 13);
      this.endIndexLabel.TabIndex = 2;
      this.endIndexLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
      // 
      // startIndexLabel
      // 
      this.startIndexLabel.Location = new System.Drawing.Point(89, 3);
      this.startIndexLabel.Name = "startIndexLabel";
      this.startIndexLabel.Size = new System.Drawing.Size(46, 13);
      this.startIndexLabel.TabIndex = 3;
      this.startIndexLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
      // 
      // startIndexTextLabel
      // 
      this.startIndexTextLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold);
      this.startIndexTextLabel.Location = new System.Drawing.Point(4, 0);
      this.startIndexTextLabel.Name = "startIndexTextLabel";
      this.startIndexTextLabel.Size = new System.Drawing.Size(72, 15);
      this.startIndexTextLabel.TabIndex = 1;
      this.startIndexTextLabel.Text = "Start index:";
      // 
      // panel2
      // 
      this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.panel2.Location = new System.Drawing.Point(2, 0);
      this.panel2.Name = "panel2";
      this.panel2.Size = new System.Drawing.Size(200, 1);
      this.panel2.TabIndex = 11;
      this.panel2.Text = "panel2";
      // 
      // label4
      // 
      this.label4.BackColor = System.Drawing.SystemColors.Info;
      this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold);
      this.label4.Location = new System.Drawing.Point(4, 22);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(14, 12);
      this.label4.TabIndex = 7;
      this.label4.Text = "Y:";
      // 
      // yLabel
      // 
      this.yLabel.BackColor = System.Drawing.SystemColors.Info;
      this.yLabel.Location = new System.Drawing.Point(34, 22);
      this.yLabel.Name = "yLabel";
      this.yLabel.Size = new System.Drawing.Size(106, 12);
      this.yLabel.TabIndex = 9;
      this.yLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
      // 
      // xLabel
      // 
      this.xLabel.BackColor = System.Drawing.SystemColors.Info;
      this.xLabel.Location = new System.Drawing.Point(26, 4);
      this.xLabel.Name = "xLabel";
      this.xLabel.Size = new System.Drawing.Size(114, 12);
      this.xLabel.TabIndex = 10;
      this.xLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
      // 
      // label2
      // 
      this.label2.BackColor = System.Drawing.SystemColors.Info;
      this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold);
      this.label2.Location = new System.Drawing.Point(4, 4);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(14, 12);
      this.label2.TabIndex = 8;
      this.label2.Text = "X:";
      // 
      // labelPanel
      // 
      this.labelPanel.Controls.Add(this.plotLabel);
      this.labelPanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.labelPanel.Location = new System.Drawing.Point(0, 0);
      this.labelPanel.Name = "labelPanel";
      this.labelPanel.Size = new System.Drawing.Size(150, 20);
      this.labelPanel.TabIndex = 8;
      // 
      // plotLabel
      // 
      this.plotLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.plotLabel.Location = new System.Drawing.Point(2, 2);
      this.plotLabel.Name = "plotLabel";
      this.plotLabel.Size = new System.Drawing.Size(138, 16);
      this.plotLabel.TabIndex = 5;
      this.plotLabel.Text = "<No plot>";
      this.plotLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.plotLabel.UseMnemonic = false;
      // 
      // panelRTF
      // 
      this.panelRTF.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.panelRTF.Location = new System.Drawing.Point(0, 1);
      this.panelRTF.Name = "panelRTF";
      this.panelRTF.Size = new System.Drawing.Size(150, 70);
      this.panelRTF.TabIndex = 13;
      this.panelRTF.Text = "panelControl1";
      // 
      // DataReaderForm
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.BackColor = System.Drawing.SystemColors.Info;
      this.ClientSize = new System.Drawing.Size(152, 92);
      this.Controls.Add(this.panel1);
      this.ForeColor = System.Drawing.SystemColors.InfoText;
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.Name = "DataReaderForm";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.Text = "DataReaderForm";
      this.panel1.ResumeLayout(false);
      this.panel3.ResumeLayout(false);
      this.indicesPanel.ResumeLayout(false);
      this.labelPanel.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.panelRTF)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion
  }
}
