using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Controls
{
    /// <summary>
    /// Implements a simple control base class for displaying HTML text. The HTML text should not contain
    /// JavaScript, but can contain very basic HTML (only tested with very basic HTML so far... more
    /// complex HTML might cause unpredictable results. The class provides a few useful properties
    /// for configuring the behaviour with large HTML text, such as the MaxHeight and the AutoSizeHtml properties.
    /// </summary>
    /// <remarks>Warning: Should be used with care as it isn't extensively tested. Here be dragons.</remarks>
    public abstract class SimpleHtmlControlBase : Control
    {
        /// <summary>
        /// May be replaced by InitBrowser, so it must not be cached elsewhere.
        /// </summary>
        WebBrowser webBrowser;

        int m_maxHeight;

        string m_issuesHtml;
        bool m_autoSizeHtml;
        /// <summary>
        /// Set while this control resizes itself, so the resulting OnLayout does not call
        /// UpdateSize again.
        /// </summary>
        UpdateLock m_updatingState = new UpdateLock();

        ScriptingObject m_scriptingObject;
        bool m_hasFocused;

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleHtmlControlBase"/> class.
        /// </summary>
        public SimpleHtmlControlBase()
        {
            InitializeComponent();

            this.m_scriptingObject = new ScriptingObject(this);
            // The scripting object lets page script call LinkClicked to report a link.
            this.webBrowser.ObjectForScripting = this.m_scriptingObject;
        }

        /// <summary>
        /// Occurs before a new action is navigated to.
        /// This event can be used to determine when a link is clicked in the currently displayed HTML text.
        /// </summary>
        public event WebBrowserNavigatingEventHandler Navigating;

        private void InitializeComponent()
        {
            webBrowser = new WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser
            // 
            webBrowser.AllowWebBrowserDrop = false;
            webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            webBrowser.IsWebBrowserContextMenuEnabled = false;
            webBrowser.Location = new System.Drawing.Point(0, 0);
            webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            webBrowser.Name = "webBrowser";
            webBrowser.ScrollBarsEnabled = false;
            webBrowser.Size = new System.Drawing.Size(440, 228);
            webBrowser.TabIndex = 13;
            webBrowser.WebBrowserShortcutsEnabled = false;
            webBrowser.Navigating += new WebBrowserNavigatingEventHandler(webBrowser_Navigating);
            webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted);
            webBrowser.GotFocus += new EventHandler(webBrowser_GotFocus);
            // 
            // SimpleHtmlControlBase
            // 
            this.Controls.Add(webBrowser);
            this.Size = new System.Drawing.Size(440, 228);
            this.ResumeLayout(false);

        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);

            // Skipped during self-resizing to avoid recursive layout.
            if (!this.m_updatingState.IsUpdating)
            {
                this.UpdateSize();
            }
        }

        /// <summary>
        /// Gets or sets the maximum height of this control in pixels.
        /// </summary>      
        public int MaxHeight
        {
            get { return this.m_maxHeight; }
            set
            {
                if (this.m_maxHeight != value)
                {
                    m_maxHeight = value;
                    this.UpdateSize();
                }
            }
        }

        /// <summary>
        /// Gets or sets the HTML text of the control.
        /// </summary>
        /// <remarks>Any JavaScript in the HTML text will not be executed, but is not guaranteed to be removed
        /// either at this point. The HTML should not contain JavaScript, and only contain static HTML.
        /// </remarks>
        protected string HtmlTextCore
        {
            get { return m_issuesHtml; }
            set
            {
                if (m_issuesHtml != value)
                {
                    // After the browser has had focus it is recreated before new text is loaded,
                    // and the scripting object is attached to the new instance.
                    if( m_hasFocused)
                    {
                        m_hasFocused = false;
                        // Unfortunatley we can't change ObjectForScripting, so we need to recreate the WebBrowser control.
                        this.webBrowser.Dispose();
                        this.webBrowser = null;
                        this.InitBrowser();
                    }

                    // Null is stored as an empty string, which UpdateSize ignores.
                    this.m_issuesHtml = value ?? "";

                    // Scroll bars start off so the body height can be measured; UpdateSize turns
                    // them on only when the text does not fit.
                    this.webBrowser.ScrollBarsEnabled = false;
                    // DocumentText works only before a document exists; afterwards the existing
                    // document is reopened and rewritten.
                    if (webBrowser.Document == null)
                    {
                        webBrowser.DocumentText = this.m_issuesHtml;
                    }
                    else
                    {
                        webBrowser.Document.OpenNew(true);
                        webBrowser.Document.Write(this.m_issuesHtml);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the control should automatically change the height depending
        /// on the length of the displayed HTML text (up to the MaxHeight value).
        /// </summary>
        public bool AutoSizeHtml
        {
            get { return m_autoSizeHtml; }
            set
            {
                if (m_autoSizeHtml != value)
                {
                    m_autoSizeHtml = value;
                    if (m_autoSizeHtml)
                    {
                        this.UpdateSize();
                    }
                }
            }
        }

        void UpdateSize()
        {
            // Measures only once the browser shows the current text, so a half-loaded or stale
            // document never sets the height.
            if (!string.IsNullOrEmpty(m_issuesHtml) && webBrowser.DocumentText == m_issuesHtml)
            {
                HtmlDocument doc = webBrowser.Document;
                if (doc != null && doc.Body != null)
                {
                    Rectangle rect = doc.Body.ClientRectangle;

                    // Text shorter than MaxHeight shrinks the control to the body height. A
                    // MaxHeight of zero always takes the else path.
                    if (m_autoSizeHtml && rect.Height < m_maxHeight)
                    {
                        using (UpdateHandle handle = this.m_updatingState.BeginUpdate())
                        {
                            this.Height = rect.Height;
                        }
                    }
                    else
                    {
                        if (webBrowser.ScrollBarsEnabled)
                        {
                            if (m_autoSizeHtml)
                            {
                                using (UpdateHandle handle = this.m_updatingState.BeginUpdate())
                                {
                                    this.Height = m_maxHeight;
                                    this.webBrowser.Height = m_maxHeight;
                                }
                            }
                        }
                        else
                        {
                            // Enabling scroll bars needs the document rewritten; the resulting
                            // DocumentCompleted calls this method again and it then takes the
                            // branch above.
                            webBrowser.ScrollBarsEnabled = true;
                            doc.OpenNew(true);
                            doc.Write(m_issuesHtml);
                        }
                    }
                }
            }
        }

        void InitBrowser()
        {
            if (webBrowser == null)
            {
                webBrowser = new WebBrowser();
                SuspendLayout();
                // 
                // webBrowser
                // 
                webBrowser.AllowWebBrowserDrop = false;
                webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
                webBrowser.IsWebBrowserContextMenuEnabled = false;
                webBrowser.Location = new System.Drawing.Point(0, 0);
                webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
                webBrowser.Name = "webBrowser";
                webBrowser.ScrollBarsEnabled = false;
                webBrowser.Size = new System.Drawing.Size(440, 228);
                webBrowser.TabIndex = 13;
                webBrowser.WebBrowserShortcutsEnabled = false;
                webBrowser.Navigating += new WebBrowserNavigatingEventHandler(webBrowser_Navigating);
                // Only the recreated browser gets a Navigated handler; the handler does nothing.
                webBrowser.Navigated += new WebBrowserNavigatedEventHandler(webBrowser_Navigated);
                webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted);
                webBrowser.GotFocus += new EventHandler(webBrowser_GotFocus);
                webBrowser.Parent = this;

                ResumeLayout();
            }
            // Runs even when the browser already exists, so the scripting object is always
            // attached.
            webBrowser.ObjectForScripting = this.m_scriptingObject;


        }

        /// <summary>
        /// Raises the VisibleChanged event and performs a new layout of the control.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // Forces a layout so the height is re-measured once the control becomes visible.
            this.PerformLayout();
        }

        void webBrowser_GotFocus(object sender, System.EventArgs e)
        {
            m_hasFocused = true;
        }

        void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            this.UpdateSize();
        }

        /// <summary>
        /// This method is invoked when a navigation attempts to occurs. When no documents are
        /// HTML documents the event is not raised.
        /// </summary>
        /// <param name="url">The URL of the navigation</param>
        /// <returns>If false the <see cref="SimpleHtmlControlBase"/> will not raise
        /// the navigation event. If true all events are raised - and the subclass should
        /// therefore have performed any navigation required.</returns>
        protected virtual bool OnNavigate(Uri url)
        {
            // Returning true cancels the browser navigation and suppresses the Navigating event.
            return false;
        }

        void webBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            this.RaiseNavigating(e);
        }

        void RaiseNavigating(WebBrowserNavigatingEventArgs e)
        {
            // A subclass that handles the URL cancels the browser navigation; otherwise
            // subscribers receive the event and may cancel it.
            if (this.OnNavigate(e.Url))
            {
                e.Cancel = true;
            }
            else
            {
                if (this.Navigating != null)
                {
                    this.Navigating(this, e);
                }
            }
        }

        void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
        }

        /// <summary>
        /// The scripting object is provided to the webBrowser control, and allows limited communication
        /// between the the HTML and WinForms code.
        /// </summary>
        [ComVisible(true)]
        public class ScriptingObject
        {
            SimpleHtmlControlBase m_owner;

            internal ScriptingObject(SimpleHtmlControlBase owner)
            {
                this.m_owner = owner;
            }

            /// <summary>
            /// Called from page script. The link must be an absolute URI or the Uri constructor
            /// throws. Returns false so the page does not follow the link itself.
            /// </summary>
            public bool LinkClicked(string link)
            {
                this.m_owner.RaiseNavigating(new WebBrowserNavigatingEventArgs(new Uri(link), ""));
                return false;
            }
        }
    }
}
