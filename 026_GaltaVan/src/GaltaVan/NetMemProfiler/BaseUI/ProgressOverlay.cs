/*
 * Overlays a progress panel on a parent control, centered in its client area, whenever
 * ShowProgress is true, and disposes the panel when it is set false. Message and Progress live in
 * fields, so values set while hidden are copied into the panel when it is created, and later
 * changes go straight to a visible panel. CanCancel and BlockInput are only stored here.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.BaseUI {
    /// <summary>
    /// Shows a progress panel centered on top of a parent control.
    /// </summary>
    internal sealed class ProgressOverlay : IProgressView {
        /// <summary>
        /// The parent must be non-null because the panel is later added to its Controls.
        /// </summary>
        internal ProgressOverlay( Control parent ) {
            ArgumentValidator.NotNull( parent, "parent" );
            this.parent = parent;
        }

        public bool ShowProgress {
            get { return this.progressPanel != null; }
            set {
                if( value ) {
                    if( this.progressPanel == null ) {
                        // Layout stays suspended while the panel is built and placed, and the
                        // finally block resumes it even if creation throws.
                        this.parent.SuspendLayout();
                        try {
                            this.progressPanel = new ProgressPanel();
                            this.progressPanel.TabStop = false;
                            this.progressPanel.Anchor = AnchorStyles.None;
                            this.progressPanel.Progress = this.progress;
                            // A null or empty message is not passed on, so the panel keeps the
                            // text it starts with.
                            if( !string.IsNullOrEmpty( this.message ) ) {
                                this.progressPanel.Message = this.message;
                            }
                            Size clientSize = this.parent.ClientSize;
                            // Centering uses integer division: a 500-wide client and a 200-wide
                            // panel give Left = 150, and a panel wider than the client gets a
                            // negative offset.
                            this.progressPanel.Left = ( clientSize.Width - this.progressPanel.Width ) / 2;
                            this.progressPanel.Top = ( clientSize.Height - this.progressPanel.Height ) / 2;
                            this.parent.Controls.Add( this.progressPanel );
                            this.progressPanel.BringToFront();
                        } finally {
                            this.parent.ResumeLayout();
                        }
                    }
                } else if( this.progressPanel != null ) {
                    // Hiding disposes the panel, and the next show builds a new one from the
                    // stored message and progress.
                    this.progressPanel.Dispose();
                    this.progressPanel = null;
                }
            }
        }

        public string Message {
            get { return this.message; }
            set {
                if( this.message != value ) {
                    this.message = value;
                    if( this.progressPanel != null ) {
                        this.progressPanel.Message = this.message;
                    }
                }
            }
        }

        public int? Progress {
            get { return this.progress; }
            set {
                if( this.progress != value ) {
                    this.progress = value;
                    if( this.progressPanel != null ) {
                        this.progressPanel.Progress = value;
                    }
                }
            }
        }

        public bool CanCancel {
            get { return this.canCancel; }
            set { this.canCancel = value; }
        }

        public bool BlockInput {
            get { return this.blockInput; }
            set { this.blockInput = value; }
        }

        public event EventHandler CancelRequested;

        public event EventHandler Closed;

        private readonly Control parent;
        private ProgressPanel progressPanel;
        private string message;
        private int? progress;
        private bool canCancel;
        private bool blockInput;
    }
}
