/*
 * Edits a double value through a hosted TextBox and keeps the two in sync in both directions.
 * Typed text is parsed in OnTextChanged into m_value, divided by unitMultiplier. Value changes are
 * formatted back by convertValueToString, which writes the text under the settingText guard so the
 * write is not parsed again. A unit area to the right of the edit is either a RichTextLabel
 * created on demand or an external IUnitViewer; updateUnitLabel, calcUnitSize and adjustSize keep
 * its content and size current. Focus is always moved to the inner edit, whose focus changes call
 * doEnter and doLeave to reformat the text.
 */
using System;
using System.ComponentModel.Design;
using GaltaVan.Util;
using GaltaVan.Diagnostics;
using R = GaltaVan.Math;
namespace GaltaVan.UI {

	/// <summary>
	/// A control of fixed height for editing numeric values. The control will 
	/// automatically add a prefix if it makes sense.
	/// </summary>
	/// <remarks>
	/// <para>
	/// A dirty flag is used to indicate whether the value has been modified
	/// by the user.
	/// </para>
	/// <para>
	/// The FormattedEdit offers different possibilities for showing a unit label besides the edit:
	/// <ol>
	/// <li>No unit label at all.</li>
	/// <li>A rich text label created by the FormattedEdit.</li>
	/// <li>A unit viewer that is owned by the owner of this control. The viewer must be derived
	/// from Control and is passed to this edit with SetUnitViewer.
	/// </li>
	/// </ol>
	/// </para>
	/// </remarks>
	[System.ComponentModel.Designer( typeof( FormattedEdit.Designer ) )]
	public partial class FormattedEdit : System.Windows.Forms.Control {
		protected const int LABEL_SPACE = 2;
		string	m_DefaultPrefix;		///<summary>Indicates the prefix to apply to values entered without a prefix.</summary>
		/// <summary>
		/// The outer control is made neither selectable nor a tab stop, so keyboard focus and
		/// tabbing go to the inner edit, which does all typing and parsing.
		/// </summary>
		public FormattedEdit() {
			SetStyle( System.Windows.Forms.ControlStyles.Selectable, false );
			TabStop = false;

			edit = new _Edit( this );
			Controls.Add( edit );

			// Each edit text change is routed into OnTextChanged, so typed text is parsed into the
			// value and the control's own TextChanged event fires as well.
			edit.TextChanged	+=new EventHandler( edit_textChanged );
			edit.KeyPress		+=new System.Windows.Forms.KeyPressEventHandler( edit_keyPress );
			edit.KeyDown		+=new System.Windows.Forms.KeyEventHandler( edit_KeyDown );
			edit.KeyUp			+=new System.Windows.Forms.KeyEventHandler( edit_KeyUp );
			edit.Leave			+=new EventHandler( this.edit_leave );


			// Setting the size raises OnResize, which runs adjustSize to lay out the edit and the
			// unit area.
			Size = new System.Drawing.Size(100, 20);

			SetStyle( System.Windows.Forms.ControlStyles.ResizeRedraw, true );
			SetStyle( System.Windows.Forms.ControlStyles.UserPaint, true );
			SetStyle( System.Windows.Forms.ControlStyles.Opaque, false );
			SetStyle( System.Windows.Forms.ControlStyles.SupportsTransparentBackColor, true );
			// The transparent back color is set only after SupportsTransparentBackColor is
			// enabled; WinForms throws an ArgumentException for a transparent BackColor without
			// that style.
			base.BackColor = System.Drawing.Color.Transparent;
		}
	
		///<summary>Clean up any resources being used.</summary>
		
		protected override void Dispose( bool disposing ) {
			// Application.Idle is a static event and would keep calling into this control after
			// disposal, so any pending µ handler is detached first.
			RemovePendingIdle();
			base.Dispose( disposing );
		}

		#region Basic FormattedEdit properties (AllowFocus, ReadOnly)

		/// <summary>
		/// Indicates is the control is dirty, i.e. the user has modified the value.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
		[System.ComponentModel.Browsable(false)]
		public virtual bool Modified {
			// The control itself only ever sets this to true, from typing, Value and Undefined;
			// resetting it is left to callers through this setter.
			get { return modified; }
			set { modified = value; }
		}

		///<summary>Indicates whether the control can be the target of a focus change.</summary>
		[System.ComponentModel.DefaultValue( true )]
		[System.ComponentModel.Category( "Behavior" )]
		public bool AllowFocus {
			get { return m_allowFocus; }
			set { m_allowFocus = value; }
		}

		protected override void OnAutoSizeChanged( EventArgs e ) {
			// Only mirrors AutoSize onto the inner edit; the edit's height then drives the layout
			// in adjustSize.
			edit.AutoSize = AutoSize;
		}
	
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Description( "Prefix to use when a new value is entered.")]
		[System.ComponentModel.Category("Behavior")]
		public string DefaultPrefix
		{
			get
			{
				// A null field means no default prefix, which is reported as an empty string.
				return m_DefaultPrefix == null ? string.Empty : m_DefaultPrefix;
			}
			set
			{
				// Null and "" both clear the default prefix, and a single character that
				// Prefix.valueOf accepts is stored. Any other input, such as a two-character
				// string or an unknown character, is ignored and the previous prefix kept. In
				// every case the text is reformatted.
				if( value != null )
				{
					int length = value.Length;
					if( length == 0 )
						m_DefaultPrefix = null;
					else if( length == 1 && Prefix.valueOf( value[0] ) != Prefix.ERROR )
						m_DefaultPrefix = value;
				}
				else
					m_DefaultPrefix = value;

				convertValueToString();
			}
		}

		public void setDefaultPrefix( Prefix prefix )
		{
			// Invalid prefixes are ignored; valid ones go through DefaultPrefix by name, so the
			// same single-character check applies.
			if( prefix.isValid() )
				DefaultPrefix = Prefix.getName( prefix );
		}

		public void setDefaultPrefix( int prefixExponent )
		{
			// Invalid exponents are ignored; valid ones are turned into a Prefix and go through
			// the same path as the overload above.
			if( Prefix.isValidExponent( prefixExponent ) )
				setDefaultPrefix( Prefix.fromExponent( prefixExponent ) );
		}
	
		[System.ComponentModel.Description( "Indicates that the control is readonly" )]
		[System.ComponentModel.Category( "Behavior" )]
		[System.ComponentModel.DefaultValue( false )]
		public bool ReadOnly	{
			get { return edit.ReadOnly; }
			set {
				// A ComboBox unit viewer is disabled while read-only, so its unit cannot be
				// changed either.
				edit.ReadOnly = value;
				if( unitViewer is System.Windows.Forms.ComboBox )
					((System.Windows.Forms.ComboBox)unitViewer).Enabled = !edit.ReadOnly;
			}
		}
	
		#endregion

		#region Unit Support

		[System.ComponentModel.Description( "The unit wanted for the value. See GaltaVan.Util.Unit for description of format." )]
		[System.ComponentModel.Category( "Appearance" )]
		[System.ComponentModel.DefaultValue("")]
		public string WantedUnit {
			get { return m_WantedUnit == null ? "" : m_WantedUnit.toString( true ); }
			set {
				// Null clears the wanted unit; anything else is parsed by R.Unit.valueOf.
				// UpdateUnit then recomputes the display unit.
				if( value != null )
					this.m_WantedUnit = R.Unit.valueOf( value );
				else
					this.m_WantedUnit = null;
				UpdateUnit();
			}
		}

		protected void SetValueUnit( R.Unit unit ) {
			this.valueUnit = unit;
			UpdateUnit();
		}

		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Category( "Appearance" )]
		[System.ComponentModel.Description( "The actual unit of the the value. See GaltaVan.Util.Unit for description of format." )]
		public virtual string ValueUnit {
			get { return valueUnit == null ? "" : valueUnit.toString( true ); }
			set {
				if( value != null )
					valueUnit = R.Unit.valueOf( value );
				else
					valueUnit = null;
				UpdateUnit();
			}
		}
		
		[System.ComponentModel.DefaultValue( false )]
		public bool AllowUnitLessPrefix {
			// Reformats only on an actual change, because the flag decides whether a prefix is
			// used when there is no unit.
			get { return this.allowUnitLessPrefix; }
			set {
				if( this.allowUnitLessPrefix != value ) {
					this.allowUnitLessPrefix = value;
					convertValueToString();
				}
			}
		}

		#endregion

		#region Text Handling (WantReturn, WantTab, NumberType, ParsePrefix, UsePrefix, )

		[System.ComponentModel.Category( "Behavior" )]
		[System.ComponentModel.DefaultValue( false )]
		public bool WantReturn {
			// Read by _Edit.IsInputKey and IsInputChar and by edit_keyPress. When true, Enter
			// stays in the edit and triggers a reformat.
			get { return m_wantReturn; }
			set { m_wantReturn = value; }
		}

		[System.ComponentModel.DefaultValue( false )]
		[System.ComponentModel.Category( "Behavior" )]
		public bool WantTab {
			get
			{
				// When true, Tab is kept in the edit: IsInputKey and IsInputChar accept it and
				// WM_GETDLGCODE answers DLGC.WANTTAB.
				return m_WantTab;
			}
			set
			{
				m_WantTab = value;
			}
		}

		[System.ComponentModel.Description( "Indicates the type of number." )]
		[System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Category("Appearance")]
		public NumberType NumberType {
			get {
				// ParsePrefix is checked first, so if relative time is on and a prefix is later
				// enabled, PREFIXED is reported. The result is cast to int and passed to
				// NumberFormat.parse.
				if( ParsePrefix )
					return NumberType.PREFIXED;
				else if( parseRelativeTime )
					return NumberType.RELATIVE_TIME;
				else
					return NumberType.NORMAL;
			}
			set {
				// NORMAL clears both flags. PREFIXED only sets parsePrefix and leaves
				// parseRelativeTime as it was. RELATIVE_TIME clears the prefix flags through
				// ParseRelativeTime. Unknown values change nothing.
				switch( value ) {
					case NumberType.NORMAL:
						ParseRelativeTime = false;
						ParsePrefix = false;
						break;
					case NumberType.PREFIXED:
						ParsePrefix = true;
						break;
					case NumberType.RELATIVE_TIME:
						ParseRelativeTime = true;
						break;
					default:
						break;
				}
			}
		}

		[System.ComponentModel.DefaultValue( false )]
		public bool ParseRelativeTime
		{
			get{ return parseRelativeTime; }
			set
			{
				parseRelativeTime = value;
				// Turning relative time on turns both prefix flags off; turning it off does not
				// restore them.
				if( value == true )
				{
					parsePrefix = false;
					usePrefix = false;
				}
			}
		}

		[System.ComponentModel.Description( "Indicates whether a prefix character should be "+
			"parsed as a prefix or simply discarded. Always true if UsePrefix is true." )]
		[System.ComponentModel.DefaultValue( true )]
		public bool ParsePrefix {
			get {
				// UsePrefix forces prefix parsing, since text formatted with prefixes must be
				// parsed back with them.
				return this.usePrefix || this.parsePrefix;
				
			}
			set {
				this.parsePrefix = value;
			}
		}

		public bool ShouldSerializeParsePrefix() {
			// Serialized only when parsePrefix itself is set and not merely implied by usePrefix.
			return parsePrefix && !usePrefix;
		}

		[System.ComponentModel.DefaultValue( false )]
		[System.ComponentModel.Description( "Indicates whether prefixes will be used when converting value to string." )]
		public bool UsePrefix {
			get {
				return this.usePrefix;
			}
			set {
				this.usePrefix = value;
			}
		}


		[System.ComponentModel.Category( "Appearance" )]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Description( "The format used to convert value to a string. Used when editing." )]
		public string EditFormat {
			// When non-empty, this format replaces Format while the control is focused; empty or
			// null means Format is used while editing too.
			get { return m_editFormat == null ? string.Empty : this.m_editFormat; }
			set {
				this.m_editFormat = value;
				convertValueToString();
			}
		}

		[System.ComponentModel.Category( "Appearance" )]
		[System.ComponentModel.DefaultValue("e")]
		[System.ComponentModel.Description( "The format used to convert value to a string." )]
		public string Format {
			get { return m_format; }
			set {
				// Null or unchanged formats are ignored. A 'p' at any position after the first is
				// removed and switches UsePrefix on, e.g. "e3p" becomes "e3" with prefixes. A 'p'
				// at index 0 stays in the format, and a format without 'p' never switches
				// UsePrefix off.
				lock( this ) {
					if( value != null && value != m_format ) {
						this.m_format = value;
						int idx = m_format.IndexOf('p');
						if (m_format.IndexOf('p') > 0) {
							this.usePrefix = true;
							m_format = m_format.Remove(idx,1);
						}
						convertValueToString();
					}
				}
			}
		}

		[System.ComponentModel.DefaultValue( 310 )]
		public int MaxPrecision {
			get { return this.maxPrecision; }
			set {
				// Values outside 0..310 throw and leave the previous precision in place.
				if( value >= 0 && value <= 310 )
				{
					this.maxPrecision = value;
					convertValueToString();
				}
				else
					throw new System.ArgumentException( "MaxPrecision must be between 0 and " + 310 );
			}
		}


		[System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
		[System.ComponentModel.Browsable(false)]
		public int SelectionStart {
			get { return edit.SelectionStart; }
			set { edit.SelectionStart = value; }
		}


		[System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
		[System.ComponentModel.Browsable(false)]
		public int SelectionLength {
			get { return edit.SelectionLength; }
			set { edit.SelectionLength = value; }
		}

		#endregion

		#region Appearance Members
	
		[System.ComponentModel.Description( "Background color of the edit." )]
		public System.Drawing.Color EditColor {
			get  { return edit.BackColor; }
			set  { edit.BackColor = value; }
		}
	
		public bool ShouldSerializeBackColor() {
			// Compares the edit's color, set through EditColor, because the control's own
			// BackColor is forced to transparent.
			return edit.BackColor != System.Drawing.SystemColors.Window;
		}

		[System.ComponentModel.Category( "Appearance" )]
		[System.ComponentModel.DefaultValue( System.Windows.Forms.BorderStyle.Fixed3D )]
		public System.Windows.Forms.BorderStyle BorderStyle {
			get  { return edit.BorderStyle; }
			set  { edit.BorderStyle = value; }
		}

		[System.ComponentModel.Browsable(false)]
		public int EditWidth
		{
			get{ return edit.Width; }
		}
	
		protected bool IsSettingText {
			// True only while text is written programmatically, letting derived code tell such
			// writes from typing.
			get { return settingText; }
		}

		protected void SetText( string text ) {
			// The previous flag is restored rather than cleared, so a nested call does not end an
			// outer guard early.
			bool oldSettingText = settingText;
			settingText = true;
			edit.Text = text;
			settingText = oldSettingText;
		}

		#endregion
		
		#region Text/font changes

		protected override void OnCreateControl()
		{
			base.OnCreateControl();

			// The label may have been created before a parent existed, so its font and background
			// are synced again when the control is created.
			if( unitLabel != null )
			{
				unitLabel.Font = Font;
				unitLabel.BackColor = (Parent == null) ? DefaultBackColor : Parent.BackColor;
			}
		}
	
		protected override void OnParentBackColorChanged( EventArgs e )
		{
			base.OnParentBackColorChanged( e );
			if( unitLabel != null)
				unitLabel.BackColor = (Parent == null ? DefaultBackColor : Parent.BackColor);
		}
		
		protected override void OnFontChanged( EventArgs e )
		{
			base.OnFontChanged( e );
			if( unitLabel != null)
				unitLabel.Font = Font;
		}

		public void SetUnitViewer( IUnitViewer unitViewer )
		{
			// A null viewer also fails this check, because null is not a Control.
			if( !(unitViewer is System.Windows.Forms.Control) )
				throw new ArgumentException( "The unitViewer for a FormattedEdit must be derived from Control" );

			// A self-created label is removed and disposed, while a previous external viewer is
			// only removed, because its owner keeps it.
			if( this.unitViewerAdded )
			{
				if( unitLabel != null )
				{
					this.Controls.Remove( unitLabel );
					unitLabel.Dispose();
					this.unitLabel = null;
				}
				else
					Controls.Remove( (System.Windows.Forms.Control) this.unitViewer );

				this.unitViewerAdded = false;
			}

			this.unitViewer = unitViewer;
			Controls.Add( (System.Windows.Forms.Control)unitViewer );
			this.unitViewerAdded = true;

			// calcUnitSize must run first, since adjustSize lays out from unitSize.
			calcUnitSize();
			adjustSize();

			((System.Windows.Forms.Control)unitViewer).Resize += new EventHandler( this.unitViewer_Resize );
		}

		#endregion
		#region Value Support

		[System.ComponentModel.Category( "Data" )]
		public virtual bool Undefined {
			get { return m_undefined; }
			set
			{
				// Acts only on a change: the text is reformatted and the control marked modified.
				// Setting false shows the last stored m_value again.
				if( value != this.m_undefined )
				{
					this.m_undefined = value;
					convertValueToString();
					modified = true;
				}
			}
		}

		/// <summary>
		/// Never serialized; ShouldSerializeValue already omits the value while undefined.
		/// </summary>
		public bool ShouldSerializeUndefined() { return false; }

		[System.ComponentModel.Category( "Data" )]
		public virtual double Value {
			get { return m_value; }
			set {
				// Skipped only when already defined and equal. NaN or infinity marks the control
				// undefined and keeps the old m_value; e.g. Value = double.NaN shows
				// UndefinedText. Assigning a value while undefined always applies, even an equal
				// one.
				if( ( m_undefined || value != m_value ) )
				{
					if( double.IsNaN( value ) || double.IsInfinity( value ) )
						m_undefined = true;
					else
					{
						m_value = value;
						m_undefined = false;
					}

					convertValueToString();
					modified = true;
				}
			}
		}
	
		public bool ShouldSerializeValue() { return !m_undefined; }

		[System.ComponentModel.Category( "Data" )]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
		public virtual GaltaVan.Util.DoubleEx ValueEx {
			get
			{
				// Undefined maps to DoubleEx.getUndefined; otherwise m_value is converted to
				// DoubleEx.
				if( this.Undefined )
					return GaltaVan.Util.DoubleEx.getUndefined();
				else
					return this.m_value;
			}
			set
			{
				// Goes through Value and Undefined, so modification marking and reformatting
				// happen as for direct assignment.
				if( value.isDefined() )
					this.Value = (double) value;
				else
					this.Undefined = true;
			}
		}

	#endregion

		public R.Unit ActualUnit {
			get { return this.actualUnit; }
		}

		[System.ComponentModel.Browsable(false)]
		public double UnitMultiplier {
			get { return this.unitMultiplier; }
		}
		
		public override bool Focused {
			// Focus is forwarded to the inner edit, so the control counts as focused when either
			// has focus; formatting and the unit label depend on this.
			get { return base.Focused || edit.Focused; }
		}

		#region Methods
		#region Private Methods

		private void RemovePendingIdle()
		{
			// Removing a delegate that is not subscribed has no effect. A new EventHandler for the
			// same target and method matches the one added in edit_KeyDown.
			System.Windows.Forms.Application.Idle -= new EventHandler( this.application_Idle );
		}

		private void FakePressKey( char ch )
		{
			// Replaces the selection with ch and puts the caret after it; e.g. "12" with selection
			// start 1 and length 1 becomes "1µ" with the caret at 2. The write is not guarded, so
			// OnTextChanged parses the new text.
			int selStart = SelectionStart;
			int selLength = SelectionLength;
			string text = Text;
			string newText = text.Substring( 0, selStart ) + ch + text.Substring( selStart + selLength );
			edit.Text = newText;
			SelectionStart = selStart + 1;
			SelectionLength = 0;
		}

		private bool CheckPendingChar()
		{
			// Inserts the pending µ at most once. Whichever of KeyUp or Idle comes first does it,
			// then clears the char and the Idle subscription; returns whether a char was inserted.
			if( this.pendingChar != 0 )
			{
				FakePressKey( pendingChar );
				pendingChar = '\0';
				RemovePendingIdle();
				return true;
			}
			return false;
		}

		private void calcUnitSize()
		{
			// This first call creates the label or adds the viewer when a unit exists, and removes
			// the label when none does, so unitViewerAdded is current below.
			updateUnitLabel( false );

			if( !unitViewerAdded )
			{
				unitSize = new System.Drawing.Size( 0, 0);
				return;
			}

			if( unitLabel != null ) {
				// The label is measured with a leading "M", so the reserved width also fits a
				// one-character prefix. Two pixels are added, and the second updateUnitLabel call
				// restores the real content.
				unitLabel.RTF = "M" + actualUnit.toRtf( false );
				unitSize = unitLabel.Size;
				unitSize.Width += 2;

				updateUnitLabel( false );
			}
			else
			{				
				unitViewer.SetPrefix( "M" );
				// The viewer path has to handle a null unit, which the label path cannot reach
				// because the label is removed when there is no unit.
				unitViewer.SetUnit( actualUnit == null ? "" : actualUnit.toRtf( false ) );
				unitSize = ((System.Windows.Forms.Control) unitViewer).Size;
				unitSize.Width += 2;

				updateUnitLabel( false );
			}	

		}

		#endregion // Private Methods
		#region Protected/Public Methods

		internal IntPtr getEditHandle() { return edit.Handle; }

		public System.Drawing.Size getEditSize() { return edit.Size; }
		/// <summary>
		/// The unit area's width is added, so the edit part keeps roughly the requested width.
		/// </summary>
		public void setEditSize( int width, int height ) { this.Size = new System.Drawing.Size( width + unitWidth, height ); }
	
		///<summary> 
		///Converts the current value and unit to a human readable string.
		///</summary> 
		protected virtual void convertValueToString( )
		{
			// The same lock is taken by OnTextChanged, setValue and getValue; Monitor locks are
			// reentrant, so setValue can call this while holding it.
			lock( this )
			{
				R.Unit vu = actualUnit;
				string str = undefinedText;
				double mul = unitMultiplier;
				// The displayed number is m_value scaled by unitMultiplier; OnTextChanged divides
				// by it again when parsing.
				double textValue = (m_value * mul);

				// UNDEFINED marks that no default prefix is set; otherwise the stored single
				// character is parsed.
				Prefix defPrefix = m_DefaultPrefix == null ? Prefix.UNDEFINED : Prefix.valueOf(m_DefaultPrefix[0]);
				Prefix prefix = Prefix.NONE;
				if( !this.m_undefined )
				{
					int useMaxPrecision = maxPrecision;
					if( this.usePrefix && ( vu != null || this.allowUnitLessPrefix ) )
					{
						// The prefix exponent is clamped to at least -maxPrecision, and the
						// precision is raised by the prefix's own amount. For example, with
						// maxPrecision 2 and a chosen exponent of -3, minEx -2 is larger, so
						// Prefix.fromExponent(-2) is used.
						prefix = Prefix.bestForValue( textValue, actualUnit, defPrefix );
						
						int minEx = -maxPrecision;
						prefix = minEx > prefix.getExponent() ? Prefix.fromExponent( minEx ) : prefix;
						
						useMaxPrecision += Prefix.getMaxPrecision( prefix );					
					}

					textValue *= Prefix.getFactorExcludeUnitFactor( prefix, this.actualUnit );

					// The edit format applies only while focused and non-empty; otherwise Format
					// is used. Without either, the text stays undefinedText.
					if( Focused && m_editFormat != null && m_editFormat.Length > 0 )
						str = R.NumberFormat.ToString( textValue, m_editFormat, useMaxPrecision );
					else if( m_format != null )
						str = R.NumberFormat.ToString( textValue, m_format, useMaxPrecision);
				} 
				else if( this.Focused && !ReadOnly && this.usePrefix )
				{
					// An undefined value being edited shows the default prefix, so the user's
					// digits go in front of it.
					if( vu != null || this.allowUnitLessPrefix )
					{
						if( m_DefaultPrefix != null )
							prefix = defPrefix; 
					}
				}

				if( vu != null || this.allowUnitLessPrefix )
				{
					// In design mode the prefix and unit are appended to the text itself, because
					// updateUnitLabel does nothing there.
					if( DesignMode )
					{
						str += Prefix.toString( prefix );
						if( vu != null )
							str += vu.toString( false );
					}
					else
					{
						// While editing, the prefix character sits in the text so it can be parsed
						// back. Otherwise it is shown through unitPrefix in the unit area.
						if( this.Focused && !ReadOnly && prefix != Prefix.NONE )
							str += Prefix.toString( prefix );

						unitPrefix = prefix;

						updateUnitLabel( true );
					}
				}

				// The guard keeps OnTextChanged from parsing this text back and marking the
				// control modified.
				settingText = true;
				edit.Text = str;
				settingText = false;

				if( Focused )
				{
					int selLength = str.Length;
					// The whole text is selected for overtyping, except one trailing prefix
					// character while editable. For example, with a prefix, "12.5" plus one prefix
					// character selects the first 4 characters.
					if( selLength > 0 && (prefix != Prefix.NONE && !ReadOnly) )
						selLength--;

					edit.SelectionStart = 0;
					edit.SelectionLength = selLength;
				}
			}
		}

		protected virtual void doLeave( ) {
			// Reformats with Format and moves the prefix out of the text into the unit area.
			convertValueToString();

		}

		protected virtual void doEnter( ) {
			// Reformats with EditFormat if set, puts the prefix into the text and selects the
			// number.
			convertValueToString();
		}
		
		protected void adjustSize()
		{
			// The edit gets the width minus the unit width from the previous layout, and then the
			// control is resized to edit plus current unit width. Example: Width 100, old
			// unitWidth 0, unitSize.Width 20 gives an edit of 100 and a control of 120. The resize
			// calls this again, and it settles because the widths now match.
			int editWidth = Width - unitWidth;
			int editHeight = Height;
			edit.Size = new System.Drawing.Size( editWidth, editHeight );

			// Read back because the TextBox may fix its own height, e.g. when AutoSize is on.
			System.Drawing.Size editSize = edit.Size;
			
			unitWidth = unitSize.Width;
			Size = new System.Drawing.Size( editSize.Width + unitSize.Width, editSize.Height );

			if( unitViewerAdded ) {
				System.Drawing.Size labelSize;

				if( unitLabel != null ) {
					labelSize = unitLabel.Size;
					// The unit control is right-aligned in the unit area and centered vertically;
					// e.g. edit 100x20, unit width 20 and label 15x14 give location (105, 3).
					unitLabel.Location = new System.Drawing.Point( editSize.Width + unitSize.Width - labelSize.Width, (editSize.Height - labelSize.Height)/2 );
				} else {
					System.Drawing.Size viewerSize = ((System.Windows.Forms.Control) unitViewer).Size;
					((System.Windows.Forms.Control) unitViewer).Location = new System.Drawing.Point( editSize.Width + unitSize.Width - viewerSize.Width, (editSize.Height - viewerSize.Height)/2 );
				}
			}
		}

		protected virtual void OnUnitChange( EventArgs e ) {}
		#endregion // Protected/Public Methods

		#endregion

		#region Control Behaviour
		#region Public Control Methods

		protected override void OnResize( EventArgs e )
		{
			// Layout happens before base raises Resize, so handlers see the final child positions.
			adjustSize();
			base.OnResize( e );
		}

		protected override void OnTextChanged( System.EventArgs _event )
		{
			R.Number number;
			lock( this )
			{
				// Programmatic writes are skipped, as is any change while unfocused, so only text
				// the user edits is parsed.
				if( settingText )
					return;

				if( Focused )
				{
					modified = true;
					// The shared workValue is reused under the lock for each parse.
					number = workValue;
					R.NumberFormat.parse( edit.Text, (int) this.NumberType, number, actualUnit );

					if( number.isUndefined() )
						m_undefined = true;
					else
					{
						try
						{
							// The scaling from convertValueToString is undone; e.g. with
							// multiplier 1000 and input 2.5, m_value becomes 0.0025. The text is
							// not reformatted, so the user's input stays as typed.
							this.m_value = number.getReal() / unitMultiplier;
							m_undefined = false;
						}
						catch( R.NumberException ex )
						{
							// A conversion failure is reported, and m_value and m_undefined are
							// left as they were.
							ExceptionManager.UnexpectedException( ex );
						}
						
					}
				}
			}
			
			// Raised outside the lock and for every change, programmatic ones included.
			base.OnTextChanged( _event );
		}
		#endregion // Public Control Methods
		#region Event Handlers
		#region Edit Event Handlers

		private void edit_textChanged( object sender, System.EventArgs _event )
		{
			OnTextChanged( _event );
		}
		
		protected void edit_keyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// The control's KeyPress handlers run first and can consume the key before Enter is
			// handled here.
			OnKeyPress( e );
			
			if( !e.Handled && e.KeyChar == '\r' && m_wantReturn )
			{
				// With WantReturn, Enter commits by reformatting as if focus left and came back,
				// and the key is consumed.
				doLeave();
				doEnter();
				e.Handled = true;
			}

			// Any character arriving cancels a pending µ. If the key combination already produced
			// a character through the keyboard layout, no second one is inserted.
			if( this.pendingChar != '\0' )
			{
				pendingChar = '\0';
				RemovePendingIdle();
			}
		}
		
		protected void edit_KeyDown( object sender, System.Windows.Forms.KeyEventArgs e )
		{
			// Ctrl+Alt+M arms a µ, which CheckPendingChar inserts on KeyUp or the next Idle,
			// unless a KeyPress cancels it first.
			if( (e.Modifiers & System.Windows.Forms.Keys.Control) != 0
				&& (e.Modifiers & System.Windows.Forms.Keys.Alt) != 0
				&& e.KeyCode == System.Windows.Forms.Keys.M
				&& pendingChar == '\0' )
			{
				pendingChar = 'µ';
				System.Windows.Forms.Application.Idle += new EventHandler( this.application_Idle );
			}

			// Arrow keys on the undefined placeholder clear it, so the caret does not move inside
			// text that is not a number.
			if( undefinedText.Length > 0 && edit.Text.Equals( undefinedText ) )
				if( e.KeyCode == System.Windows.Forms.Keys.Left
					|| e.KeyCode == System.Windows.Forms.Keys.Right
					|| e.KeyCode == System.Windows.Forms.Keys.Up
					|| e.KeyCode == System.Windows.Forms.Keys.Down )
				{
					edit.Text = "";
				}
		}

		protected void edit_KeyUp( object sender, System.Windows.Forms.KeyEventArgs e )
		{
			// One of the two triggers that insert an armed µ.
			CheckPendingChar();
		}

		private void application_Idle( object sender, EventArgs e)
		{
			// The other trigger, for when no KeyUp reaches the edit.
			CheckPendingChar();
		}
		
		protected void edit_leave( object sender, EventArgs e )
		{
			// Raises the control's own Leave event for the inner edit.
			OnLeave( e );
		}

		#endregion Edit Event Handlers

		protected override void OnGotFocus( EventArgs e )
		{
			// Both the outer control and _Edit.OnGotFocus call this, so base GotFocus is raised
			// only once per focus stretch. Focus is always moved on to the inner edit.
			if( !isFocused )
			{
				base.OnGotFocus( e );
				isFocused = true;
			}
			edit.Focus();
		}

		protected override void OnLostFocus( EventArgs e )
		{
			// LostFocus is raised only when neither control has focus; losing focus to the inner
			// edit raises nothing.
			isFocused = edit.Focused || base.Focused;
			if( !isFocused )
				base.OnLostFocus( e );
		}

		#endregion // Event Handlers

		#region Designer class

		/// <summary>
		/// Hides Text and TabStop from the property grid and serialization: Text ignores assignment
		/// and tabbing belongs to the inner edit.
		/// </summary>
		internal sealed class Designer : System.Windows.Forms.Design.ControlDesigner {
			protected override void PreFilterProperties( System.Collections.IDictionary properties ) {
				base.PreFilterProperties( properties );
				properties[ "Text" ] = System.ComponentModel.TypeDescriptor.CreateProperty( typeof( FormattedEdit ), (System.ComponentModel.PropertyDescriptor) properties [ "Text" ], new System.Attribute [ ] { new System.ComponentModel.BrowsableAttribute( false ), new System.ComponentModel.DesignerSerializationVisibilityAttribute( System.ComponentModel.DesignerSerializationVisibility.Hidden ) } );
				properties[ "TabStop" ] = System.ComponentModel.TypeDescriptor.CreateProperty( typeof( FormattedEdit ), (System.ComponentModel.PropertyDescriptor) properties [ "TabStop" ], new System.Attribute [ ] { new System.ComponentModel.BrowsableAttribute( false ), new System.ComponentModel.DesignerSerializationVisibilityAttribute( System.ComponentModel.DesignerSerializationVisibility.Hidden ) } );
			}
		}

		#endregion
		[System.ComponentModel.DefaultValue( true )]
		[System.ComponentModel.Category( "Behavior" )]
		public bool EditTabStop {
			// The inner edit carries the tab order, because the outer control is not a tab stop.
			get { return edit.TabStop; }
			set { edit.TabStop = value; }
		}

		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Category( "Appearance")]
		[System.ComponentModel.Description( "The text that will be shown if the value is undefined."  )]
		public string UndefinedText {
			get
			{
				return undefinedText == null ? string.Empty : undefinedText;
			}
			set
			{
				// Null is stored as empty. On a change while undefined, the new placeholder is
				// written under the guard and fully selected.
				if( value == null )
					value = string.Empty;

				if( !this.undefinedText.Equals( value ) )
				{
					this.undefinedText = value;
					if( Undefined )
					{
						settingText = true;
						edit.Text = value;
						settingText = false;
						edit.SelectionStart = 0;
						edit.SelectionLength = undefinedText.Length;
					}
				}
			}
		}

		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
		public override string Text {
			get
			{
				// Reads the edit's text. Assignment is ignored; values are set through Value,
				// ValueEx or setValue.
				return edit.Text;
			}
			set
			{
			}
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged (e);
			bool enabled = this.Enabled;

			// Enabled is passed on to the edit and to the label or viewer, which have their own
			// enabled state.
			this.edit.Enabled = enabled;

			if( this.unitLabel != null )
				this.unitLabel.Enabled = enabled;
			if( this.unitViewer != null )
				((System.Windows.Forms.Control)this.unitViewer).Enabled = enabled;

			base.Enabled = enabled;
		}

		#region Synchronization Methods

		/// <summary>Sets the value of this control to the given value.</summary>
		public void setValue( R.Number value )
		{
			// Unlike the Value setter, this does not mark the control modified, and it always
			// reformats. Infinity or NaN marks it undefined; a NumberException is reported and
			// leaves the value unchanged.
			lock( this )
			{
				if( value.isUndefined() )
				{
					this.m_undefined = true;
				}
				else
				{
					try
					{
						m_value = value.getReal();
						m_undefined = double.IsInfinity( m_value ) || double.IsNaN( m_value );
					}
					catch( R.NumberException ex )
					{
						ExceptionManager.UnexpectedException( ex );
					}
				
				}

				convertValueToString();
			}
		}

		protected void updateUnitLabel( bool _adjustSize )
		{
			// In design mode the unit text is placed in the edit by convertValueToString instead.
			if( DesignMode )
				return;

			R.Unit vu = actualUnit;

			if( vu != null )
			{
				// The unit control is added lazily: a RichTextLabel when no viewer is set,
				// otherwise the viewer.
				if( !unitViewerAdded )
				{
					if( unitViewer == null)
					{
						unitLabel = new RichTextLabel();
						unitLabel.AutoTrim = true;
						unitLabel.Enabled = Enabled;
						unitLabel.Font = Font;
						unitLabel.BackColor = (Parent == null ? DefaultBackColor : Parent.BackColor);
						Controls.Add( unitLabel );
					}
					else
					{
						((System.Windows.Forms.Control) unitViewer).Enabled = Enabled;
						Controls.Add( (System.Windows.Forms.Control) unitViewer );
					}
					unitViewerAdded = true;
				}

				if( unitViewer != null)
				{
					// While editable and focused the viewer shows no prefix, because the prefix is
					// in the edit text.
					unitViewer.SetPrefix( (Focused && !ReadOnly) ? "" : Prefix.getName( unitPrefix ) );
					unitViewer.SetUnit( vu.toRtf( false ) );
				}
				else
				{
					// Parsed as (prefix set and not focused) or read-only, so a read-only control
					// always gets the prefix string, even for Prefix.NONE.
					if( unitPrefix != Prefix.NONE && !Focused || ReadOnly )
						unitLabel.RTF = Prefix.toString( unitPrefix ) + vu.toRtf( false );
					else
						unitLabel.RTF = vu.toRtf( false );
				}
			}
			else if( unitLabel != null)
			{
				// With no unit, a self-created label is removed and disposed; an external viewer
				// stays in place but is cleared.
				this.Controls.Remove( unitLabel );
				unitLabel.Dispose();
				this.unitLabel = null;

				unitViewerAdded = false;
			}
			else if( unitViewer != null)
			{
				unitViewer.SetPrefix( "" );
				unitViewer.SetUnit( "" );
			}
				
			if( unitViewer != null && unitViewer is System.Windows.Forms.ComboBox )
				((System.Windows.Forms.ComboBox) unitViewer).Enabled = !edit.ReadOnly;

			// calcUnitSize passes false because it measures first and lays out afterwards.
			if( _adjustSize )
				adjustSize();
		}
		
		/// <summary>Copies the value of this control to dest.</summary>
		public void getValue( R.Number dest )
		{
			lock( this )
			{
				// Undefined is copied as undefined, not as the stale m_value.
				if( !m_undefined )
					dest.setValue( m_value );
				else
					dest.setUndefined();
			}
		}
		
		#endregion

		#region Create Methods
		private void forwardTabStop()
		{
			// The tab stop is copied to the inner edit, and WS_TABSTOP is cleared on the outer
			// window so tabbing stops only at the edit.
			edit.TabStop = TabStop;
			if( IsHandleCreated )
			{
				int style = (int) GaltaVan.WinInterop.User.UnsafeNativeMethods.GetWindowLongPtr( this.Handle, GaltaVan.WinInterop.User.GWL.STYLE );
				GaltaVan.WinInterop.User.UnsafeNativeMethods.SetWindowLongPtr( this.Handle, GaltaVan.WinInterop.User.GWL.STYLE, (IntPtr) ( style & ~(int) GaltaVan.WinInterop.User.WS.TABSTOP ) );
			}
		}
		
		protected override void OnHandleCreated( EventArgs e )
		{
			base.OnHandleCreated( e );
		}
		
		#region CreateParams properties
		protected override System.Windows.Forms.CreateParams CreateParams {
			get {
				System.Windows.Forms.CreateParams cp = base.CreateParams;
				return cp;
			}
		}
		#endregion

		#endregion

		private void unitViewer_Resize( object sender, EventArgs e )
		{
			// A viewer resize updates the reserved width, with the same 2 extra pixels as
			// calcUnitSize, and lays the control out again.
			unitSize = ((System.Windows.Forms.Control)unitViewer).Size;
			unitSize.Width += 2;

			adjustSize();
		}
		#endregion

		#region Dummy Fields
		string m_editFormat;
		string m_format = "e";

		double m_value;
		/// <summary>
		/// A new control starts undefined and shows UndefinedText until a value is set.
		/// </summary>
		bool m_undefined = true;
		bool modified;

		bool	usePrefix = false;				///<summary>Indicates whether default prefixes are used, thus converting any value to a valid prefix.</summary>
		bool	parsePrefix = false;			///<summary>Indicates whether the prefix will be parsed or simply discarded. Always parsed if usePrefix is true</summary>
		bool	allowUnitLessPrefix = false;	///<summary>Indicates whether prefixes are used for values without a unit.</summary>
		bool	parseRelativeTime = false;		///<summary>Indicates whether the text is parsed as a relative time.</summary>

		R.Unit	m_WantedUnit;					///<summary>Indicates the wanted unit for the value.</summary>
		R.Unit	valueUnit;						///<summary>Indicates the actual unit of the value.</summary>
		/// <summary>
		/// The unit the text is shown and parsed in; null means no unit label.
		/// </summary>
		R.Unit	actualUnit;

		double			unitMultiplier = 1.0;	///<summary>Current multiplier used to calcuate the desired display unit.</summary>

		bool m_allowFocus = true;

		bool m_wantReturn = false;
		bool	m_WantTab = false;

		/// <summary>
		/// Matches the upper bound checked in MaxPrecision.
		/// </summary>
		int					maxPrecision = 310;
		string				undefinedText = string.Empty;
		#endregion Dummy Fields

		#region Edit Implementation
		internal System.Windows.Forms.TextBox edit;
		#endregion // Edit Implementation

		#region Unit Implementation

		protected RichTextLabel		unitLabel;		///<summary>The RichTextLabel contained in the FormattedEdit that displays unit and prefix.</summary>
		protected IUnitViewer		unitViewer;		///<summary>A IUnitViewer</summary>

		/// <summary>
		/// True while a label or viewer is in Controls; it decides whether adjustSize positions
		/// one.
		/// </summary>
		protected bool			unitViewerAdded;
		/// <summary>
		/// Reserved unit area size, including the 2 extra pixels.
		/// </summary>
		protected System.Drawing.Size				unitSize;
		protected Prefix		unitPrefix = Prefix.NONE; ///<summary>Indicates which prefix to display on the unit. May differ from  prefix.</summary>

		/// <summary>
		/// Unit width used by the last adjustSize; both adjustSize and setEditSize subtract or add
		/// it.
		/// </summary>
		private int				unitWidth;

		private	bool 		settingText;

		#endregion // Unit Implementation

		#region Editing infrastructure

		/// <summary>
		/// Tracks whether GotFocus was already raised for the current focus stretch.
		/// </summary>
		private bool isFocused;
		/// <summary>
		/// '\0' means no µ is pending.
		/// </summary>
		private char				pendingChar = '\0';
		private R.Number			workValue = new R.Number();
		#endregion // Editing infrastructure

		#region _Edit
		/// <summary>
		/// TextBox that forwards focus, keys and mouse handling to the owning FormattedEdit.
		/// </summary>
		private sealed class _Edit : System.Windows.Forms.TextBox {
			FormattedEdit outer;
			override protected void OnMouseDown( System.Windows.Forms.MouseEventArgs e ) {
				base.OnMouseDown( e );
				// While undefined, clicking or dragging keeps the whole placeholder selected, so
				// typing replaces it.
				if( e.Button == System.Windows.Forms.MouseButtons.Left && Focused && outer.m_undefined ) {
					SelectionStart = 0;
					SelectionLength = Text.Length;
				}
			}
			override protected void OnMouseMove( System.Windows.Forms.MouseEventArgs e ) {
				base.OnMouseMove( e );
				if( e.Button == System.Windows.Forms.MouseButtons.Left && Focused && outer.m_undefined ) {
					SelectionStart = 0;
					SelectionLength = Text.Length;
				}
			}

			override protected bool IsInputKey( System.Windows.Forms.Keys key ) {
				if( key == System.Windows.Forms.Keys.Tab && outer.m_WantTab || key == System.Windows.Forms.Keys.Return && outer.m_wantReturn )
					return true;

				return base.IsInputKey( key );
			}

			override protected bool IsInputChar( char ch ) {
				if( ( outer.m_WantTab && ch == '\t' ) || ( outer.m_wantReturn && ch == '\r' ) )
					return true;

				return base.IsInputChar( ch );
			}

			override protected void WndProc( ref System.Windows.Forms.Message msg )
			{
				// With WantTab, the dialog code answered is DLGC.WANTTAB alone, without calling
				// base.
				if( msg.Msg == (int) GaltaVan.WinInterop.User.WM.GETDLGCODE && outer.WantTab )
					msg.Result = (IntPtr) (int) GaltaVan.WinInterop.User.DLGC.WANTTAB;
				else if( msg.Msg == (int) GaltaVan.WinInterop.User.WM.LBUTTONDOWN || msg.Msg == (int) GaltaVan.WinInterop.User.WM.RBUTTONDOWN || msg.Msg == (int) GaltaVan.WinInterop.User.WM.MBUTTONDOWN )
				{
					// The first mouse press on an unfocused edit only focuses it and is swallowed,
					// keeping the selection set by doEnter.
					if( !outer.edit.Focused )
					{
						outer.edit.Focus();
						return;
					}
					base.WndProc(ref msg);
				}
				else
					base.WndProc(ref msg);
			}

			
			protected override void OnGotFocus( EventArgs e)
			{
				base.OnGotFocus (e);
				// Notifies the outer control, which raises GotFocus once, then formats for
				// editing.
				outer.OnGotFocus( e );
				outer.doEnter();
			}

			protected override void OnLostFocus( EventArgs e)
			{
				base.OnLostFocus (e);
				outer.OnLostFocus( e );
				// The outer control raises LostFocus only if neither has focus; the text is then
				// reformatted for display.
				outer.doLeave();
			}

			internal _Edit( FormattedEdit outer ) {
				this.outer = outer;
			}
		}
		#endregion // _Edit
	}
}
