/*
 * Shows a centered progress overlay on top of a Windows Forms parent control. ExProgressView keeps
 * the label text and position in its own fields. It creates a ProgressViewControl only while
 * Visible is true, copies the cached values into it at creation and forwards later changes to it.
 * A null position means progress is unknown and turns the bar into a marquee, while a number shows
 * block progress. Hiding disposes the overlay, so the next show builds a fresh one from the cached
 * state.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Diagnostics;

namespace GaltaVan.NetMemProfiler.Controls
{
    public class ProgressViewControl : DevExpress.XtraEditors.XtraUserControl
    {
        private System.ComponentModel.IContainer components;
        internal DevExpress.XtraEditors.LabelControl m_progressLabel;
        private DevExpress.XtraEditors.PanelControl panelControl;
        internal System.Windows.Forms.ProgressBar m_progressBar;

        public ProgressViewControl()
        {
            InitializeComponent();
        }

        internal string ProgressLabel
        {
            get
            {
                return this.m_progressLabel.Text;
            }
            set
            {
                this.m_progressLabel.Text = value;
            }
        }

        /// <summary>
        /// Null stands for indeterminate progress: the getter returns null while the bar is in
        /// marquee style and the bar's value otherwise.
        /// </summary>
        internal Int32? ProgressPosition
        {
            get
            {
                if (this.m_progressBar.Style == ProgressBarStyle.Marquee)
                    return null;
                else
                    return this.m_progressBar.Value;
            }
            set
            {
                if (value == null)
                {
                    m_progressBar.Style = ProgressBarStyle.Marquee;
                }
                else
                {
                    // The value must lie within the bar's Minimum..Maximum, which the designer
                    // leaves at the WinForms default of 0..100, or the setter throws; for example
                    // 42 shows a block bar 42 percent full.
                    m_progressBar.Value = value.Value;
                    m_progressBar.Style = ProgressBarStyle.Blocks;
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
            this.m_progressLabel = new DevExpress.XtraEditors.LabelControl();
            this.panelControl = new DevExpress.XtraEditors.PanelControl();
            this.m_progressBar = new System.Windows.Forms.ProgressBar();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl)).BeginInit();
            this.panelControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // progressLabel
            // 
            this.m_progressLabel.Location = new System.Drawing.Point(7, 7);
            this.m_progressLabel.Margin = new System.Windows.Forms.Padding(0);
            this.m_progressLabel.Name = "progressLabel";
            this.m_progressLabel.Size = new System.Drawing.Size(174, 13);
            this.m_progressLabel.TabIndex = 0;
            this.m_progressLabel.Text = "Performing operation, please wait...";
            // 
            // panelControl
            // 
            this.panelControl.AutoSize = true;
            this.panelControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panelControl.Controls.Add(this.m_progressBar);
            this.panelControl.Controls.Add(this.m_progressLabel);
            this.panelControl.Location = new System.Drawing.Point(0, 0);
            this.panelControl.Margin = new System.Windows.Forms.Padding(0);
            this.panelControl.Name = "panelControl";
            this.panelControl.Size = new System.Drawing.Size(189, 52);
            this.panelControl.TabIndex = 1;
            // 
            // progressBar
            // 
            this.m_progressBar.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_progressBar.Location = new System.Drawing.Point(7, 26);
            this.m_progressBar.Margin = new System.Windows.Forms.Padding(0);
            this.m_progressBar.Name = "progressBar";
            this.m_progressBar.Size = new System.Drawing.Size(174, 17);
            this.m_progressBar.TabIndex = 1;
            // 
            // ProgressViewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.panelControl);
            this.Name = "ProgressViewControl";
            this.Size = new System.Drawing.Size(189, 52);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl)).EndInit();
            this.panelControl.ResumeLayout(false);
            this.panelControl.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }

    /// <summary>
    /// The fields below hold the view's state and outlive any overlay, so a property can be set
    /// while hidden and still show up when the overlay is later created.
    /// </summary>
    class ExProgressView : IProgressView
    {
        Control m_parent;

        String m_progressLabel;
        Int32? m_progressPosition;
        Boolean m_progressPending;
        Boolean m_allowCancel;
        
        ProgressViewControl m_progressControl;

        internal ExProgressView(Control parent)
        {
            ArgumentChecker.NotNull(parent, nameof(parent));

            m_parent = parent;
        }


        #region IProgressView Members

        public Boolean Visible
        {
            get { return m_progressControl != null; }
            set
            {
                if (value)
                {
                    if (m_progressControl == null)
                    {
                        // Layout stays suspended while the overlay is built and positioned, and
                        // the finally resumes it even if creation throws.
                        m_parent.SuspendLayout();
                        try
                        {
                            m_progressControl = new ProgressViewControl();
                            m_progressControl.TabStop = false;
                            // With no anchors the overlay keeps its relative position instead of
                            // sticking to an edge when the parent resizes.
                            m_progressControl.Anchor = AnchorStyles.None;
                            m_progressControl.ProgressPosition = m_progressPosition;
                            // A null or empty cached label leaves the designer's default wait text
                            // in place.
                            if (!String.IsNullOrEmpty(m_progressLabel))
                            {
                                m_progressControl.ProgressLabel = m_progressLabel;
                            }
                           
                            Size parentSize = m_parent.ClientSize;
                            
                            // Integer division centers the overlay: in a 400x300 client area a
                            // 189x52 overlay lands at Left (400-189)/2 = 105 and Top (300-52)/2 =
                            // 124.
                            m_progressControl.Left = (parentSize.Width - m_progressControl.Width) / 2;
                            m_progressControl.Top = (parentSize.Height - m_progressControl.Height) / 2;

                            m_parent.Controls.Add(m_progressControl);
                            m_progressControl.BringToFront();
                        }
                        finally
                        {
                            m_parent.ResumeLayout();
                        }
                    }
                }
                else
                {
                    if( m_progressControl != null)
                    {
                        // Disposing removes the overlay from the parent, while the cached label
                        // and position stay so that showing again restores them.
                        m_progressControl.Dispose();
                        m_progressControl = null;
                    }
                }
            }
        }

        public String ProgressLabelText
        {
            get { return m_progressLabel; }
            set 
            { 
                // Only a changed value is stored and, if the overlay exists, pushed to it;
                // otherwise it waits until Visible creates the overlay.
                if( m_progressLabel != value)
                {
                    m_progressLabel = value;
                    if (m_progressControl != null)
                    {
                        m_progressControl.ProgressLabel = m_progressLabel;
                    }
                }
            }
        }

        public Int32? ProgressPosition
        {
            get { return m_progressPosition; }
            set 
            {
                // The lifted comparison treats null and a number as different, so switching
                // between marquee and a position always reaches the bar.
                if( m_progressPosition != value)
                {
                    m_progressPosition = value;
                    if (m_progressControl != null)
                    {
                        m_progressControl.ProgressPosition = value;
                    }
                }
            }
        }

        public Boolean ProgressPending
        {
            get { return m_progressPending; }
            set { m_progressPending = value; }
        }

        public Boolean AllowCancel
        {
            get { return m_allowCancel; }
            set { m_allowCancel = value; }
        }

        #endregion

        #region IProgressView Members


        public event EventHandler CalculateNowClick;

        #endregion

        #region IProgressView Members

        public event EventHandler CancelClick;

        #endregion
    }
}
