/*
 * Shows a strip of formatted text that can grow over its neighbours, either when the mouse hovers
 * over it or when it is pinned open. InfoControl stores the header, hideable, extra-hideable and
 * footer texts. On its first paint outside design mode, it creates a sibling InfoPanel in its
 * parent. The panel renders those texts as HTML in an embedded pane. Each text setter clears the
 * panel's cached collapsed or expanded HTML and calls UpdateContent, which leads to RefreshContent
 * and then WriteDocument. When the document is ready, MeasureDocument records its height, and
 * UpdateHeight passes the sizes back through SetHeights. A 20 ms timer animates expansion by
 * moving a 0-to-1 fraction in steps of 0.2. Pane navigations and script LinkClicked calls both
 * reach the ForwardNavigating and Navigating events through OnNavigating.
 */
namespace L
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using GaltaVan.UI;
    using System.Runtime.InteropServices;
    using GaltaVan.Presenters;
    
    public class InfoControl : System.Windows.Forms.Control, hW, GaltaVan.UI.IDisplayStateListener
    {
        /// <summary>
        /// Shown on the toggle button while Pinned is true; loaded once by the static constructor.
        /// </summary>
        private static readonly System.Drawing.Bitmap s_pinnedImage;
        
        /// <summary>
        /// Shown on the toggle button while unpinned; also the button's first image when InfoPanel
        /// is constructed.
        /// </summary>
        private static readonly System.Drawing.Bitmap s_unpinnedImage;
        
        /// <summary>
        /// Always returns true, so InfoPanel.UpdateContent always goes on to RefreshContent once
        /// the handle exists and no update is in progress.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public bool CanShowContent
        {
			get
            {
                return true;
            }
        }
        
        /// <summary>
        /// True when the footer has characters or ExtraHideableText is not empty. HideableText
        /// alone does not count, because the collapsed HTML already shows it. With an empty footer
        /// and empty extra text this is false: the toggle button is hidden and RefreshContent
        /// treats the expanded document as the collapsed one.
        /// </summary>
        public bool HasExpandableContent
        {
			get
            {
                GaltaVan.Presenters.FormattedText _footerText = this.FooterText;
                // The footer is tested by its Text length here, while the extra text uses IsEmpty.
                if ((_footerText.Text.Length > 0))
                {
                    return true;
                }
                else
                {
                    return !(this.ExtraHideableText.IsEmpty);
                }
            }
        }
        
        /// <summary>
        /// Appears at the top of both the collapsed and the expanded HTML; OnTextChanged overwrites
        /// it with a plain version of Text.
        /// </summary>
        private GaltaVan.Presenters.FormattedText m_headerText;
        
        /// <summary>
        /// Follows the header in the collapsed HTML; in the expanded HTML it appears only when
        /// ExtraHideableText is empty.
        /// </summary>
        private GaltaVan.Presenters.FormattedText m_hideableText;
        
        /// <summary>
        /// Replaces HideableText in the expanded HTML when present, and makes HasExpandableContent
        /// true.
        /// </summary>
        private GaltaVan.Presenters.FormattedText m_extraHideableText;
        
        /// <summary>
        /// Appears only in the expanded HTML, after a divider when anything precedes it.
        /// </summary>
        private GaltaVan.Presenters.FormattedText m_footerText;
        
        /// <summary>
        /// Explicit clipboard text; null makes CopyText fall back to Text. The HeaderText setter
        /// resets it to null.
        /// </summary>
        private string m_copyText;
        
        /// <summary>
        /// Explicit clipboard footer; null makes CopyFooterText fall back to FooterText.Text. The
        /// FooterText setter resets it to null.
        /// </summary>
        private string m_copyFooterText;
        
        /// <summary>
        /// While true, SetHeights gives the owner the full animated height, and hover-leave no
        /// longer collapses the panel.
        /// </summary>
        private bool m_pinned;
        
        /// <summary>
        /// While true, the control is forced into the pinned state and the toggle button is hidden.
        /// </summary>
        private bool m_alwaysExpanded;
        
        /// <summary>
        /// Read by UpdateVisibility to hide the control when header, footer and hideable text are
        /// all empty.
        /// </summary>
        private bool m_hideWhenEmpty;
        
        /// <summary>
        /// Rescaled by InfoPanel.ScaleControl; changing it through the property invalidates both
        /// cached documents.
        /// </summary>
        private int m_verticalSpacing;
        
        /// <summary>
        /// Raised by OnDisplayStateChanged each time Pinned changes value, before the panel is
        /// expanded or collapsed.
        /// </summary>
        public event System.EventHandler ToggleDisplayState;
        
        /// <summary>
        /// Receives the original WebBrowserNavigatingEventArgs before Navigating fires, so a
        /// handler can set Cancel on it directly.
        /// </summary>
        public event System.Windows.Forms.WebBrowserNavigatingEventHandler ForwardNavigating;
        
        /// <summary>
        /// Handlers get a YRY built from the target URL; OnNavigating cancels the navigation when
        /// that object's G flag comes back true.
        /// </summary>
        public event System.EventHandler<YRY> Navigating;
        
        /// <summary>
        /// Raised by InfoPanel.Expand only on the change from collapsed to expanded; the sender is
        /// the panel, not this control.
        /// </summary>
        public event System.EventHandler Expanding;
        
        /// <summary>
        /// Raised from the timer when the collapse animation reaches zero; the sender is the panel.
        /// </summary>
        public event System.EventHandler Collapsed;
        
        /// <summary>
        /// Used only by OnPaint's fallback drawing when no InfoPanel exists; the static constructor
        /// sets top-left (near/near) alignment.
        /// </summary>
        private static System.Drawing.StringFormat s_textFormat;
        
        /// <summary>
        /// Runs once per process, so every InfoControl shares the two toggle images and the text
        /// format.
        /// </summary>
        static InfoControl()
        {
            InfoControl.s_pinnedImage = GaltaVan.UI.ImageLoader.MakeTransparent(zc.pl);
            InfoControl.s_unpinnedImage = GaltaVan.UI.ImageLoader.MakeTransparent(zc.pe);
            // The format is cloned before its alignment is changed, so only this private instance
            // is altered.
            InfoControl.s_textFormat = ((System.Drawing.StringFormat)(System.Drawing.StringFormat.GenericDefault.Clone()));
            InfoControl.s_textFormat.Alignment = System.Drawing.StringAlignment.Near;
            InfoControl.s_textFormat.LineAlignment = System.Drawing.StringAlignment.Near;
        }
        
        /// <summary>
        /// Null until EnsureInfoPanel runs outside design mode, and again after Dispose. It is
        /// added to the parent's Controls, not to this control's, so each use first checks for
        /// null.
        /// </summary>
        private InfoControl.InfoPanel m_infoPanel;
        
        /// <summary>
        /// Opaque tells WinForms not to paint the background; OnPaint draws only when no panel
        /// exists, and otherwise the panel covers this control.
        /// </summary>
        public InfoControl()
        {
            this.SetStyle((System.Windows.Forms.ControlStyles.Opaque | System.Windows.Forms.ControlStyles.CacheText), true);
            // HideWhenEmpty is still false here, so the short-circuit in UpdateVisibility never
            // reads the text fields, and the control starts visible.
            this.UpdateVisibility();
        }
        
        /// <summary>
        /// While true, InfoPanel.Collapse(false) starts the collapse at once instead of scheduling
        /// it one second later.
        /// </summary>
        private bool m_collapseImmediately = true;
        
        /// <summary>
        /// One pixel on each side by default; ScaleControl rescales it on DPI or font scaling.
        /// </summary>
        private System.Windows.Forms.Padding m_outerPadding = new System.Windows.Forms.Padding(1);
        
        /// <summary>
        /// A changed value invalidates both cached documents, so the panel rebuilds and remeasures
        /// through UpdateContent.
        /// </summary>
        public System.Windows.Forms.Padding OuterPadding
        {
            get
            {
                return this.m_outerPadding;
            }
            set
            {
                // Equal values return early, which avoids a rebuild of both HTML documents.
                if ((!(this.m_outerPadding == value)))
                {
                    this.m_outerPadding = value;
                    if ((!(this.m_infoPanel == null)))
                    {
                        this.m_infoPanel.InvalidateText(true, true);
                    }
                }
            }
        }
        
        /// <summary>
        /// Four pixels by default. It insets the pane inside the panel, and MeasureDocument adds
        /// its Vertical sum to the body height.
        /// </summary>
        private System.Windows.Forms.Padding m_contentPadding = new System.Windows.Forms.Padding(4);
        
        /// <summary>
        /// Both documents are invalidated because the padding feeds both the collapsed and the
        /// expanded measurements.
        /// </summary>
        public System.Windows.Forms.Padding ContentPadding
        {
            get
            {
                return this.m_contentPadding;
            }
            set
            {
                if (((this.m_contentPadding == value) 
                            == false))
                {
                    this.m_contentPadding = value;
                    if ((!(this.m_infoPanel == null)))
                    {
                        this.m_infoPanel.InvalidateText(true, true);
                    }
                }
            }
        }
        
        /// <summary>
        /// int.MaxValue means the expanded height is not capped. A smaller value makes
        /// MeasureDocument turn on scroll bars, then clamp the expanded height to it.
        /// </summary>
        private int m_displayHeight = 2147483647;
        
        /// <summary>
        /// Only the expanded document is invalidated, because the collapsed height is never
        /// compared with this cap.
        /// </summary>
        public int DisplayHeight
        {
            get
            {
                return this.m_displayHeight;
            }
            set
            {
                if ((this.m_displayHeight != value))
                {
                    this.m_displayHeight = value;
                    if ((!(this.m_infoPanel == null)))
                    {
                        this.m_infoPanel.InvalidateText(false, true);
                    }
                }
            }
        }
        
        /// <summary>
        /// Shared with InfoPanel. UpdateContent does nothing while IsUpdating reports true, and it
        /// takes its own BeginUpdate handle around RefreshContent.
        /// </summary>
        private GaltaVan.UI.UpdatingState m_updatingState = new GaltaVan.UI.UpdatingState();
        
        /// <summary>
        /// Calls must be paired with EndUpdate. In between, setters still clear the cached HTML,
        /// but UpdateContent returns early, so several changes cost one rebuild.
        /// </summary>
        public void BeginUpdate()
        {
            this.m_updatingState.BeginUpdate();
        }
        
        /// <summary>
        /// After the update ends, this recomputes visibility and runs UpdateContent once to apply
        /// everything invalidated in between. If an outer update is still open, UpdateContent
        /// returns early again.
        /// </summary>
        public void EndUpdate()
        {
            // This comes first so that IsUpdating no longer blocks the UpdateContent call below.
            this.m_updatingState.EndUpdate();
            this.UpdateVisibility();
            if ((!(this.m_infoPanel == null)))
            {
                this.m_infoPanel.UpdateContent();
            }
        }
        
        /// <summary>
        /// Changing the value rechecks visibility immediately.
        /// </summary>
        public bool HideWhenEmpty
        {
            get
            {
                return this.m_hideWhenEmpty;
            }
            set
            {
                if ((this.m_hideWhenEmpty != value))
                {
                    this.m_hideWhenEmpty = value;
                    this.UpdateVisibility();
                }
            }
        }
        
        /// <summary>
        /// Hides the control only when HideWhenEmpty is set and the header, footer and hideable
        /// texts are all empty. ExtraHideableText is not checked, so extra text alone still leaves
        /// the control hidden.
        /// </summary>
        private void UpdateVisibility()
        {
            bool visible = true;
            if (((this.m_hideWhenEmpty == true) 
                        && (this.m_headerText.IsEmpty && this.m_footerText.IsEmpty && this.m_hideableText.IsEmpty)))
            {
                visible = false;
            }
            // Layout is suspended so that changing visibility on both this control and its sibling
            // panel, plus UpdateLayout, ends in one layout pass.
            this.SuspendLayout();
            this.Visible = visible;
            // The panel is a sibling in the parent, so hiding this control does not hide it; its
            // Visible is set to match.
            if ((!(this.m_infoPanel == null)))
            {
                this.m_infoPanel.UpdateLayout();
                this.m_infoPanel.Visible = visible;
            }
            this.ResumeLayout();
        }
        
        /// <summary>
        /// Called for navigations inside the pane and for script LinkClicked calls.
        /// ForwardNavigating runs first with the original arguments, then Navigating with a YRY
        /// wrapper, and either handler can set e.Cancel.
        /// </summary>
        private void OnNavigating(System.Windows.Forms.WebBrowserNavigatingEventArgs e)
        {
            if ((this.ForwardNavigating != null))
            {
                this.ForwardNavigating(this, e);
            }
            if ((this.Navigating != null))
            {
                YRY args = new YRY(e.Url);
                this.Navigating(this, args);
                // The cancel request from the Navigating handler is copied back onto the
                // WebBrowser arguments.
                if (args.G)
                {
                    e.Cancel = true;
                }
            }
        }
        
        /// <summary>
        /// Creates the panel on first need and copies BackColor, Font and dock state to it.
        /// ResetBounds sizes it to this control's width and calls UpdateContent. It returns null in
        /// design mode, which makes OnPaint draw its placeholder.
        /// </summary>
        private InfoControl.InfoPanel EnsureInfoPanel()
        {
            // In the designer no panel or browser is created.
            if (((this.m_infoPanel == null) 
                        && (this.DesignMode == false)))
            {
                this.m_infoPanel = new InfoControl.InfoPanel(this);
                this.m_infoPanel.BackColor = this.BackColor;
                this.m_infoPanel.Font = this.Font;
                this.m_infoPanel.DockedAtBottom = (this.Dock == System.Windows.Forms.DockStyle.Bottom);
                this.m_infoPanel.ResetBounds();
                this.m_infoPanel.Visible = this.Visible;
                // Without a parent, the panel stays unattached until OnParentChanged adds it;
                // BringToFront makes it draw over this control and its siblings.
                if ((!(this.Parent == null)))
                {
                    this.Parent.Controls.Add(this.m_infoPanel);
                    this.m_infoPanel.BringToFront();
                }
            }
            return this.m_infoPanel;
        }
        
        /// <summary>
        /// Keeps the panel's colour in step; the HTML background colour is read from this control
        /// when the HTML is built.
        /// </summary>
        protected override void OnBackColorChanged(System.EventArgs e)
        {
            base.OnBackColorChanged(e);
            if ((!(this.m_infoPanel == null)))
            {
                this.m_infoPanel.BackColor = this.BackColor;
            }
        }
        
        /// <summary>
        /// Setting the panel's Font raises the panel's OnFontChanged, which invalidates both
        /// documents.
        /// </summary>
        protected override void OnFontChanged(System.EventArgs e)
        {
            base.OnFontChanged(e);
            if ((!(this.m_infoPanel == null)))
            {
                this.m_infoPanel.Font = this.Font;
            }
        }
        
        /// <summary>
        /// Keeps the panel's DockedAtBottom copy in step; SetHeights reads this control's Dock
        /// directly.
        /// </summary>
        protected override void OnDockChanged(System.EventArgs e)
        {
            base.OnDockChanged(e);
            if ((!(this.m_infoPanel == null)))
            {
                this.m_infoPanel.DockedAtBottom = (this.Dock == System.Windows.Forms.DockStyle.Bottom);
            }
        }
        
        /// <summary>
        /// Resizing is handled in WndProc on WM_WINDOWPOSCHANGED rather than here.
        /// </summary>
        protected override void OnResize(System.EventArgs e)
        {
            base.OnResize(e);
        }
        
        /// <summary>
        /// Painting is what creates the panel, so the panel appears on the first paint once a
        /// parent exists. The code below runs only when EnsureInfoPanel returns null, which happens
        /// in design mode.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            if ((this.EnsureInfoPanel() == null))
            {
                System.Drawing.SolidBrush bkBrush = new System.Drawing.SolidBrush(this.BackColor);
                try
                {
                    System.Drawing.Rectangle cr = this.ClientRectangle;
                    e.Graphics.FillRectangle(bkBrush, cr);
                    // One pixel is taken from width and height because DrawRectangle's right and
                    // bottom edges land on X+Width and Y+Height. A 100×20 client area outlines
                    // 0..99 × 0..19.
                    e.Graphics.DrawRectangle(System.Drawing.SystemPens.ControlDark, new System.Drawing.Rectangle(cr.X, cr.Y, (cr.Width - 1), (cr.Height - 1)));
                    e.Graphics.DrawString(this.Text, this.Font, System.Drawing.SystemBrushes.WindowText, cr, InfoControl.s_textFormat);
                }
                finally
                {
                    bkBrush.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Any call to Controls.Add on this control throws, and base is never called. The panel is
        /// kept in the parent instead.
        /// </summary>
        protected override void OnControlAdded(System.Windows.Forms.ControlEventArgs e)
        {
			throw new System.InvalidOperationException("Child controls cannot be added to InfoControl. Use the AdditionInfoControl property to provide custom information.");
        }
        
        /// <summary>
        /// When this control moves to a new parent, adding the panel to the new parent's Controls
        /// also removes it from the old parent's collection.
        /// </summary>
        protected override void OnParentChanged(System.EventArgs e)
        {
            base.OnParentChanged(e);
            if ((!(this.m_infoPanel == null)) && (!(this.Parent == null)))
            {
                this.Parent.Controls.Add(this.m_infoPanel);
                this.m_infoPanel.BringToFront();
            }
        }

		/// <summary>
		/// Base handles the message first, so Bounds already holds the new position when the layout
		/// update runs.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			base.WndProc (ref m);

            const int WM_WINDOWPOSCHANGED = 0x0047;

            // 0x0047 is the Win32 WM_WINDOWPOSCHANGED message, sent after a move or resize.
            if (m.Msg == WM_WINDOWPOSCHANGED)
            {
                // BeginInvoke queues UpdateLayout to run after this message returns. The panel's
                // ResetBounds and the resulting SetHeights then do not run inside the
                // position-change handling.
                if (m_infoPanel != null)
                    m_infoPanel.BeginInvoke(new MethodInvoker(m_infoPanel.UpdateLayout));
            }
		}

        /// <summary>
        /// Raises ToggleDisplayState; the Pinned setter calls it on every change of value.
        /// </summary>
        protected virtual void OnDisplayStateChanged(System.EventArgs e)
        {
            if (ToggleDisplayState != null)
            {
                ToggleDisplayState(this, e);
            }
        }
        
        /// <summary>
        /// Setting true raises ToggleDisplayState and swaps in the pinned image, then expands the
        /// panel. Setting false also clears AlwaysExpanded and collapses at once. AlwaysExpanded
        /// calls back into Pinned only when set to true, so the two setters do not recurse.
        /// </summary>
        [DefaultValue(false)]
        public bool Pinned
        {
            get
            {
                return m_pinned;
            }
            set
            {
                if ((m_pinned != value))
                {
                    m_pinned = value;
                    this.OnDisplayStateChanged(System.EventArgs.Empty);
                    // AlwaysExpanded keeps the panel pinned, so it must end when the panel is
                    // unpinned.
                    if ((!m_pinned))
                    {
                        this.AlwaysExpanded = false;
                    }
                    if ((m_infoPanel != null))
                    {
                        this.m_infoPanel.ToggleButton.Image = (m_pinned ? s_pinnedImage : s_unpinnedImage);
                        // UpdateHeight runs before Expand so that SetHeights, now in pinned mode,
                        // makes the owner take the current animated height straight away.
                        if (m_pinned)
                        {
                            this.m_infoPanel.UpdateHeight();
                            this.m_infoPanel.Expand();
                            return;
                        }
                        // With immediate true, hover cannot cancel this collapse, and it does not
                        // wait for the one-second delay.
                        this.m_infoPanel.Collapse(true);
                    }
                }
            }
        }
        
        /// <summary>
        /// Setting true hides the toggle button and pins the panel. Setting false only shows the
        /// button again; the control stays pinned until Pinned is cleared.
        /// </summary>
        [DefaultValue(false)]
        public bool AlwaysExpanded
        {
            get
            {
                return m_alwaysExpanded;
            }
            set
            {
                if ((m_alwaysExpanded != value))
                {
                    m_alwaysExpanded = value;
                    if ((this.m_infoPanel != null))
                    {
                        // The panel may not exist yet; its constructor reads AlwaysExpanded to set
                        // the button's first visibility.
                        this.m_infoPanel.ToggleButton.Visible = (m_alwaysExpanded == false);
                    }
                    if (m_alwaysExpanded)
                    {
                        this.Pinned = true;
                    }
                }
            }
        }
        
        /// <summary>
        /// Rescaled along with the paddings in ScaleControl; a change invalidates both documents
        /// and repaints the panel.
        /// </summary>
        [DefaultValue(0)]
        public int VerticalSpacing
        {
            get
            {
                return this.m_verticalSpacing;
            }
            set 
            {
                if ((this.m_verticalSpacing != value))
                {
                    this.m_verticalSpacing = value;
                    if ((this.m_infoPanel != null))
                    {
                        this.m_infoPanel.InvalidateText(true, true);
                        this.m_infoPanel.Invalidate();
                    }
                }
            }
        }
        
        /// <summary>
        /// Collapses at once and does not check Pinned. It does nothing when the panel does not
        /// exist or is not expanded.
        /// </summary>
        public void Collapse()
        {
            if ((this.m_infoPanel != null))
            {
                this.m_infoPanel.Collapse(true);
            }
        }

		/// <summary>
		/// Every Text change replaces HeaderText with a plain-text version, which drops any earlier
		/// formatting and clears the CopyText override.
		/// </summary>
		protected override void OnTextChanged(EventArgs e)
        {
			base.OnTextChanged (e);
			this.HeaderText = GaltaVan.Presenters.FormattedText.FromPlain(this.Text);
		}
        
        /// <summary>
        /// A new value clears the CopyText override and invalidates both documents, since the
        /// header appears in each. It then repaints and rechecks visibility.
        /// </summary>
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public GaltaVan.Presenters.FormattedText HeaderText
        {
            get 
			{
				return this.m_headerText;
			}
            set
            {
                if ((this.m_headerText != value))
                {
                    this.m_copyText = null;
                    this.m_headerText = value;
                    if ((this.m_infoPanel != null))
                    {
                        this.m_infoPanel.InvalidateText(true, true);
                        this.m_infoPanel.Invalidate();
                    }
                    this.UpdateVisibility();
                }
            }
        }
        
        /// <summary>
        /// Only the expanded document is invalidated, because the footer never appears in the
        /// collapsed HTML; the CopyFooterText override is cleared.
        /// </summary>
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public GaltaVan.Presenters.FormattedText FooterText
        {
            get
            {
                return this.m_footerText;
            }
            set
            {
                if ((this.m_footerText != value))
                {
                    this.m_copyFooterText = null;
                    this.m_footerText = value;
                    if ((this.m_infoPanel != null))
                    {
                        this.m_infoPanel.InvalidateText(false, true);
                        this.m_infoPanel.Invalidate();
                    }
                    this.UpdateVisibility();
                }
            }
        }
        
        /// <summary>
        /// Both documents are invalidated, because this text appears in the collapsed HTML and in
        /// the expanded HTML when no extra text is set.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public GaltaVan.Presenters.FormattedText HideableText
        {
			get
            {
                return this.m_hideableText;
            }
            set
            {
                if ((this.m_hideableText != value))
                {
                    this.m_hideableText = value;
                    if ((this.m_infoPanel != null))
                    {
                        this.m_infoPanel.InvalidateText(true, true);
                        this.m_infoPanel.Invalidate();
                    }
                    this.UpdateVisibility();
                }
            }
        }
        
        /// <summary>
        /// Only the expanded document is invalidated, because this text appears only when expanded;
        /// it is also part of HasExpandableContent.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public GaltaVan.Presenters.FormattedText ExtraHideableText
        {
            get
            {
                return this.m_extraHideableText;
            }
            set
            {
                if ((this.m_extraHideableText != value))
                {
                    this.m_extraHideableText = value;
                    if ((this.m_infoPanel != null))
                    {
                        this.m_infoPanel.InvalidateText(false, true);
                        this.m_infoPanel.Invalidate();
                    }
                    this.UpdateVisibility();
                }
            }
        }
        
        /// <summary>
        /// Used by the Copy command only when no browser pane exists; with a pane, the document's
        /// own selection is copied.
        /// </summary>
        public string CopyText
        {
            get
            {
                if ((this.m_copyText == null))
                {
                    return this.Text;
                }
                else
                {
                    return m_copyText;
                }
            }
            set
            {
                if ((this.m_copyText != value))
                {
                    this.m_copyText = value;
                }
            }
        }
        
        /// <summary>
        /// Appended to CopyText on a new line by the Copy command when it is non-empty.
        /// </summary>
        public string CopyFooterText
        {
            get
            {
                if ((this.m_copyFooterText == null))
                {
                    return this.FooterText.Text;
                }
                else
                {
                    return this.m_copyFooterText;
                }
            }
            set
            {
                if ((this.m_copyFooterText != value))
                {
                    this.m_copyFooterText = value;
                }
            }
        }
        
        /// <summary>
        /// False before the panel exists. Otherwise true from Expand until the collapse animation
        /// reaches zero, so it stays true while collapsing.
        /// </summary>
        public bool IsExpanded
        {
			get
            {
                return (((this.m_infoPanel != null) 
                            && this.m_infoPanel.IsExpanded));
            }
        }
        
        /// <summary>
        /// Called by InfoPanel.UpdateHeight with the collapsed height and the animated height. When
        /// pinned, the owner takes the full height and the panel covers it exactly. Otherwise the
        /// owner keeps only the collapsed height in layout, and the panel takes the taller height,
        /// overlapping siblings.
        /// </summary>
        private void SetHeights(int HideHeight, int DisplayHeight)
        {
            if ((m_pinned == true))
            {
                Height = DisplayHeight;
                m_infoPanel.Bounds = Bounds;
				return;
            }
            else
            {
                Height = HideHeight;
            }
            // Unpinned and bottom-docked, the panel grows upwards from the owner's bottom edge.
            // For example, Top 300 and Height 40 give Bottom 340; a DisplayHeight of 120 puts the
            // panel at Y 220 with height 120.
            Rectangle controlBounds = Bounds;
            if ((Dock == DockStyle.Bottom))
            {
                controlBounds = new Rectangle(controlBounds.Left, (controlBounds.Bottom - DisplayHeight), controlBounds.Width, DisplayHeight);
            }
            else
            {
                // Unpinned at any other dock, the panel keeps the owner's top edge and grows
                // downwards.
                controlBounds = new Rectangle(controlBounds.Left, controlBounds.Top, controlBounds.Width, DisplayHeight);
            }
            m_infoPanel.Bounds = controlBounds;
        }
        
		/// <summary>
		/// The panel is in the parent's Controls, not this control's, so base disposal does not
		/// reach it; it is disposed and cleared here.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.m_infoPanel != null))
			{
				this.m_infoPanel.Dispose();
				this.m_infoPanel = null;
			}
			base.Dispose (disposing);
		}
        
        /// <summary>
        /// Rebuilds content when the panel exists. Otherwise it creates the panel, and ResetBounds
        /// runs UpdateContent; in design mode nothing is created.
        /// </summary>
        void GaltaVan.UI.IDisplayStateListener.OnShow()
        {
            if ((m_infoPanel != null))
            {
                m_infoPanel.UpdateContent();
            }
            else
            {
                this.EnsureInfoPanel();
            }
        }
        
        /// <summary>
        /// Disposes only the browser pane, keeping the cached HTML and measurements; the next
        /// RefreshContent recreates the pane through EnsureBrowser.
        /// </summary>
        void GaltaVan.UI.IDisplayStateListener.OnHide()
        {
            if ((m_infoPanel != null))
            {
                m_infoPanel.ReleaseBrowser();
            }
        }
        
        /// <summary>
        /// Renders the owner's texts as HTML in an embedded pane. It keeps a cached collapsed
        /// document and a cached expanded document, each with measured bounds and a valid flag. It
        /// animates between their heights and handles the Copy command for its context menu.
        /// </summary>
        private sealed class InfoPanel : System.Windows.Forms.Control, GaltaVan.UI.IUICommandListener
        {
            /// <summary>
            /// A string.Format template: {0} background, {1} foreground, {2} font family, {3} font
            /// size in points. The CSS braces are doubled so formatting leaves single braces. The
            /// builders format with InvariantCulture, so a size such as 8.25 keeps a dot whatever
            /// the user's culture.
            /// </summary>
            private const string HTML_START = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">\r\n<html xmlns=\"http://www.w3.org/1999/xhtml\">\r\n<head>\r\n    <title></title>\r\n    <style type=\"text/css\">\r\n        img {{vertical-align:middle; margin-right: 2pt;}}\r\n        .hidden {{display: none}}\r\n        h2 {{ font-size: {3}pt; margin-bottom: 0pt; margin-top: 0pt; font-weight: normal;}}\r\n        p  {{ margin-top: 4pt; margin-bottom: 4pt}}\r\n\t\t.divider {{ margin-top: 4pt; clear: both; border-bottom: 1px solid #c0c0c0; }}\r\n    </style>\r\n</head>\r\n<body style=\"padding: 0px; margin: 0px; background-color: {0}; color: {1}; font-family: '{2}'; font-size: {3}pt; cursor: default;\">";
            
            /// <summary>
            /// Inserted only between sections that are actually emitted.
            /// </summary>
            private const string HTML_DIVIDER = "<div class=\"divider\"></div>\r\n";
            
            private InfoControl m_owner;
            
            /// <summary>
            /// Set when HTML is loaded through DocumentText, because that load finishes later
            /// through DocumentCompleted. Cleared when an existing document is rewritten in place,
            /// where OnDocumentReady runs at once.
            /// </summary>
            private bool m_waitForDocument;
            
            /// <summary>
            /// Panel-sized rectangle whose Height is the collapsed body height plus
            /// ContentPadding.Vertical, set by MeasureDocument.
            /// </summary>
            private System.Drawing.Rectangle m_collapsedBounds;
            
            /// <summary>
            /// True once MeasureDocument has measured the current collapsed HTML.
            /// InvalidateText(true, ...) and ResetBounds clear it.
            /// </summary>
            private bool m_collapsedValid;
            
            /// <summary>
            /// Cached collapsed document; null tells RefreshContent to rebuild it with
            /// BuildCollapsedHtml. MeasureDocument also compares the loaded DocumentText with it to
            /// tell which document is showing.
            /// </summary>
            private string m_collapsedHtml;
            
            /// <summary>
            /// Expanded counterpart of m_collapsedBounds; its Height may be clamped to the owner's
            /// DisplayHeight.
            /// </summary>
            private System.Drawing.Rectangle m_expandedBounds;
            
            /// <summary>
            /// True once the expanded document has been measured, or copied from the collapsed one
            /// when nothing extra exists to show.
            /// </summary>
            private bool m_expandedValid;
            
            /// <summary>
            /// Cached expanded document, also compared against DocumentText by MeasureDocument;
            /// null means BuildExpandedHtml must run again.
            /// </summary>
            private string m_expandedHtml;
            
            /// <summary>
            /// Set when the expanded document overflowed DisplayHeight; reapplied whenever the
            /// expanded document is shown again.
            /// </summary>
            private bool m_expandedScrollBars;
            
            /// <summary>
            /// Copy of whether the owner is docked to the bottom, kept in step by the owner.
            /// </summary>
            internal bool DockedAtBottom;
            
            /// <summary>
            /// True from Expand until the collapse animation finishes; the owner's IsExpanded reads
            /// it.
            /// </summary>
            internal bool IsExpanded;
            
            /// <summary>
            /// Animation position from 0 (collapsed) to 1 (expanded), moved by 0.2 per timer tick.
            /// </summary>
            private float m_expandFraction;
            
            /// <summary>
            /// Once DateTime.Now passes this time, the timer starts collapsing; DateTime.MaxValue
            /// means no collapse is scheduled.
            /// </summary>
            private System.DateTime m_hoverEvaluateTime;
            
            /// <summary>
            /// While set, each timer tick lowers m_expandFraction; OnShowHover clears it unless the
            /// collapse is forced.
            /// </summary>
            private bool m_collapsing;
            
            /// <summary>
            /// Set by Collapse(true), which stops OnShowHover from cancelling the collapse; cleared
            /// when the collapse finishes.
            /// </summary>
            private bool m_forceCollapse;
            
            /// <summary>
            /// True from WriteDocument until OnDocumentReady. A RefreshContent call in that window
            /// only sets m_refreshPending.
            /// </summary>
            private bool m_documentUpdating;
            
            /// <summary>
            /// Makes OnDocumentReady run RefreshContent again instead of measuring a document that
            /// is already out of date.
            /// </summary>
            private bool m_refreshPending;
            
            /// <summary>
            /// True while a document written with enableScrollBars is showing; its scroll offset is
            /// saved before it is replaced or released.
            /// </summary>
            private bool m_trackScrollPosition;
            
            /// <summary>
            /// Its three events are wired to OnShowHover, OnHideHover and OnFinishHover in the
            /// constructor.
            /// </summary>
            private eU m_hoverHandler;
            
            /// <summary>
            /// Null until EnsureBrowser and again after ReleaseBrowser or Dispose, so each use
            /// checks it first.
            /// </summary>
            private YBi m_infoPane;
            
            /// <summary>
            /// Restored by OnDocumentReady when the expanded document is shown with scroll bars;
            /// reset to 0 when the expanded text is invalidated.
            /// </summary>
            private int m_savedScrollTop;
            
            /// <summary>
            /// Handed to the pane as ObjectForScripting so the page's script can reach LinkClicked.
            /// </summary>
            private InfoControl.ScriptingObject m_scriptingObject;
            
            /// <summary>
            /// Re-entry guard for UpdateHeight; it returns early only when the panel is docked Left
            /// or Right.
            /// </summary>
            internal bool m_inHeightUpdate;
            
            /// <summary>
            /// Starts at 0, so the first UpdateLayout with a non-zero owner width runs ResetBounds.
            /// </summary>
            private int m_lastOwnerWidth;
            
            private System.Drawing.StringFormat m_textFormat = new System.Drawing.StringFormat(System.Drawing.StringFormat.GenericDefault);
            
            /// <summary>
            /// Drives both the expand/collapse animation and the delayed-collapse polling; the
            /// interval is set to 20 ms in the constructor.
            /// </summary>
            private System.Windows.Forms.Timer m_timer = new System.Windows.Forms.Timer();
            
            /// <summary>
            /// Internal so the owner can swap its image and visibility when Pinned or
            /// AlwaysExpanded change.
            /// </summary>
            internal System.Windows.Forms.Button ToggleButton = new System.Windows.Forms.Button();
            
            /// <summary>
            /// Wires the toggle button, the 20 ms timer, a context menu built by Yed.e around the
            /// single COPY command, and the hover handler's events. The button's starting bounds
            /// are replaced by PositionToggleButton on the first refresh.
            /// </summary>
            internal InfoPanel(InfoControl owner)
            {
                this.m_owner = owner;
                this.ToggleButton.TabStop = false;

                // The panel takes focus on mouse down, and the focus outline in OnPaint depends on
                // it.
                this.TabStop = true;
                m_scriptingObject = new InfoControl.ScriptingObject(owner);
                this.SetStyle((System.Windows.Forms.ControlStyles.ResizeRedraw | System.Windows.Forms.ControlStyles.Selectable), true);
                this.DoubleBuffered = true;
                this.m_textFormat.FormatFlags = (this.m_textFormat.FormatFlags | System.Drawing.StringFormatFlags.NoWrap);
                this.ToggleButton.Click += this.OnToggleButtonClick;
                this.ToggleButton.Image = InfoControl.s_unpinnedImage;
                this.ToggleButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
                this.ToggleButton.Bounds = new System.Drawing.Rectangle(120, 2, 14, 14);
                this.ToggleButton.Visible = (owner.AlwaysExpanded == false);
                this.Controls.Add(this.ToggleButton);
                this.m_timer.Interval = 20;
                this.m_timer.Tick += this.OnTimerTick;
                // This panel is passed as the command listener, so the UpdateCommand and
                // ProcessCommand below serve the menu's Copy entry.
                this.ContextMenu = Yed.e(this, new GaltaVan.UI.CommandData[] {
                            new GaltaVan.UI.CommandData(GaltaVan.UI.UICommand.COPY, "Copy")}, this);
                this.m_hoverHandler = new eU(this);
                this.m_hoverHandler.g += this.OnShowHover;
                this.m_hoverHandler.k += this.OnHideHover;
                this.m_hoverHandler.W += this.OnFinishHover;
            }
			
            /// <summary>
            /// Scales the owner's paddings and vertical spacing along with the control: height
            /// factors for top and bottom, width factors for left and right. For example, a height
            /// factor of 1.5 turns a content padding of 4 into 6. The fields are written directly,
            /// bypassing the setters, so no invalidation happens here.
            /// </summary>
            protected override void ScaleControl(System.Drawing.SizeF factor, BoundsSpecified specified)
            {
                base.ScaleControl(factor, specified);

                Padding padding = m_owner.m_outerPadding;
				Padding padding2 = m_owner.m_contentPadding;
				
                // Only the dimensions being scaled are touched, so a width-only scale leaves the
                // vertical values unchanged.
                if (((specified & BoundsSpecified.Height) != BoundsSpecified.None))
                {
                    m_owner.m_verticalSpacing = ((int)(Math.Round((double)(m_owner.m_verticalSpacing * factor.Height))));
                    padding.Top = ((int)(Math.Round(((double)(padding.Top) * factor.Height))));
                    padding.Bottom = ((int)(Math.Round(((double)(padding.Bottom) * factor.Height))));
                    
                    padding2.Top = ((int)(Math.Round(((double)(padding2.Top) * factor.Height))));
                    padding2.Bottom = ((int)(Math.Round(((double)(padding2.Bottom) * factor.Height))));
                }
                if (((specified & BoundsSpecified.Width) != BoundsSpecified.None))
                {
                    padding.Left = ((int)(Math.Round(((double)(padding.Left) * factor.Width))));
                    padding.Right = ((int)(Math.Round(((double)(padding.Right) * factor.Width))));

                    padding2.Left = ((int)(Math.Round(((double)(padding2.Left) * factor.Width))));
                    padding2.Right = ((int)(Math.Round(((double)(padding2.Right) * factor.Width))));
                }
                m_owner.m_outerPadding = padding;
                m_owner.m_contentPadding = padding2;
            }

            /// <summary>
            /// Reads false when no pane exists; the setter does nothing in that case and sets the
            /// pane's M flag only around the change.
            /// </summary>
            private bool ScrollBarsEnabled
            {
                get
                {
                    if ((this.m_infoPane == null))
                    {
                        return false;
                    }
                    else
                    {
                        return this.m_infoPane.ScrollBarsEnabled;
                    }
                }
                set
                {
                    if ((this.m_infoPane != null))
                    {
                        this.m_infoPane.M = true;
                        this.m_infoPane.ScrollBarsEnabled = value;
                        this.m_infoPane.M = false;
                    }
                }
            }
            
            /// <summary>
            /// Empty when no pane exists; otherwise the pane's current DocumentText.
            /// </summary>
            private string CurrentDocumentText
            {
                get
                {
                    if ((this.m_infoPane == null))
                    {
                        return "";
                    }
                    else
                    {
                        return this.m_infoPane.DocumentText;
                    }
                }
            }
            
            /// <summary>
            /// Saves the scroll offset of the outgoing document when it was a tracked expanded one,
            /// then records whether the new document should be tracked. A pane without a Document
            /// gets DocumentText and waits for DocumentCompleted. An existing Document is reopened
            /// and written in place, and OnDocumentReady then runs before this method returns.
            /// </summary>
            private void WriteDocument(string html, bool enableScrollBars)
            {
                if ((this.m_infoPane != null))
                {
                    this.m_documentUpdating = true;
                    // This must run before m_trackScrollPosition is overwritten, because it refers
                    // to the document being replaced.
                    if (this.m_trackScrollPosition)
                    {
                        this.m_savedScrollTop = this.ScrollTop;
                    }
                    this.m_trackScrollPosition = enableScrollBars;
                    if ((this.m_infoPane.Document == null))
                    {
                        this.m_waitForDocument = true;
                        this.m_infoPane.DocumentText = html;
                    }
                    else
                    {
                        // Clearing the flag stops a later DocumentCompleted from measuring this
                        // document a second time.
                        this.m_waitForDocument = false;
                        this.m_infoPane.Document.OpenNew(true);
                        this.m_infoPane.Document.Write(html);
                        this.OnDocumentReady();
                    }
                }
            }
            
            /// <summary>
            /// Combines the measurements into the animated height and hands it to the owner's
            /// SetHeights.
            /// </summary>
            internal void UpdateHeight()
            {
                // Returns early unless the needed measurements exist: the collapsed one unless
                // fully expanded, and the expanded one unless fully collapsed.
                if (((this.m_collapsedValid == false) 
                            && (this.m_expandFraction != 1f)))
                {
                    return;
                }
                if (((this.m_expandFraction != 0f) 
                            && (this.m_expandedValid == false)))
                {
                    return;
                }
                // Only a Left or Right docked panel is protected against re-entry from the height
                // change below.
                if (this.m_inHeightUpdate)
                {
                    if (((this.Dock == System.Windows.Forms.DockStyle.Left) 
                                || (this.Dock == System.Windows.Forms.DockStyle.Right)))
                    {
                        return;
                    }
                }
                this.m_inHeightUpdate = true;
                // For collapsed 40, expanded 140 and fraction 0.4, the height is 40 + (int)(100 ×
                // 0.4) = 80. When the expanded height is not larger, the collapsed height is used.
                int controlHeight = this.m_collapsedBounds.Height;
                if ((this.m_expandedBounds.Height > controlHeight))
                {
                    controlHeight = (controlHeight + ((int)(((this.m_expandedBounds.Height - this.m_collapsedBounds.Height) 
                                        * this.m_expandFraction))));
                }
                this.m_owner.SetHeights(this.m_collapsedBounds.Height, controlHeight);
                this.m_inHeightUpdate = false;
            }
            
            /// <summary>
            /// Skipped before the handle exists or while an update is open. RefreshContent runs
            /// inside an update handle, so setters reached from it do not start a nested
            /// UpdateContent. UpdateHeight then runs either way.
            /// </summary>
            internal void UpdateContent()
            {
                if (((this.IsHandleCreated == false) 
                            || this.m_owner.m_updatingState.IsUpdating))
                {
                    // Don't start animation/document updates until the handle has been created.
                    return;
                }
                using (UpdateHandle handle = this.m_owner.m_updatingState.BeginUpdate())
                {
                    if (this.m_owner.CanShowContent)
                    {
                        this.RefreshContent();
                    }
                }
                this.UpdateHeight();
            }

            /// <summary>
            /// The header flag drops the collapsed cache and the footer flag drops the expanded
            /// cache. Setters pass (true, true) when the text shows in both documents and (false,
            /// true) when it shows only when expanded.
            /// </summary>
            internal void InvalidateText(bool headerTextChanged, bool footerTextChanged)
            {
                if ((headerTextChanged == true))
                {
                    this.m_collapsedValid = false;
                    this.m_collapsedHtml = null;
                }
                if ((footerTextChanged == true))
                {
                    this.m_expandedValid = false;
                    this.m_expandedHtml = null;
                    // A new expanded document starts at the top instead of restoring the old
                    // scroll offset.
                    this.m_savedScrollTop = 0;
                    this.m_trackScrollPosition = false;
                }
                this.UpdateContent();
            }
            
            /// <summary>
            /// Keeps the panel's Y and height, matches its X and width to the owner's client area,
            /// and marks both measurements stale, since heights depend on width.
            /// </summary>
            internal void ResetBounds()
            {
                System.Drawing.Rectangle newBounds = this.Bounds;
                System.Drawing.Rectangle canvasBounds = this.m_owner.ClientRectangle;
                newBounds.X = canvasBounds.X;
                newBounds.Width = this.m_owner.ClientRectangle.Width;
                this.Bounds = newBounds;
                this.m_collapsedValid = false;
                this.m_expandedValid = false;
                this.UpdateContent();
            }
            
            /// <summary>
            /// Puts the toggle button at ContentRight and the owner's Control.Padding top, not its
            /// OuterPadding or ContentPadding. The button is hidden when there is nothing to expand
            /// or when AlwaysExpanded is set.
            /// </summary>
            private void PositionToggleButton()
            {
                if (this.m_owner.HasExpandableContent)
                {
                    int x = this.ContentRight;
                    int y = ((this.ClientRectangle.Top + this.ToggleButton.Margin.Top) 
                                + this.m_owner.Padding.Top);
                    this.ToggleButton.Location = new System.Drawing.Point(x, y);
                    this.ToggleButton.Visible = (this.m_owner.m_alwaysExpanded == false);
                }
                else
                {
                    this.ToggleButton.Visible = false;
                }
            }
            
            /// <summary>
            /// The right edge available to content. For an owner 300 wide with Padding.Right 0, a
            /// 14-pixel button and the default Button margin of 3, the result is 300 - 14 - 0 - 3 =
            /// 283; without expandable content it is 300.
            /// </summary>
            private int ContentRight
            {
                get
                {
                    System.Windows.Forms.Padding _ = this.m_owner.Padding;
                    if (this.m_owner.HasExpandableContent)
                    {
                        return (this.m_owner.Width - this.ToggleButton.Width - _.Right - this.ToggleButton.Margin.Right);
                    }
                    else
                    {
                        return (this.m_owner.Width - _.Right);
                    }
                }
            }

            /// <summary>
            /// Creates the pane on first need, inset by ContentPadding. The pane's own context menu
            /// and drag-drop are turned off, so the panel's Copy menu shows instead. Scroll bars
            /// start off until MeasureDocument finds an overflow.
            /// </summary>
            private void EnsureBrowser()
            {
                if ((this.m_infoPane == null))
                {
                    this.m_infoPane = new YBi();
                    System.Windows.Forms.Padding padding = this.m_owner.ContentPadding;
                    this.m_infoPane.Bounds = new System.Drawing.Rectangle(padding.Left, padding.Top, (this.ContentRight - padding.Left), (this.Height - padding.Vertical));
                    this.Controls.Add(this.m_infoPane);
                    this.m_infoPane.AllowWebBrowserDrop = false;
                    this.m_infoPane.IsWebBrowserContextMenuEnabled = false;
                    this.ScrollBarsEnabled = false;
                    this.m_infoPane.DocumentCompleted += this.OnDocumentCompleted;
                    this.m_infoPane.Navigating += this.OnBrowserNavigating;
                    this.m_infoPane.Navigated += this.OnBrowserNavigated;
                    // Script in the page can call LinkClicked on the scripting object through
                    // window.external.
                    this.m_infoPane.ObjectForScripting = this.m_scriptingObject;
                    this.m_infoPane.AllowNavigation = true;
                }
            }
            
            /// <summary>
            /// Subscribed in EnsureBrowser and removed in ReleaseBrowser; it has no body.
            /// </summary>
            private void OnBrowserNavigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
            {
            }
            
            /// <summary>
            /// Saves the scroll offset while the tracked document still exists, then unhooks and
            /// disposes the pane. Clearing the flags stops a later DocumentCompleted or
            /// RefreshContent from waiting on the disposed document.
            /// </summary>
            internal void ReleaseBrowser()
            {
                if ((this.m_infoPane != null))
                {
                    if (this.m_trackScrollPosition)
                    {
                        this.m_savedScrollTop = this.ScrollTop;
                        this.m_trackScrollPosition = false;
                    }
                    this.m_infoPane.Navigating -= this.OnBrowserNavigating;
                    this.m_infoPane.Navigated -= this.OnBrowserNavigated;
                    this.m_infoPane.DocumentCompleted -= this.OnDocumentCompleted;
                    this.m_infoPane.Dispose();
                    this.m_waitForDocument = false;
                    this.m_documentUpdating = false;
                    this.m_infoPane = null;
                }
            }
            
            /// <summary>
            /// Every navigation the pane starts is sent through the owner's OnNavigating, whose
            /// handlers may cancel it.
            /// </summary>
            private void OnBrowserNavigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
            {
                this.m_owner.OnNavigating(e);
            }
            
            /// <summary>
            /// Acts only on loads started through DocumentText; any later completion is ignored
            /// once the flag is cleared.
            /// </summary>
            private void OnDocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
            {
                if ((this.m_waitForDocument == true))
                {
                    this.m_waitForDocument = false;
                    this.OnDocumentReady();
                }
            }
            
            /// <summary>
            /// Ends the update window that WriteDocument opened.
            /// </summary>
            private void OnDocumentReady()
            {
                this.m_documentUpdating = false;
                // A refresh requested during the write wins, because the document just loaded may
                // already be stale.
                if (this.m_refreshPending)
                {
                    this.m_refreshPending = false;
                    this.RefreshContent();
                    this.UpdateHeight();
                    return;
                }
                // Only the expanded document written with scroll bars gets its saved offset back.
                if ((this.m_expandedScrollBars && this.m_trackScrollPosition))
                {
                    this.ScrollTop = this.m_savedScrollTop;
                }
                this.MeasureDocument();
                this.UpdateHeight();
            }

            /// <summary>
            /// Identifies the loaded document by comparing DocumentText with the two cached
            /// strings, then records its body height.
            /// </summary>
            private void MeasureDocument()
            {
                if ((this.m_infoPane == null))
                {
                    return;
                }
                else
                {
                    if ((this.m_infoPane.DocumentText == this.m_collapsedHtml))
                    {
                        System.Drawing.Rectangle iRect = this.m_infoPane.Document.Body.ClientRectangle;
                        // The pane is made 2 pixels taller than the body.
                        this.m_infoPane.Height = (iRect.Height + 2);
                        this.m_collapsedBounds = this.ClientRectangle;
                        System.Windows.Forms.Padding userPadding = this.m_owner.ContentPadding;
                        // The panel height is body height plus vertical content padding: a
                        // 30-pixel body with padding 4 top and bottom gives 38.
                        this.m_collapsedBounds.Height = (iRect.Height + userPadding.Vertical);
                        this.m_collapsedValid = true;
                        // While expanded, the collapsed measurement leads straight on to measuring
                        // the expanded document, unless there is no footer or extra text.
                        if (((this.IsExpanded == true) 
                                    && (this.m_expandedValid == false)))
                        {
                            GaltaVan.Presenters.FormattedText _footer = this.m_owner.FooterText;
                            if ((_footer.IsEmpty == false 
                                        || !(this.m_owner.ExtraHideableText.IsEmpty)))
                            {
                                if ((this.m_expandedHtml == null))
                                {
                                    this.m_expandedHtml = this.BuildExpandedHtml();
                                }
                                this.WriteDocument(this.m_expandedHtml, true);
                            }
                            else
                            {
                                // With nothing extra to show, the expanded state reuses the
                                // collapsed document and bounds and is marked valid without a
                                // second load.
                                this.m_expandedBounds = this.m_collapsedBounds;
                                this.m_expandedHtml = this.m_collapsedHtml;
                                this.m_expandedValid = true;
                            }
                        }
                    }
                    else
                    {
                        if ((this.m_infoPane.DocumentText == this.m_expandedHtml))
                        {
                            System.Drawing.Rectangle iRect = this.m_infoPane.Document.Body.ClientRectangle;
                            this.m_expandedBounds = this.ClientRectangle;
                            System.Windows.Forms.Padding userPadding = this.m_owner.ContentPadding;
                            this.m_expandedBounds.Height = (iRect.Height + userPadding.Vertical);
                            // On the first overflow, scroll bars are turned on and the document is
                            // rewritten and measured again. On the second pass the height is
                            // clamped. For example, with DisplayHeight 200 and a 308-pixel
                            // document, the second pass gives height 200 and pane height 192.
                            if ((this.m_expandedBounds.Height > m_owner.DisplayHeight))
                            {
                                if ((this.ScrollBarsEnabled == false))
                                {
                                    this.m_expandedScrollBars = true;
                                    this.ScrollBarsEnabled = true;
                                    this.WriteDocument(this.m_expandedHtml, true);
                                    return;
                                }
                                else
                                {
                                    this.m_expandedBounds.Height = m_owner.DisplayHeight;
                                }
                            }
                            // The pane fills the expanded height minus the content padding.
                            this.m_infoPane.Height = (this.m_expandedBounds.Height - userPadding.Vertical);
                            this.m_expandedValid = true;
                        }
                    }
                }
            }
            
            /// <summary>
            /// Picks which document to load for the current state, or defers when a write is still
            /// in progress.
            /// </summary>
            private void RefreshContent()
            {
                if ((this.m_documentUpdating == true))
                {
                    this.m_refreshPending = true;
                    return;
                }
                // Nothing is loaded while the panel is hidden; the next UpdateContent after it
                // becomes visible does the work.
                if (this.Visible)
                {
                    this.EnsureBrowser();
                    // The pane's width is fitted again on each refresh, because ContentRight
                    // changes when the toggle button appears or disappears.
                    System.Drawing.Rectangle infoBounds = new System.Drawing.Rectangle(this.m_infoPane.Left, this.m_infoPane.Top, (this.ContentRight - m_owner.ContentPadding.Right - this.m_infoPane.Left), this.m_infoPane.Height);
                    this.m_infoPane.Bounds = infoBounds;
                    this.PositionToggleButton();
                    bool expandedWindow = false;
                    // The collapsed document needs loading when its measurement is stale, except
                    // when fully expanded with expandable content, which skips straight to the
                    // expanded path.
                    bool regularInfo = (this.m_collapsedValid == false);
                    if (((m_owner.HasExpandableContent == true) 
                                && ((this.IsExpanded == true) 
                                && (this.m_expandFraction == 1f))))
                    {
                        regularInfo = false;
                    }
                    if (regularInfo)
                    {
                        this.ScrollBarsEnabled = false;
                        if ((this.m_collapsedHtml == null))
                        {
                            this.m_collapsedHtml = this.BuildCollapsedHtml();
                        }
                        // When the same HTML is already loaded, it is only measured again rather
                        // than rewritten.
                        if ((this.m_infoPane.DocumentText != this.m_collapsedHtml))
                        {
                            this.WriteDocument(this.m_collapsedHtml, false);
                        }
                        else
                        {
                            this.MeasureDocument();
                        }
                        expandedWindow = true;
                    }
                    else
                    {
                        // The expanded document is loaded only when expanded and its measurement
                        // is stale.
                        if (((this.IsExpanded == true) 
                                    && (this.m_expandedValid == false)))
                        {
                            if ((m_owner.HasExpandableContent == true))
                            {
                                if ((this.m_expandedHtml == null))
                                {
                                    this.m_expandedHtml = this.BuildExpandedHtml();
                                }
                                this.m_expandedScrollBars = false;
                                this.ScrollBarsEnabled = false;
                                if ((this.m_infoPane.DocumentText != this.m_expandedHtml))
                                {
                                    this.WriteDocument(this.m_expandedHtml, true);
                                }
                                else
                                {
                                    this.MeasureDocument();
                                }
                                expandedWindow = true;
                            }
                            else
                            {
                                // Without expandable content, the expanded view is the collapsed
                                // document.
                                this.m_expandedHtml = this.m_collapsedHtml;
                                m_expandedBounds = this.m_collapsedBounds;
                            }
                        }
                    }
                    // When neither loading pass ran, this makes the displayed document match the
                    // current state without measuring again.
                    if ((expandedWindow == false))
                    {
                        if (this.IsExpanded && !string.IsNullOrEmpty(this.m_expandedHtml))
                        {
                            this.ScrollBarsEnabled = this.m_expandedScrollBars;
                            if (this.m_infoPane.DocumentText != this.m_expandedHtml)
                            {
                                this.WriteDocument(this.m_expandedHtml, true);
                                return;
                            }
                        }
                        else if (!string.IsNullOrEmpty(this.m_collapsedHtml))
                        {
                            this.ScrollBarsEnabled = false;
                            if ((this.m_infoPane.DocumentText != this.m_collapsedHtml))
                            {
                                this.WriteDocument(this.m_collapsedHtml, false);
                            }
                        }
                    }
                }
            }
            
            /// <summary>
            /// Emits the header, then the hideable text; the divider goes between them only when
            /// both exist. With an empty header and hideable text set, the body holds just the
            /// hideable text.
            /// </summary>
            private string BuildCollapsedHtml()
            {
                System.Text.StringBuilder html = new System.Text.StringBuilder();
                // The owner's colours become HTML colour strings, and the font name and point size
                // fill {2} and {3}.
                html.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, HTML_START, new object[] {
                            System.Drawing.ColorTranslator.ToHtml(this.m_owner.BackColor),
                            System.Drawing.ColorTranslator.ToHtml(this.m_owner.ForeColor),
                            this.m_owner.Font.FontFamily.Name,
                            this.m_owner.Font.SizeInPoints});
                bool headerUsed = false;
                GaltaVan.Presenters.FormattedText _header = this.m_owner.HeaderText;
                if ((_header.IsEmpty == false))
                {
                    html.Append(Vz.uB(this.m_owner.HeaderText));
                    headerUsed = true;
                }
                // Each non-empty text passes through Vz.uB before it is appended.
                if ((this.m_owner.HideableText.IsEmpty == false))
                {
                    if ((headerUsed == true))
                    {
                        html.Append(HTML_DIVIDER);
                    }
                    html.Append(Vz.uB(this.m_owner.HideableText));
                }
                html.Append("\r\n</body></html>");
                return html.ToString();
            }
            
            /// <summary>
            /// Emits the header, then the extra text if present or else the hideable text, then the
            /// footer, with a divider before any section that has one before it. Header and footer
            /// alone give header, divider, footer.
            /// </summary>
            private string BuildExpandedHtml()
            {
                System.Text.StringBuilder html = new System.Text.StringBuilder();
                html.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, HTML_START, new object[] {
                            System.Drawing.ColorTranslator.ToHtml(this.m_owner.BackColor),
                            System.Drawing.ColorTranslator.ToHtml(this.m_owner.ForeColor),
                            this.m_owner.Font.FontFamily.Name,
                            this.m_owner.Font.SizeInPoints});
                bool _headerUsed = false;
                GaltaVan.Presenters.FormattedText _header = this.m_owner.HeaderText;
                if ((_header.IsEmpty == false))
                {
                    html.Append(Vz.uB(this.m_owner.HeaderText));
                    _headerUsed = true;
                }
                // Records whether a middle section was written, so the footer divider is added
                // even when there is no header.
                bool _addDivider = false;
                GaltaVan.Presenters.FormattedText _extra = this.m_owner.ExtraHideableText;
                if ((_extra.IsEmpty == false))
                {
                    if ((_headerUsed == true))
                    {
                        html.Append(HTML_DIVIDER);
                    }
                    html.Append(Vz.uB(this.m_owner.ExtraHideableText));
                    _addDivider = true;
                }
                else
                {
                    GaltaVan.Presenters.FormattedText _hideable = this.m_owner.HideableText;
                    if ((_hideable.IsEmpty == false))
                    {
                        if ((_headerUsed == true))
                        {
                            html.Append(HTML_DIVIDER);
                        }
                        html.Append(Vz.uB(this.m_owner.HideableText));
                        _addDivider = true;
                    }
                }
                // The footer is always last and only appears in this document.
                if ((this.m_owner.FooterText.IsEmpty == false))
                {
                    if (((_headerUsed == true) 
                                || (_addDivider == true)))
                    {
                        html.Append(HTML_DIVIDER);
                    }
                    html.Append(Vz.uB(this.m_owner.FooterText));
                }
                html.Append("\r\n</body></html>");
                return html.ToString();
            }

            /// <summary>
            /// Does nothing when already expanded. It clears any scheduled collapse and starts the
            /// timer that animates m_expandFraction up from its current value, then raises the
            /// owner's Expanding with this panel as sender.
            /// </summary>
            internal void Expand()
            {
                if ((this.IsExpanded == false))
                {
                    this.IsExpanded = true;
                    // MaxValue here means the timer will not start collapsing until a collapse is
                    // scheduled.
                    this.m_hoverEvaluateTime = System.DateTime.MaxValue;
                    this.m_timer.Enabled = true;
                    if ((this.m_owner.Expanding != null))
                    {
                        this.m_owner.Expanding(this, System.EventArgs.Empty);
                    }
                    this.m_hoverHandler.Kf();
                    // A stale expanded document is rebuilt through RefreshContent; a valid one is
                    // written again with its saved scroll-bar setting.
                    if ((this.Visible))
                    {
                        if ((this.m_expandedValid == false))
                        {
                            this.RefreshContent();
                        }
                        else
                        {
                            this.ScrollBarsEnabled = this.m_expandedScrollBars;
                            this.WriteDocument(this.m_expandedHtml, true);
                        }
                    }
                }
            }
            
            /// <summary>
            /// Cancels a scheduled or running collapse when unpinned and expanded; a forced
            /// collapse from Collapse(true) cannot be cancelled.
            /// </summary>
            private void OnShowHover(object sender, System.EventArgs e)
            {
                if (((this.m_owner.Pinned == false) 
                            && ((this.IsExpanded == true) 
                            && (this.m_forceCollapse == false))))
                {
                    this.m_collapsing = false;
                    this.m_hoverEvaluateTime = System.DateTime.MaxValue;
                }
            }
            
            /// <summary>
            /// Converts the screen mouse position to panel coordinates and lets CheckHoverExpand
            /// decide whether to expand.
            /// </summary>
            private void OnFinishHover(object sender, System.EventArgs e)
            {
                System.Drawing.Point pos = this.PointToClient(System.Windows.Forms.Control.MousePosition);
                this.CheckHoverExpand(pos);
            }
            
            /// <summary>
            /// Hides the DevExpress default tooltip hint. Unless pinned, it starts a non-immediate
            /// collapse, which hover can still cancel.
            /// </summary>
            private void OnHideHover(object sender, System.ComponentModel.CancelEventArgs e)
            {
                DevExpress.Utils.ToolTipController.DefaultController.HideHint();
                if (this.m_owner.Pinned == false)
                {
                    this.Collapse(false);
                }
            }
            
            /// <summary>
            /// Does nothing unless expanded. A non-immediate collapse while m_collapseImmediately
            /// is false is scheduled one second out, and the timer polls until then. Otherwise the
            /// force flag is recorded and one tick runs at once.
            /// </summary>
            internal void Collapse(bool immediate)
            {
                if ((this.IsExpanded == true))
                {
                    this.m_hoverEvaluateTime = System.DateTime.Now;
                    if (((immediate == false) 
                                && (this.m_owner.m_collapseImmediately == false)))
                    {
                        // The timer keeps running and starts collapsing once DateTime.Now passes
                        // this time.
                        this.m_hoverEvaluateTime = (this.m_hoverEvaluateTime + System.TimeSpan.FromSeconds(1));
                    }
                    else
                    {
                        // Only an immediate collapse is forced; Collapse(false) with
                        // m_collapseImmediately true starts now but can still be cancelled by
                        // hover.
                        this.m_forceCollapse = immediate;
                        this.OnTimerTick(this, System.EventArgs.Empty);
                    }
                    this.m_timer.Enabled = true;
                }
            }
            
            protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
            {
                base.OnMouseMove(e);
            }
            
            protected override void OnMouseEnter(System.EventArgs e)
            {
                base.OnMouseEnter(e);
            }
            
            protected override void OnMouseLeave(System.EventArgs e)
            {
                base.OnMouseLeave(e);
            }
            
            /// <summary>
            /// Hovering over an image with non-empty alt text does not expand the panel. Anywhere
            /// else, an unpinned panel is brought to the front and expanded.
            /// </summary>
            private void CheckHoverExpand(System.Drawing.Point mousePos)
            {
                if ((this.m_infoPane != null) && (this.m_infoPane.Document != null))
                {
                    // The point is converted from panel coordinates to screen and then to pane
                    // coordinates, because the pane is inset by the content padding.
                    System.Drawing.Point docMousePos = m_infoPane.PointToClient(PointToScreen(mousePos));
                    System.Windows.Forms.HtmlElement elem = m_infoPane.Document.GetElementFromPoint(docMousePos);
                    if (((elem != null) 
                                && (elem.TagName.Equals("img", System.StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(elem.GetAttribute("alt")))))
                    {
                        return;
                    }
                }
                // A pinned panel is already expanded and keeps its place in the z-order.
                if ((this.m_owner.Pinned == false))
                {
                    this.BringToFront();
                    this.Expand();
                }
            }
            
            /// <summary>
            /// The font name and size are written into the HTML template, so both cached documents
            /// are rebuilt.
            /// </summary>
            protected override void OnFontChanged(System.EventArgs e)
            {
                base.OnFontChanged(e);
                this.InvalidateText(true, true);
            }
            
            /// <summary>
            /// UpdateContent returns early until the handle exists, so this is the first point
            /// where content can load.
            /// </summary>
            protected override void OnHandleCreated(System.EventArgs e)
            {
                base.OnHandleCreated(e);
                // Takes an update handle and releases it at once, before content is loaded.
                using (UpdateHandle handle = this.m_owner.m_updatingState.BeginUpdate())
                {
                }
                this.UpdateContent();
                this.BringToFront();
            }
            
            /// <summary>
            /// Passes the client rectangle to yn with a ControlDark pen of the system border width.
            /// When focused, it also passes the same rectangle inset by one pixel. Once any part of
            /// the expansion has begun, a raised 3D bump border is drawn on top.
            /// </summary>
            protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
            {
                System.Drawing.Rectangle clientRect = this.ClientRectangle;
                using (o.YF graphics = new o.YF(e.Graphics))
                {
                    System.Drawing.RectangleF borderRect = clientRect;
                    int borderWidth = System.Windows.Forms.SystemInformation.BorderSize.Width;
                    using (o.YU borderPen = new o.YU(System.Drawing.SystemColors.ControlDark, borderWidth))
                    {
                        graphics.yn(borderPen, borderRect);
                        if (this.Focused)
                        {
                            System.Drawing.RectangleF focusRect = borderRect;
                            focusRect.Inflate(-1f, -1f);
                            graphics.yn(borderPen, focusRect);
                        }
                    }
                }
                if ((this.m_expandFraction > 0f))
                {
                    System.Windows.Forms.ControlPaint.DrawBorder3D(e.Graphics, clientRect, System.Windows.Forms.Border3DStyle.Bump);
                }
            }
            
            protected override void OnResize(System.EventArgs e)
            {
                base.OnResize(e);
            }
            
            /// <summary>
            /// Repaints so the focus outline in OnPaint appears.
            /// </summary>
            protected override void OnGotFocus(System.EventArgs e)
            {
                base.OnGotFocus(e);
                this.Invalidate();
            }
            
            /// <summary>
            /// Repaints so the focus outline is removed.
            /// </summary>
            protected override void OnLostFocus(System.EventArgs e)
            {
                base.OnLostFocus(e);
                this.Invalidate();
            }
            
            /// <summary>
            /// Clicking takes focus, which the focus outline depends on.
            /// </summary>
            protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
            {
                base.OnMouseDown(e);
                this.Focus();
            }
            
            /// <summary>
            /// Disposes the pane, timer, context menu and hover handler. The toggle button is a
            /// child control and is disposed through base.Dispose.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if ((this.m_infoPane != null))
                    {
                        this.m_infoPane.Dispose();
                        this.m_infoPane = null;
                    }
                    this.m_timer.Dispose();
                    if ((this.ContextMenu != null))
                    {
                        this.ContextMenu.Dispose();
                        this.ContextMenu = null;
                    }
                    if ((this.m_hoverHandler != null))
                    {
                        this.m_hoverHandler.Dispose();
                        this.m_hoverHandler = null;
                    }
                }
                base.Dispose(disposing);
            }
            
            /// <summary>
            /// Expanding from 0 takes five 0.2 steps (about 100 ms at 20 ms), clamped at 1.
            /// Collapsing subtracts 0.2 until the value drops below zero, which resets the state,
            /// stops the timer and raises Collapsed. Once fully expanded with no collapse
            /// scheduled, the timer stops.
            /// </summary>
            private void OnTimerTick(object sender, System.EventArgs e)
            {
                if (this.IsExpanded)
                {
                    // A scheduled collapse begins on the first tick after its time has passed.
                    if ((System.DateTime.Now > this.m_hoverEvaluateTime))
                    {
                        this.m_collapsing = true;
                    }
                    bool changed = false;
                    if (this.m_collapsing)
                    {
                        this.m_expandFraction -= 0.2f;
                        if ((this.m_expandFraction < 0f))
                        {
                            this.IsExpanded = false;
                            this.m_expandFraction = 0f;
                            this.m_collapsing = false;
                            this.m_forceCollapse = false;
                            this.m_hoverEvaluateTime = System.DateTime.MaxValue;
                            this.m_timer.Enabled = false;
                            if ((this.m_owner.Collapsed != null))
                            {
                                this.m_owner.Collapsed(this, System.EventArgs.Empty);
                            }
                            // The pane is switched back to the collapsed document without scroll
                            // bars once the animation ends.
                            if ((this.m_infoPane != null))
                            {
                                this.ScrollBarsEnabled = false;
                                this.WriteDocument(this.m_collapsedHtml, false);
                            }
                        }
                        changed = true;
                    }
                    else if ((this.m_expandFraction < 1f))
                    {
                        this.m_expandFraction += 0.2f;
                        if ((this.m_expandFraction > 1f))
                        {
                            this.m_expandFraction = 1f;
                        }
                        changed = true;
                    }
                    else if ((this.m_hoverEvaluateTime == System.DateTime.MaxValue))
                    {
                        this.m_timer.Enabled = false;
                    }
                    // A stale measurement is rebuilt through RefreshContent instead of resizing
                    // with out-of-date heights.
                    if (changed)
                    {
                        if (((this.m_expandedValid == false) 
                                    || (this.m_collapsedValid == false)))
                        {
                            this.RefreshContent();
                            return;
                        }
                        this.UpdateHeight();
                        this.Refresh();
                    }
                }
            }
            
            /// <summary>
            /// Flipping Pinned makes the owner's setter expand or collapse the panel and swap the
            /// button image.
            /// </summary>
            private void OnToggleButtonClick(object sender, System.EventArgs e)
            {
                this.m_owner.Pinned = !this.m_owner.Pinned;
            }
            
            /// <summary>
            /// Enables only the COPY command and returns false for any other command, marking it
            /// unhandled here.
            /// </summary>
            public bool UpdateCommand(GaltaVan.UI.UICommand command, GaltaVan.UI.CommandUpdater updater)
            {
                if (object.ReferenceEquals(command, GaltaVan.UI.UICommand.COPY))
                {
                    updater.Enabled = true;
                    return true;
                }
                return false;
            }
            
            /// <summary>
            /// With a pane, the document's own Copy command copies the current selection. Without
            /// one, it copies CopyText plus CopyFooterText on a new line: "Name" and "Id 7" become
            /// "Name", a line break, then "Id 7".
            /// </summary>
            public bool ProcessCommand(GaltaVan.UI.UICommand command, GaltaVan.UI.CommandState state)
            {
                if (object.ReferenceEquals(command, GaltaVan.UI.UICommand.COPY))
                {
                    if ((this.m_infoPane != null))
                    {
                        this.m_infoPane.Document.ExecCommand("Copy", false, null);
                    }
                    else
                    {
                        string text = this.m_owner.CopyText;
                        if ((this.m_owner.CopyFooterText.Length > 0))
                        {
                            text = (text + System.Environment.NewLine + this.m_owner.CopyFooterText);
                        }
                        GaltaVan.UI.ClipboardHelper.SetDataObject(text);
                    }
                    return true;
                }
                return false;
            }
            
            /// <summary>
            /// A change of owner width needs a full reset and remeasure; otherwise only the height
            /// is applied again.
            /// </summary>
            internal void UpdateLayout()
            {
                if ((this.m_owner.Width != this.m_lastOwnerWidth))
                {
                    this.ResetBounds();
                }
                else
                {
                    this.UpdateHeight();
                }
                this.m_lastOwnerWidth = this.m_owner.Width;
            }
            
            /// <summary>
            /// Reads and writes the scroll offset of the single HTML element. It reads 0, and
            /// ignores writes, when there is no pane or document or the element count is not
            /// exactly 1.
            /// </summary>
            internal int ScrollTop
            {
                get
                {
                    if (((this.m_infoPane != null) 
                                && (this.m_infoPane.Document != null)))
                    {
                        System.Windows.Forms.HtmlElementCollection elements = this.m_infoPane.Document.GetElementsByTagName("HTML");
                        if (((elements != null) 
                                    && (elements.Count == 1)))
                        {
                            return elements[0].ScrollTop;
                        }
                    }
                    return 0;
                }
                set
                {
                    if (((this.m_infoPane != null) 
                                && (this.m_infoPane.Document != null)))
                    {
                        System.Windows.Forms.HtmlElementCollection elements = this.m_infoPane.Document.GetElementsByTagName("HTML");
                        if (((elements != null) 
                                    && (elements.Count == 1)))
                        {
                            elements[0].ScrollTop = value;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Pairs an image with a header string; both are set only by the constructor.
        /// </summary>
        private sealed class ImageHeader
        {
			internal System.Drawing.Image m_image;

            internal string m_headerString;
            
            internal ImageHeader(System.Drawing.Image image, string headerString)
            {
                this.m_image = image;
                this.m_headerString = headerString;
            }
        }
        
        /// <summary>
        /// Must be COM-visible to serve as the pane's ObjectForScripting; page script reaches it
        /// through window.external.
        /// </summary>
        [ComVisible(true)]
        public class ScriptingObject
        {
            private InfoControl m_owner;
            
            internal ScriptingObject(InfoControl owner)
            {
                m_owner = owner;
            }
            
            /// <summary>
            /// Sends the link through the owner's navigation events and returns false whatever the
            /// handlers set on Cancel.
            /// </summary>
            public bool LinkClicked(string link)
            {
                // new Uri(string) needs an absolute URI and throws UriFormatException for a
                // relative or malformed link.
                m_owner.OnNavigating(new System.Windows.Forms.WebBrowserNavigatingEventArgs(new System.Uri(link), ""));
                return false;
            }
        }
    }
}
