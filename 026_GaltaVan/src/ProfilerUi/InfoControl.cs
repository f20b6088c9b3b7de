/*
 * Shows formatted text in a panel that hovers over its host control and can grow on demand. The
 * panel is an HtmlInfoPanel added beside the host in the parent's controls, and it renders the
 * text with an embedded web browser. The panel builds two HTML documents, a simple one (content
 * and footer) and a full one (content, secondary or footer, then header). It measures each after
 * loading and animates its height between them as m_expandFactor steps by 0.2 on a 20 ms timer.
 * Owner setters clear the cached HTML and sizes through ResetState, which drives RefreshLayout,
 * UpdateDocument, SetDocument, OnDocumentLoaded, MeasureDocument, AdjustHeight and finally the
 * owner's SetDetailsSize. Link navigation from the browser, or from page script through
 * ScriptingObject, is raised on the owner's Navigating and LinkNavigating events.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Globalization;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GaltaVan.UI;
using GaltaVan.Presenters;

namespace ProfilerUi
{
	public class InfoControl : Control, DetailsView, IDisplayStateListener
	{
		/// <summary>
		/// Toggle button images: RightImage is shown while Expanded is true, LeftImage while it is
		/// false, and new panels start with LeftImage.
		/// </summary>
		static readonly Bitmap RightImage;
		static readonly Bitmap LeftImage;

		public event EventHandler StateChanged;
		public event WebBrowserNavigatingEventHandler Navigating;
		public event EventHandler<LinkEventArgs> LinkNavigating;

		static InfoControl()
		{
			RightImage = ImageLoader.MakeTransparent(ButtonImages.nR);
			LeftImage = ImageLoader.MakeTransparent(ButtonImages.nY);
			// The cloned format is set to top-left alignment and is used only by the fallback
			// painting in OnPaint when no panel exists.
			s_StringFormat = (StringFormat)StringFormat.GenericDefault.Clone();
			s_StringFormat.Alignment = StringAlignment.Near;
			s_StringFormat.LineAlignment = StringAlignment.Near;
		}

		/// <summary>
		/// Starts true, so by default CollapseAnimated runs its first collapse tick at once instead
		/// of scheduling the collapse one second later.
		/// </summary>
		private bool m_collapseImmediately = true;

		/// <summary>
		/// Creates an instance of <see cref="InfoControl"/>.
		/// </summary>
		public InfoControl()
		{
			// With Opaque set the background is not erased; at run time the sibling panel covers
			// this area, and OnPaint draws only when no panel can be created.
			this.SetStyle(ControlStyles.Opaque | ControlStyles.CacheText, true);
			// The panel is still null here, so this only sets this control's Visible (true,
			// because Active starts false).
			CreateOrUpdateAdditionControl();
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool AlwaysVisible
		{
			// Constant true, so RefreshLayout always goes on to UpdateDocument.
			get { return true; }
		}

		/// <summary>
		/// Only the header and secondary text count here, so content or footer alone give false.
		/// This decides whether the toggle button shows and whether a separate full document is
		/// built. Example: only ContentText set gives false, the button is hidden and the full
		/// layout reuses the simple one.
		/// </summary>
		public bool HasContent
		{
			get
			{
				FormattedText text = this.HeaderText;
				if (text.Text.Length > 0)
					return true;
				return !this.SecondaryText.IsEmpty;
			}
		}

		/// <summary>
		/// Cap on the measured full-layout height; int.MaxValue means no cap. A taller full
		/// document gets scrollbars and is clamped to this value in MeasureDocument.
		/// </summary>
		int m_maximumAdditionalSize = int.MaxValue;

		public int MaxHeight
		{
			get { return this.m_maximumAdditionalSize; }
			set
			{
				if (this.m_maximumAdditionalSize != value)
				{
					this.m_maximumAdditionalSize = value;
					// Only the full cache is cleared, because the cap is applied only when
					// measuring the full document.
					if (this.m_additionControl != null)
						this.m_additionControl.ResetState(false, true);
				}
			}
		}

		/// <summary>
		/// Shared with the panel: RefreshLayout returns early while IsUpdating, and RefreshLayout
		/// itself holds an update handle around UpdateDocument, so nested layout requests made
		/// during that call are dropped.
		/// </summary>
		UpdatingState m_updatingState = new UpdatingState();

		public void BeginUpdate()
		{
			this.m_updatingState.BeginUpdate();
		}

		public void EndUpdate()
		{
			// After the update scope ends, visibility is reapplied and the layout that
			// RefreshLayout skipped during the update is run.
			this.m_updatingState.EndUpdate();
			CreateOrUpdateAdditionControl();

			if (this.m_additionControl != null)
			{
				this.m_additionControl.RefreshLayout();
			}
		}

		/// <summary>
		/// Default outer padding of 1 pixel; this and InnerPadding are rescaled by the panel's
		/// ScaleControl.
		/// </summary>
		Padding m_padding = new Padding(1);

		public Padding OuterPadding
		{
			get { return this.m_padding; }
			set
			{
				if (this.m_padding != value)
				{
					this.m_padding = value;
					if (this.m_additionControl != null)
						this.m_additionControl.ResetState(true, true);
				}
			}
		}

		/// <summary>
		/// Inner padding places the browser inside the panel and is added to every measured height;
		/// the default 4 gives padding.Vertical of 8.
		/// </summary>
		Padding m_paddingInside = new Padding(4);

		public Padding InnerPadding
		{
			get { return this.m_paddingInside; }
			set
			{
				if (this.m_paddingInside != value)
				{
					this.m_paddingInside = value;
					if (this.m_additionControl != null)
						this.m_additionControl.ResetState(true, true);
				}
			}
		}

		private bool m_active;

		public bool Active
		{
			get { return this.m_active; }
			set
			{
				if (this.m_active != value)
				{
					this.m_active = value;
					// Active only matters while content, header and footer are all empty, so it is
					// reapplied through the visibility update.
					CreateOrUpdateAdditionControl();
				}
			}
		}

		/// <summary>
		/// Does not create the panel; it only applies visibility to this control and any existing
		/// panel. The control is hidden only when Active is set and content, header and footer are
		/// all empty; secondary text is not checked. Suspending layout folds the visibility change
		/// and the panel's resize check into one layout pass.
		/// </summary>
		private void CreateOrUpdateAdditionControl()
		{
			bool visible = true;
			if (this.m_active && this.m_details.IsEmpty && this.m_drillIn.IsEmpty && this.m_additional.IsEmpty)
				visible = false;

			this.SuspendLayout();
			this.Visible = visible;
			if (this.m_additionControl != null)
			{
				this.m_additionControl.OnResizeCheck();
				this.m_additionControl.Visible = visible;
			}
			this.ResumeLayout();
		}

		/// <summary>
		/// Raises Navigating with the browser's own arguments, then LinkNavigating with a
		/// LinkEventArgs built from the URL. If that object's W is true after the handlers run, the
		/// browser navigation is cancelled.
		/// </summary>
		private void OnDetailsNavigating(WebBrowserNavigatingEventArgs e)
		{
			if (this.Navigating != null)
				this.Navigating(this, e);

			if (this.LinkNavigating != null)
			{
				LinkEventArgs eExtended = new LinkEventArgs(e.Url);
				this.LinkNavigating(this, eExtended);
				if (eExtended.W)
					e.Cancel = true;
			}
		}

		/// <summary>
		/// Creates the panel lazily and returns null in design mode. The panel copies this
		/// control's colour, font and docking, is placed over its client width, and is added to the
		/// parent's controls rather than this control's, because OnControlAdded throws.
		/// BringToFront lets it cover this control. With no parent yet, OnParentChanged adds it
		/// later.
		/// </summary>
		private HtmlInfoPanel CreateAdditionControl()
		{
			if (this.m_additionControl == null && !this.DesignMode)
			{
				this.m_additionControl = new HtmlInfoPanel(this);
				this.m_additionControl.BackColor = BackColor;
				this.m_additionControl.Font = Font;
				this.m_additionControl.IsBottomDocked = (Dock == DockStyle.Bottom);
				this.m_additionControl.PositionPanel();
				this.m_additionControl.Visible = Visible;
				if (Parent != null)
				{
					Parent.Controls.Add(this.m_additionControl);
					this.m_additionControl.BringToFront();
				}
			}
			return this.m_additionControl;
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged(e);
			if (this.m_additionControl != null)
				this.m_additionControl.BackColor = BackColor;
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			if (this.m_additionControl != null)
				this.m_additionControl.Font = Font;
		}

		protected override void OnDockChanged(EventArgs e)
		{
			base.OnDockChanged(e);
			if (this.m_additionControl != null)
				this.m_additionControl.IsBottomDocked = (Dock == DockStyle.Bottom);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Painting is what first creates the panel at run time; the fill, border and text
			// below run only when creation returns null.
			if (CreateAdditionControl() == null)
			{
				using (SolidBrush b = new SolidBrush(this.BackColor))
				{
					Rectangle bounds = ClientRectangle;
					e.Graphics.FillRectangle(b, bounds);
					// One pixel is taken off width and height because DrawRectangle draws one
					// pixel past the given size; a 100x20 client area is outlined as 0,0,99,19 so
					// every edge stays visible.
					e.Graphics.DrawRectangle(SystemPens.ControlDark, new Rectangle(bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1));
					e.Graphics.DrawString(Text, Font, SystemBrushes.WindowText, bounds, s_StringFormat);
				}
			}
		}

		protected override void OnControlAdded(ControlEventArgs e)
		{
			throw new InvalidOperationException("Child controls cannot be added to InfoControl. Use the AdditionInfoControl property to provide custom information.");
		}

		protected override void OnParentChanged(EventArgs e)
		{
			// Adding the panel to the new parent's controls also takes it out of the old parent's
			// collection, so the panel follows this control when it moves.
			base.OnParentChanged(e);
			if (this.m_additionControl != null && Parent != null)
			{
				Parent.Controls.Add(this.m_additionControl);
				this.m_additionControl.BringToFront();
			}
		}

		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			// After the base handles message 71, the resize check is queued with BeginInvoke, so
			// it runs after the current message has finished and sees the updated size.
			if (m.Msg == 71 && this.m_additionControl != null)
			{
				this.m_additionControl.BeginInvoke(new MethodInvoker(this.m_additionControl.OnResizeCheck));
			}
		}

		protected virtual void OnStateChanged(EventArgs args)
		{
			if (StateChanged != null)
				StateChanged(this, args);
		}

		/// <summary>
		/// Pinned expansion state, separate from the panel's hover expansion. StateChanged is
		/// raised before the panel reacts. Clearing it also clears ToggleHidden, which would
		/// otherwise keep it true. Setting true sizes the panel and then starts the expansion;
		/// setting false forces a collapse that mouse return cannot cancel.
		/// </summary>
		[DefaultValue(false)]
		public bool Expanded
		{
			get { return this.m_expanded; }
			set
			{
				if (this.m_expanded != value)
				{
					this.m_expanded = value;
					OnStateChanged(EventArgs.Empty);
					if (!this.m_expanded)
						this.ToggleHidden = false;
					if (this.m_additionControl != null)
					{
						this.m_additionControl.toggleButton.Image = this.m_expanded ? RightImage : LeftImage;
						if (this.m_expanded)
						{
							this.m_additionControl.AdjustHeight();
							this.m_additionControl.Expand();
						}
						else
							this.m_additionControl.CollapseAnimated(true);
					}
				}
			}
		}

		/// <summary>
		/// Hides the toggle button and forces Expanded to true. The two setters call each other but
		/// stop because each returns when its value is unchanged: setting this true sets Expanded
		/// true, which leaves ToggleHidden alone.
		/// </summary>
		[DefaultValue(false)]
		public bool ToggleHidden
		{
			get { return this.m_alwaysExpanded; }
			set
			{
				if (this.m_alwaysExpanded != value)
				{
					this.m_alwaysExpanded = value;
					if (this.m_additionControl != null)
						this.m_additionControl.toggleButton.Visible = !this.m_alwaysExpanded;
					if (this.m_alwaysExpanded)
						this.Expanded = true;
				}
			}
		}

		/// <summary>
		/// Backed by m_initialSize, which ScaleControl also rescales; a change clears both caches
		/// and repaints.
		/// </summary>
		[DefaultValue(0)]
		public int Indent
		{
			get { return this.m_initialSize; }
			set
			{
				if (this.m_initialSize != value)
				{
					this.m_initialSize = value;
					if (this.m_additionControl != null)
					{
						this.m_additionControl.ResetState(true, true);
						this.m_additionControl.Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// Ends any hover expansion with a forced collapse.
		/// </summary>
		public void RefreshPanel()
		{
			if (this.m_additionControl != null)
				this.m_additionControl.CollapseAnimated(true);
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			// Setting Text replaces ContentText with a plain conversion of that text, dropping any
			// formatted content set earlier.
			this.ContentText = FormattedText.FromPlain(Text);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public FormattedText ContentText
		{
			get { return this.m_details; }
			set
			{
				if (this.m_details != value)
				{
					// Clearing the override makes PlainContent fall back to Text again. Content
					// appears in both layouts, so both caches are cleared.
					this.m_detailsPlainText = null;
					this.m_details = value;
					if (this.m_additionControl != null)
					{
						this.m_additionControl.ResetState(true, true);
						this.m_additionControl.Invalidate();
					}
					CreateOrUpdateAdditionControl();
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public FormattedText HeaderText
		{
			get { return this.m_drillIn; }
			set
			{
				if (this.m_drillIn != value)
				{
					// Clearing the override makes PlainHeader fall back to the new header's Text.
					this.m_drillInPlainText = null;
					this.m_drillIn = value;
					if (this.m_additionControl != null)
					{
						// The header only appears in the full layout, so only that cache is reset.
						// The footer resets both, because it can also appear in the full layout.
						this.m_additionControl.ResetState(false, true);
						this.m_additionControl.Invalidate();
					}
					CreateOrUpdateAdditionControl();
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public FormattedText FooterText
		{
			get { return this.m_additional; }
			set
			{
				if (this.m_additional != value)
				{
					// The footer is always in the simple layout and also in the full layout when
					// secondary text is empty, so both caches are cleared.
					this.m_additional = value;
					if (this.m_additionControl != null)
					{
						this.m_additionControl.ResetState(true, true);
						this.m_additionControl.Invalidate();
					}
					CreateOrUpdateAdditionControl();
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public FormattedText SecondaryText
		{
			get { return this.m_secondary; }
			set
			{
				if (this.m_secondary != value)
				{
					// Secondary text appears only in the full layout, where it takes the footer's
					// place.
					this.m_secondary = value;
					if (this.m_additionControl != null)
					{
						this.m_additionControl.ResetState(false, true);
						this.m_additionControl.Invalidate();
					}
					CreateOrUpdateAdditionControl();
				}
			}
		}

		/// <summary>
		/// Plain text presentation of the details in the main message pane.
		/// </summary>
		public string PlainContent
		{
			get
			{
				// With no override this returns Text, not ContentText; the Copy command uses it
				// when no browser exists.
				if (this.m_detailsPlainText == null)
					return this.Text;
				return this.m_detailsPlainText;
			}
			set
			{
				// Assigning null brings back the Text fallback.
				if (this.m_detailsPlainText != value)
					this.m_detailsPlainText = value;
			}
		}

		/// <summary>
		/// Plain text presentation of the details in the expandable message pane.
		/// </summary>
		public string PlainHeader
		{
			get
			{
				if (this.m_drillInPlainText == null)
					return this.HeaderText.Text;
				return this.m_drillInPlainText;
			}
			set
			{
				if (this.m_drillInPlainText != value)
					this.m_drillInPlainText = value;
			}
		}

		public bool IsAnimating
		{
			// True from the moment hover expansion starts until the collapse animation has
			// finished.
			get { return this.m_additionControl != null && this.m_additionControl.isExpanded; }
		}

		/// <summary>
		/// Raised by the panel when it starts expanding; Hidden is raised when a collapse finishes.
		/// The sender is the panel, not this control.
		/// </summary>
		public event EventHandler Shown;

		public event EventHandler Hidden;

		/// <summary>
		/// nonDocHeight is the simple height and docHeight the current animated height. When
		/// pinned, this control itself grows to docHeight and the panel matches it, so docked
		/// siblings move. Otherwise this control keeps the simple height and the panel overlays
		/// with the taller height, growing upward when docked to the bottom. Example: bottom 340,
		/// simple 40, docHeight 100 gives panel Y 240, height 100.
		/// </summary>
		private void SetDetailsSize(int nonDocHeight, int docHeight)
		{
			if (this.m_expanded)
			{
				Height = docHeight;
				this.m_additionControl.Bounds = Bounds;
				return;
			}
			Height = nonDocHeight;
			// Bounds is read after Height is set, so a bottom-docked control's moved top is
			// already reflected.
			Rectangle bounds = Bounds;
			if (Dock == DockStyle.Bottom)
				bounds = new Rectangle(bounds.Left, bounds.Bottom - docHeight, bounds.Width, docHeight);
			else
				bounds = new Rectangle(bounds.Left, bounds.Top, bounds.Width, docHeight);
			this.m_additionControl.Bounds = bounds;
		}

		protected override void Dispose(bool disposing)
		{
			// The panel sits in the parent's controls, not this control's, so it is not disposed
			// with the children and is disposed here.
			if (disposing && this.m_additionControl != null)
			{
				this.m_additionControl.Dispose();
				this.m_additionControl = null;
			}
			base.Dispose(disposing);
		}

		void IDisplayStateListener.OnShow()
		{
			// Creates the panel if painting has not done so already.
			if (this.m_additionControl == null)
			{
				CreateAdditionControl();
			}
		}

		void IDisplayStateListener.OnHide()
		{
		}

		/// <summary>
		/// Backing fields: m_details is ContentText, m_drillIn is HeaderText, m_additional is
		/// FooterText and m_secondary is SecondaryText.
		/// </summary>
		FormattedText m_details;
		FormattedText m_drillIn;
		FormattedText m_additional;
		FormattedText m_secondary;

		/// <summary>
		/// The exact plain text to use for the details, overriding the normal automatically generated
		/// plain text.
		/// </summary>
		string m_detailsPlainText;

		/// <summary>
		/// The exact plain text to use for the header, overriding the normal automatically generated
		/// plain text.
		/// </summary>
		string m_drillInPlainText;

		/// <summary>
		/// m_expanded backs Expanded, m_alwaysExpanded backs ToggleHidden and m_initialSize backs
		/// Indent.
		/// </summary>
		bool m_expanded;
		bool m_alwaysExpanded;
		int m_initialSize;
		static StringFormat s_StringFormat;

		/// <summary>
		/// Null until the first paint or OnShow, and again after Dispose, so every use checks for
		/// null.
		/// </summary>
		HtmlInfoPanel m_additionControl;

		/// <summary>
		/// Panel that hosts the browser. It keeps cached HTML and measured bounds for both layouts,
		/// drives the expand and collapse animation, and offers a Copy command.
		/// </summary>
		private sealed class HtmlInfoPanel : Control, IUICommandListener, IDisplayStateListener
		{
			/// <summary>
			/// Composite format: {0} background colour, {1} text colour, {2} font family, {3} size
			/// in points; doubled braces are literal CSS braces for String.Format. The body has no
			/// margin or padding, so its client height is the measured content height.
			/// </summary>
			private const string HtmlHeaderFormat = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">\r\n<html xmlns=\"http://www.w3.org/1999/xhtml\">\r\n<head>\r\n    <title></title>\r\n    <style type=\"text/css\">\r\n        img {{vertical-align:middle; margin-right: 2pt;}}\r\n        .hidden {{display: none}}\r\n        h2 {{ font-size: {3}pt; margin-bottom: 0pt; margin-top: 0pt; font-weight: normal;}}\r\n        p  {{ margin-top: 4pt; margin-bottom: 4pt}}\r\n\t\t.divider {{ margin-top: 4pt; clear: both; border-bottom: 1px solid #c0c0c0; }}\r\n    </style>\r\n</head>\r\n<body style=\"padding: 0px; margin: 0px; background-color: {0}; color: {1}; font-family: '{2}'; font-size: {3}pt; cursor: default;\">";

			private const string HtmlDivider = "<div class=\"divider\"></div>\r\n";

			private InfoControl m_owner;
			/// <summary>
			/// Set when the first document is assigned through DocumentText; its load then
			/// completes through OnDocumentCompleted instead of directly.
			/// </summary>
			private bool m_documentPending;
			private StringFormat m_stringFormat;
			private Timer m_animationTimer;
			internal Button toggleButton;
			/// <summary>
			/// Measured bounds for each layout; a bounds value is used only while its
			/// *SizeCalculated flag is true, and clearing its HTML forces a rebuild.
			/// </summary>
			private Rectangle m_simpleBounds;
			private bool m_simpleSizeCalculated;
			private string m_simpleHtml;
			private Rectangle m_fullBounds;
			private bool m_fullSizeCalculated;
			private string m_fullHtml;
			private bool m_fullScrollable;
			internal bool IsBottomDocked;
			internal bool isExpanded;
			/// <summary>
			/// Expansion progress from 0 (simple height) to 1 (full height), used as the
			/// interpolation weight in AdjustHeight.
			/// </summary>
			private float m_expandFactor;
			/// <summary>
			/// When the collapse should start; DateTime.MaxValue means none is scheduled.
			/// </summary>
			private DateTime m_collapseTime;
			private bool m_collapsing;
			private bool m_collapseForced;
			/// <summary>
			/// True while a document is loading; UpdateDocument then only sets m_layoutPending, and
			/// OnDocumentLoaded reruns the layout.
			/// </summary>
			private bool m_documentLoading;
			private bool m_layoutPending;
			/// <summary>
			/// Whether the full document is loaded; when leaving it the scroll position is saved in
			/// m_savedScrollTop so it can be restored when it returns.
			/// </summary>
			private bool m_showingFull;
			private ToolTipHelper m_toolTipHelper;
			private SilentWebBrowser m_browser;
			private int m_savedScrollTop;
			private ScriptingObject m_scriptingObject;
			/// <summary>
			/// Re-entrancy guard around SetDetailsSize in AdjustHeight.
			/// </summary>
			internal bool resizing;
			/// <summary>
			/// Owner width at the last OnResizeCheck, used to tell width changes from height-only
			/// changes.
			/// </summary>
			private int m_lastWidth;

			internal HtmlInfoPanel(InfoControl owner)
			{
				this.m_stringFormat = new StringFormat(StringFormat.GenericDefault);
				this.m_animationTimer = new Timer();
				this.toggleButton = new Button();
				this.m_owner = owner;
				this.toggleButton.TabStop = false;
				this.TabStop = true;
				this.m_scriptingObject = new ScriptingObject(owner);
				base.SetStyle(ControlStyles.Selectable | ControlStyles.ResizeRedraw, true);
				base.DoubleBuffered = true;
				this.m_stringFormat.FormatFlags |= StringFormatFlags.NoWrap;
				this.toggleButton.Click += new EventHandler(this.OnToggleButtonClick);
				this.toggleButton.Image = InfoControl.LeftImage;
				this.toggleButton.FlatStyle = FlatStyle.Popup;
				// Start position only; UpdateToggleButton moves the button to the right edge of
				// the content.
				this.toggleButton.Bounds = new Rectangle(120, 2, 14, 14);
				this.toggleButton.Visible = !owner.ToggleHidden;
				base.Controls.Add(this.toggleButton);
				// With the 0.2 step in OnAnimationTick, a full expansion takes about five ticks,
				// roughly 100 ms.
				this.m_animationTimer.Interval = 20;
				this.m_animationTimer.Tick += new EventHandler(this.OnAnimationTick);
				// Context menu with one Copy entry, whose state and action come from UpdateCommand
				// and ProcessCommand.
				base.ContextMenu = CommandContextMenu.Create(this, new CommandData[]
				{
					new CommandData(UICommand.COPY, "Copy")
				}, this);
				this.m_toolTipHelper = new ToolTipHelper(this);
				// Tooltip helper events go to the return, leave and hover handlers that drive
				// hover expansion and collapse.
				this.m_toolTipHelper.h += new EventHandler(this.OnMouseReturned);
				this.m_toolTipHelper.G += new CancelEventHandler(this.OnMouseLeft);
				this.m_toolTipHelper.m += new EventHandler(this.OnMouseHovered);
			}

			/// <summary>
			/// Rescales the owner's Indent and both paddings with the control: vertical parts by
			/// factor.Height, horizontal parts by factor.Width. Example: inner padding 4 at factor
			/// 1.5 becomes 6. It writes the owner's fields directly, so no cache reset runs here.
			/// </summary>
			protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
			{
				base.ScaleControl(factor, specified);
				Padding padding = this.m_owner.m_padding;
				Padding padding2 = this.m_owner.m_paddingInside;
				if ((specified & BoundsSpecified.Height) != BoundsSpecified.None)
				{
					this.m_owner.m_initialSize = (int)Math.Round((double)((float)this.m_owner.m_initialSize * factor.Height));
					padding.Top = (int)Math.Round((double)((float)padding.Top * factor.Height));
					padding.Bottom = (int)Math.Round((double)((float)padding.Bottom * factor.Height));
					padding2.Top = (int)Math.Round((double)((float)padding2.Top * factor.Height));
					padding2.Bottom = (int)Math.Round((double)((float)padding2.Bottom * factor.Height));
				}
				if ((specified & BoundsSpecified.Width) != BoundsSpecified.None)
				{
					padding.Left = (int)Math.Round((double)((float)padding.Left * factor.Width));
					padding.Right = (int)Math.Round((double)((float)padding.Right * factor.Width));
					padding2.Left = (int)Math.Round((double)((float)padding2.Left * factor.Width));
					padding2.Right = (int)Math.Round((double)((float)padding2.Right * factor.Width));
				}
				this.m_owner.m_padding = padding;
				this.m_owner.m_paddingInside = padding2;
			}

			/// <summary>
			/// With no browser the getter returns false and the setter does nothing; the setter
			/// raises the browser's SuppressRefresh flag around the change.
			/// </summary>
			private bool ScrollBarsEnabled
			{
				get
				{
					return this.m_browser != null && this.m_browser.ScrollBarsEnabled;
				}
				set
				{
					if (this.m_browser != null)
					{
						this.m_browser.SuppressRefresh = true;
						this.m_browser.ScrollBarsEnabled = value;
						this.m_browser.SuppressRefresh = false;
					}
				}
			}

			/// <summary>
			/// Saves the scroll position when leaving the full layout. The first document has to go
			/// through DocumentText, which loads asynchronously and finishes in
			/// OnDocumentCompleted. Later ones are written straight into the existing document, so
			/// OnDocumentLoaded is called at once. m_documentLoading covers both paths.
			/// </summary>
			private void SetDocument(string html, bool isFull)
			{
				if (this.m_browser != null)
				{
					this.m_documentLoading = true;
					if (this.m_showingFull)
					{
						this.m_savedScrollTop = this.ScrollTop;
					}
					this.m_showingFull = isFull;
					if (this.m_browser.Document == null)
					{
						this.m_documentPending = true;
						this.m_browser.DocumentText = html;
						return;
					}
					this.m_documentPending = false;
					this.m_browser.Document.OpenNew(true);
					this.m_browser.Document.Write(html);
					this.OnDocumentLoaded();
				}
			}

			/// <summary>
			/// Waits for the measurements it needs: the simple size unless the factor is exactly 1,
			/// and the full size unless it is exactly 0. Height is simple plus the factor's share
			/// of the difference. Example: simple 40, full 140, factor 0.4 gives 40 + 100*0.4 = 80.
			/// If full is not taller, the simple height is used.
			/// </summary>
			internal void AdjustHeight()
			{
				if (!this.m_simpleSizeCalculated && this.m_expandFactor != 1f)
				{
					return;
				}
				if (this.m_expandFactor != 0f && !this.m_fullSizeCalculated)
				{
					return;
				}
				// A nested call during resizing is skipped only for left or right docking.
				if (this.resizing)
				{
					if (base.Dock == DockStyle.Left || base.Dock == DockStyle.Right)
					{
						return;
					}
				}
				this.resizing = true;
				int height = this.m_simpleBounds.Height;
				if (this.m_fullBounds.Height > height)
				{
					height += (int)(((float)this.m_fullBounds.Height - (float)this.m_simpleBounds.Height) * this.m_expandFactor);
				}
				this.m_owner.SetDetailsSize(this.m_simpleBounds.Height, height);
				this.resizing = false;
			}

			internal void RefreshLayout()
			{
				// Layout needs a window handle and is skipped during owner updates;
				// OnHandleCreated and EndUpdate run it again later.
				if (!base.IsHandleCreated || this.m_owner.m_updatingState.IsUpdating)
				{
					return;
				}
				using (UpdateHandle updateHandle = this.m_owner.m_updatingState.BeginUpdate())
				{
					if (this.m_owner.AlwaysVisible)
					{
						this.UpdateDocument();
					}
				}
				// Runs after the update handle is released, so the height follows whatever
				// UpdateDocument measured.
				this.AdjustHeight();
			}

			/// <summary>
			/// simple clears the simple HTML and size; full also clears the saved scroll position
			/// and the showing-full flag, so a rebuilt full document starts at the top.
			/// </summary>
			internal void ResetState(bool simple, bool full)
			{
				if (simple)
				{
					this.m_simpleSizeCalculated = false;
					this.m_simpleHtml = null;
				}
				if (full)
				{
					this.m_fullSizeCalculated = false;
					this.m_fullHtml = null;
					this.m_savedScrollTop = 0;
					this.m_showingFull = false;
				}
				this.RefreshLayout();
			}

			/// <summary>
			/// Lines up the panel with the owner's client area horizontally, leaving height to
			/// SetDetailsSize. Sizes are invalidated because the new width can change text
			/// wrapping, but the HTML is kept, so UpdateDocument only measures again.
			/// </summary>
			internal void PositionPanel()
			{
				Rectangle bounds = base.Bounds;
				Rectangle clientRectangle = this.m_owner.ClientRectangle;
				bounds.X = clientRectangle.X;
				bounds.Width = this.m_owner.ClientRectangle.Width;
				base.Bounds = bounds;
				this.m_simpleSizeCalculated = false;
				this.m_fullSizeCalculated = false;
				this.RefreshLayout();
			}

			private void UpdateToggleButton()
			{
				// Without header or secondary text there is nothing more to show, so the button is
				// hidden.
				if (this.m_owner.HasContent)
				{
					int x = this.ContentRight;
					int y = base.ClientRectangle.Top + this.toggleButton.Margin.Top + this.m_owner.Padding.Top;
					this.toggleButton.Location = new Point(x, y);
					this.toggleButton.Visible = !this.m_owner.m_alwaysExpanded;
					return;
				}
				this.toggleButton.Visible = false;
			}

			/// <summary>
			/// Reserves room for the button and its right margin when there is more to show.
			/// Example: width 300, right padding 0, button 14, margin 3 gives 283.
			/// </summary>
			private int ContentRight
			{
				get
				{
					Padding padding = this.m_owner.Padding;
					if (this.m_owner.HasContent)
					{
						return this.m_owner.Width - this.toggleButton.Width - padding.Right - this.toggleButton.Margin.Right;
					}
					return this.m_owner.Width - padding.Right;
				}
			}

			/// <summary>
			/// Creates the browser lazily inside the inner padding with scrollbars off;
			/// MeasureDocument turns them on only when the full layout exceeds MaxHeight.
			/// ObjectForScripting exposes ScriptingObject to page script as window.external.
			/// </summary>
			private void EnsureBrowser()
			{
				if (this.m_browser == null)
				{
					this.m_browser = new SilentWebBrowser();
					Padding padding = this.m_owner.InnerPadding;
					this.m_browser.Bounds = new Rectangle(padding.Left, padding.Top, this.ContentRight - padding.Left, base.Height - padding.Vertical);
					base.Controls.Add(this.m_browser);
					this.m_browser.AllowWebBrowserDrop = false;
					this.m_browser.IsWebBrowserContextMenuEnabled = false;
					this.ScrollBarsEnabled = false;
					this.m_browser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.OnDocumentCompleted);
					this.m_browser.Navigating += new WebBrowserNavigatingEventHandler(this.OnBrowserNavigating);
					this.m_browser.Navigated += new WebBrowserNavigatedEventHandler(this.OnBrowserNavigated);
					this.m_browser.ObjectForScripting = this.m_scriptingObject;
					this.m_browser.AllowNavigation = true;
				}
			}

			private void OnBrowserNavigated(object sender, WebBrowserNavigatedEventArgs e)
			{
			}

			/// <summary>
			/// Frees the browser while hidden. Pending and loading flags are reset because no
			/// completion event will arrive now, and the next UpdateDocument recreates the browser
			/// through EnsureBrowser.
			/// </summary>
			internal void DetachBrowser()
			{
				if (this.m_browser != null)
				{
					if (this.m_showingFull)
					{
						this.m_savedScrollTop = this.ScrollTop;
						this.m_showingFull = false;
					}
					this.m_browser.Navigating -= new WebBrowserNavigatingEventHandler(this.OnBrowserNavigating);
					this.m_browser.Navigated -= new WebBrowserNavigatedEventHandler(this.OnBrowserNavigated);
					this.m_browser.DocumentCompleted -= new WebBrowserDocumentCompletedEventHandler(this.OnDocumentCompleted);
					this.m_browser.Dispose();
					this.m_documentPending = false;
					this.m_documentLoading = false;
					this.m_browser = null;
				}
			}

			private void OnBrowserNavigating(object sender, WebBrowserNavigatingEventArgs e)
			{
				this.m_owner.OnDetailsNavigating(e);
			}

			/// <summary>
			/// Acts only for the first load through DocumentText; for documents written directly
			/// OnDocumentLoaded has already run and m_documentPending is false.
			/// </summary>
			private void OnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
			{
				if (this.m_documentPending)
				{
					this.m_documentPending = false;
					this.OnDocumentLoaded();
				}
			}

			/// <summary>
			/// If a layout was requested during the load, the loaded document may be out of date,
			/// so layout runs again instead of measuring. Otherwise the scroll position is restored
			/// for a scrollable full layout, and the document is measured and the height applied.
			/// </summary>
			private void OnDocumentLoaded()
			{
				this.m_documentLoading = false;
				if (this.m_layoutPending)
				{
					this.m_layoutPending = false;
					this.UpdateDocument();
					this.AdjustHeight();
					return;
				}
				if (this.m_fullScrollable && this.m_showingFull)
				{
					this.ScrollTop = this.m_savedScrollTop;
				}
				this.MeasureDocument();
				this.AdjustHeight();
			}

			/// <summary>
			/// Tells which layout is loaded by comparing DocumentText with the cached strings, then
			/// stores body height plus inner vertical padding. If the panel is expanded and the
			/// full size is still unknown, the full document is loaded next, or the simple result
			/// is copied when there is no header or secondary text. A loaded text matching neither
			/// cache is not measured.
			/// </summary>
			private void MeasureDocument()
			{
				if (this.m_browser == null)
				{
					return;
				}
				if (this.m_browser.DocumentText == this.m_simpleHtml)
				{
					Rectangle clientRectangle = this.m_browser.Document.Body.ClientRectangle;
					this.m_browser.Height = clientRectangle.Height + 2;
					this.m_simpleBounds = base.ClientRectangle;
					Padding padding = this.m_owner.InnerPadding;
					this.m_simpleBounds.Height = clientRectangle.Height + padding.Vertical;
					this.m_simpleSizeCalculated = true;
					if (this.isExpanded && !this.m_fullSizeCalculated)
					{
						FormattedText headerText = this.m_owner.HeaderText;
						FormattedText secondaryText = this.m_owner.SecondaryText;
						if (!headerText.IsEmpty || !secondaryText.IsEmpty)
						{
							if (this.m_fullHtml == null)
							{
								this.m_fullHtml = this.CreateFullHtml();
							}
							this.SetDocument(this.m_fullHtml, true);
							return;
						}
						this.m_fullBounds = this.m_simpleBounds;
						this.m_fullHtml = this.m_simpleHtml;
						this.m_fullSizeCalculated = true;
						return;
					}
				}
				else if (this.m_browser.DocumentText == this.m_fullHtml)
				{
					Rectangle clientRectangle2 = this.m_browser.Document.Body.ClientRectangle;
					this.m_fullBounds = base.ClientRectangle;
					Padding padding2 = this.m_owner.InnerPadding;
					this.m_fullBounds.Height = clientRectangle2.Height + padding2.Vertical;
					// A full layout taller than MaxHeight is loaded again with scrollbars, because
					// they change the wrapping width; the second pass clamps. Example: MaxHeight
					// 200, body 300 plus padding 8 gives 308, so scrollbars are turned on and the
					// document reloaded; the next pass sets 200 and a browser height of 192.
					if (this.m_fullBounds.Height > this.m_owner.MaxHeight)
					{
						if (!this.ScrollBarsEnabled)
						{
							this.m_fullScrollable = true;
							this.ScrollBarsEnabled = true;
							this.SetDocument(this.m_fullHtml, true);
							return;
						}
						this.m_fullBounds.Height = this.m_owner.MaxHeight;
					}
					this.m_browser.Height = this.m_fullBounds.Height - padding2.Vertical;
					this.m_fullSizeCalculated = true;
				}
			}

			/// <summary>
			/// Picks and loads the document the current state needs. The simple one is loaded first
			/// while its size is unknown, unless the panel is fully expanded with more to show.
			/// Next comes the full one while expanded with its size unknown. Otherwise the browser
			/// is switched to the document matching isExpanded. It does nothing while the panel is
			/// hidden and only defers while a load is running.
			/// </summary>
			private void UpdateDocument()
			{
				if (this.m_documentLoading)
				{
					this.m_layoutPending = true;
					return;
				}
				if (base.Visible)
				{
					this.EnsureBrowser();
					// The browser width is fitted again on each call so it ends left of the toggle
					// button and the right inner padding.
					Rectangle bounds = new Rectangle(this.m_browser.Left, this.m_browser.Top, this.ContentRight - this.m_owner.InnerPadding.Right - this.m_browser.Left, this.m_browser.Height);
					this.m_browser.Bounds = bounds;
					this.UpdateToggleButton();
					bool documentSet = false;
					bool showSimple = !this.m_simpleSizeCalculated;
					if (this.m_owner.HasContent && this.isExpanded && this.m_expandFactor == 1f)
					{
						showSimple = false;
					}
					if (showSimple)
					{
						this.ScrollBarsEnabled = false;
						if (this.m_simpleHtml == null)
						{
							this.m_simpleHtml = this.CreateSimpleHtml();
						}
						if (this.m_browser.DocumentText != this.m_simpleHtml)
						{
							this.SetDocument(this.m_simpleHtml, false);
						}
						else
						{
							this.MeasureDocument();
						}
						documentSet = true;
					}
					else if (this.isExpanded && !this.m_fullSizeCalculated)
					{
						if (this.m_owner.HasContent)
						{
							if (this.m_fullHtml == null)
							{
								this.m_fullHtml = this.CreateFullHtml();
							}
							this.m_fullScrollable = false;
							this.ScrollBarsEnabled = false;
							if (this.m_browser.DocumentText != this.m_fullHtml)
							{
								this.SetDocument(this.m_fullHtml, true);
							}
							else
							{
								this.MeasureDocument();
							}
							documentSet = true;
						}
						else
						{
							// With nothing more to show, the full layout reuses the simple HTML
							// and bounds.
							this.m_fullHtml = this.m_simpleHtml;
							this.m_fullBounds = this.m_simpleBounds;
						}
					}
					if (!documentSet)
					{
						if (this.isExpanded && !string.IsNullOrEmpty(this.m_fullHtml))
						{
							this.ScrollBarsEnabled = this.m_fullScrollable;
							if (this.m_browser.DocumentText != this.m_fullHtml)
							{
								this.SetDocument(this.m_fullHtml, true);
								return;
							}
						}
						else
						{
							if (!string.IsNullOrEmpty(this.m_simpleHtml))
							{
								this.ScrollBarsEnabled = false;
								if (this.m_browser.DocumentText != this.m_simpleHtml)
								{
									this.SetDocument(this.m_simpleHtml, false);
								}
							}
						}
					}
				}
			}

			private string CreateSimpleHtml()
			{
				StringBuilder stringBuilder = new StringBuilder();
				// The invariant culture keeps the font size as 8.25 rather than 8,25 in
				// comma-decimal cultures, which CSS would not accept.
				stringBuilder.AppendFormat(CultureInfo.InvariantCulture, HtmlHeaderFormat, new object[]
				{
					ColorTranslator.ToHtml(this.m_owner.BackColor),
					ColorTranslator.ToHtml(this.m_owner.ForeColor),
					this.m_owner.Font.FontFamily.Name,
					this.m_owner.Font.SizeInPoints
				});
				bool firstPart = false;
				FormattedText contentText = this.m_owner.ContentText;
				if (!contentText.IsEmpty)
				{
					stringBuilder.Append(FormattedTextWriter.OY(this.m_owner.ContentText));
					firstPart = true;
				}
				if (!this.m_owner.FooterText.IsEmpty)
				{
					// The divider goes only between two present sections, never before the first
					// one.
					if (firstPart)
					{
						stringBuilder.Append(HtmlDivider);
					}
					stringBuilder.Append(FormattedTextWriter.OY(this.m_owner.FooterText));
				}
				stringBuilder.Append("\r\n</body></html>");
				return stringBuilder.ToString();
			}

			/// <summary>
			/// Section order is content, then secondary text or else the footer, then the header
			/// last, with a divider between present sections. Example: content, footer and header
			/// with no secondary text give content, divider, footer, divider, header.
			/// </summary>
			private string CreateFullHtml()
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.AppendFormat(CultureInfo.InvariantCulture, HtmlHeaderFormat, new object[]
				{
					ColorTranslator.ToHtml(this.m_owner.BackColor),
					ColorTranslator.ToHtml(this.m_owner.ForeColor),
					this.m_owner.Font.FontFamily.Name,
					this.m_owner.Font.SizeInPoints
				});
				bool firstPart = false;
				FormattedText contentText = this.m_owner.ContentText;
				if (!contentText.IsEmpty)
				{
					stringBuilder.Append(FormattedTextWriter.OY(this.m_owner.ContentText));
					firstPart = true;
				}
				bool secondPart = false;
				FormattedText secondaryText = this.m_owner.SecondaryText;
				if (!secondaryText.IsEmpty)
				{
					if (firstPart)
					{
						stringBuilder.Append(HtmlDivider);
					}
					stringBuilder.Append(FormattedTextWriter.OY(this.m_owner.SecondaryText));
					secondPart = true;
				}
				else
				{
					FormattedText footerText = this.m_owner.FooterText;
					if (!footerText.IsEmpty)
					{
						if (firstPart)
						{
							stringBuilder.Append(HtmlDivider);
						}
						stringBuilder.Append(FormattedTextWriter.OY(this.m_owner.FooterText));
						secondPart = true;
					}
				}
				if (!this.m_owner.HeaderText.IsEmpty)
				{
					if (firstPart || secondPart)
					{
						stringBuilder.Append(HtmlDivider);
					}
					stringBuilder.Append(FormattedTextWriter.OY(this.m_owner.HeaderText));
				}
				stringBuilder.Append("\r\n</body></html>");
				return stringBuilder.ToString();
			}

			/// <summary>
			/// Starts hover expansion: no collapse is scheduled, the timer raises the expand factor
			/// and Shown is raised. If the full size is unknown, UpdateDocument loads and measures
			/// it; otherwise the cached full document is loaded with its recorded scrollbar
			/// setting.
			/// </summary>
			internal void Expand()
			{
				if (!this.isExpanded)
				{
					this.isExpanded = true;
					this.m_collapseTime = DateTime.MaxValue;
					this.m_animationTimer.Enabled = true;
					if (this.m_owner.Shown != null)
					{
						this.m_owner.Shown(this, EventArgs.Empty);
					}
					this.m_toolTipHelper.X();
					if (base.Visible)
					{
						if (!this.m_fullSizeCalculated)
						{
							this.UpdateDocument();
							return;
						}
						this.ScrollBarsEnabled = this.m_fullScrollable;
						this.SetDocument(this.m_fullHtml, true);
					}
				}
			}

			/// <summary>
			/// The pointer came back: a pending unforced hover collapse is cancelled, unless the
			/// panel is pinned.
			/// </summary>
			private void OnMouseReturned(object sender, EventArgs e)
			{
				if (!this.m_owner.Expanded && this.isExpanded && !this.m_collapseForced)
				{
					this.m_collapsing = false;
					this.m_collapseTime = DateTime.MaxValue;
				}
			}

			private void OnMouseHovered(object sender, EventArgs e)
			{
				Point position = base.PointToClient(Control.MousePosition);
				this.HandleHover(position);
			}

			/// <summary>
			/// Hides the shared tooltip hint; unpinned panels then collapse, at once or after a
			/// delay depending on m_collapseImmediately.
			/// </summary>
			private void OnMouseLeft(object sender, CancelEventArgs e)
			{
				DevExpress.Utils.ToolTipController.DefaultController.HideHint();
				if (!this.m_owner.Expanded)
				{
					this.CollapseAnimated(false);
				}
			}

			/// <summary>
			/// Only acts while expanded. A forced or immediate collapse runs one tick at once and
			/// marks forced collapses so a pointer return cannot cancel them. Otherwise the
			/// collapse time is set one second ahead and ticks keep the panel open until then.
			/// </summary>
			internal void CollapseAnimated(bool immediately)
			{
				if (this.isExpanded)
				{
					this.m_collapseTime = DateTime.Now;
					if (immediately || this.m_owner.m_collapseImmediately)
					{
						this.m_collapseForced = immediately;
						this.OnAnimationTick(this, EventArgs.Empty);
					}
					else
					{
						this.m_collapseTime += TimeSpan.FromSeconds(1.0);
					}
					this.m_animationTimer.Enabled = true;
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
			/// Hovering over an img element with a non-empty alt attribute does not expand the
			/// panel. Elsewhere an unpinned panel is brought to the front and expanded.
			/// </summary>
			private void HandleHover(Point position)
			{
				if (this.m_browser != null && this.m_browser.Document != null)
				{
					Point documentPosition = this.m_browser.PointToClient(base.PointToScreen(position));
					HtmlElement elementFromPoint = this.m_browser.Document.GetElementFromPoint(documentPosition);
					if (elementFromPoint != null && elementFromPoint.TagName.Equals("img", StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(elementFromPoint.GetAttribute("alt")))
					{
						return;
					}
				}
				if (!this.m_owner.Expanded)
				{
					base.BringToFront();
					this.Expand();
				}
			}

			protected override void OnFontChanged(EventArgs e)
			{
				base.OnFontChanged(e);
				// The HTML embeds the font family and size, so both layouts are rebuilt; the
				// owner's font change reaches here through OnFontChanged.
				this.ResetState(true, true);
			}

			protected override void OnHandleCreated(EventArgs e)
			{
				base.OnHandleCreated(e);
				using (UpdateHandle updateHandle = this.m_owner.m_updatingState.BeginUpdate())
				{
				}
				// RefreshLayout needs a handle, so the first real layout happens here.
				this.RefreshLayout();
				base.BringToFront();
			}

			/// <summary>
			/// Draws a border of the system border width and a second inset border while focused; a
			/// raised 3D frame is added while any expansion is showing.
			/// </summary>
			protected override void OnPaint(PaintEventArgs e)
			{
				Rectangle clientRectangle = base.ClientRectangle;
				Color controlDark = SystemColors.ControlDark;
				int width = SystemInformation.BorderSize.Width;
				using (Helpers.GraphicsCanvas canvas = new Helpers.GraphicsCanvas(e.Graphics))
				{
					RectangleF bounds = clientRectangle;
					using (Helpers.BorderPen pen = new Helpers.BorderPen(controlDark, (float)width))
					{
						canvas.dI(pen, bounds);
						if (base.Focused)
						{
							RectangleF bounds2 = bounds;
							bounds2.Inflate(-1f, -1f);
							canvas.dI(pen, bounds2);
						}
					}
				}
				if (this.m_expandFactor > 0f)
				{
					ControlPaint.DrawBorder3D(e.Graphics, clientRectangle, Border3DStyle.Bump);
				}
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
				base.Invalidate();
			}

			protected override void OnLostFocus(EventArgs e)
			{
				base.OnLostFocus(e);
				base.Invalidate();
			}

			protected override void OnMouseDown(MouseEventArgs e)
			{
				base.OnMouseDown(e);
				// Clicking gives the panel focus (it is Selectable), which shows the focus border.
				base.Focus();
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					if (this.m_browser != null)
					{
						this.m_browser.Dispose();
						this.m_browser = null;
					}
					this.m_animationTimer.Dispose();
					if (base.ContextMenu != null)
					{
						base.ContextMenu.Dispose();
						base.ContextMenu = null;
					}
					if (this.m_toolTipHelper != null)
					{
						this.m_toolTipHelper.Dispose();
						this.m_toolTipHelper = null;
					}
				}
				base.Dispose(disposing);
			}

			/// <summary>
			/// Each tick while expanded: once the collapse time has passed, the factor drops 0.2
			/// per tick until it goes below 0, which ends the expansion, stops the timer, raises
			/// Hidden and loads the simple document. Otherwise it rises by 0.2 up to 1. At 1 the
			/// timer stops only if no collapse is scheduled, so a delayed collapse keeps ticking
			/// until its time.
			/// </summary>
			private void OnAnimationTick(object sender, EventArgs e)
			{
				if (this.isExpanded)
				{
					if (DateTime.Now > this.m_collapseTime)
					{
						this.m_collapsing = true;
					}
					bool refreshView = false;
					if (this.m_collapsing)
					{
						this.m_expandFactor -= 0.2f;
						if (this.m_expandFactor < 0f)
						{
							this.isExpanded = false;
							this.m_expandFactor = 0f;
							this.m_collapsing = false;
							this.m_collapseForced = false;
							this.m_collapseTime = DateTime.MaxValue;
							this.m_animationTimer.Enabled = false;
							if (this.m_owner.Hidden != null)
							{
								this.m_owner.Hidden(this, EventArgs.Empty);
							}
							if (this.m_browser != null)
							{
								this.ScrollBarsEnabled = false;
								this.SetDocument(this.m_simpleHtml, false);
							}
						}
						refreshView = true;
					}
					else if (this.m_expandFactor < 1f)
					{
						this.m_expandFactor += 0.2f;
						if (this.m_expandFactor > 1f)
						{
							this.m_expandFactor = 1f;
						}
						refreshView = true;
					}
					else if (this.m_collapseTime == DateTime.MaxValue)
					{
						this.m_animationTimer.Enabled = false;
					}
					if (refreshView)
					{
						// If either size is still unknown, the document is loaded and measured
						// instead, and that path applies the height.
						if (!this.m_fullSizeCalculated || !this.m_simpleSizeCalculated)
						{
							this.UpdateDocument();
							return;
						}
						this.AdjustHeight();
						base.Refresh();
					}
				}
			}

			private void OnToggleButtonClick(object sender, EventArgs e)
			{
				// Flips the pinned state, which updates the button image and expands or collapses
				// through the owner's Expanded setter.
				this.m_owner.Expanded = !this.m_owner.Expanded;
			}

			/// <summary>
			/// Handles only Copy, which is always enabled.
			/// </summary>
			public bool UpdateCommand(UICommand command, CommandUpdater updater)
			{
				if (command != UICommand.COPY)
				{
					return false;
				}
				updater.Enabled = true;
				return true;
			}

			/// <summary>
			/// With a browser, copies the current selection through the document's Copy command.
			/// Without one, copies the plain content with the plain header on a new line when
			/// present. Example: "A" and "B" give "A" + NewLine + "B".
			/// </summary>
			public bool ProcessCommand(UICommand command, CommandState state)
			{
				if (command != UICommand.COPY)
				{
					return false;
				}
				if (this.m_browser != null)
				{
					this.m_browser.Document.ExecCommand("Copy", false, null);
				}
				else
				{
					string text = this.m_owner.PlainContent;
					if (this.m_owner.PlainHeader.Length > 0)
					{
						text = text + Environment.NewLine + this.m_owner.PlainHeader;
					}
					ClipboardHelper.SetDataObject(text);
				}
				return true;
			}

			/// <summary>
			/// A width change needs repositioning and remeasuring, because wrapping may differ; a
			/// height-only change just reapplies the height.
			/// </summary>
			internal void OnResizeCheck()
			{
				if (this.m_owner.Width != this.m_lastWidth)
				{
					this.PositionPanel();
				}
				else
				{
					this.AdjustHeight();
				}
				this.m_lastWidth = this.m_owner.Width;
			}

			/// <summary>
			/// Reads or writes the scroll offset of the single HTML element; reads give 0 when
			/// there is no browser or document, or not exactly one such element.
			/// </summary>
			internal int ScrollTop
			{
				get
				{
					if (this.m_browser != null)
					{
						HtmlDocument document = this.m_browser.Document;
						if (document != null)
						{
							HtmlElementCollection elementsByTagName = document.GetElementsByTagName("HTML");
							if (elementsByTagName != null && elementsByTagName.Count == 1)
							{
								return elementsByTagName[0].ScrollTop;
							}
						}
					}
					return 0;
				}
				set
				{
					if (this.m_browser != null)
					{
						HtmlDocument document = this.m_browser.Document;
						if (document != null)
						{
							HtmlElementCollection elementsByTagName = document.GetElementsByTagName("HTML");
							if (elementsByTagName != null && elementsByTagName.Count == 1)
							{
								elementsByTagName[0].ScrollTop = value;
							}
						}
					}
				}
			}

			/// <summary>
			/// Rebuilds the layout when shown; hiding frees the browser, which the next
			/// UpdateDocument recreates.
			/// </summary>
			void IDisplayStateListener.OnShow()
			{
				this.RefreshLayout();
			}

			void IDisplayStateListener.OnHide()
			{
				this.DetachBrowser();
			}
		}

		private sealed class ImageCaption
		{
			internal Image Image;
			internal string Caption;

			internal ImageCaption(Image iconImage, string imageName)
			{
				Image = iconImage;
				Caption = imageName;
			}
		}

		/// <summary>
		/// COM-visible so the browser can pass it to page script. LinkClicked sends the link
		/// through the owner's navigation events and always returns false. System.Uri throws
		/// UriFormatException for a relative or malformed link string.
		/// </summary>
		[ComVisible(true)]
		public class ScriptingObject
		{
			private InfoControl m_owner;

			internal ScriptingObject(InfoControl owner)
			{
				m_owner = owner;
			}

			public bool LinkClicked(string link)
			{
				m_owner.OnDetailsNavigating(new WebBrowserNavigatingEventArgs(new System.Uri(link), ""));
				return false;
			}
		}
	}
}
