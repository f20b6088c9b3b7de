/*
 * Implements a collapsible information bar. The control itself reserves a strip in its parent,
 * while a private HtmlPanel added to that same parent renders the text as HTML in a web browser
 * and can grow over neighbouring controls. The owner holds four formatted text sections plus
 * plain-text overrides, and passes changes to them on to the panel as invalidations of the
 * collapsed ("default") document, the expanded ("pinned") document, or both. The panel builds each
 * document from a shared HTML header, loads it, measures its body height, and blends between the
 * two heights with a timer-driven opacity value, resizing the owner through RequestNewBounds.
 * Hovering or pinning activates the expanded view, and leaving or unpinning fades it back;
 * SuspendUpdates and ResumeUpdates bracket batched changes, because layout is skipped while an
 * update is open.
 */
#pragma warning disable 1591

using System;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;

using DevExpress.Utils;
using DevExpress.Utils.Drawing;

using GaltaVan;
using GaltaVan.UI;
using GaltaVan.Diagnostics;
using GaltaVan.Presenters;

namespace MemoryProfilerUi
{
    /// <summary>
    /// Simple control providing informational display. Will typically be displayed at the top or bottom of parent control/window.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public class InfoControl : Control, IInfoBarView, IDisplayStateListener
    {
        /// <summary>
        /// Composite format string passed to AppendFormat by AppendHeader: {0} is the HTML
        /// background colour, {1} the foreground colour, {2} the font family name and {3} the font
        /// size in points, which also sizes h2. CSS braces are doubled so the formatter emits them
        /// literally. The template leaves body open, and each builder appends its sections and then
        /// closes body and html itself.
        /// </summary>
        private const string HTML_TEMPLATE = 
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
        /// Toggle button image shown while expanded; s_pin below is shown while collapsed. Both are
        /// static, so every instance shares the same two bitmaps.
        /// </summary>
        private static readonly Bitmap s_pinOut = GaltaVan.UI.ImageLoader.MakeTransparent(IconResources.PinOut);
        private static readonly Bitmap s_pin = GaltaVan.UI.ImageLoader.MakeTransparent(IconResources.Pin);

        /// <summary>
        /// Backing field of MainText, the content of the collapsed document. m_topSubSection backs
        /// SecondaryText, m_topSection backs ExtraText and m_bottomSection backs BodyText.
        /// </summary>
        private FormattedText m_DefaultText;
        private FormattedText m_topSubSection;
        private FormattedText m_topSection;
        private FormattedText m_bottomSection;

        /// <summary>
        /// Optional plain-text replacements returned by PlainText and BodyPlainText. Setting
        /// MainText clears the first and setting BodyText clears the second, so an override does
        /// not outlive the content it stood for.
        /// </summary>
        private string m_HoverText;
        private string m_PinText;

        /// <summary>
        /// Backing field of Expanded, the pinned state flipped by the toggle button.
        /// </summary>
        private bool m_PinState;
        private bool m_buttonHidden;
        private bool m_autoHide;
        private int m_verticalOffset;

        /// <summary>
        /// When true, a fade started by the mouse leaving begins at once instead of one second
        /// later; see HtmlPanel.StartFade.
        /// </summary>
        private bool m_fadeWithoutDelay = true;

        /// <summary>
        /// Update state shared with the panel. RefreshLayout returns early while an update is in
        /// progress, so property changes made between SuspendUpdates and ResumeUpdates only
        /// invalidate cached documents, and ResumeUpdates then performs one layout.
        /// </summary>
        private readonly UpdatingState m_updating = new UpdatingState();

        /// <summary>
        /// The overlay panel. It is created lazily by CreateInfoControl and lives in the parent's
        /// Controls collection, not this control's, so the members that touch it check for null
        /// first.
        /// </summary>
        private HtmlPanel m_infoBrowser;

        /// <summary>
        /// Occurs when the expanded state changes.
        /// </summary>
        public event EventHandler StateChanged;

        /// <summary>
        /// Occurs just before navigating to a new URL.
        /// </summary>
        public event WebBrowserNavigatingEventHandler Navigating;

        /// <summary>
        /// Occurs just before navigating to a new URL. The navigation can be cancelled.
        /// </summary>
        public event EventHandler<UrlNavigatingArgs> LinkNavigating;

        /// <summary>
        /// Top-left aligned format used only by OnPaint's fallback drawing when no panel exists.
        /// </summary>
        static StringFormat sf_t;

        static InfoControl()
        {
            // Works on a clone of GenericDefault and sets near alignment on both axes, so the
            // fallback text starts at the top-left corner of the client area.
            sf_t = (StringFormat)StringFormat.GenericDefault.Clone();
            sf_t.Alignment = StringAlignment.Near;
            sf_t.LineAlignment = StringAlignment.Near;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InfoControl"/> class.
        /// </summary>
        public InfoControl()
            : base()
        {
            // Opaque skips background erasing; OnPaint fills the whole client area itself only
            // when no panel could be created.
            this.SetStyle(ControlStyles.Opaque | ControlStyles.CacheText, true);
            // Applies the AutoHide rule once at construction; with AutoHide false the control
            // stays visible.
            this.UpdateVisibility();
        }

        /// <summary>
        /// Determines whether the info control can render its content.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsRenderable
        {
            // Always true, so RefreshLayout never skips LayoutContent on this account.
            get { return true; }
        }

        /// <summary>
        /// Determines whether there is content to show when expanded.
        /// </summary>
        public bool HasContent
        {
            // Expanded content exists when the body text or the extra text is non-empty. Secondary
            // text alone does not count, because it already appears in the collapsed document. The
            // result decides whether the toggle button is shown and whether a separate pinned
            // document is built.
            get {
                FormattedText text = this.BodyText;
                if (text.Text.Length > 0 || !this.ExtraText.IsEmpty)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Pixel cap on the pinned document's height. Only the pinned measurement compares against
        /// it, so a change invalidates just the pinned document; the default int.MaxValue applies
        /// no cap.
        /// </summary>
        private int m_ControlMaximumHeight = int.MaxValue;
        /// <summary>
        /// Gets or sets the maximum height of the expanded content.
        /// </summary>
        public int MaxHeight {
            get {
                return m_ControlMaximumHeight;
            }
            set {
                if (m_ControlMaximumHeight != value) {
                    m_ControlMaximumHeight = value;
                    if (m_infoBrowser != null) {
                        m_infoBrowser.InvalidateContent(false, true);
                    }
                }
            }
        }

        /// <summary>
        /// Starts updating.
        /// </summary>
        public void SuspendUpdates()
        {
            // Opens an update scope; it must be matched by ResumeUpdates before layout runs again.
            m_updating.BeginUpdate();
        }

        /// <summary>
        /// Ends updating.
        /// </summary>
        public void ResumeUpdates()
        {
            // Closes the scope, then reapplies AutoHide and lays out once for all changes made in
            // the meantime. RefreshLayout still returns early if the updating state continues to
            // report an update.
            m_updating.EndUpdate();
            this.UpdateVisibility();
            if (m_infoBrowser != null) {
                m_infoBrowser.RefreshLayout();
            }
        }

        /// <summary>
        /// Backing field of ContentPadding. HtmlPanel.ScaleControl rescales it directly, and a
        /// change through the property invalidates both cached documents.
        /// </summary>
        private Padding m_defualtpadding = new Padding(1);
        /// <summary>
        /// Gets or sets the padding around the content.
        /// </summary>
        public Padding ContentPadding { 
            get {
                return m_defualtpadding;
            }
            set {
                if (m_defualtpadding != value) {
                    m_defualtpadding = value;
                    if (m_infoBrowser != null) {
                        m_infoBrowser.InvalidateContent(true, true);
                    }
                }
            }
        }

        /// <summary>
        /// Inset of the browser inside the panel. MeasureDocument also adds its top and bottom to
        /// the measured body height of either document; for example, margins of 4 turn a 40-pixel
        /// body into a 48-pixel section.
        /// </summary>
        private Padding m_hostpadding = new Padding(4);
        /// <summary>
        /// Gets or sets the margin around the HTML content.
        /// </summary>
        public Padding HtmlMargin {
            get {
                return m_hostpadding;
            }
            set {
                if (m_hostpadding != value) {
                    m_hostpadding = value;
                    if (m_infoBrowser != null) {
                        m_infoBrowser.InvalidateContent(true, true);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control hides itself when it has no text.
        /// </summary>
        public bool AutoHide
        {
            get
            {
                return m_autoHide;
            }
            set
            {
                if (m_autoHide != value)
                {
                    m_autoHide = value;
                    // Re-evaluates visibility only when the value actually changes.
                    UpdateVisibility();
                }
            }
        }

        /// <summary>
        /// Hides the control, and the panel with it, only when AutoHide is on and the main, body
        /// and secondary texts are all empty; extra text is not consulted. Layout is suspended
        /// around the change so the parent re-docks its children once.
        /// </summary>
        private void UpdateVisibility()
        {
            bool useVis = true;
            if (this.m_autoHide && m_DefaultText.IsEmpty && this.m_bottomSection.IsEmpty && this.m_topSubSection.IsEmpty)
            {
                useVis = false;
            }

            base.SuspendLayout();
            base.Visible = useVis;
            if (m_infoBrowser != null)
            {
                // Lets the panel resync its width or height before its visibility follows the
                // owner.
                m_infoBrowser.OnOwnerResized();
                m_infoBrowser.Visible = useVis;
            }
            base.ResumeLayout();
        }

        /// <summary>
        /// Common route for navigation coming from the browser's Navigating event and from page
        /// script through ScriptingObject. Navigating subscribers receive the original args.
        /// LinkNavigating subscribers get a UrlNavigatingArgs wrapper, and if that wrapper ends up
        /// cancelled, the cancel is copied back to e so the browser stays on the current document.
        /// </summary>
        private void OnlinkClicked(WebBrowserNavigatingEventArgs e) {
            if (this.Navigating != null) {
                this.Navigating(this, e);
            }
            if (this.LinkNavigating != null) {
                UrlNavigatingArgs args = new UrlNavigatingArgs(e.Url);
                this.LinkNavigating(this, args);
                if (args.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Creates the panel on the first call outside design mode and returns it; in design mode
        /// it returns null, which makes OnPaint draw a placeholder. The new panel copies the
        /// colour, font and dock side, and is added to the parent and brought to the front so it
        /// overlaps sibling controls. If there is no parent yet, OnParentChanged adds it later.
        /// </summary>
        private HtmlPanel CreateInfoControl()
        {
            if (m_infoBrowser == null && !this.DesignMode)
            {
                m_infoBrowser = new HtmlPanel(this);
                m_infoBrowser.BackColor = this.BackColor;
                m_infoBrowser.Font = this.Font;
                m_infoBrowser.isBottomDocked = this.Dock == DockStyle.Bottom;
                // Matches the owner's width; the first layout only runs once a window handle
                // exists.
                m_infoBrowser.UpdateBounds();
                m_infoBrowser.Visible = this.Visible;
                if (this.Parent != null)
                {
                    this.Parent.Controls.Add(m_infoBrowser);
                    m_infoBrowser.BringToFront();
                }
            }
            return m_infoBrowser;
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.VisibleChanged"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.BackColorChanged"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.EventArgs"/> that contains the event data.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected override void OnBackColorChanged(EventArgs e)
        {
            // Keeps the panel's background in step. The HTML header reads the owner's colours only
            // when a document is rebuilt.
            base.OnBackColorChanged(e);
            if (m_infoBrowser != null)
                m_infoBrowser.BackColor = this.BackColor;
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.FontChanged"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.EventArgs"/> that contains the event data.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected override void OnFontChanged(EventArgs e)
        {
            // Setting the panel's font triggers its OnFontChanged, which invalidates both
            // documents so the header is rebuilt with the new family and size.
            base.OnFontChanged(e);
            if (m_infoBrowser != null)
                m_infoBrowser.Font = this.Font;
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.DockChanged"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.EventArgs"/> that contains the event data.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected override void OnDockChanged(EventArgs e)
        {
            base.OnDockChanged(e);
            if (m_infoBrowser != null)
                m_infoBrowser.isBottomDocked = this.Dock == DockStyle.Bottom;
        }


        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.Resize"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.EventArgs"/> that contains the event data.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
        }
        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.Paint"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.PaintEventArgs"/> that contains the event data.</param>
        /// <remarks>This is for drawing when the control is non visible. i.e. design mode.</remarks>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected override void OnPaint(PaintEventArgs e)
        {
            // At run time this call creates the panel on the first paint, and nothing more is
            // drawn here because the panel renders the content. Only when creation is refused, in
            // design mode, is a placeholder drawn.
            if (CreateInfoControl()==null)
            {
                using (System.Drawing.SolidBrush bgdColor = new System.Drawing.SolidBrush(this.BackColor))
                {
                    System.Drawing.Rectangle r = this.ClientRectangle;
                    e.Graphics.FillRectangle(bgdColor, r);
                    // The border rectangle is one pixel narrower and shorter than the client area,
                    // so its right and bottom edges stay inside.
                    e.Graphics.DrawRectangle(System.Drawing.SystemPens.ControlDark, new System.Drawing.Rectangle(r.X, r.Y, r.Width-1, r.Height-1));
                    e.Graphics.DrawString(Text, this.Font, System.Drawing.SystemBrushes.WindowText, r, sf_t);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.ControlAdded"/> event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Forms.ControlEventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected override void OnControlAdded(ControlEventArgs e)
        {
            // Any child added throws, so this control never hosts children. The panel is placed in
            // the parent instead.
            throw new InvalidOperationException("Child controls cannot be added to InfoControl. Use the AdditionInfoControl property to provide custom information.");
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.ParentChanged"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);

            // Moves an existing panel into the new parent, since it is a sibling of this control
            // rather than a child. Adding it to another Controls collection removes it from the
            // old one.
            if (m_infoBrowser != null && this.Parent != null)
            {
                this.Parent.Controls.Add(m_infoBrowser);
                m_infoBrowser.BringToFront();
            }
        }

        /// <summary>
        /// Handles windows Message.
        /// </summary>
        /// <param name="m">The windows message</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // After message 0x47 the panel resyncs its bounds. BeginInvoke posts the call so it
            // runs after the current message has been handled rather than inside it.
            if (m.Msg == 0x47)
            {
                if (m_infoBrowser != null)
                {
                    m_infoBrowser.BeginInvoke(new MethodInvoker(m_infoBrowser.OnOwnerResized));
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="E:StateChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnStateChanged(EventArgs e)
        {
            if (StateChanged != null)
                StateChanged(this, e);
        }

        /// <summary>
        /// Gets or sets a value indicating whether info control is expanded.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if expanded; otherwise, <c>false</c>.
        /// </value>
        [System.ComponentModel.DefaultValue(false)]
        public bool Expanded {
            get {
                return this.m_PinState;
            }
            set {
                if (this.m_PinState != value) {
                    this.m_PinState = value;
                    // Raised before the panel reacts, so handlers already see the new value.
                    OnStateChanged(EventArgs.Empty);
                    if (!this.m_PinState) {
                        // Unpinning shows the button again. Because hiding the button forces
                        // Expanded to true, the two setters together keep a hidden button from
                        // coexisting with a collapsed state.
                        ButtonHidden = false;
                    }
                    if (m_infoBrowser != null) {
                        // Pin-out image while expanded, pin image while collapsed.
                        m_infoBrowser.toggleButton.Image = this.m_PinState ? s_pinOut : s_pin;
                        if (this.m_PinState) {
                            // Expanding resizes to the current blend and then activates, which
                            // starts the timer that raises opacity towards 1. Collapsing starts a
                            // forced fade, which mouse re-entry cannot cancel.
                            m_infoBrowser.RecalculateHeight();
                            m_infoBrowser.Activate();
                        }
                        else {
                            m_infoBrowser.StartFade(true);
                        }

                    }
                }

            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether the pin button is hidden.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if the button is hidden; otherwise, <c>false</c>.
        /// </value>
        [System.ComponentModel.DefaultValue(false)]
        public bool ButtonHidden {
            get {
                return m_buttonHidden;
            }
            set {
                if (m_buttonHidden != value) {
                    m_buttonHidden = value;
                    if (m_infoBrowser != null) {
                        m_infoBrowser.toggleButton.Visible = !m_buttonHidden;
                    }
                    if (m_buttonHidden) {
                        // A hidden button always implies the expanded state.
                        this.Expanded = true;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the vertical offset.
        /// </summary>
        /// <value>The vertical offset.</value>
        [System.ComponentModel.DefaultValue(0)]
        public int VerticalOffset {
            get {
                return m_verticalOffset;
            }
            set {
                if (m_verticalOffset != value) {
                    m_verticalOffset = value;
                    if (m_infoBrowser != null) {
                        // Invalidates both documents and repaints; ScaleControl also rescales this
                        // offset when height is scaled.
                        m_infoBrowser.InvalidateContent(true, true);
                        m_infoBrowser.Invalidate();
                    }
                }
            }
        }
        /// <summary>
        /// Starts hiding the expanded content.
        /// </summary>
        public void TriggerAnimation() {
            if (m_infoBrowser != null) {
                // Forced fade: the expanded content closes even while the mouse is over it.
                m_infoBrowser.StartFade(true);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.TextChanged"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // Each Text change replaces MainText with its plain form, which also drops any
            // PlainText override.
            this.MainText = FormattedText.FromPlain(Text);
        }

        /// <summary>
        /// Gets or sets the main text content.
        /// </summary>
        /// <value>The text.</value>
        /// <remarks>
        /// This is the content shown while the control is collapsed.
        /// </remarks>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FormattedText MainText
        {
            get
            {
                return m_DefaultText;
            }
            set
            {
                // On a change, drops the plain-text override, invalidates both documents because
                // the main text appears in each, and reapplies AutoHide.
                if (this.m_DefaultText != value)
                {
                    m_HoverText = null;
                    m_DefaultText = value;
                    if (m_infoBrowser != null)
                    {
                        m_infoBrowser.InvalidateContent(true, true);
                        m_infoBrowser.Invalidate();
                    }
                    UpdateVisibility();
                }
            }
        }

        /// <summary>
        /// Gets or sets the text shown when the control is expanded.
        /// </summary>
        /// <value>The body text.</value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FormattedText BodyText
        {
            get { return m_bottomSection; }
            set
            {
                // On a change, drops the BodyPlainText override. Body text appears only in the
                // pinned document, so only that one is invalidated.
                if (m_bottomSection != value)
                {
                    m_PinText = null;
                    m_bottomSection = value;
                    if(m_infoBrowser != null)
                    {
                        m_infoBrowser.InvalidateContent(false, true);
                        m_infoBrowser.Invalidate();
                    }
                    UpdateVisibility();

                }
            }
        }
        /// <summary>
        /// Text shown below the main text in the collapsed document, and in the expanded one unless
        /// ExtraText is set.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FormattedText SecondaryText
        {
            get { return m_topSubSection; }
            set
            {
                if (m_topSubSection != value)
                {
                    m_topSubSection = value;
                    if (m_infoBrowser != null)
                    {
                        // Secondary text appears in both documents, so both are invalidated.
                        // While extra text is set it is not shown in the pinned one.
                        m_infoBrowser.InvalidateContent(true, true);
                        m_infoBrowser.Invalidate();
                    }
                    UpdateVisibility();
                }
            }
        }

        /// <summary>
        /// Gets or sets the text shown instead of the secondary text when the control is expanded.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FormattedText ExtraText
        {
            get { return m_topSection; }
            set
            {
                // Extra text appears only in the pinned document, where it takes the place of the
                // secondary text.
                if (m_topSection != value)
                {
                    m_topSection = value;
                    if (m_infoBrowser != null)
                    {
                        m_infoBrowser.InvalidateContent(false, true);
                        m_infoBrowser.Invalidate();
                    }
                    UpdateVisibility();
                }
            }
        }

        /// <summary>
        /// Gets the plain text of the main content.
        /// </summary>
        public string PlainText
        {
            get
            {
                // Falls back to Text when no override is set; the Copy command uses this when no
                // browser exists.
                if (m_HoverText == null)
                    return Text;
                else
                    return m_HoverText;
            }
            set
            {
                // Only stores the string; neither document is rebuilt.
                if (m_HoverText != value)
                {
                    m_HoverText = value;
                }
            }
        }

        /// <summary>
        /// Gets the plain text of the body content.
        /// </summary>
        public string BodyPlainText
        {
            get
            {
                // Falls back to the body's raw text when no override is set.
                if (m_PinText == null)
                    return this.BodyText.Text;
                else
                    return m_PinText;
            }
            set
            {
                if (m_PinText != value)
                {
                    m_PinText = value;
                }
            }
        }

        /// <summary>
        /// True if the expanded panel is active.
        /// </summary>
        public bool IsPanelActive
        {
            // True from Activate until a fade-out completes, including while the content is still
            // fading in or out.
            get { return m_infoBrowser != null && m_infoBrowser.isActive; }
        }

        /// <summary>
        /// Occurs when the control starts showing its expanded content.
        /// </summary>
        public event EventHandler Showing;

        /// <summary>
        /// Occurs when the control has completed hiding (after potentially animating).
        /// </summary>
        public event EventHandler Hiding;


        /// <summary>
        /// Resizes the owner and places the panel. When expanded, the owner takes the blended
        /// height autoClose and the panel covers it exactly, pushing siblings aside. When
        /// collapsed, the owner keeps the collapsed height autoSize and only the panel takes
        /// autoClose: it grows downward from the owner's top, or upward from its bottom when docked
        /// at the bottom. For example, a collapsed, bottom-docked owner with bottom 500, autoSize
        /// 40 and autoClose 120 ends up 40 high, with the panel spanning from 380 to 500.
        /// </summary>
        private void RequestNewBounds(int autoSize, int autoClose)
        {
            if (m_PinState) //if expanded, use the full height
            {
                Height = autoClose;
                m_infoBrowser.Bounds = this.Bounds;
            }
            else
            {
                this.Height = autoSize;
                System.Drawing.Rectangle r = this.Bounds;
                if (this.Dock == DockStyle.Bottom)
                    r = new System.Drawing.Rectangle(r.Left, r.Bottom - autoClose, r.Width, autoClose);
                else
                    r = new System.Drawing.Rectangle(r.Left, r.Top, r.Width, autoClose);
                m_infoBrowser.Bounds = r;
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The panel belongs to the parent's collection, not this control's, so it is disposed
            // explicitly.
            if (disposing && m_infoBrowser != null)
            {
                m_infoBrowser.Dispose();
                m_infoBrowser = null;
            }
            base.Dispose(disposing);
        }

        void IDisplayStateListener.OnShow() {
            // Creates the panel as soon as the display is shown, even before the first paint.
            if (this.m_infoBrowser == null) {
                this.CreateInfoControl();
            }
        }

        void IDisplayStateListener.OnHide() {
        }

#pragma warning restore 1591

        /// <summary>
        /// Wraps display logic for any informational display control.
        /// </summary>
        /// <remarks>This panel is placed in the parent of the info control, so that it can grow over the parent's other controls.</remarks>
        private sealed class HtmlPanel : Control, IUICommandListener, IDisplayStateListener
        {
            /// <summary>
            /// Separator placed between non-empty sections; the .divider rule in the template
            /// styles it.
            /// </summary>
            private const string DIVIDER_HTML = "<div class=\"divider\"></div>\r\n";

            /// <summary>
            /// Generic default format; the constructor adds NoWrap to it.
            /// </summary>
            private StringFormat m_textFormatting = new StringFormat(StringFormat.GenericDefault);

            /// <summary>
            /// The animation/fade timer.
            /// </summary>
            private readonly Timer m_transitionTimer = new Timer();

            /// <summary>
            /// The button toggling the expanded state.
            /// </summary>
            internal Button toggleButton = new Button();

            /// <summary>
            /// Owning InfoControl. The panel reads its texts, margins and update state, and resizes
            /// it through RequestNewBounds.
            /// </summary>
            InfoControl m_owner;

            /// <summary>
            /// Set while a document assigned through DocumentText loads asynchronously;
            /// DocumentCompleted then finishes the load through OnDocumentLoaded.
            /// </summary>
            private bool m_documentPending;

            /// <summary>
            /// Measured bounds of the collapsed document, valid while m_isDefaultContentSet is
            /// true. m_DefaultContentText caches its HTML, and MeasureDocument also uses that
            /// string to recognise the loaded document.
            /// </summary>
            private Rectangle m_DefaultSize;
            private bool m_isDefaultContentSet;
            private string m_DefaultContentText;

            /// <summary>
            /// The same trio for the expanded document. m_pinnedScrollBars records that the
            /// document exceeded MaxHeight and must be shown with scroll bars.
            /// </summary>
            private Rectangle m_PinnedSize;
            private bool m_isPinnedContentSet;
            private string m_PinnedContentText;
            private bool m_pinnedScrollBars;

            internal bool isBottomDocked;
            /// <summary>
            /// True while the expanded view is shown or fading; only a finished fade-out in the
            /// timer tick clears it.
            /// </summary>
            internal bool isActive;

            // variables for fade timer
            private float m_ContentOpacity;
            /// <summary>
            /// Deadline after which the timer starts fading out; DateTime.MaxValue means no fade is
            /// scheduled. m_ContentOpacity, declared just above, is the 0-to-1 blend between the
            /// collapsed and expanded heights.
            /// </summary>
            private DateTime m_transitionTime;
            /// <summary>
            /// Set once the deadline passes and kept until opacity drops below zero, unless mouse
            /// re-entry clears it.
            /// </summary>
            private bool m_IsTransitioningToHidden;
            /// <summary>
            /// Set by a forced fade; while it is set, mouse re-entry does not cancel the fade.
            /// </summary>
            private bool m_forcedClose;

            /// <summary>
            /// m_isLoading is true from the start of a document load until OnDocumentLoaded. A
            /// LayoutContent call in that window sets m_layoutPending instead of running, and is
            /// replayed when the load ends.
            /// </summary>
            private bool m_isLoading;
            private bool m_layoutPending;
            /// <summary>
            /// m_restoreScroll marks the current document as one whose scroll position should
            /// survive reloads; m_savedScrollTop holds that position.
            /// </summary>
            private bool m_restoreScroll;
            private int m_savedScrollTop;

            /// <summary>
            /// Raises the entered, hovered and leaving notifications that drive activation and
            /// fading.
            /// </summary>
            private HoverTracker m_hoverTracker;
            private CustomWebBrowser m_infoBrowser;
            /// <summary>
            /// COM-visible object handed to page script; it forwards link clicks to the owner.
            /// </summary>
            private InfoControl.ScriptingObject m_scriptingObj;

            /// <summary>
            /// Re-entrancy flag for RecalculateHeight, set while it resizes the owner.
            /// </summary>
            internal bool isRecalculating;
            /// <summary>
            /// Owner width at the last OnOwnerResized call, used to tell width changes, which need
            /// full remeasurement, apart from height-only changes.
            /// </summary>
            private int m_lastOwnerWidth;

            internal HtmlPanel(InfoControl owner)
            {
                m_owner = owner;

                // The panel itself takes focus, so it can draw its focus border; the button does
                // not.
                this.toggleButton.TabStop = false;
                this.TabStop = true;
                m_scriptingObj = new InfoControl.ScriptingObject(owner);
                // ResizeRedraw repaints the rounded border whenever the size changes.
                SetStyle(ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
                this.DoubleBuffered = true;
                m_textFormatting.FormatFlags |= StringFormatFlags.NoWrap;

                //callbacks
                toggleButton.Click += new EventHandler(toggleButton_Click);

                //UI Setup
                toggleButton.Image = InfoControl.s_pin;
                toggleButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
                // Initial placement only; UpdateToggleButton moves the button next to the browser
                // area on each layout.
                toggleButton.Bounds = new Rectangle(120, 2, 14, 14);
                toggleButton.Visible = !owner.ButtonHidden;
                this.Controls.Add(toggleButton);

                // The timer ticks every 20 ms, and each tick moves opacity by 0.2, so a complete
                // fade spans several ticks.
                this.m_transitionTimer.Interval = 20;
                this.m_transitionTimer.Tick += new EventHandler(m_transitionTimer_Tick);
                // Context menu with a single Copy entry, served by UpdateCommand and
                // ProcessCommand.
                this.ContextMenu = CommandContextMenu.CreateMenuFromCommandData(this, new CommandData[1]{new CommandData(UICommand.COPY, "Copy")}, this);

                m_hoverTracker = new HoverTracker(this);
                m_hoverTracker.MouseEntered += new EventHandler(m_hoverTracker_MouseEntered);
                m_hoverTracker.MouseLeaving += new CancelEventHandler(m_hoverTracker_MouseLeaving);
                m_hoverTracker.MouseHovered += new EventHandler(this.m_hoverTracker_MouseHovered);
            }

            /// <summary>
            /// Scales the control and the owner's margins.
            /// </summary>
            /// <param name="factor">An extra factor for scaling.</param>
            /// <param name="specified">The specified factors.</param>
            [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
            protected override void ScaleControl(System.Drawing.SizeF factor, BoundsSpecified specified) {
                // Besides scaling the panel, rescales the owner's vertical offset and both
                // paddings, writing the fields directly so no invalidation is triggered. Vertical
                // parts follow the height factor and horizontal parts the width factor; for
                // example, a height factor of 2 turns an HtmlMargin top of 4 into 8 and a
                // ContentPadding top of 1 into 2.
                base.ScaleControl(factor, specified);
                Padding screenMargin = m_owner.m_defualtpadding;
                Padding innerMargin = m_owner.m_hostpadding;
                if ((specified & BoundsSpecified.Height) != 0) {
                    m_owner.m_verticalOffset = (int)Math.Round(m_owner.m_verticalOffset * factor.Height);
                    screenMargin.Top = (int)Math.Round(screenMargin.Top * factor.Height);
                    screenMargin.Bottom = (int)Math.Round(screenMargin.Bottom * factor.Height);
                    innerMargin.Top = (int)Math.Round(innerMargin.Top * factor.Height);
                    innerMargin.Bottom = (int)Math.Round(innerMargin.Bottom * factor.Height);
                }

                if ((specified & BoundsSpecified.Width) != 0) {
                    screenMargin.Left = (int)Math.Round(screenMargin.Left * factor.Width);
                    screenMargin.Right = (int)Math.Round(screenMargin.Right * factor.Width);
                    innerMargin.Left = (int)Math.Round(innerMargin.Left * factor.Width);
                    innerMargin.Right = (int)Math.Round(innerMargin.Right * factor.Width);
                }
                m_owner.m_defualtpadding = screenMargin;
                m_owner.m_hostpadding = innerMargin;
            }

            /// <summary>
            /// Gets or sets a value indicating whether the browser shows scroll bars.
            /// </summary>
            [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
            private bool ScrollBarsEnabled {
                get {
                    // Reports false while no browser exists. The setter is ignored in that case,
                    // and LayoutContent sets the flag again after CreateBrowser.
                    if (m_infoBrowser == null)
                    {
                        return false;
                    }
                    return this.m_infoBrowser.ScrollBarsEnabled;
                }
                set {
                    if (m_infoBrowser != null)
                    {
                        // The browser's IsActive flag is raised only for the duration of this
                        // change.
                        m_infoBrowser.IsActive = true;
                        this.m_infoBrowser.ScrollBarsEnabled = value;
                        m_infoBrowser.IsActive = false;
                    }
                }
            }
            /// <summary>
            /// Gets the document text.
            /// </summary>
            private string BrowserContents {
                get {
                    // Empty string when no browser exists.
                    if (m_infoBrowser == null)
                    {
                        return "";
                    }
                    return this.m_infoBrowser.DocumentText;
                }
            }

            /// <summary>
            /// Sets the document text.
            /// </summary>
            /// <param name="html">The HTML to show.</param>
            /// <param name="restoreScroll">if set to <c>true</c> the scroll position is kept when the document is replaced.</param>
            [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
            private void SetupBrowserHTML(string html, bool restoreScroll)
            {
                // Loads html into the browser and always ends in OnDocumentLoaded, either at once
                // or after DocumentCompleted. Without a browser it does nothing.
                if (m_infoBrowser != null)
                {
                    m_isLoading = true;
                    // Saves the scroll position of the document being replaced, but only if that
                    // document asked for restoration; the new document's flag is then stored.
                    if (m_restoreScroll)
                    {
                        m_savedScrollTop = this.ScrollTop;
                    }
                    m_restoreScroll = restoreScroll;
                    // With no document yet, assigning DocumentText loads asynchronously, so
                    // completion is left to DocumentCompleted through m_documentPending.
                    if (m_infoBrowser.Document == null)
                    {
                        m_documentPending = true;
                        m_infoBrowser.DocumentText = html;
                        return;
                    }
                    m_documentPending = false;
                    // Otherwise the existing document is rewritten in place and treated as loaded,
                    // so OnDocumentLoaded runs synchronously.
                    m_infoBrowser.Document.OpenNew(true);
                    m_infoBrowser.Document.Write(html);
                    this.OnDocumentLoaded();
                }
            }

            /// <summary>
            /// Resizes the owner according to the measured content and the current fade state.
            /// </summary>
            internal void RecalculateHeight()
            {
                // These guards wait for the measurements the blend needs: at opacity 0 only the
                // collapsed size, at 1 only the expanded size, and in between both.
                if (!m_isDefaultContentSet && m_ContentOpacity != 1f)
                    return;
                if (m_ContentOpacity != 0f && !m_isPinnedContentSet)
                    return;
                // Blocks re-entry from the owner resize that RequestNewBounds triggers; this
                // applies only when the panel is docked left or right.
                if (isRecalculating && (this.Dock == DockStyle.Left || this.Dock == DockStyle.Right))
                    return;

                isRecalculating = true;
                // Blended height is collapsed + (expanded − collapsed) × opacity, applied only
                // when the expanded height is greater. For example, 40 and 200 at opacity 0.5 give
                // 40 + 160 × 0.5 = 120; with an expanded height of 30 the result stays 40.
                int height = m_DefaultSize.Height;
                if (m_PinnedSize.Height > height)
                {
                    height += (int)((m_PinnedSize.Height - m_DefaultSize.Height) * m_ContentOpacity);
                }
                m_owner.RequestNewBounds(m_DefaultSize.Height, height);
                isRecalculating = false;
            }

            internal void RefreshLayout()
            {
                // Needs a window handle and no open update; otherwise the work waits for
                // OnHandleCreated or ResumeUpdates.
                if (!this.IsHandleCreated || m_owner.m_updating.IsUpdating)
                    return;

                // Holding an update while laying out makes nested RefreshLayout calls, such as
                // those caused by invalidations during layout, return early.
                using (UpdateHandle handle = m_owner.m_updating.BeginUpdate())
                {
                    if (m_owner.IsRenderable)
                    {
                        LayoutContent();
                    }
                }
                // Height is recalculated after the scope closes, even when layout only started an
                // asynchronous load; RecalculateHeight's guards ignore it until the measurements
                // exist.
                RecalculateHeight();
            }

            /// <summary>
            /// Forgets the cached HTML and measurement of the chosen documents so the next
            /// LayoutContent rebuilds them. For the pinned document the saved scroll position is
            /// dropped too, since it belonged to the old content.
            /// </summary>
            internal void InvalidateContent(bool defaultContent, bool pinnedContent)
            {
                if (defaultContent)
                {
                    m_isDefaultContentSet = false;
                    m_DefaultContentText = null;
                }
                if (pinnedContent)
                {
                    m_isPinnedContentSet = false;
                    m_PinnedContentText = null;
                    m_savedScrollTop = 0;
                    m_restoreScroll = false;
                }
                RefreshLayout();
            }

            /// <summary>
            /// Hides Control.UpdateBounds. Matches the owner's horizontal extent, then marks both
            /// measurements stale, because a new width rewraps the text, and relays out. The cached
            /// HTML strings are kept.
            /// </summary>
            internal new void UpdateBounds()
            {
                Rectangle bounds = this.Bounds;
                Rectangle ownerArea = m_owner.ClientRectangle;
                bounds.X = ownerArea.X;
                bounds.Width = m_owner.ClientRectangle.Width;
                this.Bounds = bounds;
                m_isDefaultContentSet = false;
                m_isPinnedContentSet = false;
                RefreshLayout();
            }

            private void UpdateToggleButton()
            {
                // With expandable content, places the button right of the browser area, offset
                // from the top by its margin and the owner's padding, and shows it unless
                // ButtonHidden is set. Without such content the button is hidden.
                if (m_owner.HasContent)
                {
                    int x = BrowserHostWidth;
                    int y = this.ClientRectangle.Top + toggleButton.Margin.Top + m_owner.Padding.Top;
                    toggleButton.Location = new Point(x, y);
                    toggleButton.Visible = !m_owner.m_buttonHidden;
                    return;
                }
                toggleButton.Visible = false;
            }

            /// <summary>
            /// Right edge available to the browser, leaving room for the button when there is
            /// expandable content. For example, an owner width of 300, a 14-pixel button, a
            /// Padding.Right of 0 and a button Margin.Right of 3 give 283; without content the
            /// result is 300.
            /// </summary>
            private int BrowserHostWidth
            {
                get
                {
                    Padding screenMargin = m_owner.Padding;
                    if (m_owner.HasContent)
                    {
                        return m_owner.Width - toggleButton.Width - screenMargin.Right - toggleButton.Margin.Right;
                    }
                    return m_owner.Width - screenMargin.Right;
                }
            }

            /// <summary>
            /// Created lazily by LayoutContent, including after DetachBrowser has disposed the
            /// previous browser. It is placed inside HtmlMargin, and drag-drop and the browser's
            /// own context menu are turned off. Navigation stays allowed so Navigating fires and
            /// reaches the owner, which can cancel it.
            /// </summary>
            private void CreateBrowser()
            {
                if (m_infoBrowser == null)
                {
                    m_infoBrowser = new CustomWebBrowser();
                    Padding margin = m_owner.HtmlMargin;
                    m_infoBrowser.Bounds = new Rectangle(margin.Left, margin.Top, BrowserHostWidth - margin.Left, this.Height - margin.Vertical);
                    Controls.Add(m_infoBrowser);
                    m_infoBrowser.AllowWebBrowserDrop = false;
                    m_infoBrowser.IsWebBrowserContextMenuEnabled = false;
                    this.ScrollBarsEnabled = false;
                    m_infoBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.m_infoBrowser_DocumentCompleted);
                    m_infoBrowser.Navigating += new WebBrowserNavigatingEventHandler(this.m_infoBrowser_Navigating);
                    m_infoBrowser.Navigated += new WebBrowserNavigatedEventHandler(this.m_navigated);
                    m_infoBrowser.ObjectForScripting = m_scriptingObj;
                    m_infoBrowser.AllowNavigation = true;
                }
            }

            private void m_navigated(object o, WebBrowserNavigatedEventArgs args) {
            }

            /// <summary>
            /// Disposes the browser when the display is hidden, first saving the scroll position if
            /// the current document asked for it. Cached HTML and measurements survive, so the next
            /// layout recreates the browser and reloads, and OnDocumentLoaded restores the saved
            /// position for a scrolled pinned document.
            /// </summary>
            internal void DetachBrowser() {
                if (m_infoBrowser != null) {
                    if (m_restoreScroll) {
                        m_savedScrollTop = this.ScrollTop;
                        m_restoreScroll = false;
                    }
                    m_infoBrowser.Navigating -= new WebBrowserNavigatingEventHandler(this.m_infoBrowser_Navigating);
                    m_infoBrowser.Navigated -= new WebBrowserNavigatedEventHandler(this.m_navigated);
                    m_infoBrowser.DocumentCompleted -= new WebBrowserDocumentCompletedEventHandler(this.m_infoBrowser_DocumentCompleted);
                    this.m_infoBrowser.Dispose();
                    // Load flags are cleared because any pending load ended with the disposed
                    // browser.
                    m_documentPending = false;
                    m_isLoading = false;
                    m_infoBrowser = null;
                }
            }

            private void m_infoBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e) {
                // Every navigation, including clicked links, goes to the owner, whose subscribers
                // may cancel it.
                this.m_owner.OnlinkClicked(e);
            }

            void m_infoBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
                // Only completions of an asynchronous DocumentText load are handled here;
                // documents written through Document.Write were already finished synchronously.
                if (m_documentPending) {
                    m_documentPending = false;
                    this.OnDocumentLoaded();
                }
            }

            private void OnDocumentLoaded()
            {
                m_isLoading = false;
                // A layout requested during the load runs now instead of measuring, and it may
                // start loading another document.
                if (m_layoutPending)
                {
                    m_layoutPending = false;
                    LayoutContent();
                    RecalculateHeight();
                    return;
                }
                // The scroll position is restored only for a pinned document shown with scroll
                // bars.
                if (m_pinnedScrollBars && m_restoreScroll)
                {
                    this.ScrollTop = m_savedScrollTop;
                }
                this.MeasureDocument();
                RecalculateHeight();
            }

            /// <summary>
            /// Measures the loaded document and stores the size of the default or the pinned content.
            /// </summary>
            private void MeasureDocument()
            {
                if (m_infoBrowser == null)
                    return;

                // Identifies the loaded document by comparing its text with both cached HTML
                // strings; a document that matches neither is not measured.
                if (m_infoBrowser.DocumentText == m_DefaultContentText)
                {
                    Rectangle bodyArea = m_infoBrowser.Document.Body.ClientRectangle;
                    // The browser is sized to the body plus 2 pixels, and the collapsed section to
                    // the body plus HtmlMargin's top and bottom.
                    m_infoBrowser.Height = bodyArea.Height + 2;
                    m_DefaultSize = this.ClientRectangle;
                    Padding margin = m_owner.HtmlMargin;
                    m_DefaultSize.Height = bodyArea.Height + margin.Vertical;
                    m_isDefaultContentSet = true;
                    // If the expanded view is active but not yet measured, the pinned document is
                    // loaded next and measured in a later pass. With neither body nor extra text,
                    // the collapsed document and size double as the expanded ones.
                    if (isActive && !m_isPinnedContentSet)
                    {
                        FormattedText bodyText = m_owner.BodyText;
                        if (!bodyText.IsEmpty || !m_owner.ExtraText.IsEmpty)
                        {
                            if (m_PinnedContentText == null)
                            {
                                m_PinnedContentText = this.BuildPinnedContentHTML();
                            }
                            SetupBrowserHTML(m_PinnedContentText, true);
                            return;
                        }
                        m_PinnedSize = m_DefaultSize;
                        m_PinnedContentText = m_DefaultContentText;
                        m_isPinnedContentSet = true;
                    }
                }
                else if (m_infoBrowser.DocumentText == m_PinnedContentText)
                {
                    Rectangle bodyArea = m_infoBrowser.Document.Body.ClientRectangle;
                    m_PinnedSize = this.ClientRectangle;
                    Padding margin = m_owner.HtmlMargin;
                    m_PinnedSize.Height = bodyArea.Height + margin.Vertical;
                    // Oversized content takes two passes. First, scroll bars are enabled and the
                    // document reloaded, since they change the layout; on the next pass the height
                    // is clamped to MaxHeight. For example, a measured 500 with a MaxHeight of 300
                    // ends at 300 with scroll bars on.
                    if (m_PinnedSize.Height > m_owner.MaxHeight)
                    {
                        if (!this.ScrollBarsEnabled)
                        {
                            m_pinnedScrollBars = true;
                            this.ScrollBarsEnabled = true;
                            SetupBrowserHTML(m_PinnedContentText, true);
                            return;
                        }
                        m_PinnedSize.Height = m_owner.MaxHeight;
                    }
                    // The browser height is the section height minus the margins.
                    m_infoBrowser.Height = m_PinnedSize.Height - margin.Vertical;
                    m_isPinnedContentSet = true;
                }
            }

            /// <summary>
            /// Places the browser and loads the document matching the current state.
            /// </summary>
            private void LayoutContent()
            {
                // Deferred while a load is in progress; OnDocumentLoaded replays it.
                if (m_isLoading)
                {
                    m_layoutPending = true;
                    return;
                }
                // Nothing is built while the panel is hidden; a later RefreshLayout does the work.
                if (!this.Visible)
                    return;

                CreateBrowser();
                // Browser width follows BrowserHostWidth minus the right margin; its height is
                // left to MeasureDocument.
                Rectangle browserBounds = new Rectangle(m_infoBrowser.Left, m_infoBrowser.Top, BrowserHostWidth - m_owner.HtmlMargin.Right - m_infoBrowser.Left, m_infoBrowser.Height);
                m_infoBrowser.Bounds = browserBounds;
                UpdateToggleButton();

                bool documentSet = false;
                // The collapsed document is loaded while it is unmeasured, except when the
                // expanded view is fully shown with expandable content; in that case the pinned
                // document takes priority.
                bool loadDefault = !m_isDefaultContentSet;
                if (m_owner.HasContent && isActive && m_ContentOpacity == 1f)
                {
                    loadDefault = false;
                }

                if (loadDefault)
                {
                    this.ScrollBarsEnabled = false;
                    if (m_DefaultContentText == null)
                    {
                        m_DefaultContentText = BuildDefaultContentHTML();
                    }
                    if (m_infoBrowser.DocumentText != m_DefaultContentText)
                        SetupBrowserHTML(m_DefaultContentText, false);
                    else
                        this.MeasureDocument();
                    documentSet = true;
                }
                else if (isActive && !m_isPinnedContentSet)
                {
                    // With the expanded view active but unmeasured, builds the pinned document and
                    // loads it with scroll bars off so its natural height can be measured. Without
                    // expandable content, the collapsed document and size are reused instead.
                    if (m_owner.HasContent)
                    {
                        if (m_PinnedContentText == null)
                        {
                            m_PinnedContentText = this.BuildPinnedContentHTML();
                        }
                        m_pinnedScrollBars = false;
                        this.ScrollBarsEnabled = false;
                        if (m_infoBrowser.DocumentText != m_PinnedContentText)
                            SetupBrowserHTML(m_PinnedContentText, true);
                        else
                            this.MeasureDocument();
                        documentSet = true;
                    }
                    else
                    {
                        m_PinnedContentText = m_DefaultContentText;
                        m_PinnedSize = m_DefaultSize;
                    }
                }

                // When nothing needed measuring, this only makes sure the document matching the
                // state is loaded: pinned while active, collapsed otherwise.
                if (!documentSet)
                {
                    if (isActive && !string.IsNullOrEmpty(m_PinnedContentText))
                    {
                        this.ScrollBarsEnabled = m_pinnedScrollBars;
                        if (m_infoBrowser.DocumentText != m_PinnedContentText)
                        {
                            SetupBrowserHTML(m_PinnedContentText, true);
                        }
                    }
                    else if (!string.IsNullOrEmpty(m_DefaultContentText))
                    {
                        this.ScrollBarsEnabled = false;
                        if (m_infoBrowser.DocumentText != m_DefaultContentText)
                        {
                            SetupBrowserHTML(m_DefaultContentText, false);
                        }
                    }
                }
            }

            private void AppendHeader(StringBuilder html)
            {
                // Fills HTML_TEMPLATE with the owner's colours as HTML colour strings and with its
                // font. InvariantCulture keeps a dot as the decimal separator in sizes such as
                // 8.25, whatever the user's locale.
                html.AppendFormat(CultureInfo.InvariantCulture, InfoControl.HTML_TEMPLATE,
                    ColorTranslator.ToHtml(m_owner.BackColor),
                    ColorTranslator.ToHtml(m_owner.ForeColor),
                    m_owner.Font.FontFamily.Name,
                    m_owner.Font.SizeInPoints);
            }

            /// <summary>
            /// Builds the HTML shown while collapsed: the main and the secondary text.
            /// </summary>
            private string BuildDefaultContentHTML()
            {
                // Main text, then secondary text, with a divider only when both are present. If
                // both are empty, the result holds just the header and the closing tags.
                StringBuilder html = new StringBuilder();
                AppendHeader(html);

                bool hasMain = false;
                FormattedText mainText = m_owner.MainText;
                if (!mainText.IsEmpty)
                {
                    html.Append(HtmlFormatter.ToHtml(m_owner.MainText));
                    hasMain = true;
                }
                if (!m_owner.SecondaryText.IsEmpty)
                {
                    if (hasMain)
                        html.Append(DIVIDER_HTML);
                    html.Append(HtmlFormatter.ToHtml(m_owner.SecondaryText));
                }
                html.Append("\r\n</body></html>");
                return html.ToString();
            }

            /// <summary>
            /// Builds the HTML shown while expanded: the main text, the extra or secondary text and the body text.
            /// </summary>
            private string BuildPinnedContentHTML()
            {
                // Sections appear in the order main text, then extra text (or secondary text when
                // extra is empty), then body text. A divider precedes each section that follows a
                // non-empty one; for example, main and body alone give main, divider, body.
                StringBuilder html = new StringBuilder();
                AppendHeader(html);

                bool hasMain = false;
                FormattedText mainText = m_owner.MainText;
                if (!mainText.IsEmpty)
                {
                    html.Append(HtmlFormatter.ToHtml(m_owner.MainText));
                    hasMain = true;
                }

                bool hasMiddle = false;
                FormattedText extraText = m_owner.ExtraText;
                if (!extraText.IsEmpty)
                {
                    if (hasMain)
                        html.Append(DIVIDER_HTML);
                    html.Append(HtmlFormatter.ToHtml(m_owner.ExtraText));
                    hasMiddle = true;
                }
                else
                {
                    FormattedText secondaryText = m_owner.SecondaryText;
                    if (!secondaryText.IsEmpty)
                    {
                        if (hasMain)
                            html.Append(DIVIDER_HTML);
                        html.Append(HtmlFormatter.ToHtml(m_owner.SecondaryText));
                        hasMiddle = true;
                    }
                }

                if (!m_owner.BodyText.IsEmpty)
                {
                    if (hasMain || hasMiddle)
                        html.Append(DIVIDER_HTML);
                    html.Append(HtmlFormatter.ToHtml(m_owner.BodyText));
                }
                html.Append("\r\n</body></html>");
                return html.ToString();
            }

            /// <summary>
            /// Starts showing the expanded content.
            /// </summary>
            internal void Activate()
            {
                // Ignored when already active.
                if (isActive)
                    return;

                isActive = true;
                // No fade deadline yet; the timer runs to raise opacity towards 1.
                m_transitionTime = DateTime.MaxValue;
                m_transitionTimer.Enabled = true;
                // Showing is raised with the panel as sender, not the owner.
                if (m_owner.Showing != null)
                    m_owner.Showing(this, EventArgs.Empty);
                m_hoverTracker.Start();
                // When visible, shows the expanded document: it is laid out and measured first if
                // needed, otherwise reloaded with its stored scroll-bar setting and scroll
                // position.
                if (this.Visible)
                {
                    if (!m_isPinnedContentSet)
                    {
                        LayoutContent();
                        return;
                    }
                    this.ScrollBarsEnabled = m_pinnedScrollBars;
                    SetupBrowserHTML(m_PinnedContentText, true);
                }
            }

            private void m_hoverTracker_MouseEntered(object sender, EventArgs e)
            {
                // Re-entering an active, unpinned panel cancels a pending or running fade, unless
                // the fade was forced.
                if (!m_owner.Expanded && isActive && !m_forcedClose)
                {
                    m_IsTransitioningToHidden = false;
                    m_transitionTime = DateTime.MaxValue;
                }
            }

            private void m_hoverTracker_MouseHovered(object sender, EventArgs e)
            {
                // The mouse position is converted to panel coordinates before hit-testing.
                Point location = PointToClient(Control.MousePosition);
                this.OnHover(location);
            }

            private void m_hoverTracker_MouseLeaving(object sender, CancelEventArgs e)
            {
                // Hides any open hint. An unpinned view starts fading, while a pinned one stays
                // open.
                ToolTipController.DefaultController.HideHint();
                if (!m_owner.Expanded)
                {
                    StartFade(false);
                }
            }

            /// <summary>
            /// Starts hiding the expanded content.
            /// </summary>
            /// <param name="immediate">if set to <c>true</c> the content is hidden even if the mouse returns.</param>
            internal void StartFade(bool immediate)
            {
                // Only an active view can fade.
                if (!isActive)
                    return;

                m_transitionTime = DateTime.Now;
                // A normal fade with the delay enabled is scheduled one second from now, leaving
                // time for the mouse to return. Otherwise the deadline is now, the forced flag
                // records whether the fade is immediate, and one tick runs at once.
                if (!immediate && !m_owner.m_fadeWithoutDelay)
                {
                    m_transitionTime += TimeSpan.FromSeconds(1);
                }
                else
                {
                    m_forcedClose = immediate;
                    this.m_transitionTimer_Tick(this, EventArgs.Empty);
                }
                // The timer is started in both cases; its ticks turn the passed deadline into a
                // fade.
                m_transitionTimer.Enabled = true;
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

            private void OnHover(Point location)
            {
                // Hovering an image that has alt text does not activate the view.
                if (m_infoBrowser != null)
                {
                    Point browserLocation = m_infoBrowser.PointToClient(PointToScreen(location));
                    HtmlElement element = m_infoBrowser.Document.GetElementFromPoint(browserLocation);
                    if (element != null && element.TagName.Equals("img", StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(element.GetAttribute("alt")))
                    {
                        return;
                    }
                }
                // A pinned view is already active; otherwise the panel is raised above its
                // siblings and activated.
                if (!m_owner.Expanded)
                {
                    BringToFront();
                    Activate();
                }
            }

            protected override void OnFontChanged(EventArgs e)
            {
                base.OnFontChanged(e);
                // A font change rebuilds both documents, because the header embeds the font.
                InvalidateContent(true, true);
            }

            protected override void OnHandleCreated(EventArgs e)
            {
                base.OnHandleCreated(e);
                // Opens and closes an update scope, then runs the first layout, which needs the
                // handle that now exists.
                using (UpdateHandle handle = m_owner.m_updating.BeginUpdate())
                {
                }
                RefreshLayout();
                // Brought to the front so it overlaps the parent's other controls.
                BringToFront();
            }

            /// <summary>
            /// manages the visiblity, and size animation of the infocontrol. Afterwards it triggers some events.
            /// </summary>
            /// <param name="sender">The timer.</param>
            /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
            [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
            private void m_transitionTimer_Tick(object sender, EventArgs e)
            {
                // Does nothing once the view is inactive.
                if (!isActive)
                    return;

                // Passing the deadline switches to fading out; DateTime.MaxValue is never passed.
                if (DateTime.Now > m_transitionTime)
                {
                    m_IsTransitioningToHidden = true;
                }
                bool doAnimate = false;
                if (m_IsTransitioningToHidden)
                {
                    // Fade-out lowers opacity by 0.2 per tick. Once it drops below zero the view
                    // deactivates: the fade state resets, the timer stops, Hiding is raised, and
                    // the collapsed document is reloaded without scroll bars.
                    m_ContentOpacity -= .2f;
                    if (m_ContentOpacity < 0)
                    {
                        isActive = false;
                        m_ContentOpacity = 0;
                        m_IsTransitioningToHidden = false;
                        m_forcedClose = false;
                        m_transitionTime = DateTime.MaxValue;
                        m_transitionTimer.Enabled = false;
                        if (m_owner.Hiding != null)
                            m_owner.Hiding(this, EventArgs.Empty);
                        if (m_infoBrowser != null)
                        {
                            this.ScrollBarsEnabled = false;
                            this.SetupBrowserHTML(m_DefaultContentText, false);
                        }
                    }
                    doAnimate = true;
                }
                else if (m_ContentOpacity < 1)
                {
                    // Fade-in raises opacity by 0.2 per tick and clamps it at 1.
                    m_ContentOpacity += .2f;
                    if (m_ContentOpacity > 1)
                    {
                        m_ContentOpacity = 1;
                    }
                    doAnimate = true;
                }
                else if (m_transitionTime == DateTime.MaxValue)
                {
                    // Fully shown with no deadline, so the timer stops until a fade restarts it.
                    m_transitionTimer.Enabled = false;
                }
                if (doAnimate)
                {
                    // A step that finds either size unmeasured relays out instead; the resulting
                    // measurement recalculates the height.
                    if (!m_isPinnedContentSet || !m_isDefaultContentSet)
                    {
                        LayoutContent();
                        return;
                    }
                    // Resizes to the new blend and repaints at once.
                    RecalculateHeight();
                    Refresh();
                }
            }

            private void toggleButton_Click(object sender, EventArgs e)
            {
                // The button flips the owner's pinned state, which in turn activates or fades the
                // panel.
                m_owner.Expanded = !m_owner.Expanded;
            }

            /// <summary>
            /// Raises the <see cref="E:System.Windows.Forms.Control.Paint"/> event.
            /// </summary>
            /// <param name="e">A <see cref="T:System.Windows.Forms.PaintEventArgs"/> that contains the event data.</param>
            [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
            protected override void OnPaint(PaintEventArgs e)
            {
                // Draws a rounded border in the system border width, a second inset border while
                // focused, and a 3D bump frame while any expanded content is showing.
                Rectangle area = this.ClientRectangle;
                using (BorderPainter.BorderGraphics g = new BorderPainter.BorderGraphics(e.Graphics))
                {
                    RectangleF rBorder = area;
                    int borderWidth = SystemInformation.BorderSize.Width;
                    using (BorderPainter.BorderPen bPen = new BorderPainter.BorderPen(SystemColors.ControlDark, borderWidth))
                    {
                        g.DrawRoundedRectangle(bPen, rBorder);
                        if (this.Focused)
                        {
                            RectangleF inner = rBorder;
                            inner.Inflate(-1, -1);
                            g.DrawRoundedRectangle(bPen, inner);
                        }
                    }
                }
                if (m_ContentOpacity > 0)
                {
                    ControlPaint.DrawBorder3D(e.Graphics, area, Border3DStyle.Bump);
                }
            }

            /// <summary>
            /// Raises the <see cref="E:System.Windows.Forms.Control.Resize"/> event.
            /// </summary>
            /// <param name="e">A <see cref="T:System.EventArgs"/> that contains the event data.</param>
            [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
            protected override void OnResize(EventArgs e)
            {
                base.OnResize(e);
            }

            /// <summary>
            /// Raises the <see cref="E:System.Windows.Forms.Control.GotFocus"/> event.
            /// </summary>
            /// <param name="e">A <see cref="T:System.EventArgs"/> that contains the event data.</param>
            protected override void OnGotFocus(EventArgs e)
            {
                base.OnGotFocus(e);
                // Repaints to add the inner focus border.
                this.Invalidate();
            }

            /// <summary>
            /// Raises the <see cref="E:System.Windows.Forms.Control.LostFocus"/> event.
            /// </summary>
            /// <param name="e">A <see cref="T:System.EventArgs"/> that contains the event data.</param>
            protected override void OnLostFocus(EventArgs e)
            {
                base.OnLostFocus(e);
                // Repaints to remove the inner focus border.
                this.Invalidate();
            }

            /// <summary>
            /// Raises the <see cref="E:System.Windows.Forms.Control.MouseDown"/> event.
            /// </summary>
            /// <param name="e">A <see cref="T:System.Windows.Forms.MouseEventArgs"/> that contains the event data.</param>
            protected override void OnMouseDown(MouseEventArgs e)
            {
                base.OnMouseDown(e);
                // Clicking takes focus, which draws the inner focus border.
                this.Focus();
            }

            protected override void Dispose(bool disposing)
            {
                // Releases the browser, timer, context menu and hover tracker, clearing the
                // references it holds.
                if (disposing)
                {
                    if (m_infoBrowser != null)
                    {
                        m_infoBrowser.Dispose();
                        m_infoBrowser = null;
                    }
                    m_transitionTimer.Dispose();


                    if (this.ContextMenu != null)
                    {
                        this.ContextMenu.Dispose();
                        this.ContextMenu = null;
                    }

                    if (m_hoverTracker != null)
                    {
                        m_hoverTracker.Dispose();
                        m_hoverTracker = null;
                    }
                }
                base.Dispose(disposing);
            }

            public bool UpdateCommand(UICommand command, CommandUpdater updater)
            {
                // Copy is always enabled; any other command is reported as not handled.
                if (command == UICommand.COPY)
                {
                    updater.Enabled = true;
                    return true;
                }
                return false;
            }

            public bool ProcessCommand(UICommand command, CommandState state)
            {
                if (command == UICommand.COPY)
                {
                    // With a browser, copies its current selection. Otherwise the plain main text
                    // goes to the clipboard, followed by the body plain text on a new line when
                    // that is non-empty.
                    if (m_infoBrowser != null)
                    {
                        m_infoBrowser.Document.ExecCommand("Copy", false, null);
                    }
                    else
                    {
                        string text = m_owner.PlainText;
                        if (m_owner.BodyPlainText.Length > 0)
                        {
                            text = text + Environment.NewLine + m_owner.BodyPlainText;
                        }
                        ClipboardHelper.SetDataObject(text);
                    }
                    return true;
                }
                return false;
            }

            internal void OnOwnerResized()
            {
                // A width change rewraps the text and needs full remeasurement through
                // UpdateBounds; a height-only change just reapplies the blend.
                if (m_owner.Width != m_lastOwnerWidth)
                {
                    UpdateBounds();
                }
                else
                {
                    RecalculateHeight();
                }
                m_lastOwnerWidth = m_owner.Width;
            }

            /// <summary>
            /// Gets or sets the vertical scroll position of the document.
            /// </summary>
            internal int ScrollTop
            {
                // Reads the scroll offset of the document's single HTML element. With no browser,
                // no document, or not exactly one such element, the getter returns 0 and the
                // setter does nothing.
                get
                {
                    if (m_infoBrowser != null && m_infoBrowser.Document != null)
                    {
                        HtmlElementCollection elements = m_infoBrowser.Document.GetElementsByTagName("HTML");
                        if (elements != null && elements.Count == 1)
                        {
                            return elements[0].ScrollTop;
                        }
                    }
                    return 0;
                }
                set
                {
                    if (m_infoBrowser != null && m_infoBrowser.Document != null)
                    {
                        HtmlElementCollection elements = m_infoBrowser.Document.GetElementsByTagName("HTML");
                        if (elements != null && elements.Count == 1)
                        {
                            elements[0].ScrollTop = value;
                        }
                    }
                }
            }

            void IDisplayStateListener.OnShow()
            {
                // When the display is shown again, this lays out once more, recreating the browser
                // if OnHide disposed it.
                RefreshLayout();
            }

            void IDisplayStateListener.OnHide()
            {
                // The browser is disposed while hidden; cached HTML and sizes are kept.
                DetachBrowser();
            }
        }

        #region SubClasses
        /// <summary>
        /// Pairs an image with a caption.
        /// </summary>
        private sealed class ImageCaption
        {
            internal Image image;
            internal string caption;

            internal ImageCaption(Image image, string caption)
            {
                this.image = image;
                this.caption = caption;
            }
        }

        /// <summary>
        /// Object exposed to the scripts of the shown document.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public class ScriptingObject
        {
            private InfoControl m_owner;
            internal ScriptingObject(InfoControl owner)
            {
                m_owner = owner;
            }
            /// <summary>
            /// Callable from page script. Wraps the link in navigation args with an empty target
            /// frame and sends them through the owner's link handling. The result is always false,
            /// whatever the subscribers decide, and a link that is not an absolute URI makes the
            /// Uri constructor throw.
            /// </summary>
            public bool LinkClicked(string link)
            {
                m_owner.OnlinkClicked(new WebBrowserNavigatingEventArgs(new Uri(link), ""));
                return false;
            }
        }

        #endregion
    }
}
