namespace Profiler.Views {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;

    using DevExpress.XtraEditors;

    using GaltaVan.Profiler;
    using GaltaVan.NetMemProfiler.Presenters;
    
    /// -----------------------------------------------------------------------
    /// <summary>
    ///   A check box with a legend symbol drawn to the left of it.
    /// </summary>
    /// -----------------------------------------------------------------------
    
    public class LegendControl : Control {
        /// <summary>
        /// Each event keeps its own delegate field. The add and remove accessors below swap it with
        /// a compare-and-exchange loop, so handlers can be attached or detached from any thread
        /// without a lock.
        /// </summary>
        private EventHandler colorsChanged;
        private EventHandler checkedChanged;
        private EventHandler checkStateChanged;
        internal static char[] Separators;
        
        [Category("Appearance")]
        public event EventHandler ColorsChanged {
            add {
                EventHandler eventHandler = colorsChanged;
                EventHandler eventHandler2;
                // This retries until no other thread replaced the delegate between the read and
                // the exchange. CompareExchange returns the value it found, and the loop ends only
                // when that equals the snapshot the new delegate was built from.
                do {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Combine((Delegate)eventHandler2, (Delegate)value);
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref colorsChanged, value2, eventHandler2);
                }
                while ((object)eventHandler != (object)eventHandler2);
            }
            remove {
                EventHandler eventHandler = colorsChanged;
                EventHandler eventHandler2;
                // This is the same retry loop as in add. Removing a handler that was never added
                // leaves the delegate unchanged, and the exchange still succeeds.
                do {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Remove((Delegate)eventHandler2, (Delegate)value);
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref colorsChanged, value2, eventHandler2);
                }
                while ((object)eventHandler != (object)eventHandler2);
            }
        }
        
        [Category("Action")]
        public event EventHandler CheckedChanged {
            add {
                EventHandler eventHandler = checkedChanged;
                EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Combine((Delegate)eventHandler2, (Delegate)value);
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref checkedChanged, value2, eventHandler2);
                }
                while ((object)eventHandler != (object)eventHandler2);
            }
            remove {
               EventHandler eventHandler = checkedChanged;
                EventHandler eventHandler2;
                do {
                   eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Remove((Delegate)eventHandler2, (Delegate)value);
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref checkedChanged, value2, eventHandler2);
                }
                while ((object)eventHandler != (object)eventHandler2);
            }
        }
        
        [Category("Action")]
        public event EventHandler CheckStateChanged {
            add {
                EventHandler eventHandler = checkStateChanged;
                EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Combine((Delegate)eventHandler2, (Delegate)value);
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref checkStateChanged, value2, eventHandler2);
                }
                while ((object)eventHandler != (object)eventHandler2);
            }
            remove {
                EventHandler eventHandler = checkStateChanged;
                EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Remove((Delegate)eventHandler2, (Delegate)value);
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref checkStateChanged, value2, eventHandler2);
                }
                while ((object)eventHandler != (object)eventHandler2);
            }
        }
        
        /// <summary>
        /// The colors for the legend symbols.
        /// </summary>
        private Color[] colors = new Color[] {Color.Red};
        
        /// <summary>
        /// This many pixels at the left are kept for the legend symbol. The check box is laid out
        /// to the right of it.
        /// </summary>
        private int symbolWidth = 16;

        /// <summary>
        ///     The checkbox control contained in this control.
        /// </summary>
        protected CheckEdit checkEdit = new CheckEdit();

        ///////////////////////////////////////////////////////////////////////////

        /// -----------------------------------------------------------------------
        /// <summary>
        ///   Initializes a new instance of the <see cref="LegendControl"/> class.
        /// </summary>
        /// -----------------------------------------------------------------------
        
        public LegendControl() {
            // ResizeRedraw makes the symbol repaint after a resize, because its position depends
            // on Height.
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
            Size = new System.Drawing.Size(100, 20);

            // Events from the inner check box are forwarded, so clients subscribe to this control
            // and never to the check box itself.
            this.checkEdit.Click += new EventHandler(this.OnCheckEditClick);
            this.checkEdit.CheckedChanged += new EventHandler(this.OnCheckEditCheckedChanged);
            this.checkEdit.CheckStateChanged += new EventHandler(this.OnCheckEditCheckStateChanged);
            
            Controls.Add(this.checkEdit);
        }

        /// -----------------------------------------------------------------------
        /// <summary>
        ///   Initializes the locations and sizes of the child controls.
        /// </summary>
        /// -----------------------------------------------------------------------

        protected void LayoutCheckEdit() {
            // The check box starts after one border width plus the symbol width and fills the
            // remaining width. For example, a 100 pixel control with 1 pixel borders and a 16
            // pixel symbol gets a check box at x = 17 that is 82 pixels wide.
            Size border = SystemInformation.BorderSize;
            this.checkEdit.Bounds = new Rectangle(border.Width + symbolWidth, 0, 
                Width - 2*border.Width - symbolWidth, Height);
        }

        /// -----------------------------------------------------------------------
        /// <summary>
        ///   Gets or sets the checked state.
        /// </summary>
        /// -----------------------------------------------------------------------

        [Description("Indicates whether checkbox is checked")]
        [Category("Data")]
        public bool Checked {
            get { return this.checkEdit.Checked; }
            set { this.checkEdit.Checked = value; }
        }

        /// -----------------------------------------------------------------------
        /// <summary>
        ///   Scales the control.
        /// </summary>
        /// -----------------------------------------------------------------------
        
        protected override void ScaleCore(float x, float y) {
            // Scaling changes the control's size, so the check box bounds are computed again from
            // the new size.
            base.ScaleCore(x, y);
            LayoutCheckEdit();
        }

        /// -----------------------------------------------------------------------
        /// <summary>
        ///   Raises the <see cref="ColorsChanged"/> event.
        /// </summary>
        /// -----------------------------------------------------------------------
        
        protected void RaiseColorsChanged(EventArgs e) {
            // The null check skips the call when nobody has subscribed.
            if (this.colorsChanged != null)
                this.colorsChanged(this, e);
        }

        /// -----------------------------------------------------------------------
        /// <summary>
        ///   Raises the <see cref="CheckedChanged"/> event.
        /// </summary>
        /// -----------------------------------------------------------------------
        
        protected virtual void RaiseCheckedChanged(EventArgs e) {
            if (this.checkedChanged != null)
                this.checkedChanged(this, e);
        }

        /// -----------------------------------------------------------------------
        /// <summary>
        ///   Raises the <see cref="CheckStateChanged"/> event.
        /// </summary>
        /// -----------------------------------------------------------------------
        
        protected virtual void RaiseCheckStateChanged(EventArgs e) {
            if (this.checkStateChanged != null)
                checkStateChanged(this, e);
        }

        /// -----------------------------------------------------------------------
        /// <summary>
        ///   Gets or sets the legend color.
        /// </summary>
        /// -----------------------------------------------------------------------
        
        [Description("The legend color.")]
        [Category("Appearance")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color LegendColor {
            // This reads only the first color, so the colors array must not be empty when this
            // getter runs.
            get { return this.colors[0]; }
            set {
                // The setter always replaces the whole array with a single color, even if several
                // colors were set before.
                this.colors = new Color[] {value};
                RaiseColorsChanged(EventArgs.Empty);
                Invalidate();
            }
        }
        
        /// -----------------------------------------------------------------------
        /// <summary>
        ///   Gets or sets the legend colors.
        /// </summary>
        /// -----------------------------------------------------------------------
        
        [Description("The legend colors.")]
        [Category("Appearance")]
        public Color[] LegendColors {
            get { return this.colors; }
            set {
                // A null value is stored as an empty array. OnPaint then draws no symbol.
                if (value == null) {
                    this.colors = new Color[0];
                } else {
                    this.colors = value;
                }
                // Listeners are notified and the control repaints even when the same array is
                // assigned again.
                RaiseColorsChanged(EventArgs.Empty);
                Invalidate();
            }
        }

        /// <summary>
        ///  Gets or sets the width of the legend symbol.
        /// </summary>
        
        [DefaultValue(16)]
        [Category("Appearance")]
        [Description("Width of the legend symbol in pixels")]
        public int SymbolWidth {
            get { return symbolWidth; }
            set {
                // The value is not range checked. Changing it moves the check box as well as the
                // symbol.
                symbolWidth = value;
                LayoutCheckEdit();
                Invalidate();
            }
        }
        
        /// -----------------------------------------------------------------------
        /// <summary>
        ///   The text of the control.
        /// </summary>
        /// -----------------------------------------------------------------------
        
        public override string Text {
            get {
                return this.checkEdit.Text; 
            }
            set {
                this.checkEdit.Text = value;
            }
        }

        /// -----------------------------------------------------------------------
        /// <summary>
        ///   Automatically sizes the control.
        /// </summary>
        /// -----------------------------------------------------------------------
        
        public void FitToContent() {
            Size size;
            
            using (Graphics graphics = CreateGraphics())
            {
                // The text is measured with the check box font, so the fitted size follows that
                // font rather than this control's font.
                SizeF sizeF = graphics.MeasureString(this.checkEdit.Text, this.checkEdit.Font);
                size = new Size((int) Math.Ceiling(sizeF.Width), (int) Math.Ceiling(sizeF.Height));

                Size menuCheckSize = SystemInformation.MenuCheckSize;
                // The menu check size stands in for the size of the check glyph. The height
                // becomes the larger of the glyph height and the text height.
                size.Width += menuCheckSize.Width;

                size.Height = Math.Max(menuCheckSize.Height, size.Height);
                this.checkEdit.Size = size;

            }

            // The outer width adds the symbol width and a 3D border on each side to the check box
            // width. For example, 60 px of text plus a 13 px check plus 16 px of symbol plus 2 x 2
            // px of border gives 93 px.
            size.Width += symbolWidth + 2*(SystemInformation.Border3DSize.Width);
            this.Size = size;
        }

        /// -----------------------------------------------------------------------
        /// <summary>
        ///   Raises the <see cref="Control.GotFocus"/> event.
        /// </summary>
        /// -----------------------------------------------------------------------
        
        protected override void OnGotFocus(EventArgs e) {
            base.OnGotFocus(e);
            // Focus is passed to the inner check box so that keyboard input toggles it.
            this.checkEdit.Focus();
        }

        /// -----------------------------------------------------------------------
        /// <summary>
        ///   Raises the paint event.
        /// </summary>
        /// -----------------------------------------------------------------------

        protected override void OnPaint(PaintEventArgs pe) {
            base.OnPaint(pe);
            Graphics graphics = pe.Graphics;
            int height = Height;
            
            if (this.colors != null) {
                float x = 0;
                // The symbol width is split evenly among the colors. For example, 16 px and 3
                // colors give about 5.33 px each. After rounding, the segments start at x = 0, 5
                // and 11 and end at x = 16. With zero colors the loop does not run.
                float lineLen = (float)symbolWidth / (float)(this.colors.Length);

                for (int i = 0; i < this.colors.Length; i++) {
                    using (Pen pen = new Pen(this.colors[i], 3)) {
                        // Each segment is drawn as a 3 px line through the vertical middle, at
                        // height / 2 - 1.
                        graphics.DrawLine(pen, (float)Math.Round(x), (float)(height/2 - 1), 
                            (float)Math.Round(x + lineLen), (float)(height/2 - 1));
                    }
                    x += lineLen;
                }
            }
        
        }

        /// -----------------------------------------------------------------------
        /// <summary>
        ///   Raises the resize event.
        /// </summary>
        /// -----------------------------------------------------------------------
        
        protected override void OnResize(EventArgs e) {
            base.OnResize(e); 
            // The check box is laid out again after the base resize has updated Width and Height.
            LayoutCheckEdit();
        }
        
        /// -----------------------------------------------------------------------
        /// <summary>
        ///   Called when the check box control is clicked.
        /// </summary>
        /// -----------------------------------------------------------------------
        
        private void OnCheckEditClick(Object sender, EventArgs e) {
            // Clicks on the check box are raised as clicks on this control.
            OnClick(e);
        }
        
        /// -----------------------------------------------------------------------
        /// <summary>
        ///   Called when the Checked property has changed.
        /// </summary>
        /// -----------------------------------------------------------------------
        
        private void  OnCheckEditCheckedChanged(Object sender, EventArgs e) {
            RaiseCheckedChanged(e);
        }

        
        /// -----------------------------------------------------------------------
        /// <summary>
        ///   Called when the check state has changed.
        /// </summary>
        /// -----------------------------------------------------------------------
        
        private void OnCheckEditCheckStateChanged(Object sender, EventArgs e) {
            RaiseCheckStateChanged(e);
        }
    }

    /// <summary>
    ///		Defaults for legend controls.
    /// </summary>
    /// <exclude/>
    internal sealed class LegendDefaults 
    {
        public LegendDefaults()
        {
           
        }
    }

    /// <summary>
    /// Event arguments carrying an item, its label and optional caption and details.
    /// </summary>
    /// <exclude/>
    public class ItemEventArgs : EventArgs
    {
        private Hit owner;
        private string key;
        private string caption;
        private string details;
        private bool handled;

        /// <summary>
        /// Initializes a instance of this class.
        /// </summary>
        /// <param name="hit">The item.</param>
        /// <param name="label">The label being displayed at the moment.</param>
        public ItemEventArgs(Hit hit, string label)
        {
            this.owner = hit;
            this.key = label;
        }

        /// <summary>
        /// The item.
        /// </summary>
        public Hit Owner
        {
            get { return this.owner; }
        }

        /// <summary>
        /// The label being displayed at the moment.
        /// </summary>
        public string Key
        {
            get { return this.key; }
        }

        /// <summary>
        /// Gets or sets the caption. Returns an empty string if no caption has been assigned.
        /// </summary>
        public string Caption
        {
            get 
            { 
                // A caption that was never set reads as an empty string, never as null.
                return this.caption == null ? "" : this.caption; 
            }

            set 
            { 
                this.caption = value; 
            }
        }

        /// <summary>
        /// Gets or sets the details. Returns an empty string if no details have been assigned.
        /// </summary>
        public string Details
        {
            get 
            { 
                // Details that were never set read as an empty string, never as null.
                return this.details == null ? "" : this.details; 
            }

            set 
            { 
                this.details = value; 
            }
        }


        /// <summary>
        ///  Gets or sets whether the client has handled the event.
        /// </summary>
        public bool Handled
        {
            get 
            { 
                return this.handled; 
            }

            set 
            { 
                this.handled = value; 
            }
        }
    }

    /// <summary>
    ///		State of the call stack view.
    /// </summary>
    /// <exclude/>
    public class CallStackViewState 
    {
        private CallStacksAndMethodsViewSettings settings;
        private global::g.CallStackSelection selection;
        private double rangeMaxSize;

        /// <summary>
        /// Initializes a instance of this class.
        /// </summary>
        internal CallStackViewState(global::g.CallStackSelection selection, CallStacksAndMethodsViewSettings settings, double rangeMaxSize)
        {
           this.selection = selection;
           this.rangeMaxSize = rangeMaxSize;
           this.settings = settings;
        }
    }

    /// <summary>
    /// Tag of a tree node holding a name and a byte count.
    /// </summary>
    /// <exclude/>
    public sealed class SizedNodeTag
    {
        private String name;
        private long size;

        /// <summary>
        /// Initializes a instance of this class.
        /// </summary>
        /// <param name="typeName"></param>
        /// <param name="byteCount"></param>
        public SizedNodeTag(String typeName, long byteCount)
        {
            this.name = typeName;
            this.size = byteCount;
        }

        /// <summary>
        /// Returns the type name.
        /// </summary>
        public String Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Returns the type byte count.
        /// </summary>
        public long Size
        {
            get { return this.size; }
        }
    }

    /// <summary>
    ///	Tree list that can copy its contents to the clipboard.
    /// </summary>
    /// <exclude/>
    
    internal sealed class CopyableTreeList : CommandTreeList, GaltaVan.UI.IUICommandListener
    {
        public CopyableTreeList()
        {
            base.ContextMenu = ContextMenuFactory.Create(this,
                new GaltaVan.UI.CommandData[] { 
                    new GaltaVan.UI.CommandData( GaltaVan.UI.UICommand.COPY, "Copy")},
                this);
        }

        private void AppendNode(DevExpress.XtraTreeList.Nodes.TreeListNode node, StringBuilder sb, int tabs)
        {
            // Nodes whose Tag is not a SizedNodeTag fall back to the text in their first column.
            SizedNodeTag type = node.Tag as SizedNodeTag;

            // A line break is written only between entries, so the text has no leading or trailing
            // newline.
            if (sb.Length > 0)
                sb.Append(Environment.NewLine);

            // Each level of nesting adds one tab, so the copied text keeps the tree's indentation.
            for (int i = 0; i < tabs; ++i)
            {
                sb.Append("\t");
            }

            if (type != null)
            {
                sb.Append(type.Name);
                sb.Append(" - ");
                // The byte count is rounded to the nearest kilobyte by adding half of 1024 before
                // the integer division. For example, 1535 bytes gives 1KB and 1536 bytes gives
                // 2KB.
                string byteCountStr = ((type.Size + 0x400/2)/0x400).ToString("D0") + "KB";
                sb.Append(byteCountStr);
            }
            else
                sb.Append((string)node.GetValue(0));

            // Children are written depth first, right after their parent.
            foreach (DevExpress.XtraTreeList.Nodes.TreeListNode childNode in node.Nodes)
                this.AppendNode(childNode, sb, tabs + 1);
        }

        private void CopyToClipboard()
        {
            StringBuilder sb = new StringBuilder();

            // Every root node and its whole subtree are copied, whether or not the nodes are
            // expanded. An empty list copies an empty string.
            foreach (DevExpress.XtraTreeList.Nodes.TreeListNode node in this.Nodes)
                AppendNode(node, sb, 0);

            GaltaVan.UI.ClipboardHelper.SetDataObject(sb.ToString());
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // The context menu created in the constructor is disposed here and the reference
                // is cleared, so a second Dispose call does nothing.
                if (this.ContextMenu != null)
                {
                    this.ContextMenu.Dispose();
                    this.ContextMenu = null;
                }
            }
        }

        #region IUICommandListener Members

        public override bool UpdateCommand(GaltaVan.UI.UICommand cmd, GaltaVan.UI.CommandUpdater update)
        {
            if (cmd == GaltaVan.UI.UICommand.COPY)
            {
                // Copy is always enabled, even when the list has no nodes.
                update.Enabled = true;
                return true;
            }

            return base.UpdateCommand(cmd, update); 
        }

        public override bool ProcessCommand(GaltaVan.UI.UICommand cmd, GaltaVan.UI.CommandState state)
        {
            if (cmd == GaltaVan.UI.UICommand.COPY)
            {
                CopyToClipboard();
                return true;
            }

            return base.ProcessCommand(cmd, state); 
        }
        #endregion
    }

    #region UserSettings_class
    
    /// <summary>
    /// Registry wrapper, that stores user settings in the CurrentUser registry
    /// </summary>
    /// <exclude/>
    public  class UserSettings
    {
        private string key;
        private Hashtable cachedSettings = new Hashtable();

        /// <summary>
        /// Initializes a instance of this class.
        /// </summary>
        public UserSettings(string key)
        {
            this.key = key;
        }

        /// <summary>
        /// Returns the user setting registry for a specified key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        
        public static UserSettings GetInstance(string key)
        {
            // There is one shared instance per registry key name, kept in the static table below.
            // Later calls with the same key get the same cache.
            UserSettings settings = userSettings[key] as UserSettings;
            if( settings == null )
            {
                settings = new UserSettings(key);
                userSettings[key] = settings;
            }

            return settings;
        }

        /// <summary>
        /// Gets a setting from the local cache or, if not cached, from the registry.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="def"></param>
        /// <returns></returns>
        
        private object GetRegVal(string name, object def)
        {
            // The cache lives per instance. Once a value has been read, later changes made
            // directly in the registry are not seen by this instance.
            object v = this.cachedSettings[name]; // first check if in cache
            if (v == null)
            {
                // if not in cache open reg and try and load it.
                using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(key))
                {
                    if(rk != null)
                        v = rk.GetValue(name);
                }

                if (v == null)
                    v = def; // if not in registry use default
           
                // The default is cached as well, so later reads return it without opening the
                // registry again. A null default is never cached.
                if(v != null)
                    this.cachedSettings[name] = v; // put in cache
            }

            return v;
        }

        /// <summary>
        /// Gets a string setting by name from the user registry. If the setting is not found the 
        /// defined default will be returned.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="def"></param>
        /// <returns></returns>
        public string GetString(string name, string def)
        {
            // The stored value must have the requested type. A value of a different kind in the
            // registry makes the cast throw.
            return (string)GetRegVal(name, def);
        }

        /// <summary>
        /// Gets an int setting by name from the user registry. If the setting is not found the 
        /// defined default will be returned.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="def"></param>
        /// <returns></returns>
        public int GetInt(string name, int def)
        {
            return (int)GetRegVal(name, def);
        }
        /// <summary>
        /// Gets an string array setting by name from the user registry. If the setting is not found 
        /// the defined default will be returned.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="def"></param>
        /// <returns></returns>
        public String[] GetStringArray(string name, String[] def)
        {
            return (string[])GetRegVal(name, def);
        }
        /// <summary>
        /// Gets a boolean user setting by name from the user registry. If the setting is not found 
        /// the defined default will be returned.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="def"></param>
        /// <returns></returns>
        public bool GetBool(string name, bool def)
        {
            // Booleans are stored as integers, 1 for true and 0 for false. Any nonzero stored
            // value reads as true.
            return (int)GetRegVal(name, def ? 1 : 0) != 0;
        }


        /// <summary>
        /// Sets a setting in the local cache and (by overwriting or creation) in the registry.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        private void SetRegVal(string name, object value)
        {
            // CreateSubKey opens the key or creates it if it does not exist. The cache is updated
            // only after the registry write, so cache and registry agree.
            using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(key))
            {
                if (rk != null)
                {
                    rk.SetValue(name, value);
                    this.cachedSettings[name] = value;
                }
            }
        }

        /// <summary>
        /// Sets a string user setting by name to the user registry.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetString(string key, string value)
        {
            if (key == null || value == null)
                throw new ArgumentNullException("Both key and value must be non-null when calling SetUserSetting");
            SetRegVal(key, value);
        }
        /// <summary>
        /// Sets a integer user setting by name to the user registry.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetInt(string key, int value)
        {
            if (key == null)
                throw new ArgumentNullException("key must be non-null when calling SetUserSetting");

            SetRegVal(key, value);
        }
        /// <summary>
        /// Sets a string array user setting by name to the user registry.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetStringArray(string key, string[] value)
        {
            if (key == null || value == null)
                throw new ArgumentNullException("Both key and value must be non-null when calling SetUserSetting");
            SetRegVal(key, value);
        }
        /// <summary>
        /// Sets a boolean user setting by name to the user registry.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetBool(string key, bool value)
        {
            if (key == null)
                throw new ArgumentNullException("Key must be non-null when calling SetUserSetting");
            // The value is written as 1 or 0 to match GetBool, which reads an integer.
            SetRegVal(key, value ? 1 : 0);
        }

        private static Hashtable userSettings = new Hashtable();
    }

    #endregion

    /// <summary>
    /// Simple progress form to inform the user about long time collection.
    /// </summary>
    public class WaitForm : DialogForm
    { 
        /// <summary>
        /// WM_ENABLE has the value 0x000A.
        /// </summary>
        private const int WM_ENABLE = 10;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label statusLabel;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        [DllImport("User32", EntryPoint="SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd,
            int msg,
            IntPtr wParam,
            IntPtr lParam);

        public WaitForm(Form f, string s)
        {
            InitializeComponent();
            this.Owner = f;
            this.statusLabel.Text = s;
        }

        /// <summary>
        /// Gets or sets the status text.
        /// </summary>
        public string Message {
            set { this.statusLabel.Text = value;
                // Update paints the label at once, so the new text appears even while the calling
                // thread is busy and not pumping messages.
                this.statusLabel.Update();
            }
            get { return this.statusLabel.Text; }
        }

        /// <summary>
        /// Called when visible status is changed. 
        /// While this form is visible the owner form is disabled. 
        /// </summary>
        /// <param name="e"></param>
        override protected void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            IntPtr hwnd = IntPtr.Zero;

            if (this.Owner != null)
            {
                hwnd = this.Owner.Handle;
                // WM_ENABLE is sent to the owner with wParam 0 while this form is visible and 1
                // once it is hidden. Without an owner nothing is sent.
                SendMessage(hwnd, WM_ENABLE, this.Visible ? IntPtr.Zero : (System.IntPtr)1, IntPtr.Zero);
            }
        }

        override protected void Dispose(bool disposing)
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            // The designer components are disposed before the base form.
            base.Dispose(disposing);
        }

		#region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.cancelButton= new System.Windows.Forms.Button();
            this.statusLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();

            this.cancelButton.Enabled= false;
            this.cancelButton.Location= new System.Drawing.Point(0, 0);
            this.cancelButton.Name= "cancelButton";
            this.cancelButton.Size= new System.Drawing.Size(292, 146);
            this.cancelButton.TabIndex = 0;


            // 
            // statusLabel
            // 
            this.statusLabel.Location = new System.Drawing.Point(44, 27);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(204, 92);
            this.statusLabel.TabIndex = 1;
            this.statusLabel.Text = "Please wait while collecting snapshot...";
            this.statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            // 
            // WaitForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 146);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "WaitForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "WaitForm";
            this.ResumeLayout(false);

        }
		#endregion
    }

    /// <summary>
    /// Browser launcher settings page.
    /// </summary>
    /// <exclude/>

    public class BrowserSettingsPage : PageBase, IStartPage
    {
        #region Vars

        private SettingsPanel m_projProps;
        private DevExpress.XtraEditors.SimpleButton m_browse;
        private DevExpress.XtraEditors.ComboBoxEdit m_browserDir;
        private DevExpress.XtraEditors.LabelControl m_BrowserDirLabel;
        private DevExpress.XtraEditors.LabelControl m_browserDescriptionLabel;
        private DevExpress.XtraEditors.PanelControl headerPanel;
        private DevExpress.XtraEditors.LabelControl headerLabel;
        private System.Windows.Forms.PictureBox m_logo;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.ComponentModel.IContainer components;
        private EventHandler m_startLaunchHandlerEx;
        #endregion

        #region Methods

        /// <summary>
        /// Constructor to the browser profiler panel.
        /// </summary>
        public BrowserSettingsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called when control loads.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The drop-down list is rebuilt from the browser history each time the page loads.
            StringHistory hist = RecentFileSettings.BrowserHistory;
            this.m_browserDir.Properties.Items.Clear();
            this.m_browserDir.Properties.Items.AddRange(hist.GetStrings(false));

            // Show most recent file, if any.
            if (!ProfileOnLaunch && !hist.MostRecentIsEmpty)
            {
                // The most recent entry is preselected only when profiling on launch is off and
                // the history has a most recent entry.
                this.m_browserDir.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Gets or sets the full path to the browser executable.
        /// </summary>
        public string BrowserPath
        {
            get { return this.m_browserDir.Text; }
            set { this.m_browserDir.Text = value; }
        }


        /// <summary>
        /// Validate executable dropdown box.
        /// </summary>
        /// <param name="showUI"></param>
        /// <returns></returns>
        public override bool ValidateControls(bool showUI)
        {
            bool ok = true;

            // An empty path fails first, and a path to a file that does not exist fails next. When
            // showUI is false, the failure is only returned and no error marker is set.
            if (BrowserPath.Length == 0)
            {
                if (showUI)
                {
                    this.errorProvider.SetError(this.m_browserDir, "You must specify a browser application to profile.");
                }
                ok = false;
            }
            else if (!System.IO.File.Exists(BrowserPath))
            {
                if (showUI)
                {
                    this.errorProvider.SetError(this.m_browserDir, "The specified browser application does not exist.");
                }
                ok = false;
            }
            else
            {
                // The error marker is cleared only when the path is valid, even if showUI is
                // false.
                this.errorProvider.SetError(this.m_browserDir, null);
            }

            return ok;
        }

        protected override void Dispose(bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BrowserSettingsPage));
            this.m_projProps = new SettingsPanel();
            this.m_browse = new DevExpress.XtraEditors.SimpleButton();
            this.m_browserDir = new DevExpress.XtraEditors.ComboBoxEdit();
            this.m_BrowserDirLabel = new DevExpress.XtraEditors.LabelControl();
            this.m_browserDescriptionLabel = new DevExpress.XtraEditors.LabelControl();
            this.headerPanel = new DevExpress.XtraEditors.PanelControl();
            this.headerLabel = new DevExpress.XtraEditors.LabelControl();
            this.m_logo = new System.Windows.Forms.PictureBox();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.m_browserDir.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.headerPanel)).BeginInit();
            this.headerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_logo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // m_projProps
            // 
            this.m_projProps.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.m_projProps.Location = new System.Drawing.Point(0, 292);
            this.m_projProps.Name = "m_projProps";
            this.m_projProps.Size = new System.Drawing.Size(512, 44);
            this.m_projProps.TabIndex = 12;
            this.m_projProps.StartDemand += new EventHandler(this.OnStartDemand);
            // 
            // m_browse
            // 
            this.m_browse.Location = new System.Drawing.Point(426, 128);
            this.m_browse.Name = "m_browse";
            this.m_browse.Size = new System.Drawing.Size(68, 23);
            this.m_browse.TabIndex = 11;
            this.m_browse.Text = "Browse...";
            this.m_browse.Click += new System.EventHandler(this.OnBrowseBrowserExeClick);
            // 
            // m_browserDir
            // 
            this.m_browserDir.Location = new System.Drawing.Point(20, 130);
            this.m_browserDir.Name = "m_browserDir";
            this.m_browserDir.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.m_browserDir.Properties.ShowPopupShadow = false;
            this.m_browserDir.Size = new System.Drawing.Size(402, 20);
            this.m_browserDir.TabIndex = 10;
            this.m_browserDir.TextChanged += new System.EventHandler(this.OnFieldChanged);
            // 
            // m_BrowserDirLabel
            // 
            this.m_BrowserDirLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.m_BrowserDirLabel.Appearance.Options.UseFont = true;
            this.m_BrowserDirLabel.Location = new System.Drawing.Point(20, 112);
            this.m_BrowserDirLabel.Name = "m_BrowserDirLabel";
            this.m_BrowserDirLabel.Size = new System.Drawing.Size(180, 13);
            this.m_BrowserDirLabel.TabIndex = 9;
            this.m_BrowserDirLabel.Text = "Full path to browser application:";
            // 
            // m_browserDescriptionLabel
            // 
            this.m_browserDescriptionLabel.Appearance.Options.UseTextOptions = true;
            this.m_browserDescriptionLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.m_browserDescriptionLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.m_browserDescriptionLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.m_browserDescriptionLabel.Location = new System.Drawing.Point(20, 74);
            this.m_browserDescriptionLabel.Name = "m_browserDescriptionLabel";
            this.m_browserDescriptionLabel.Size = new System.Drawing.Size(474, 34);
            this.m_browserDescriptionLabel.TabIndex = 8;
            this.m_browserDescriptionLabel.Text = ".NET Memory Profiler will launch the browser application you specify.  Memory usag" +
                "e data will be presented when a heap snapshot is collected, and optionally also " +
                "in real-time.";
            // 
            // panelControl1
            // 
            this.headerPanel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.headerPanel.Appearance.Options.UseBackColor = true;
            this.headerPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.headerPanel.Controls.Add(this.headerLabel);
            this.headerPanel.Controls.Add(this.m_logo);
            this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerPanel.Location = new System.Drawing.Point(0, 0);
            this.headerPanel.Name = "panelControl1";
            this.headerPanel.Size = new System.Drawing.Size(512, 60);
            this.headerPanel.TabIndex = 7;
            // 
            // labelControl1
            // 
            this.headerLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.headerLabel.Appearance.Options.UseFont = true;
            this.headerLabel.Location = new System.Drawing.Point(54, 20);
            this.headerLabel.Name = "labelControl1";
            this.headerLabel.Size = new System.Drawing.Size(258, 13);
            this.headerLabel.TabIndex = 0;
            this.headerLabel.Text = "Specify the WPF browser application to profile";
            // 
            // m_logo
            // 
            this.m_logo.Image = ((System.Drawing.Image)(resources.GetObject("E.Image")));
            this.m_logo.Location = new System.Drawing.Point(8, 12);
            this.m_logo.Name = "m_logo";
            this.m_logo.Size = new System.Drawing.Size(32, 32);
            this.m_logo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.m_logo.TabIndex = 0;
            this.m_logo.TabStop = false;
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // WP_LAUNCHER_WPFBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_projProps);
            this.Controls.Add(this.m_browse);
            this.Controls.Add(this.m_browserDir);
            this.Controls.Add(this.m_BrowserDirLabel);
            this.Controls.Add(this.m_browserDescriptionLabel);
            this.Controls.Add(this.headerPanel);
            this.Name = "WP_LAUNCHER_WPFBrowser";
            ((System.ComponentModel.ISupportInitialize)(this.m_browserDir.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.headerPanel)).EndInit();
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_logo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Fires when browse is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBrowseBrowserExeClick(object sender, System.EventArgs e)
        {
            this.DoBrowseMethod();
        }

        /// <summary>
        /// Called when start button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnStartDemand(object sender, EventArgs e)
        {
            // The SettingsChanged subscribers are raised with this page as the sender.
            if (this.m_startLaunchHandlerEx != null)
                this.m_startLaunchHandlerEx(this, e);
        }

        /// <summary>
        /// Called when executable filename changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFieldChanged(object sender, EventArgs e)
        {
            // Each edit revalidates silently and then notifies listeners that the validity may
            // have changed.
            this.ValidateControls(false);
            this.RaiseDataValidChanged(EventArgs.Empty);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The profiling options.
        /// </summary>
        public global::g.ProfileOptions ProfileTarget
        {
            get { return m_projProps.Options; }
            set { m_projProps.Options = value; }
        }

        /// <summary>
        /// Whether profiling starts when the application is launched.
        /// </summary>
        public bool ProfileOnLaunch
        {
            get { return m_projProps.ProfileOnLaunch; }
            set { m_projProps.ProfileOnLaunch = value; }
        }

        /// <summary>
        ///  The Active Project
        /// </summary>
        public GaltaVan.Profiler.ProfilerProject Project
        {
            get { return m_projProps.Project; }
            set { m_projProps.Project = value; }
        }

        /// <summary>
        /// Called When Profile Button is Clicked
        /// </summary>
        public event EventHandler SettingsChanged
        {
            // Unlike LegendControl's events, adding and removing here is not done atomically, so
            // subscribe from the UI thread.
            add { m_startLaunchHandlerEx = (EventHandler)EventHandler.Combine(m_startLaunchHandlerEx, value); }
            remove { m_startLaunchHandlerEx = (EventHandler)EventHandler.Remove(m_startLaunchHandlerEx, value); }
        }

        #endregion
    }
}
