/*
 * Adds a settings page to the hqJ page base that picks the profiling level with five DevExpress
 * check edits. All five share RadioGroupIndex 0, so they behave as one radio group. Inbound, the
 * hooks uy and yD, run by the hqJ settings setter, copy B.ProfilingLevel onto the buttons. yD also
 * refreshes the description label. Outbound, every CheckedChanged goes to ItemChecked, which
 * writes the level back to B unless K is set. yr disables the whole group while the base reports a
 * connected session.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using GaltaVan.Profiler;

namespace S
{
	public class hYh : hqJ
	{
		private System.ComponentModel.IContainer components;
		private DevExpress.XtraEditors.LabelControl supportLabel;
		private DevExpress.XtraEditors.GroupControl radioGroup;
		private DevExpress.XtraEditors.CheckEdit highRadioButton;
		private DevExpress.XtraEditors.CheckEdit customRadioButton;
		private DevExpress.XtraEditors.CheckEdit mediumRadioButton;
		private DevExpress.XtraEditors.CheckEdit lowRadioButton;
		private DevExpress.XtraEditors.CheckEdit veryLowRadioButton;
		private DevExpress.XtraEditors.LabelControl labelControl1;

		public hYh()
		{
			InitializeComponent();
		}

		protected override void yy()
		{
		}

        /// <summary>
        /// Runs the base hook first, then selects the button that matches the newly attached
        /// settings. Nothing happens when B is null.
        /// </summary>
        protected override void uy( EventArgs e )
        {
            base.uy( e );
            if ( this.B != null )
                ProfilingLevel = this.B.ProfilingLevel;
        }

        protected override void yD()
        {
            if ( this.B != null )
            {
                // Setting the level here fires CheckedChanged, so ItemChecked writes the same
                // value back unless K is set.
                ProfilingLevel = this.B.ProfilingLevel;
                UpdateControls();
            }
        }

		private void UpdateControls()
		{
            // The text comes from hKl.qT for the level read back from the buttons. AllowHtmlString
            // renders any markup in it, such as the bold level name in the designer default.
            supportLabel.Text = hKl.qT( ProfilingLevel );
		}

		protected override void yr()
		{
			if ( this.B != null )
			{
                // V is true when a session exists and its state is neither Disconnected nor
                // Unknown. In that case every level button is locked.
                bool connected = this.V;
                veryLowRadioButton.Enabled = !connected;
                lowRadioButton.Enabled = !connected;
                mediumRadioButton.Enabled = !connected;
                highRadioButton.Enabled = !connected;
                customRadioButton.Enabled = !connected;
			}
		}

        private ProfilingLevel ProfilingLevel
        {
            get
            {
                // The buttons are tested in order from very low to high. Custom is the fallback
                // both when Custom is checked and when no button is checked at all.
                if ( veryLowRadioButton.Checked )
                    return ProfilingLevel.VeryLow;
                else if ( lowRadioButton.Checked )
                    return ProfilingLevel.Low;
                else if ( mediumRadioButton.Checked )
                    return ProfilingLevel.Medium;
                else if ( highRadioButton.Checked )
                    return ProfilingLevel.High;
                else
                    return ProfilingLevel.Custom;
            }
            set
            {
                // Checking one button in a shared radio group unchecks the others. Each of those
                // changes raises ItemChecked.
                switch ( value )
                {
                    case ProfilingLevel.VeryLow:
                        veryLowRadioButton.Checked = true;
                        break;
                    case ProfilingLevel.Low:
                        lowRadioButton.Checked = true;
                        break;
                    case ProfilingLevel.Medium:
                        mediumRadioButton.Checked = true;
                        break;
                    case ProfilingLevel.High:
                        highRadioButton.Checked = true;
                        break;
                    case ProfilingLevel.Custom:
                        customRadioButton.Checked = true;
                        break;
                    default:
                        // Only the five listed levels are accepted. Any other enum value throws
                        // ArgumentException.
                        throw new ArgumentException( "", "value" );
                }
            }
        }

		private void ItemChecked( object sender, EventArgs e )
		{
			// B is not checked for null here, so a change before settings are attached reaches a
			// null B unless K is set.
			if ( !K )
				this.B.ProfilingLevel = ProfilingLevel;
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.supportLabel = new DevExpress.XtraEditors.LabelControl();
            this.radioGroup = new DevExpress.XtraEditors.GroupControl();
            this.highRadioButton = new DevExpress.XtraEditors.CheckEdit();
            this.customRadioButton = new DevExpress.XtraEditors.CheckEdit();
            this.mediumRadioButton = new DevExpress.XtraEditors.CheckEdit();
            this.lowRadioButton = new DevExpress.XtraEditors.CheckEdit();
            this.veryLowRadioButton = new DevExpress.XtraEditors.CheckEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroup)).BeginInit();
            this.radioGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.highRadioButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.customRadioButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mediumRadioButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lowRadioButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.veryLowRadioButton.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // supportLabel
            // 
            this.supportLabel.AllowHtmlString = true;
            this.supportLabel.Appearance.Options.UseTextOptions = true;
            this.supportLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.supportLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.supportLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.supportLabel.Location = new System.Drawing.Point(7, 170);
            this.supportLabel.Name = "supportLabel";
            this.supportLabel.Size = new System.Drawing.Size(413, 40);
            this.supportLabel.TabIndex = 9;
            this.supportLabel.Text = "<b>Medium:</b> Instance specific allocation call stacks, full instance tracking, " +
    "disposable instances tracking, and real-time data collection";
            // 
            // radioGroup
            // 
            this.radioGroup.AppearanceCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.radioGroup.AppearanceCaption.Options.UseFont = true;
            this.radioGroup.Controls.Add(this.highRadioButton);
            this.radioGroup.Controls.Add(this.customRadioButton);
            this.radioGroup.Controls.Add(this.mediumRadioButton);
            this.radioGroup.Controls.Add(this.lowRadioButton);
            this.radioGroup.Controls.Add(this.veryLowRadioButton);
            this.radioGroup.Location = new System.Drawing.Point(0, 24);
            this.radioGroup.Name = "radioGroup";
            this.radioGroup.Size = new System.Drawing.Size(420, 140);
            this.radioGroup.TabIndex = 8;
            this.radioGroup.Text = "Select profiling level";
            // 
            // highRadioButton
            // 
            this.highRadioButton.Location = new System.Drawing.Point(5, 94);
            this.highRadioButton.Name = "highRadioButton";
            this.highRadioButton.Properties.Caption = "High (significant performance and moderate memory impact)";
            this.highRadioButton.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Inactive;
            this.highRadioButton.Properties.RadioGroupIndex = 0;
            this.highRadioButton.Size = new System.Drawing.Size(317, 19);
            this.highRadioButton.TabIndex = 11;
            this.highRadioButton.TabStop = false;
            this.highRadioButton.CheckedChanged += new System.EventHandler(this.ItemChecked);
            // 
            // customRadioButton
            // 
            this.customRadioButton.Location = new System.Drawing.Point(5, 117);
            this.customRadioButton.Name = "customRadioButton";
            this.customRadioButton.Properties.Caption = "Custom";
            this.customRadioButton.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Inactive;
            this.customRadioButton.Properties.RadioGroupIndex = 0;
            this.customRadioButton.Size = new System.Drawing.Size(317, 19);
            this.customRadioButton.TabIndex = 10;
            this.customRadioButton.TabStop = false;
            this.customRadioButton.CheckedChanged += new System.EventHandler(this.ItemChecked);
            // 
            // mediumRadioButton
            // 
            this.mediumRadioButton.EditValue = true;
            this.mediumRadioButton.Location = new System.Drawing.Point(5, 71);
            this.mediumRadioButton.Name = "mediumRadioButton";
            this.mediumRadioButton.Properties.Caption = "Medium (moderate performance and memory impact)";
            this.mediumRadioButton.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Inactive;
            this.mediumRadioButton.Properties.RadioGroupIndex = 0;
            this.mediumRadioButton.Size = new System.Drawing.Size(428, 19);
            this.mediumRadioButton.TabIndex = 8;
            this.mediumRadioButton.CheckedChanged += new System.EventHandler(this.ItemChecked);
            // 
            // lowRadioButton
            // 
            this.lowRadioButton.Location = new System.Drawing.Point(5, 48);
            this.lowRadioButton.Name = "lowRadioButton";
            this.lowRadioButton.Properties.Caption = "Low (small performance and memory impact)";
            this.lowRadioButton.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Inactive;
            this.lowRadioButton.Properties.RadioGroupIndex = 0;
            this.lowRadioButton.Size = new System.Drawing.Size(260, 19);
            this.lowRadioButton.TabIndex = 4;
            this.lowRadioButton.TabStop = false;
            this.lowRadioButton.CheckedChanged += new System.EventHandler(this.ItemChecked);
            // 
            // veryLowRadioButton
            // 
            this.veryLowRadioButton.Location = new System.Drawing.Point(5, 25);
            this.veryLowRadioButton.Name = "veryLowRadioButton";
            this.veryLowRadioButton.Properties.Caption = "Very low (minimal performance and memory impact)";
            this.veryLowRadioButton.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Inactive;
            this.veryLowRadioButton.Properties.RadioGroupIndex = 0;
            this.veryLowRadioButton.Size = new System.Drawing.Size(286, 19);
            this.veryLowRadioButton.TabIndex = 1;
            this.veryLowRadioButton.TabStop = false;
            this.veryLowRadioButton.CheckedChanged += new System.EventHandler(this.ItemChecked);
            // 
            // labelControl1
            // 
            this.labelControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelControl1.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelControl1.Appearance.Options.UseFont = true;
            this.labelControl1.LineVisible = true;
            this.labelControl1.Location = new System.Drawing.Point(0, 0);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(79, 13);
            this.labelControl1.TabIndex = 10;
            this.labelControl1.Text = "Profiling Level";
            // 
            // hYh
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.x = "Profiling Level";
            this.Controls.Add( this.labelControl1 );
            this.Controls.Add( this.supportLabel );
            this.Controls.Add( this.radioGroup );
            this.Name = "hYh";
            ((System.ComponentModel.ISupportInitialize)(this.radioGroup)).EndInit();
            this.radioGroup.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.highRadioButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.customRadioButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mediumRadioButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lowRadioButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.veryLowRadioButton.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		#endregion
	}
}
