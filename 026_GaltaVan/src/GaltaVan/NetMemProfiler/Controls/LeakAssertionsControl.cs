/*
 * Shows one failed memory assertion at a time from a list of leaks: a rich-text summary of the
 * assertion and its type rules, the call stack where it failed, and the instances it flagged.
 * Setting Leaks resets the selection to the first leak and configures the 1-based spin editor used
 * to move between leaks. The spin editor, the group-by-class check box and the ShowInstances and
 * ProfilerSession setters all lead to ShowLeak, which does nothing until a session is set.
 * ShowLeak fills the stack grid, builds RTF through RtfTextBuilder, resizes the summary pane in
 * UpdateAssertionLabel and refills the instance list. The Copy menu item reuses RtfTextBuilder in
 * a single-tab layout and puts both RTF and plain text on the clipboard.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraTab;

using GaltaVan.Diagnostics;
using GaltaVan.UI;
using GaltaVan.UI.RichTexts;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Metadata;
using GaltaVan.Profiler.Controls;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler;

namespace GaltaVan.NetMemProfiler.Controls
{    
    /// <summary>
    /// User control/panel for displaying memory assertions.
    /// </summary>
    public class LeakAssertionsControl : System.Windows.Forms.UserControl
    {
        #region Private Fields

        /// <summary>
        /// Tab positions in twips for the RTF summary. The Rich pair is used when the types text
        /// contains an "Allow (new):" label, and the Plain pair otherwise.
        /// </summary>
        private const int DefaultMinTabWidthRich = 1150;
        private const int DefaultMaxTabWidthRich = 1200;
        private const int DefaultMinTabWidthPlain = 950;
        private const int DefaultMaxTabWidthPlain = 1000;       

        private LabelControl instancesLabel;
        private ColumnHeader namespaceColumn;
        private ColumnHeader nameColumn;
        private ColumnHeader instanceCountColumn;
        private CheckEdit groupByClassCheck;        

        private System.ComponentModel.IContainer components;
        private static readonly ILogger logger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Controls.LeakAssertionsControl");

        private ProfilerSession profilerSession;       
        /// <summary>
        /// Never null, because the Leaks setter replaces null with an empty array.
        /// </summary>
        private MemoryLeak[] leaks = new MemoryLeak[0];

        private bool showInstances = true;
        private System.Windows.Forms.ListView instancesListView;
        private DevExpress.XtraEditors.LabelControl leakCountLabel;
        private DevExpress.XtraEditors.GroupControl group;
        private DevExpress.XtraEditors.SplitContainerControl splitContainer;
        private DevExpress.XtraEditors.SpinEdit leakIndexEdit;
        /// <summary>
        /// Zero-based index into leaks of the leak on display, or -1 when there is none. The spin
        /// editor shows this value plus one.
        /// </summary>
        private int selectedLeakIndex = -1;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerSymbol;
        public RichTextLabel assertionLabel;
        
        /// <summary>
        /// Tallest the summary label may become while its pane sizes itself to fit the text. It
        /// starts at the designer height and is rescaled in ScaleControl.
        /// </summary>
        private int assertionLabelMinHeight;
        private DevExpress.XtraEditors.LabelControl formatLabel;
        private PopupMenu popupMenu;
        private DevExpress.XtraBars.BarButtonItem copyButton;
        private DevExpress.XtraBars.BarButtonItem copyAllButton;
        private DevExpress.XtraBars.BarManager barManager1;
        private CallStackControl gridControl1;
        private DevExpress.XtraEditors.PanelControl panelControl1;
        /// <summary>
        /// Vertical space in the summary pane beyond the label itself. UpdateAssertionLabel adds it
        /// back when it places the splitter.
        /// </summary>
        private int deltaHeightLabel;

        #endregion

        /// <summary>
        /// Creates an initializes a new LeakAssertionsControl.        
        /// </summary>
        public LeakAssertionsControl()
		{
            InitializeComponent();

            // Captured before any scaling, so that ScaleControl can multiply it by the scaling
            // factor.
            assertionLabelMinHeight = this.assertionLabel.Height;         
		}

        #region Overrides

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
           
            // Taken as splitter position minus label height. With the designer sizes this is 65 -
            // 59 = 6.
            this.deltaHeightLabel = this.splitContainerSymbol.SplitterPosition - this.assertionLabel.Height;
            
            // Splits the assertion area and the instance area evenly. For example, a client height
            // of 428 puts the splitter at 214.
            this.splitContainer.SplitterPosition = this.splitContainer.ClientSize.Height / 2;
            this.UpdateFonts();
        }     

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);

            this.UpdateFonts();
        }

        protected override void OnParentFontChanged(EventArgs e)
        {
            base.OnParentFontChanged(e);

            this.UpdateFonts();
        }

        /// <summary>
        /// Called at load and whenever this control's or its parent's font changes, so the summary
        /// label always uses this control's font.
        /// </summary>
        private void UpdateFonts()
        {
            this.assertionLabel.Font = this.Font;
        }
        
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
        }

        /// <summary>
        /// Assigns FixedPanel a different value and then its original one. The value ends
        /// unchanged, but the container sees two changes.
        /// </summary>
        private void SetPanelOrder(DevExpress.XtraEditors.SplitContainerControl splitContainer)
        {
            DevExpress.XtraEditors.SplitFixedPanel fixedPanel = splitContainer.FixedPanel;
            if(fixedPanel != SplitFixedPanel.Panel1)
                splitContainer.FixedPanel = SplitFixedPanel.Panel1;
            else
                splitContainer.FixedPanel = SplitFixedPanel.Panel2;
            splitContainer.FixedPanel = fixedPanel;            
        }

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);

            // Rounds to the nearest pixel. For example, 59 at a factor of 1.25 gives 73.75 + 0.5,
            // which truncates to 74.
            this.assertionLabelMinHeight = (int) (this.assertionLabelMinHeight * factor.Height + 0.5);
            
            // HACK: Fix incorrect scaling of fixed panels
            this.SetPanelOrder(this.splitContainerSymbol);
            this.SetPanelOrder(this.splitContainer);
            // Resizes the summary pane against the new minimum. It has no effect until the window
            // handle exists.
            this.UpdateAssertionLabel();
        }
        #endregion Overrides

        #region Public Properties

        /// <summary>
        /// Gets or sets whether that instance list should be shown.
        /// </summary>
        [DefaultValue( true )]
		public bool ShowInstances
        {
            get{ return this.showInstances; }
            // Hiding the instances collapses the splitter to its top panel. The current leak is
            // then shown again, so the list is cleared instead of refilled.
            set
            {
                if( this.showInstances != value )
                {
                    this.showInstances = value;
                    if( this.showInstances )
                        this.splitContainer.PanelVisibility = SplitPanelVisibility.Both;
                    else
                        this.splitContainer.PanelVisibility = SplitPanelVisibility.Panel1;

                    this.ShowLeak(this.selectedLeakIndex);
                }
            }
        }        

        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        [System.ComponentModel.Browsable( false )]
        public MemoryLeak[] Leaks
        {
            get{ return this.leaks; }
            set
            {
                // A null list is treated the same as an empty one.
                if (value == null)
                    this.leaks = new MemoryLeak[0];
                else
                    this.leaks = value;

                // A selection is made whenever there are leaks, so the leak is shown once a session
                // is set. Otherwise the index stays at -1 and ShowLeak shows the empty placeholder.
                if( this.leaks.Length > 0 )
                {
                    // With three leaks, the counter reads "of 3" and the spin editor ranges from 1
                    // to 3 and shows 1. Because Value matches selectedLeakIndex + 1, the change
                    // handler does nothing, and the leak is shown only once, by the call at the
                    // end.
                    this.selectedLeakIndex = 0;
                    this.leakCountLabel.Visible = (this.leaks.Length != 1 );
                    this.leakCountLabel.Text = string.Format(CultureHelper.Current,
                        "of {0}", this.leaks.Length );
                    this.leakIndexEdit.Properties.MaxValue = this.leaks.Length;
                    this.leakIndexEdit.Value = this.selectedLeakIndex + 1;
                    this.leakIndexEdit.Enabled = true;
                }
                else
                {
                    // With no leaks, the spin editor is reset to 1 and disabled. Its change
                    // handler ignores this because the list is empty.
                    this.leakIndexEdit.Enabled = false;
                    this.leakIndexEdit.Value = 1;
                    this.leakCountLabel.Visible = false;
                    this.selectedLeakIndex = -1;
                }

                // A single leak needs no navigation, so both the spin editor and the counter are
                // hidden.
                if (this.leaks.Length == 1)
                {
                    this.leakIndexEdit.Visible = false;
                    this.leakCountLabel.Visible = false;
                }
                else
                {
                    this.leakIndexEdit.Visible = true;
                }

                this.ShowLeak(this.selectedLeakIndex);
            }
        }         
     
        /// <summary>
        /// Gets or sets the profiler session.
        /// </summary>
        [System.ComponentModel.Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public ProfilerSession ProfilerSession
        {
            get{ return this.profilerSession; }
            set
            {
                // Shows the current selection again, so a leak list assigned before the session
                // appears now.
                this.profilerSession = value;
                this.ShowLeak( this.selectedLeakIndex );
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Fills the instance list in one of two ways. Grouped, it shows one row per type with that
        /// type's instance count. Ungrouped, it shows one row per instance with its id in the third
        /// column. Names come from the application's managed-metadata name provider.
        /// </summary>
        private void UpdateInstanceList(InstanceAndClassPair[] instancesAndClasses)
        {
            NameProvider nameProvider 
                    = ProfilerApplication.GetInstance().GetManagedMetadata().NameProvider;
            ListViewItem[] items;

            if (this.groupByClassCheck.Checked)
            {
                // The Hashtable is keyed by ManagedType. Counter is a reference type, so its count
                // can be raised in place without writing it back. For instances of types A, B, A,
                // the result is two rows, A with 2 and B with 1. Row order follows hashtable
                // enumeration, not input order.
                Hashtable hash = new Hashtable();
                for (int i = 0; i < instancesAndClasses.Length; i++)
                {
                    ManagedType type = instancesAndClasses[i].Type;
                    Counter counter = hash[type] as Counter;
                    if( counter == null )
                        hash[type] = new Counter(1);
                    else
                        counter.Count++;
                }

                items = new ListViewItem[hash.Count];
                int pos = 0;

                foreach (ManagedType type in hash.Keys)
                {
                    int classInstanceCount = ((Counter) hash[type]).Count;

                    items[pos++] = new ListViewItem(
                        new string[] { 
                            nameProvider.GetNamespace(type), 
                            nameProvider.GetNestedName(type), 
                            classInstanceCount.ToString( CultureHelper.Current ) } );
                }
            }
            else
            {
                items = new ListViewItem[instancesAndClasses.Length];                
                
                for (int i = 0; i < instancesAndClasses.Length; i++)
                {
                    ManagedType type = instancesAndClasses[i].Type;
                    string instanceId = instancesAndClasses[i].InstanceId.ToString("", CultureHelper.Current );

                    items[i] = new ListViewItem(
                        new string[] { 
                            nameProvider.GetNamespace(type),
                            nameProvider.GetNestedName(type),
                            instanceId } );
                }
            } 
                            
            // An empty input array leaves the list empty.
            this.instancesListView.Items.Clear();
            this.instancesListView.Items.AddRange(items);
        }

        /// <summary>
        /// Returns at once when there is no session, because stack frames are resolved through it.
        /// A negative index clears the grid and the list and shows placeholder labels.
        /// </summary>
        private void ShowLeak( int leakIndex )
        {
            if (this.profilerSession == null )
                return;

            if (leakIndex >= 0)
            {
                MemoryLeak selectedLeak = this.leaks[leakIndex];
                CallStack callStack = selectedLeak.CallStack;
                CallStackFrame[] callstackFunctions
                    = profilerSession.GetCallStackFunctions(callStack);

                CallStackFrame[] frames;
                // The first two resolved frames are left out of the grid. For example, five frames
                // give three rows, taken from index 2 onward. Two or fewer frames give an empty
                // grid.
                if (callstackFunctions.Length > 2)
                {
                    frames = new CallStackFrame[callstackFunctions.Length - 2];
                    for (int i = 2; i < callstackFunctions.Length; i++)
                    {
                        frames[i - 2] = callstackFunctions[i];
                    }
                }
                else
                {
                    frames = new CallStackFrame[0];
                }

                this.gridControl1.SetFrames( frames, callStack.IsTruncated );

                this.assertionLabel.RTF = RtfTextBuilder(selectedLeak, false);
                // Runs after the RTF is set, so the label's measured size reflects the new text.
                this.UpdateAssertionLabel();
                
                // When instances are hidden, the list is emptied instead of left showing the
                // previous leak.
                if( this.showInstances )
                {
                    UpdateInstanceList(selectedLeak.GetInstances());
                }
                else
                {
                    this.instancesListView.Items.Clear();
                }
            }
            else
            {
                this.gridControl1.SetFrames( null, false );
                this.instancesListView.Items.Clear();
                this.assertionLabel.RTF = "Assertion: \r\nTypes:";
            }
        }

        /// <summary>
        /// Returns an RTF fragment for the leak's assertion and types text. In display mode, the
        /// fragment is assigned directly to the label. In copy mode, it uses a single tab stop and
        /// is passed through RtfParser and RtfWriter, with the label's font as default, to
        /// regenerate a complete RTF string.
        /// </summary>
        private string RtfTextBuilder(MemoryLeak selectedLeak, bool copyText)
        {
            string allowString = selectedLeak.TypesText;
            bool haveAllowNewAssertion = allowString.IndexOf("Allow (new):") >= 0;

            // minTabWidth takes the larger value of each pair and maxTabWidth the smaller. With
            // "Allow (new):" present, these are 1200 and 1150 twips; otherwise they are 1000 and
            // 950.
            int minTabWidth = haveAllowNewAssertion ? DefaultMaxTabWidthRich : DefaultMaxTabWidthPlain;
            int maxTabWidth = haveAllowNewAssertion ? DefaultMinTabWidthRich : DefaultMinTabWidthPlain;

            StringBuilder assertionText = new StringBuilder();
            if( copyText )
                assertionText.AppendFormat( CultureInfo.InvariantCulture, @"\tx{0}\fi-{0}\li{0} ", minTabWidth );
            else
                assertionText.AppendFormat( CultureInfo.InvariantCulture, @"\tqr\tx{1}\tx{0}\fi-{0}\li{0} ", minTabWidth, maxTabWidth);            
      
            // The assertion line is its own group with 60 twips of space after it, and the group
            // closes with "\par }".
            assertionText.Append(@"{\sa60 {\b Assertion:}\tab ");
            // Display mode has two tab stops, so a second \tab is needed to reach the value
            // column.
            if( !copyText )
                assertionText.Append( @"\tab " );

            // Only the assertion text is escaped through convertPlainTextToRTF. The types text
            // below is inserted as it is, with its labels rewritten into RTF.
            assertionText.Append(RichText.convertPlainTextToRTF(selectedLeak.AssertionText));
            assertionText.Append(@"\par }");
                     
            if (copyText)
            {
                // Each "Label:\t" becomes a bold label followed by one tab. Include and Exclude
                // become italic lowercase labels.
                allowString = allowString.Replace("Types:\t", @"{\b Types:}\tab ");
                allowString = allowString.Replace("Type:\t", @"{\b Type:}\tab ");
                allowString = allowString.Replace("Allow:\t", @"{\b Allow:}\tab ");
                allowString = allowString.Replace("Allow (new):\t", @"{\b Allow (new):}\tab ");
                allowString = allowString.Replace("Include:\t", @"{\i include:}\tab ");
                allowString = allowString.Replace("Exclude:\t", @"{\i exclude:}\tab ");

                allowString = allowString.Replace("\r\n\t", @"\par\tab ");                
            }
            else
            {
                // Bold labels start at the margin and get two tabs to reach the value column.
                // Include and exclude get a leading tab, so they end at the right-aligned stop
                // just before the values.
                allowString = allowString.Replace("Types:\t", @"{\b Types:}\tab\tab ");
                allowString = allowString.Replace("Type:\t", @"{\b Type:}\tab\tab ");
                allowString = allowString.Replace("Allow:\t", @"{\b Allow:}\tab\tab ");
                allowString = allowString.Replace("Allow (new):\t", @"{\b Allow (new):}\tab\tab ");
                allowString = allowString.Replace("Include:\t", @"\tab {\i include:}\tab ");
                allowString = allowString.Replace("Exclude:\t", @"\tab {\i exclude:}\tab ");

                // A line break followed by a tab marks a continuation line, which becomes a new
                // paragraph starting in the value column. This must run before the general
                // line-break replacement below; otherwise the tab would be left behind after \par.
                allowString = allowString.Replace("\r\n\t", @"\par\tab\tab ");
            }

            // Any remaining line breaks become plain paragraph marks.
            allowString = allowString.Replace("\r\n", @"\par ");

            assertionText.Append(allowString);

            if (copyText)
            {
                RtfParser rtfParser = new RtfParser();
                rtfParser.DefaultFont = assertionLabel.Font;
                rtfParser.SetRtfString(assertionText.ToString());

                RtfWriter rtfWriter = new RtfWriter(rtfParser.GetDocumentText());

                return rtfWriter.GenerateRTFString();
            }

            return assertionText.ToString();
        }

        /// <summary>
        /// The first paint is a point where the handle exists, so the label is sized at least once,
        /// even if no leak has been shown.
        /// </summary>
        private bool firstTimeSize = true;
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            
            if (firstTimeSize)
            {
                firstTimeSize = false;
                UpdateAssertionLabel();
            }
        }

        /// <summary>
        /// The label keeps its preferred height up to assertionLabelMinHeight, with Panel1 fixed.
        /// Taller content is capped at that height, and Panel1 is unfixed. With a cap of 59 and a
        /// delta of 6, a preferred height of 40 gives a label of 40 and a splitter at 46, fixed. A
        /// preferred height of 120 gives 59 and 65, not fixed.
        /// </summary>
        private void UpdateAssertionLabel()
        {
            if (this.IsHandleCreated)
            {
                Size prefSize = this.assertionLabel.CalcBestSize(TrimDirection.BestFit);
                int newAssertionHeight;
                bool fixedPanel;

                if (prefSize.Height > this.assertionLabelMinHeight)
                {
                    newAssertionHeight = this.assertionLabelMinHeight;
                    fixedPanel = false;
                    
                }
                else
                {
                    newAssertionHeight = prefSize.Height;                    
                    fixedPanel = true;                    
                }

                this.splitContainerSymbol.FixedPanel = fixedPanel
                    ? SplitFixedPanel.Panel1 : SplitFixedPanel.None;

                int newSplitterPos = newAssertionHeight + this.deltaHeightLabel;

                // If the splitter is already at the target, both values go up by one pixel, so the
                // assignment below still changes the splitter. At 65 with a cap of 59, this gives
                // 66 and 60.
                if (this.splitContainerSymbol.SplitterPosition == newSplitterPos)
                {
                    newSplitterPos++;
                    newAssertionHeight++;
                }

                // Need to set splitter pos explicitly due to fixed panel magic                
                this.splitContainerSymbol.SplitterPosition = newSplitterPos;
                // Panel1's height is set to the same value as the splitter position.
                this.splitContainerSymbol.Panel1.Height = newSplitterPos;
                                
                this.assertionLabel.Height = newAssertionHeight;
            }
        }
        
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( LeakAssertionsControl ) );
            this.group = new DevExpress.XtraEditors.GroupControl();
            this.splitContainer = new DevExpress.XtraEditors.SplitContainerControl();
            this.splitContainerSymbol = new DevExpress.XtraEditors.SplitContainerControl();
            this.assertionLabel = new GaltaVan.UI.RichTextLabel();
            this.gridControl1 = new CallStackControl();
            this.formatLabel = new DevExpress.XtraEditors.LabelControl();
            this.instancesListView = new System.Windows.Forms.ListView();
            this.namespaceColumn = new System.Windows.Forms.ColumnHeader();
            this.nameColumn = new System.Windows.Forms.ColumnHeader();
            this.instanceCountColumn = new System.Windows.Forms.ColumnHeader();
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.groupByClassCheck = new DevExpress.XtraEditors.CheckEdit();
            this.instancesLabel = new DevExpress.XtraEditors.LabelControl();
            this.leakCountLabel = new DevExpress.XtraEditors.LabelControl();
            this.leakIndexEdit = new DevExpress.XtraEditors.SpinEdit();
            this.popupMenu = new DevExpress.XtraBars.PopupMenu( this.components );
            this.copyButton = new DevExpress.XtraBars.BarButtonItem();
            this.copyAllButton = new DevExpress.XtraBars.BarButtonItem();
            this.barManager1 = new DevExpress.XtraBars.BarManager( this.components );
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            ( (System.ComponentModel.ISupportInitialize)( this.group ) ).BeginInit();
            this.group.SuspendLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.splitContainer ) ).BeginInit();
            this.splitContainer.SuspendLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.splitContainerSymbol ) ).BeginInit();
            this.splitContainerSymbol.SuspendLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.gridControl1 ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.panelControl1 ) ).BeginInit();
            this.panelControl1.SuspendLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.groupByClassCheck.Properties ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.leakIndexEdit.Properties ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.popupMenu ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.barManager1 ) ).BeginInit();
            this.SuspendLayout();
            // 
            // group
            // 
            this.group.Controls.Add( this.splitContainer );
            this.group.Dock = System.Windows.Forms.DockStyle.Fill;
            this.group.Location = new System.Drawing.Point( 0, 4 );
            this.group.Name = "group";
            this.group.Padding = new System.Windows.Forms.Padding( 6, 0, 6, 0 );
            this.group.Size = new System.Drawing.Size( 481, 453 );
            this.group.TabIndex = 0;
            this.group.Text = "Failed assertion:";
            this.group.Paint += new System.Windows.Forms.PaintEventHandler( this.group_Paint );
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.None;
            this.splitContainer.Horizontal = false;
            this.splitContainer.Location = new System.Drawing.Point( 10, 20 );
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add( this.splitContainerSymbol );
            this.splitContainer.Panel1.Padding = new System.Windows.Forms.Padding( 4 );
            this.splitContainer.Panel1.Text = "splitContainerControl1_Panel1";
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add( this.instancesListView );
            this.splitContainer.Panel2.Controls.Add( this.panelControl1 );            
            this.splitContainer.Panel2.Controls.Add(this.instancesLabel);
            this.splitContainer.Panel2.Padding = new System.Windows.Forms.Padding( 4, 20, 4, 4 );            
            this.splitContainer.Panel2.Text = "splitContainerControl1_Panel2";
            this.splitContainer.Size = new System.Drawing.Size( 461, 428 );
            this.splitContainer.SplitterPosition = 213;
            this.splitContainer.TabIndex = 3;
            this.splitContainer.Text = "splitContainerControl1";
            // 
            // splitContainerSymbol
            // 
            this.splitContainerSymbol.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerSymbol.Horizontal = false;
            this.splitContainerSymbol.Location = new System.Drawing.Point( 4, 4 );
            this.splitContainerSymbol.Name = "splitContainerSymbol";
            // 
            // splitContainerSymbol.Panel1
            // 
            this.splitContainerSymbol.Panel1.Controls.Add( this.assertionLabel );
            this.splitContainerSymbol.Panel1.Padding = new System.Windows.Forms.Padding( 1 );
            // 
            // splitContainerSymbol.Panel2
            // 
            this.splitContainerSymbol.Panel2.Controls.Add( this.gridControl1 );
            this.splitContainerSymbol.Panel2.Controls.Add(this.formatLabel);
            this.splitContainerSymbol.Panel2.Padding = new System.Windows.Forms.Padding(4, 21, 4, 4);
            this.splitContainerSymbol.Size = new System.Drawing.Size( 445, 201 );
            this.splitContainerSymbol.SplitterPosition = 65;
            this.splitContainerSymbol.TabIndex = 5;
            // 
            // assertionLabel
            // 
            this.assertionLabel.AllowFocus = true;
            this.assertionLabel.BorderStyle = GaltaVan.UI.ControlBorderStyle.FixedThick;            
            this.assertionLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.assertionLabel.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.assertionLabel.Location = new System.Drawing.Point( 1, 1 );
            this.assertionLabel.Name = "assertionLabel";
            this.barManager1.SetPopupContextMenu( this.assertionLabel, this.popupMenu );
            this.assertionLabel.RTF = resources.GetString( "assertionLabel.RTF" );
            this.assertionLabel.Size = new System.Drawing.Size( 435, 59 );
            this.assertionLabel.TabIndex = 5;
            this.assertionLabel.TabStop = true;
            this.assertionLabel.WordWrap = true;
            this.assertionLabel.Resize += new System.EventHandler( this.assertionLabel_Resize );
            // 
            // gridControl1
            // 
            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.ShowSourceLinks = false;
            this.gridControl1.Location = new System.Drawing.Point( 4, 21 );
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.SourceProvider = null;
            this.gridControl1.Size = new System.Drawing.Size( 429, 99 );
            this.gridControl1.TabIndex = 1;
            // 
            // formatLabel
            // 
            this.formatLabel.Location = new System.Drawing.Point(4, 4);
            this.formatLabel.Name = "formatLabel";
            this.formatLabel.Size = new System.Drawing.Size(138, 13);
            this.formatLabel.TabIndex = 0;
            this.formatLabel.Text = "Call stack of failed assertion:";
            // 
            // instancesListView
            // 
            this.instancesListView.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.namespaceColumn,
            this.nameColumn,
            this.instanceCountColumn} );
            this.instancesListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.instancesListView.FullRowSelect = true;
            this.instancesListView.Location = new System.Drawing.Point( 4, 20 );
            this.instancesListView.Name = "instancesListView";
            this.instancesListView.Size = new System.Drawing.Size( 445, 158 );
            this.instancesListView.TabIndex = 1;
            this.instancesListView.UseCompatibleStateImageBehavior = false;
            this.instancesListView.View = System.Windows.Forms.View.Details;
            // 
            // namespaceColumn
            // 
            this.namespaceColumn.Text = "Namespace";
            this.namespaceColumn.Width = 120;
            // 
            // nameColumn
            // 
            this.nameColumn.Text = "Name";
            this.nameColumn.Width = 188;
            // 
            // instanceCountColumn
            // 
            this.instanceCountColumn.Text = "Instances";
            this.instanceCountColumn.Width = 95;
            // 
            // panelControl1
            // 
            this.panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl1.Controls.Add( this.groupByClassCheck );
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelControl1.Location = new System.Drawing.Point( 4, 178 );
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size( 445, 21 );
            this.panelControl1.TabIndex = 3;
            // 
            // groupByClassCheck
            // 
            this.groupByClassCheck.EditValue = true;
            this.groupByClassCheck.Location = new System.Drawing.Point( 3, 2 );
            this.groupByClassCheck.Name = "groupByClassCheck";
            this.groupByClassCheck.Properties.Caption = "Group by class";
            this.groupByClassCheck.Size = new System.Drawing.Size( 104, 18 );
            this.groupByClassCheck.TabIndex = 2;
            this.groupByClassCheck.CheckedChanged += new System.EventHandler( this.groupByClassCheck_CheckedChanged );
            // 
            // instancesLabel
            // 
            this.instancesLabel.Location = new System.Drawing.Point(8, 4);
            this.instancesLabel.Name = "instancesLabel";
            this.instancesLabel.Size = new System.Drawing.Size(225, 13);
            this.instancesLabel.TabIndex = 0;
            this.instancesLabel.Text = "Instances identified as potential memory leaks:";
            // 
            // leakCountLabel
            // 
            this.leakCountLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.leakCountLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.leakCountLabel.Location = new System.Drawing.Point( 152, 6 );
            this.leakCountLabel.Name = "leakCountLabel";
            this.leakCountLabel.Size = new System.Drawing.Size( 34, 20 );
            this.leakCountLabel.TabIndex = 2;
            this.leakCountLabel.Text = "of 10";
            // 
            // leakIndexEdit
            // 
            this.leakIndexEdit.EditValue = new decimal( new int[] {
            1,
            0,
            0,
            0} );
            this.leakIndexEdit.Location = new System.Drawing.Point( 94, 6 );
            this.leakIndexEdit.Name = "leakIndexEdit";
            this.leakIndexEdit.Properties.Buttons.AddRange( new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()} );
            this.leakIndexEdit.Properties.DisplayFormat.FormatString = "N0";
            this.leakIndexEdit.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.leakIndexEdit.Properties.EditFormat.FormatString = "N0";
            this.leakIndexEdit.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.leakIndexEdit.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Buffered;
            this.leakIndexEdit.Properties.Mask.AutoComplete = DevExpress.XtraEditors.Mask.AutoCompleteType.None;
            this.leakIndexEdit.Properties.Mask.EditMask = "N0";
            this.leakIndexEdit.Properties.MaxValue = new decimal( new int[] {
            1,
            0,
            0,
            0} );
            this.leakIndexEdit.Properties.MinValue = new decimal( new int[] {
            1,
            0,
            0,
            0} );
            this.leakIndexEdit.Size = new System.Drawing.Size( 54, 20 );
            this.leakIndexEdit.TabIndex = 3;
            this.leakIndexEdit.EditValueChanged += new System.EventHandler( this.leakIndexEdit_EditValueChanged );
            // 
            // popupMenu
            // 
            this.popupMenu.LinksPersistInfo.AddRange( new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo( this.copyButton ),
            new DevExpress.XtraBars.LinkPersistInfo( this.copyAllButton )} );
            this.popupMenu.Manager = this.barManager1;
            this.popupMenu.Name = "popupMenu";
            // 
            // copyButton
            // 
            this.copyButton.Caption = "Copy";
            this.copyButton.Id = 0;
            this.copyButton.ItemShortcut = new DevExpress.XtraBars.BarShortcut( ( (System.Windows.Forms.Keys)( ( System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Control ) ) ) );
            this.copyButton.Name = "copyButton";
            this.copyButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler( this.copy_Click );
            // 
            // copyAllButton
            // 
            this.copyAllButton.Caption = "Copy All";
            this.copyAllButton.Id = 1;
            this.copyAllButton.ItemShortcut = new DevExpress.XtraBars.BarShortcut( ( (System.Windows.Forms.Keys)( ( ( System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Shift )
                        | System.Windows.Forms.Keys.Control ) ) ) );
            this.copyAllButton.Name = "copyAllButton";
            this.copyAllButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler( this.copyAllButton_ItemClick );
            // 
            // barManager1
            // 
            this.barManager1.DockControls.Add( this.barDockControlTop );
            this.barManager1.DockControls.Add( this.barDockControlBottom );
            this.barManager1.DockControls.Add( this.barDockControlLeft );
            this.barManager1.DockControls.Add( this.barDockControlRight );
            this.barManager1.Form = this;
            this.barManager1.Items.AddRange( new DevExpress.XtraBars.BarItem[] {
            this.copyButton,
            this.copyAllButton} );
            this.barManager1.MaxItemId = 2;
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControlTop.Location = new System.Drawing.Point( 0, 4 );
            this.barDockControlTop.Size = new System.Drawing.Size( 481, 0 );
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControlBottom.Location = new System.Drawing.Point( 0, 457 );
            this.barDockControlBottom.Size = new System.Drawing.Size( 481, 0 );
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControlLeft.Location = new System.Drawing.Point( 0, 4 );
            this.barDockControlLeft.Size = new System.Drawing.Size( 0, 453 );
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControlRight.Location = new System.Drawing.Point( 481, 4 );
            this.barDockControlRight.Size = new System.Drawing.Size( 0, 453 );
            // 
            // LeakAssertionsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add( this.leakIndexEdit );
            this.Controls.Add( this.leakCountLabel );
            this.Controls.Add( this.group );
            this.Controls.Add( this.barDockControlLeft );
            this.Controls.Add( this.barDockControlRight );
            this.Controls.Add( this.barDockControlBottom );
            this.Controls.Add( this.barDockControlTop );
            this.Name = "LeakAssertionsControl";
            this.Padding = new System.Windows.Forms.Padding( 0, 4, 0, 0 );
            this.Size = new System.Drawing.Size( 481, 457 );
            ( (System.ComponentModel.ISupportInitialize)( this.group ) ).EndInit();
            this.group.ResumeLayout( false );
            ( (System.ComponentModel.ISupportInitialize)( this.splitContainer ) ).EndInit();
            this.splitContainer.ResumeLayout( false );
            ( (System.ComponentModel.ISupportInitialize)( this.splitContainerSymbol ) ).EndInit();
            this.splitContainerSymbol.ResumeLayout( false );
            ( (System.ComponentModel.ISupportInitialize)( this.gridControl1 ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.panelControl1 ) ).EndInit();
            this.panelControl1.ResumeLayout( false );
            ( (System.ComponentModel.ISupportInitialize)( this.groupByClassCheck.Properties ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.leakIndexEdit.Properties ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.popupMenu ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.barManager1 ) ).EndInit();
            this.ResumeLayout( false );

        }
        #endregion
       
        private void leakIndexEdit_EditValueChanged(object sender, System.EventArgs e)
        {
            // Value is 1-based, so a spin value of 3 selects index 2. The handler acts only when
            // Value differs from the current selection and leaks exist. This stops the
            // programmatic updates in the Leaks setter from showing a leak a second time.
            if (leakIndexEdit.Value != this.selectedLeakIndex + 1 && this.leaks.Length > 0 )
            {
                this.selectedLeakIndex = (int) (leakIndexEdit.Value - 1);
                this.ShowLeak(this.selectedLeakIndex);
            }
        }

        /// <summary>
        /// Switching grouping rebuilds the list by showing the current leak again.
        /// </summary>
        private void groupByClassCheck_CheckedChanged(object sender, EventArgs e)
        {
            this.ShowLeak(this.selectedLeakIndex);
        }

        private void group_Paint( object sender, PaintEventArgs e )
        {

        }        

        /// <summary>
        /// Puts the selected leak on the clipboard in two forms: RTF in the copy layout, and plain
        /// text that joins the assertion and types with a newline. Nothing happens when no leak is
        /// selected.
        /// </summary>
        private void copy_Click(object sender, ItemClickEventArgs e)
        {
            if (this.selectedLeakIndex >= 0)
            {
                try
                {
                    MemoryLeak selectedLeak = this.leaks[this.selectedLeakIndex];

                    string rtfString = RtfTextBuilder(selectedLeak, true);

                    DataObject dataObject = new DataObject();
                    dataObject.SetData(DataFormats.Rtf, rtfString);
                    dataObject.SetData(selectedLeak.AssertionText + Environment.NewLine + selectedLeak.TypesText);

                    ClipboardHelper.SetDataObject(dataObject, true);
                }
                catch (Exception ex)
                {
                    // Fatal exceptions are rethrown. Any other failure is logged as a warning, and
                    // the menu action ends without raising it.
                    if (ExceptionManager.IsFatalException(ex))
                        throw;

                    logger.Warn(
                        "Failed to copy memory assertion data to clipboard.", ex);
                }
            }
        }

        private void copyAllButton_ItemClick( object sender, ItemClickEventArgs e )
        {
        }        

        private void assertionLabel_Resize( object sender, EventArgs e )
        {

        }

        /// <summary>
        /// Mutable per-type count stored as a Hashtable value in UpdateInstanceList. Its first
        /// value is 1, for the instance that created it.
        /// </summary>
        private sealed class Counter
        {
            internal int Count;

            internal Counter(int count)
            {
                this.Count = count;
            }
        }

        
    }
}
