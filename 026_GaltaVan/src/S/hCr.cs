/*
 * Shows a collapsible block of formatted text. The outer control holds the texts, margins and
 * expand state. A nested panel is created on first need and placed in the same parent on top of
 * it. The panel turns the texts into HTML, loads that HTML into an embedded browser, measures the
 * rendered body and calls SetBoundsAndHeight to size both controls. Hover, mouse-leave and the
 * Expanded property move an alpha value through a 20 ms timer, and the panel height is
 * interpolated between a short main view and a taller hover view by that alpha. Link navigation
 * inside the browser comes back through the owner's Navigating and AnchorClicked events.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using Debug = System.Diagnostics.Debug;

using GaltaVan.Presenters;
using System.Runtime.InteropServices;
using GaltaVan.UI;
using System.ComponentModel.Design;

namespace S
{
    /// <summary>
    /// Owner control. At run time it paints nothing itself, because the panel is given the same
    /// bounds and covers it. It only draws a placeholder when no panel can be created, such as in
    /// the designer.
    /// </summary>
    public class hCr : Control, hYf,
        GaltaVan.UI.IDisplayStateListener
    {
        /// <summary>
        /// Window message that arrives after this control's size, position or z-order changes.
        /// WndProc reacts to it by resyncing the panel to the owner's width.
        /// </summary>
        private const int WM_WINDOWPOSCHANGED = 0x0047;

        /// <summary>
        /// While true, StartHideAnimation never schedules its one-second delay. No code in this
        /// class assigns it, so fades start on the call that requests them.
        /// </summary>
        private bool skipHideDelay = true;
        /// <summary>
        /// Copied and rescaled by the panel's ScaleControl. Its setter only invalidates and
        /// relayouts the panel.
        /// </summary>
        private Padding outerMargin = new Padding(1);
        /// <summary>
        /// Inset of the browser inside the panel, and the amount added to a measured body height.
        /// Example: 4 on every side with a 40 px body gives a view height of 40 + 8 = 48.
        /// </summary>
        private Padding innerMargin = new Padding(4);
        /// <summary>
        /// Cap on the hover view height. When the measured hover height goes past it, scroll bars
        /// are turned on and the height is clipped. int.MaxValue means no cap.
        /// </summary>
        private int maximumHeight = int.MaxValue;
        /// <summary>
        /// Static images swapped onto the panel's collapse button whenever Expanded changes. The
        /// constructor starts the button on collapsedImage.
        /// </summary>
        private static readonly Bitmap expandedImage = GaltaVan.UI.ImageLoader.MakeTransparent(hgI.XI);
        private static readonly Bitmap collapsedImage = GaltaVan.UI.ImageLoader.MakeTransparent(hgI.Xu);

        /// <summary>
        /// UpdateBoundsAndText returns at once while this reports IsUpdating. BeginUpdate returns
        /// an UpdateHandle, and the panel disposes that handle through using blocks to close its
        /// own scope.
        /// </summary>
        private UpdatingState updatingState = new UpdatingState();
        /// <summary>
        /// The four formatted texts start out null. Each setter compares with != and invalidates
        /// only the panel views whose HTML uses that text.
        /// </summary>
        private FormattedText mainText;
        private FormattedText footerText;
        private FormattedText hoverText;
        private FormattedText additionalInfo;
        
        /// <summary>
        /// Optional plain-text replacements used by the no-browser Copy path. They are cleared
        /// whenever the matching formatted text is replaced, so the getters fall back to the
        /// current text.
        /// </summary>
        private string mainTextAltText;
        private string additionalInfoAltText;

        /// <summary>
        /// expanded keeps the owner at the interpolated hover height. expandedFixed locks it
        /// expanded and hides the button.
        /// </summary>
        private bool expanded = false;
        private bool expandedFixed = false;
        private bool hideCollapsedControl = false;

        /// <summary>
        /// Only scaled in ScaleControl and used as a change trigger in its setter.
        /// </summary>
        private int resizeCount = 0;

        /// <summary>
        /// Top-left format used only by the placeholder drawing in OnPaint.
        /// </summary>
        private static readonly StringFormat defaultTextFormat;

        /// <summary>
        /// Null until GetInfoControl runs outside design mode. Every member here checks it for
        /// null, except SetBoundsAndHeight, which is only called from the panel itself.
        /// </summary>
        private InfoPanel infoPanel;

        /// <summary>
        /// Occurs when the control is collapsed or expanded.
        /// </summary>
        public event EventHandler CollapsedChanged;

        /// <summary>
        /// Occurs when the control requests navigation.
        /// </summary>
        public event WebBrowserNavigatingEventHandler Navigating;

        /// <summary>
        /// Raised after Navigating with an hPJ built from the target URL. If that object's b field
        /// is set once the handlers return, the navigation is cancelled.
        /// </summary>
        public event EventHandler<hPJ> AnchorClicked;

        public event EventHandler HoverInfoShown;

        public event EventHandler HoverInfoHidden;

        /// <summary>
        /// Works on a clone of GenericDefault, so changing its alignment does not touch the shared
        /// default format.
        /// </summary>
        static hCr()
        {
            defaultTextFormat = (StringFormat)StringFormat.GenericDefault.Clone();
            defaultTextFormat.Alignment = StringAlignment.Near;
            defaultTextFormat.LineAlignment = StringAlignment.Near;
        }

        #region Initialization

        /// <summary>
        /// Opaque stops the background from being erased before OnPaint. UpdateControl applies the
        /// starting visibility, and no panel exists yet at this point.
        /// </summary>
        public hCr()
        {
            SetStyle(ControlStyles.Opaque | ControlStyles.CacheText, true);

            UpdateControl();
        }

        #endregion

        /// <summary>
        /// Always returns true, so the check in UpdateBoundsAndText never stops UpdateDocument from
        /// running.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsUpdating
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Only AdditionalInfo and HoverText count here. MainText and FooterText alone leave this
        /// false, which hides the collapse button and lets the hover view reuse the main view's
        /// HTML.
        /// </summary>
        public bool HasText
        {
            get
            {
                return this.AdditionalInfo.Text.Length > 0 ||
                    !this.HoverText.IsEmpty;
            }
        }

        /// <summary>
        /// Only the hover view is invalidated, because the cap is applied only when the hover
        /// height is measured.
        /// </summary>
        public int MaximumHeight
        {
            get { return this.maximumHeight; }
            set
            {
                if (this.maximumHeight != value)
                {
                    maximumHeight = value;
                    if (infoPanel != null)
                    {
                        infoPanel.UpdateInfoControlBounds(false, true);
                    }
                }
            }
        }

        /// <summary>
        /// Pair each call with EndUpdate. While the state is updating, UpdateBoundsAndText skips
        /// its work.
        /// </summary>
        public void BeginUpdate()
        {
            updatingState.BeginUpdate();
        }

        /// <summary>
        /// Closes the scope first, so the panel's UpdateBoundsAndText, called next, is no longer
        /// blocked. Visibility is reapplied before that.
        /// </summary>
        public void EndUpdate()
        {
            updatingState.EndUpdate();

            UpdateControl();

            if (infoPanel != null)
                infoPanel.UpdateBoundsAndText();
        }

        /// <summary>
        /// Gets the margin between the control and its drop down.
        /// </summary>
        public Padding OuterMargin
        {
            get { return outerMargin; }
            set
            {
                if (outerMargin != value)
                {
                    outerMargin = value;
                    if (infoPanel != null)
                        infoPanel.UpdateInfoControlBounds(true, true);
                }
            }
        }

        /// <summary>
        /// Gets the margin around the text in the control.
        /// </summary>
        public Padding InnerMargin
        {
            get { return innerMargin; }
            set
            {
                if (innerMargin != value)
                {
                    innerMargin = value;
                    if (infoPanel != null)
                        infoPanel.UpdateInfoControlBounds(true, true);
                }
            }
        }

        /// <summary>
        /// When true, the control and its panel are hidden while the main, additional and footer
        /// texts are all empty.
        /// </summary>
        [DefaultValue(false)]
        public bool HideCollapsedControl
        {
            get
            {
                return hideCollapsedControl;
            }
            set
            {
                if (hideCollapsedControl != value)
                {
                    hideCollapsedControl = value;

                    UpdateControl();
                }
            }
        }

        /// <summary>
        /// HoverText is not part of the emptiness test. SuspendLayout and ResumeLayout group the
        /// owner's visibility change, the panel's width sync and the panel's visibility change into
        /// one layout pass.
        /// </summary>
        private void UpdateControl()
        {
            bool visible = true;

            if (hideCollapsedControl && this.MainText.IsEmpty && this.AdditionalInfo.IsEmpty && this.FooterText.IsEmpty)
                visible = false;

            SuspendLayout();

            this.Visible = visible;

            if (infoPanel != null)
            {
                infoPanel.UpdateForOwnerWidth();
                infoPanel.Visible = visible;
            }

            ResumeLayout();
        }

        /// <summary>
        /// Raises the <see cref="Navigating"/> and <see cref="AnchorClicked"/> events,
        /// if there are any listeners.
        /// </summary>
        /// <param name="e">A <see cref="WebBrowserNavigatingEventArgs"/>
        /// instance containing event data.</param>
        private void OnNavigating(WebBrowserNavigatingEventArgs e)
        {
            if (Navigating != null)
                Navigating(this, e);

            if (AnchorClicked != null)
            {
                hPJ anchorEventArgs = new hPJ(e.Url);
                AnchorClicked(this, anchorEventArgs);
                if (anchorEventArgs.b)
                    e.Cancel = true;
            }
        }

        /// <summary>
        /// Builds the panel on first call and copies the colour, the font and the bottom-dock state
        /// into it. The panel goes into the owner's parent, not the owner, and is brought to the
        /// front so it overlaps siblings. When Parent is null here, OnParentChanged adds it later.
        /// In design mode this returns null.
        /// </summary>
        private InfoPanel GetInfoControl()
        {
            if (infoPanel == null && !DesignMode)
            {
                infoPanel = new InfoPanel(this);
                infoPanel.BackColor = BackColor;
                infoPanel.Font = Font;
                infoPanel.isFloating =
                    Dock == DockStyle.Bottom;
                infoPanel.InitializeNonDesigner();
                infoPanel.Visible = Visible;

                if (Parent != null)
                {

                    Parent.Controls.Add(infoPanel);
                    infoPanel.BringToFront();

                }
            }

            return infoPanel;
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            if (infoPanel != null)
                infoPanel.BackColor = BackColor;
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            if (infoPanel != null)
                infoPanel.Font = Font;
        }

        protected override void OnDockChanged(EventArgs e)
        {
            base.OnDockChanged(e);

            if (infoPanel != null)
                infoPanel.isFloating =
                    Dock == DockStyle.Bottom;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
        }

        /// <summary>
        /// The call to GetInfoControl also creates the panel the first time the owner paints. The
        /// owner only draws the border and plain Text when no panel exists. The width and height
        /// are reduced by 1 because DrawRectangle includes the right and bottom edge pixels.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (GetInfoControl() == null)
            {
                using (SolidBrush solidBrush = new SolidBrush(
                    this.BackColor))
                {
                    Rectangle rect = ClientRectangle;
                    e.Graphics.FillRectangle(solidBrush, rect);
                    e.Graphics.DrawRectangle(SystemPens.ControlDark, new Rectangle(
                        rect.X, rect.Y, rect.Width - 1, rect.Height - 1));

                    e.Graphics.DrawString(Text, this.Font, SystemBrushes.WindowText, rect, defaultTextFormat);
                }
            }
        }

        /// <summary>
        /// Any child added to the owner raises this exception. The panel lives in the parent for
        /// that reason.
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            throw new System.InvalidOperationException("Child controls cannot be added to InfoControl. Use the AdditionInfoControl property to provide custom information.");
        }

        /// <summary>
        /// Adding the panel to the new parent's Controls moves it out of any previous parent's
        /// collection, as WinForms does. It is then restacked above its siblings.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);

            if (infoPanel != null && Parent != null)
            {
                Parent.Controls.Add(infoPanel);
                infoPanel.BringToFront();
            }
        }

        /// <summary>
        /// Lets base processing finish, then queues UpdateForOwnerWidth through BeginInvoke, so it
        /// runs on the UI thread after this message instead of inside it.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            if (m.Msg == WM_WINDOWPOSCHANGED && infoPanel != null) {

                infoPanel.BeginInvoke(new MethodInvoker(infoPanel.UpdateForOwnerWidth));

            }
        }

        /// <summary>
        /// Raises the <see cref="CollapsedChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected virtual void OnCollapsed(EventArgs e)
        {
            if (CollapsedChanged != null)
                CollapsedChanged(this, e);
        }

        /// <summary>
        /// Order matters. The field changes first, so handlers see the new value. Collapsing also
        /// clears ExpandedFixed, which cannot recurse because that setter only re-expands when it
        /// is set to true. Expanding resizes at once and starts the fade-in. Collapsing snaps the
        /// fade-out, which takes about five or six 20 ms ticks for alpha to fall from 1.0 below 0.
        /// </summary>
        [DefaultValue(false)]
        public bool Expanded
        {
            get
            {
                return expanded;
            }

            set
            {

                if (expanded != value)
                {
                    expanded = value;

                    OnCollapsed(EventArgs.Empty);

                    if (!expanded)
                        ExpandedFixed = false;

                    if (infoPanel != null)
                    {
                        infoPanel.collapseButton.Image = expanded ? expandedImage : collapsedImage;

                        if (expanded)
                        {
                            infoPanel.BrowserResized();
                            infoPanel.StartShowAnimation();
                        }
                        else
                        {
                            infoPanel.StartHideAnimation(true);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Setting true forces Expanded to true and hides the collapse button. Setting Expanded to
        /// false resets this flag.
        /// </summary>
        [DefaultValue(false)]
        public bool ExpandedFixed
        {
            get
            {
                return expandedFixed;
            }

            set
            {
                if (expandedFixed != value)
                {
                    expandedFixed = value;
                    if (infoPanel != null)
                    {
                        infoPanel.collapseButton.Visible = !expandedFixed;
                    }

                    if (expandedFixed)
                        Expanded = true;
                }
            }
        }

        /// <summary>
        /// Stored value. Its setter invalidates both views and repaints the panel.
        /// </summary>
        [DefaultValue(0)]
        public int ResizeCount
        {
            get
            {
                return resizeCount;
            }

            set
            {
                if (resizeCount != value)
                {
                    resizeCount = value;
                    if (infoPanel != null)
                    {
                        infoPanel.UpdateInfoControlBounds(true, true);
                        infoPanel.Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Starts an immediate fade of the hover view, if one is showing.
        /// </summary>
        public void FadeOut()
        {
            if (infoPanel != null)
                infoPanel.StartHideAnimation(true);
        }

        /// <summary>
        /// Every Text change replaces MainText with a plain conversion. Setting MainText directly
        /// does not change Text, which MainTextAltText still falls back to.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            this.MainText = FormattedText.FromPlain(this.Text);
        }

        /// <summary>
        /// Both the main HTML and the hover HTML contain the main text, so both views are
        /// invalidated. The alt text is cleared to follow the new content.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(
             DesignerSerializationVisibility.Hidden)]
        public FormattedText MainText
        {
            get { return this.mainText; }
            set
            {
                if (this.mainText != value)
                {
                    mainTextAltText = null;
                    this.mainText = value;

                    if (infoPanel != null)
                    {
                        infoPanel.UpdateInfoControlBounds(true, true);
                        infoPanel.Invalidate();
                    }

                    UpdateControl();
                }
            }
        }

        [DesignerSerializationVisibility(
             DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public FormattedText AdditionalInfo
        {
            get { return this.additionalInfo; }
            set
            {
                if (this.additionalInfo != value)
                {

                    additionalInfoAltText = null;
                    this.additionalInfo = value;

                    if (infoPanel != null)
                    {
                        infoPanel.UpdateInfoControlBounds(false, true);
                        infoPanel.Invalidate();
                    }

                    UpdateControl();
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(
             DesignerSerializationVisibility.Hidden)]
        public FormattedText FooterText
        {
            get { return this.footerText; }
            set
            {
                if (this.footerText != value)
                {
                    footerText = value;

                    if (infoPanel != null)
                    {
                        infoPanel.UpdateInfoControlBounds(true, true);
                        infoPanel.Invalidate();
                    }

                    UpdateControl();
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(
             DesignerSerializationVisibility.Hidden)]
        public FormattedText HoverText
        {
            get { return this.hoverText; }
            set
            {
                if (this.hoverText != value)
                {
                    hoverText = value;

                    if (infoPanel != null)
                    {
                        infoPanel.UpdateInfoControlBounds(false, true);
                        infoPanel.Invalidate();
                    }

                    UpdateControl();
                }
            }
        }

        /// <summary>
        /// Null means use the control's Text. A value set here stays until MainText changes.
        /// </summary>
        public string MainTextAltText
        {
            get
            {
                return mainTextAltText ?? Text;
            }
            set
            {
                if (mainTextAltText != value)
                {
                    mainTextAltText = value;
                }
            }
        }

        /// <summary>
        /// Null means use AdditionalInfo.Text.
        /// </summary>
        public string AdditionalInfoAltText
        {
            get
            {
                return additionalInfoAltText ?? this.AdditionalInfo.Text;
            }
            set
            {
                if (additionalInfoAltText != value)
                {
                    additionalInfoAltText = value;
                }
            }
        }

        /// <summary>
        /// True from the start of a show animation until a fade-out reaches zero, so it stays true
        /// during the fade.
        /// </summary>
        public bool AdditionalInfoExpanded
        {
            get
            {
                return infoPanel != null && infoPanel.isShowingHover;
            }
        }

        private sealed class ImageTextItem
        {
            internal Image Image;
            internal string Text;

            internal ImageTextItem(Image image, string text)
            {
                this.Image = image;
                this.Text = text;
            }
        }

        /// <summary>
        /// Set as the browser's ObjectForScripting. ComVisible is what lets page script call its
        /// public methods.
        /// </summary>
        [ComVisible(true)]
        public class ScriptingObject
        {
            private hCr m_owner;

            internal ScriptingObject(hCr owner)
            {
                m_owner = owner;
            }

            /// <summary>
            /// Uses the owner's navigation path for script-reported links. new Uri throws
            /// UriFormatException for relative or malformed strings. The return value is false
            /// whether or not a handler cancelled.
            /// </summary>
            public bool LinkClicked(string link)
            {
                hCr owner = m_owner;
                owner.OnNavigating(new WebBrowserNavigatingEventArgs(new Uri(link), ""));

                return false;
            }
        }

        /// <summary>
        /// The visible part of the control. It owns the browser, the cached HTML for both views,
        /// the measured heights, the fade timer and the mouse tracking. It calls the owner back to
        /// apply sizes.
        /// </summary>
        private sealed class InfoPanel : Control, IUICommandListener, IDisplayStateListener
        {
            /// <summary>
            /// Composite-format header. {0} is the background colour, {1} the text colour, {2} the
            /// font family and {3} the size in points. Doubled braces are CSS braces that survive
            /// string.Format. The body is left open, and the Create methods append content and
            /// close it.
            /// </summary>
            private const string HtmlHeaderFormat =
            @"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"">
<html xmlns=""http://www.w3.org/1999/xhtml"">
<head>
    <title></title>
    <style type=""text/css"">
        img {{vertical-align:middle; margin-right: 2pt;}}
        .hidden {{display: none}}
        h2 {{ font-size: {3}pt; margin-bottom: 0pt; margin-top: 0pt; font-weight: normal;}}
        p  {{ margin-top: 4pt; margin-bottom: 4pt}}
		.divider {{ margin-top: 4pt; clear: both; border-bottom: 1px solid #c0c0c0; }}
    </style>
</head>
<body style=""padding: 0px; margin: 0px; background-color: {0}; color: {1}; font-family: '{2}'; font-size: {3}pt; cursor: default;"">";
            /// <summary>
            /// Inserted only between two sections that are both present, never at the start.
            /// </summary>
            private const string DividerHtml = @"<div class=""divider""></div>
";
        
            private hCr owner;

            private StringFormat noWrapFormat = new StringFormat(StringFormat.GenericDefault);

            /// <summary>
            /// Cached HTML and measured view rectangles. A null HTML string means it must be
            /// regenerated. A false height flag means the view must be loaded and measured again.
            /// </summary>
            private Rectangle mainBounds;
            private bool mainHeightValid;
            private string mainHtml;

            private Rectangle hoverBounds;

            private bool hoverHeightValid;
            private string hoverHtml;

            /// <summary>
            /// Remembered so that reloading the hover view later restores the same scroll bar state
            /// without measuring again.
            /// </summary>
            private bool hoverNeedsScrollBars;

            internal bool isFloating;
            /// <summary>
            /// alpha goes from 0 (main view) to 1 (full hover view) in 0.2 steps. hideTime at
            /// MaxValue means no fade is scheduled. snapHide stops a mouse re-entry from cancelling
            /// a fade.
            /// </summary>
            internal bool isShowingHover;
            private float alpha;
            private DateTime hideTime;
            private bool isHiding;
            private bool snapHide;

            /// <summary>
            /// True from BrowseToString until DocumentCompleted. While set, UpdateDocument only
            /// records updatePending, so a load is never replaced halfway through.
            /// </summary>
            private bool isLoadingDocument;

            private bool updatePending;

            /// <summary>
            /// Tells which view is loaded, so the hover scroll position can be saved before it is
            /// replaced or destroyed.
            /// </summary>
            private bool isHoverDocument;

            private Timer animationTimer;
            private JV mouseTracker;

            private hCP browser;

            private int savedScrollTop;

            private ScriptingObject scriptingObject;

            /// <summary>
            /// Set only on the first-load path, which finishes through the browser's
            /// DocumentCompleted event. In-place rewrites finish synchronously.
            /// </summary>
            private bool waitingForDocumentCompleted;

            /// <summary>
            /// Guard against re-entry while the owner and panel bounds are being set.
            /// </summary>
            internal bool isResizing;

            /// <summary>
            /// Last owner width seen by UpdateForOwnerWidth. A difference forces a full relayout.
            /// </summary>
            private int lastOwnerWidth;

            internal Button collapseButton = new Button();

            /// <summary>
            /// The button bounds are placeholders until UpdateButton positions it. The timer is
            /// created disabled and only runs during fades. The context menu offers COPY and routes
            /// it to this panel. The tracker events A, Q and D go to the entered, leaving and left
            /// handlers.
            /// </summary>
            internal InfoPanel(hCr owner)
            {
                this.owner = owner;

                collapseButton.TabStop = false;
                TabStop = true;


                scriptingObject = new ScriptingObject(owner);

                SetStyle(ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
                DoubleBuffered = true;
                noWrapFormat.FormatFlags |= StringFormatFlags.NoWrap;


                collapseButton.Click += new EventHandler(collapseButton_Click);
                collapseButton.Image = hCr.collapsedImage;
                collapseButton.FlatStyle = FlatStyle.Popup;
                collapseButton.Bounds = new Rectangle(120, 2, 14, 14);
                collapseButton.Visible = !owner.expandedFixed;
                Controls.Add(collapseButton);


                animationTimer = new Timer();
                animationTimer.Interval = 20;
                animationTimer.Tick += new EventHandler(animationTimer_Tick);

                ContextMenu = hPw.v(this,
                    new CommandData[] {
                        new CommandData(UICommand.COPY, "Copy")
                    },
                    this);


                this.mouseTracker = new JV(this);
                this.mouseTracker.A += new EventHandler(HandleMouseEntered);
                this.mouseTracker.Q += new System.ComponentModel.CancelEventHandler(this.HandleMouseLeaving);
                this.mouseTracker.D += new EventHandler(this.HandleMouseLeft);
            }

            /// <summary>
            /// Rescales the owner's margins and resize count together with the panel. It writes the
            /// fields directly, bypassing the setters, so no invalidation happens. Math.Round
            /// rounds halves to even: an outer margin of 1 at factor 1.5 becomes 2, and at 2.5 it
            /// also becomes 2.
            /// </summary>
            protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
            {
                base.ScaleControl(factor, specified);

                Padding outerMargin = owner.outerMargin;
                Padding innerMargin = owner.innerMargin;

                if ((specified & BoundsSpecified.Height) != 0)
                {
                    owner.resizeCount = (int)Math.Round(owner.resizeCount * factor.Height);
                    outerMargin.Top = (int)Math.Round(outerMargin.Top * factor.Height);
                    outerMargin.Bottom = (int)Math.Round(outerMargin.Bottom * factor.Height);
                    innerMargin.Top = (int)Math.Round(innerMargin.Top * factor.Height);
                    innerMargin.Bottom = (int)Math.Round(innerMargin.Bottom * factor.Height);
                }
                
                if ((specified & BoundsSpecified.Width) != 0)
                {
                    outerMargin.Left = (int)Math.Round(outerMargin.Left * factor.Width);
                    outerMargin.Right = (int)Math.Round(outerMargin.Right * factor.Width);
                    innerMargin.Left = (int)Math.Round(innerMargin.Left * factor.Width);
                    innerMargin.Right = (int)Math.Round(innerMargin.Right * factor.Width);
                }

                owner.outerMargin = outerMargin;
                owner.innerMargin = innerMargin;
            }

            /// <summary>
            /// The setter sets browser.H to true around the change and back to false afterwards.
            /// Without a browser, the getter reports false and the setter does nothing.
            /// </summary>
            private bool ScrollBarsEnabled
            {
                set
                {
                    if (browser != null)
                    {
                        browser.H = true;
                        browser.ScrollBarsEnabled = value;
                        browser.H = false;
                    }
                }
                get
                {
                    if (browser == null)
                        return false;
                    else
                        return browser.ScrollBarsEnabled;
                }
            }

            private string DocumentText
            {
                get
                {
                    if (browser == null)
                        return "";
                    else
                        return browser.DocumentText;
                }
            }

            /// <summary>
            /// Before a hover document is replaced, its scroll offset is saved. If the browser has
            /// no document yet, assigning DocumentText loads it asynchronously and completion comes
            /// through the event. Otherwise the existing document is cleared and rewritten in
            /// place, and DocumentCompleted runs directly.
            /// </summary>
            private void BrowseToString(string html, bool hoverDocument)
            {
                if (browser != null)
                {
                    isLoadingDocument = true;

                    if (isHoverDocument)
                    {
                        savedScrollTop = ScrollTop;
                    }

                    isHoverDocument = hoverDocument;

                    if (browser.Document == null)
                    {
                        waitingForDocumentCompleted = true;
                        browser.DocumentText = html;
                    }
                    else
                    {
                        waitingForDocumentCompleted = false;
                        browser.Document.OpenNew(true);
                        browser.Document.Write(html);

                        DocumentCompleted();
                    }
                }
            }

            /// <summary>
            /// Returns early when a needed measurement is stale. The main height is needed unless
            /// alpha is exactly 1, and the hover height once alpha is above 0. The isResizing guard
            /// blocks re-entry only when docked left or right.
            /// </summary>
            internal void BrowserResized()
            {
                if (!mainHeightValid && this.alpha != 1.0f)
                    return;

                if (alpha != 0.0f && !hoverHeightValid)
                    return;

                if (isResizing)
                    if (Dock == DockStyle.Left || Dock == DockStyle.Right)
                        return;

                isResizing = true;
                int height = mainBounds.Height;

                // Example: main 48, hover 120, alpha 0.4 gives 48 + (int)(72 × 0.4) = 48 + 28 =
                // 76. When the hover view is not taller, the main height is used unchanged.
                if (hoverBounds.Height > height)
                {
                    height += (int)((hoverBounds.Height - mainBounds.Height) * this.alpha);
                }

                owner.SetBoundsAndHeight(mainBounds.Height, height);
                isResizing = false;
            }

            /// <summary>
            /// Does nothing before the handle exists or while an update scope is already open. The
            /// scope opened here makes nested calls started by UpdateDocument return early.
            /// Resizing happens after the scope closes.
            /// </summary>
            internal void UpdateBoundsAndText()
            {
                if (!IsHandleCreated || owner.updatingState.IsUpdating)
                    return;

                using (UpdateHandle updateHandle = owner.updatingState.BeginUpdate())
                {
                    if (owner.IsUpdating)
                        UpdateDocument();
                }

                BrowserResized();
            }

            /// <summary>
            /// Dropping the hover view also resets the saved scroll position and the hover-document
            /// flag, so a later load neither saves nor restores an offset that belongs to stale
            /// content.
            /// </summary>
            internal void UpdateInfoControlBounds(bool main, bool hover)
            {
                if (main)
                {
                    mainHeightValid = false;
                    mainHtml = null;
                }

                if (hover)
                {
                    hoverHeightValid = false;
                    hoverHtml = null;
                    savedScrollTop = 0;
                    isHoverDocument = false;
                }

                UpdateBoundsAndText();
            }

            /// <summary>
            /// Matches the panel's X position and width to the owner's client area and leaves the
            /// height for SetBoundsAndHeight. A new width changes how text wraps, so both heights
            /// are marked stale before the rebuild.
            /// </summary>
            internal void InitializeNonDesigner()
            {
                Rectangle bounds = Bounds;
                Rectangle ownerClient = owner.ClientRectangle;
                bounds.X = ownerClient.X;
                bounds.Width = owner.ClientRectangle.Width;
                Bounds = bounds;

                mainHeightValid = false;
                hoverHeightValid = false;
                UpdateBoundsAndText();
            }

            /// <summary>
            /// The button sits at the top-right corner, inset by its own margin and the owner's
            /// padding. It is shown only when there is hover-specific text and the expansion is not
            /// fixed.
            /// </summary>
            private void UpdateButton()
            {
                if (owner.HasText)
                {
                    int buttonLeft = ButtonLeft;
                    int buttonTop = ClientRectangle.Top + collapseButton.Margin.Top + owner.Padding.Top;
                    collapseButton.Location = new Point(buttonLeft, buttonTop);
                    collapseButton.Visible = !owner.expandedFixed;
                }
                else
                {
                    collapseButton.Visible = false;
                }
            }

            /// <summary>
            /// Example: owner width 300, button width 14, padding right 0, default button margin 3
            /// gives 283. Without hover text it returns 300, so the browser runs to the right edge.
            /// </summary>
            private int ButtonLeft
            {
                get
                {
                    Padding border = this.owner.Padding;
                    if (this.owner.HasText)
                    {
                        return owner.Width - this.collapseButton.Width -
                                border.Right - this.collapseButton.Margin.Right;
                    }
                    else
                    {
                        return owner.Width - border.Right;
                    }
                }
            }


            /// <summary>
            /// Creates the browser once, inset by the inner margin and reaching to the button.
            /// UpdateDocument recomputes its width on every pass. Drops, the built-in context menu
            /// and scroll bars start disabled. The event handlers are removed again in
            /// DestroyBrowser.
            /// </summary>
            private void CreateBrowserIfNeeded()
            {
                if (browser == null)
                {
                    browser = new hCP();
                    Padding innerMargin = owner.InnerMargin;
                    browser.Bounds = new Rectangle(
                        innerMargin.Left, innerMargin.Top,
                        ButtonLeft - innerMargin.Left,
                        Height - innerMargin.Vertical);
                    Controls.Add(browser);
                    browser.AllowWebBrowserDrop = false;
                    browser.IsWebBrowserContextMenuEnabled = false;
                    ScrollBarsEnabled = false;

                    browser.DocumentCompleted += browser_DocumentCompleted;
                    browser.Navigating += browser_Navigating;
                    browser.Navigated += browser_Navigated;
                    browser.ObjectForScripting = scriptingObject;

                    browser.AllowNavigation = true;
                }
            }

            private void browser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
            {
            }

            /// <summary>
            /// Saves the hover scroll position before disposal, so reopening the hover view can
            /// restore it. The loading flags are reset, because no completion will arrive and
            /// UpdateDocument would otherwise keep deferring.
            /// </summary>
            internal void DestroyBrowser()
            {
                if (browser != null)
                {
                    if (isHoverDocument)
                    {
                        savedScrollTop = ScrollTop;
                        isHoverDocument = false;
                    }

                    browser.Navigating -= browser_Navigating;
                    browser.Navigated -= browser_Navigated;
                    browser.DocumentCompleted -= browser_DocumentCompleted;


                    browser.Dispose();
                    waitingForDocumentCompleted = false;
                    isLoadingDocument = false;
                    browser = null;
                }
            }

            private void browser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
            {
                owner.OnNavigating(e);
            }

            /// <summary>
            /// Acts only on completions of the first-load path. Completions of in-place rewrites
            /// are already handled in BrowseToString.
            /// </summary>
            private void browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
            {
                if (waitingForDocumentCompleted)
                {
                    waitingForDocumentCompleted = false;
                    DocumentCompleted();
                }
            }

            /// <summary>
            /// A pending update takes priority. The newer content is loaded and the document just
            /// finished, which is already stale, is not measured. Otherwise the hover scroll
            /// position is restored when scroll bars are on, then the document is measured and the
            /// controls resized.
            /// </summary>
            private void DocumentCompleted()
            {
                isLoadingDocument = false;

                if (updatePending)
                {
                    updatePending = false;
                    UpdateDocument();
                    BrowserResized();
                    return;
                }

                if (hoverNeedsScrollBars && isHoverDocument)
                {
                    ScrollTop = savedScrollTop;
                }

                SetCorrectHeight();

                BrowserResized();
            }

            /// <summary>
            /// Identifies the loaded view by comparing DocumentText with the cached strings. When
            /// the hover view reuses the main HTML, the first branch handles it. For the main view,
            /// the browser gets the body height + 2, and mainBounds gets the body height plus the
            /// vertical inner margins.
            /// </summary>
            private void SetCorrectHeight()
            {
                if (browser == null)
                    return;

                if (browser.DocumentText == mainHtml)
                {
                    Rectangle browserBounds = browser.Document.Body.ClientRectangle;
                    browser.Height = browserBounds.Height + 2;

                    mainBounds = ClientRectangle;
                    Padding innerMargin = owner.InnerMargin;
                    mainBounds.Height = (browserBounds.Height + innerMargin.Vertical);

                    mainHeightValid = true;

                    // The main view is measured first. When the hover view is showing but stale,
                    // this loads it next, or lets it reuse the main view when there is no
                    // hover-specific text.
                    if (isShowingHover && !hoverHeightValid)
                    {
                        FormattedText additionalInfo =
                            this.owner.AdditionalInfo;

                        if (!additionalInfo.IsEmpty || !owner.HoverText.IsEmpty)
                        {
                            if (hoverHtml == null)
                                hoverHtml = CreateHoverHtml();

                            BrowseToString(hoverHtml, true);
                        }
                        else
                        {
                            hoverBounds = mainBounds;
                            hoverHtml = mainHtml;
                            hoverHeightValid = true;
                        }
                    }
                }
                else if (browser.DocumentText == hoverHtml)
                {
                    Rectangle browserBounds = browser.Document.Body.ClientRectangle;
                    hoverBounds = ClientRectangle;
                    Padding innerMargin = owner.InnerMargin;
                    hoverBounds.Height = browserBounds.Height + innerMargin.Vertical;

                    // Example: cap 200, body 250, margins 8 gives 258. The first pass turns scroll
                    // bars on and reloads so the page is measured with them. The second pass clips
                    // the height to 200, leaving the browser 192 tall.
                    if (hoverBounds.Height > owner.MaximumHeight)
                    {
                        if (!ScrollBarsEnabled)
                        {
                            hoverNeedsScrollBars = true;
                            ScrollBarsEnabled = true;
                            BrowseToString(hoverHtml, true);
                            return;
                        }
                        else
                        {
                            hoverBounds.Height = owner.MaximumHeight;
                        }
                    }

                    browser.Height = hoverBounds.Height - innerMargin.Vertical;
                    hoverHeightValid = true;
                }
            }

            /// <summary>
            /// Defers while a load is in progress. Works only while visible, creating the browser
            /// if needed. A stale main view is rebuilt first, unless the hover view is fully shown
            /// with its own text. A stale hover view comes next. Otherwise it only makes sure the
            /// right cached document and scroll bar state are loaded.
            /// </summary>
            internal void UpdateDocument()
            {
                if (isLoadingDocument)
                {
                    updatePending = true;
                    return;
                }

                if (Visible)
                {
                    CreateBrowserIfNeeded();

                    {
                        // Example: button left 283, inner right margin 4, browser left 4 gives a
                        // width of 275.
                        Rectangle bounds =
                            new Rectangle(browser.Left, browser.Top,
                            ButtonLeft - owner.InnerMargin.Right - browser.Left,
                            browser.Height);
                        browser.Bounds = bounds;
                        UpdateButton();
                    }

                    bool textLoaded = false;
                    bool showMainText = !mainHeightValid;

                    // A fully shown hover view with its own text takes priority over remeasuring
                    // the main view.
                    if (owner.HasText && isShowingHover && this.alpha == 1.0f)
                        showMainText = false;

                    if (showMainText)
                    {
                        ScrollBarsEnabled = false;
                        if (mainHtml == null)
                            mainHtml = this.CreateMainTextHtml();

                        if (browser.DocumentText != mainHtml)
                        {
                            BrowseToString(mainHtml, false);
                        }
                        else
                        {
                            SetCorrectHeight();
                        }
                        textLoaded = true;
                    }
                    else if (isShowingHover && !hoverHeightValid)
                    {
                        if (owner.HasText)
                        {
                            if (hoverHtml == null)
                                hoverHtml = CreateHoverHtml();
                            hoverNeedsScrollBars = false;
                            ScrollBarsEnabled = false;

                            if (browser.DocumentText != hoverHtml)
                            {
                                BrowseToString(hoverHtml, true);
                            }
                            else
                            {
                                SetCorrectHeight();
                            }

                            textLoaded = true;
                        }
                        else
                        {
                            // With no hover-specific text, the hover view reuses the main HTML and
                            // bounds instead of loading a document.
                            hoverHtml = mainHtml;
                            hoverBounds = mainBounds;
                        }
                    }

                    // Nothing was rebuilt, so this only switches to the cached document for the
                    // current view.
                    if (!textLoaded)
                    {
                        if (isShowingHover && !string.IsNullOrEmpty(this.hoverHtml))
                        {
                            ScrollBarsEnabled = hoverNeedsScrollBars;

                            if (browser.DocumentText != hoverHtml)
                            {
                                BrowseToString(hoverHtml, true);
                            }
                        }
                        else if (!string.IsNullOrEmpty(this.mainHtml))
                        {
                            ScrollBarsEnabled = false;

                            if (browser.DocumentText != mainHtml)
                            {
                                BrowseToString(mainHtml, false);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Invariant culture keeps the point size in the CSS with a '.' decimal, such as 8.25,
            /// under any UI culture. The divider appears only when both main text and footer are
            /// present.
            /// </summary>
            private string CreateMainTextHtml()
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendFormat(CultureInfo.InvariantCulture, HtmlHeaderFormat,
                    ColorTranslator.ToHtml(owner.BackColor),
                    ColorTranslator.ToHtml(owner.ForeColor),
                    owner.Font.FontFamily.Name,
                    owner.Font.SizeInPoints
                    );

                bool mainTextPresent = false;
                FormattedText mainText = owner.MainText;
                if (!mainText.IsEmpty)
                {
                    sb.Append(hhD.Ka(owner.MainText));
                    mainTextPresent = true;
                }

                if (!owner.FooterText.IsEmpty)
                {
                    if (mainTextPresent)
                        sb.Append(DividerHtml);
                    sb.Append(hhD.Ka(owner.FooterText));
                }

                sb.Append("\r\n</body></html>");

                return sb.ToString();
            }

            /// <summary>
            /// Order: main text, then hover text, or the footer when there is no hover text, then
            /// additional info. Example: with no main or hover text, footer F and additional A give
            /// F, divider, A.
            /// </summary>
            private string CreateHoverHtml()
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendFormat(CultureInfo.InvariantCulture, HtmlHeaderFormat,
                    ColorTranslator.ToHtml(owner.BackColor),
                    ColorTranslator.ToHtml(owner.ForeColor),
                    owner.Font.FontFamily.Name,
                    owner.Font.SizeInPoints
                    );

                bool mainTextPresent = false;
                FormattedText mainText = owner.MainText;
                if (!mainText.IsEmpty)
                {
                    sb.Append(hhD.Ka(owner.MainText));
                    mainTextPresent = true;
                }

                bool additionalTextPresent = false;

                if (!owner.HoverText.IsEmpty)
                {
                    if (mainTextPresent)
                        sb.Append(DividerHtml);
                    sb.Append(hhD.Ka(owner.HoverText));
                    additionalTextPresent = true;
                }
                else if (!owner.FooterText.IsEmpty)
                {
                    if (mainTextPresent)
                        sb.Append(DividerHtml);
                    sb.Append(hhD.Ka(owner.FooterText));
                    additionalTextPresent = true;
                }

                if (!owner.AdditionalInfo.IsEmpty)
                {
                    if (mainTextPresent || additionalTextPresent)
                        sb.Append(DividerHtml);
                    sb.Append(hhD.Ka(owner.AdditionalInfo));
                }

                sb.Append("\r\n</body></html>");

                return sb.ToString();
            }


            /// <summary>
            /// Does nothing if already showing. Cancels any scheduled hide and starts the timer,
            /// which raises alpha by 0.2 per tick. HoverInfoShown is raised with the panel as
            /// sender. A measured hover view is reloaded from cache with its scroll bar state.
            /// Otherwise UpdateDocument builds and measures it.
            /// </summary>
            internal void StartShowAnimation()
            {

                if (!isShowingHover)
                {
                    isShowingHover = true;
                    hideTime = DateTime.MaxValue;
                    animationTimer.Enabled = true;
                    if (owner.HoverInfoShown != null)
                        owner.HoverInfoShown(this, EventArgs.Empty);
                    mouseTracker.So();

                    if (Visible)
                    {
                        if (!hoverHeightValid)
                        {
                            UpdateDocument();
                        }
                        else
                        {
                            ScrollBarsEnabled = hoverNeedsScrollBars;
                            BrowseToString(hoverHtml, true);
                        }
                    }
                }
            }

            /// <summary>
            /// Re-entering stops a fade that mouse-leave started. A snapped fade, or an expanded
            /// control, is left alone.
            /// </summary>
            private void HandleMouseEntered(object sender, EventArgs e)
            {
                if (!owner.Expanded && isShowingHover && !snapHide)
                {
                    isHiding = false;
                    hideTime = System.DateTime.MaxValue;
                }
            }

            /// <summary>
            /// Maps the current cursor position into panel coordinates and runs the same check as a
            /// hover.
            /// </summary>
            private void HandleMouseLeft(object sender, EventArgs e)
            {
                Point mousePos = this.PointToClient(Control.MousePosition);
                HandleMouseOver(mousePos);
            }

            /// <summary>
            /// Hides the default tooltip hint. Unless the control is expanded, it starts a non-snap
            /// fade, which a later mouse entry can cancel.
            /// </summary>
            private void HandleMouseLeaving(object sender, System.ComponentModel.CancelEventArgs e)
            {
                DevExpress.Utils.ToolTipController.DefaultController.HideHint();


                if (!owner.Expanded)
                {
                    StartHideAnimation(false);
                }
            }

            /// <summary>
            /// No-op unless the hover view is showing. skipHideDelay stays true here, so the else
            /// branch runs and the first fade step happens on this call. snapHide records whether
            /// mouse re-entry may cancel the fade.
            /// </summary>
            internal void StartHideAnimation(bool snap)
            {
                if (isShowingHover)
                {
                    hideTime = DateTime.Now;
                    if (!snap && !owner.skipHideDelay)
                    {
                        hideTime += TimeSpan.FromSeconds(1);
                    }
                    else
                    {
                        snapHide = snap;

                        animationTimer_Tick(this, EventArgs.Empty);
                    }

                    animationTimer.Enabled = true;
                }
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                base.OnMouseMove(e);
            }

            protected override void OnMouseEnter(EventArgs e)
            {
                base.OnMouseEnter(e);
            }

            protected override void OnMouseLeave(EventArgs e)
            {
                base.OnMouseLeave(e);
            }

            /// <summary>
            /// Over an image that has non-empty alt text, it returns without showing the hover
            /// view. Otherwise, when not expanded, the panel is brought to the front and the
            /// fade-in starts.
            /// </summary>
            private void HandleMouseOver(Point pos)
            {
                if (browser != null)
                {
                    Point browserMousePos = browser.PointToClient(PointToScreen(pos));
                    HtmlElement element = browser.Document.GetElementFromPoint(browserMousePos);
                    if (element != null && element.TagName.Equals("img", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string s = element.GetAttribute("alt");
                        if (!string.IsNullOrEmpty(s))
                        {
                            return;
                        }
                    }
                }

                if (!owner.Expanded)
                {
                    BringToFront();
                    StartShowAnimation();
                }
            }

            /// <summary>
            /// The font family and size are written into the HTML header, so both views must be
            /// rebuilt.
            /// </summary>
            protected override void OnFontChanged(EventArgs e)
            {
                base.OnFontChanged(e);

                UpdateInfoControlBounds(true, true);

            }


            /// <summary>
            /// The empty using block opens and closes an update scope on the owner's state with
            /// nothing in between. IsHandleCreated is now true, so UpdateBoundsAndText can build
            /// and measure the views.
            /// </summary>
            protected override void OnHandleCreated(EventArgs e)
            {

                base.OnHandleCreated(e);


                using (UpdateHandle updateHandle = owner.updatingState.BeginUpdate())
                {

                }

                UpdateBoundsAndText();

                BringToFront();
            }

            /// <summary>
            /// When focused, a second border is drawn one pixel inside the first. The 3D bump
            /// border appears whenever the hover view is even partly faded in.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                Rectangle rect = ClientRectangle;

                using (global::U.OT context = new global::U.OT(e.Graphics))
                {
                    RectangleF focusBounds = rect;
                    int borderSize = SystemInformation.BorderSize.Width;

                    using (global::U.Of borderPen = new global::U.Of(SystemColors.ControlDark, borderSize))
                    {
                        context.UM(borderPen, focusBounds);

                        if (Focused)
                        {
                            RectangleF focusBounds2 = focusBounds;
                            focusBounds2.Inflate(-1, -1);
                            context.UM(borderPen, focusBounds2);
                        }
                    }
                }

                if (this.alpha > 0)
                    ControlPaint.DrawBorder3D(e.Graphics, rect, Border3DStyle.Bump);


            }

            protected override void OnResize(EventArgs e)
            {
                base.OnResize(e);
            }

            /// <summary>
            /// Repaints so the focus border appears or disappears.
            /// </summary>
            protected override void OnGotFocus(EventArgs e)
            {
                base.OnGotFocus(e);
                Invalidate();
            }

            protected override void OnLostFocus(EventArgs e)
            {
                base.OnLostFocus(e);
                Invalidate();
            }

            /// <summary>
            /// Taking focus on a click gives the panel the focus border and lets it receive
            /// keyboard input.
            /// </summary>
            protected override void OnMouseDown(MouseEventArgs e)
            {
                base.OnMouseDown(e);
                Focus();
            }

            /// <summary>
            /// Releases the browser, the timer, the context menu and the mouse tracker that this
            /// panel created.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (browser != null)
                    {
                        browser.Dispose();
                        browser = null;
                    }

                    animationTimer.Dispose();

                    if (ContextMenu != null)
                    {
                        ContextMenu.Dispose();
                        ContextMenu = null;
                    }

                    if (mouseTracker != null)
                    {
                        mouseTracker.Dispose();
                        mouseTracker = null;
                    }
                }

                base.Dispose(disposing);
            }

            /// <summary>
            /// Hiding steps alpha down by 0.2. Once it falls below 0, all hover state is reset, the
            /// timer stops, HoverInfoHidden is raised and the main document is reloaded without
            /// scroll bars. Showing steps up by 0.2 to a maximum of 1, so 0 reaches 1 in five
            /// ticks, about 100 ms. Once alpha is at 1 with no hide scheduled, the timer stops.
            /// </summary>
            private void animationTimer_Tick(object sender, EventArgs e)
            {
                if (isShowingHover)
                {
                    if (DateTime.Now > hideTime)
                        isHiding = true;

                    {
                        bool invalidate = false;

                        if (isHiding)
                        {
                            alpha -= 0.2f;
                            if (alpha < 0.0f)
                            {
                                isShowingHover = false;
                                alpha = 0.0f;
                                isHiding = false;
                                snapHide = false;
                                hideTime = DateTime.MaxValue;
                                animationTimer.Enabled = false;

                                if (owner.HoverInfoHidden != null)
                                    owner.HoverInfoHidden(this, EventArgs.Empty);

                                if (browser != null)
                                {
                                    ScrollBarsEnabled = false;
                                    BrowseToString(mainHtml, false);
                                }
                            }
                            invalidate = true;
                        }
                        else if (alpha < 1.0f)
                        {
                            alpha += 0.2f;
                            if (alpha > 1.0f)
                                alpha = 1.0f;
                            invalidate = true;
                        }
                        else if (hideTime == System.DateTime.MaxValue)
                        {
                            animationTimer.Enabled = false;
                        }

                        // A stale view is rebuilt. Otherwise the heights are reapplied for the new
                        // alpha and the panel repaints at once.
                        if (invalidate)
                        {
                            if (!this.hoverHeightValid || !this.mainHeightValid)
                            {
                                UpdateDocument();
                            }
                            else
                            {
                                BrowserResized();
                                Refresh();
                            }
                        }
                    }
                }

            }

            private void collapseButton_Click(object sender, EventArgs e)
            {
                this.owner.Expanded = !owner.Expanded;
            }
            #region IUICommandListener Members

            /// <summary>
            /// Only COPY is claimed and enabled. Any other command is left to other listeners.
            /// </summary>
            public bool UpdateCommand(UICommand uiAction, CommandUpdater state)
            {
                if (uiAction == UICommand.COPY)
                {
                    state.Enabled = true;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// With a browser, copies the page selection. Without one, for example after OnHide, it
            /// copies the alt texts joined by a newline, so "Main" and "More" give "Main" + NewLine
            /// + "More".
            /// </summary>
            public bool ProcessCommand(UICommand uiAction, CommandState state)
            {
                if (uiAction == UICommand.COPY)
                {
                    if (browser != null)
                    {
                        browser.Document.ExecCommand("Copy", false, null);
                    }
                    else
                    {
                        string text = owner.MainTextAltText;

                        if (owner.AdditionalInfoAltText.Length > 0)
                        {
                            text = text + Environment.NewLine + owner.AdditionalInfoAltText;
                        }

                        ClipboardHelper.SetDataObject(text);
                    }
                    return true;
                }

                return false;
            }

            #endregion

            /// <summary>
            /// A width change, for example 300 to 280, rewraps the text, so the full relayout and
            /// remeasure runs. At the same width only the stored heights are reapplied.
            /// </summary>
            internal void UpdateForOwnerWidth()
            {
                if (owner.Width != lastOwnerWidth)
                    InitializeNonDesigner();
                else
                    BrowserResized();

                lastOwnerWidth = owner.Width;
            }

            /// <summary>
            /// Reads and writes the scroll offset of the single HTML root element. It returns 0,
            /// and ignores writes, when there is no browser, no document, or not exactly one such
            /// element.
            /// </summary>
            internal int ScrollTop
            {
                get
                {
                    if (this.browser != null)
                    {
                        if (this.browser.Document != null)
                        {
                            HtmlElementCollection elements = browser.Document.GetElementsByTagName("HTML");
                            if (elements != null && elements.Count == 1)
                            {
                                return elements[0].ScrollTop;
                            }
                        }
                    }

                    return 0;
                }
                set
                {
                    if (this.browser != null)
                    {
                        if (this.browser.Document != null)
                        {
                            HtmlElementCollection elements = browser.Document.GetElementsByTagName("HTML");
                            if (elements != null && elements.Count == 1)
                            {
                                elements[0].ScrollTop = value;
                            }
                        }
                    }
                }
            }

            #region IDisplayStateListener Members

            /// <summary>
            /// Rebuilds and resizes the views when the display is shown again.
            /// </summary>
            void GaltaVan.UI.IDisplayStateListener.OnShow()
            {
                UpdateBoundsAndText();
            }

            /// <summary>
            /// Destroys only the browser. Cached HTML and measured heights stay, and UpdateDocument
            /// recreates the browser when needed.
            /// </summary>
            void GaltaVan.UI.IDisplayStateListener.OnHide()
            {
                DestroyBrowser();
            }

            #endregion
        }

        #region IDisplayStateListener Members

        /// <summary>
        /// Makes sure the panel exists once the display is shown.
        /// </summary>
        void GaltaVan.UI.IDisplayStateListener.OnShow()
        {
            if (infoPanel == null)
                GetInfoControl();
        }

        void GaltaVan.UI.IDisplayStateListener.OnHide()
        {

        }

        #endregion

        /// <summary>
        /// Called only from the panel's BrowserResized, so infoPanel is set. When expanded, the
        /// owner takes the interpolated height and the panel matches it. When collapsed, the owner
        /// keeps the main height for layout, and the panel gets the interpolated height and
        /// overlaps its neighbours. When docked to the bottom, the panel grows upward: top 500,
        /// main height 48 and expanded height 120 put the panel top at 548 - 120 = 428.
        /// </summary>
        private void SetBoundsAndHeight(int heightNotExpanded, int heightExpanded)
        {
            if (expanded)
            {
                Height = heightExpanded;
                infoPanel.Bounds = Bounds;
            }
            else
            {
                Height = heightNotExpanded;

                Rectangle controlBounds = Bounds;
                if (this.Dock == DockStyle.Bottom)
                {
                    controlBounds = new Rectangle(
                        controlBounds.Left,
                        controlBounds.Bottom - heightExpanded,
                        controlBounds.Width,
                        heightExpanded);
                }
                else
                {
                    controlBounds = new Rectangle(
                        controlBounds.Left, controlBounds.Top,
                        controlBounds.Width, heightExpanded);
                }

                infoPanel.Bounds = controlBounds;
            }
        }

        /// <summary>
        /// The panel sits in the parent's control collection, not in the owner's, so base disposal
        /// would not reach it. It is disposed explicitly here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && infoPanel != null)
            {
                infoPanel.Dispose();
                infoPanel = null;
            }
            base.Dispose(disposing);
        }

        private void Control_VisibleChanged(object sender, EventArgs e)
        {
        }
    }
}
