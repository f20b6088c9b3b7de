/*
 * Overlays a FormattedEdit on a drop-down-list combo box, so a number can either be typed or
 * picked from the items. Picking an item shows its text in the edit as "undefined" text. Typing
 * clears the selection. Focus is tracked across the outer combo and the inner edit, so that
 * GotFocus and LostFocus fire once for the pair. `Modified` fires on either kind of change, and
 * the value and format properties pass straight through to the edit.
 */
namespace GaltaVan.UI {
	
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	using GaltaVan.Util;


	public class FormattedComboBox : ComboBox
	{
		private FormattedEdit edit;
		private Control backCtrl;
		
		public event EventHandler Modified;
		
		public FormattedComboBox()
		{
			// A drop-down list has no editable text of its own; typing reaches the child edit
			// placed over the text area.
			this.DropDownStyle = ComboBoxStyle.DropDownList;
			
			edit = new FormattedEdit();
			edit.BorderStyle = BorderStyle.None;

			this.Text = "Nisse";
			
			edit.GotFocus += new System.EventHandler(edit_gotFocus);
			edit.LostFocus += new System.EventHandler(edit_lostFocus);
			edit.TextChanged += new System.EventHandler(this.edit_TextChanged);
			edit.KeyPress += new KeyPressEventHandler(edit_KeyPress);

			// A plain child control placed behind the edit, covering the text area inside the
			// border and left of the drop-down button.
			backCtrl = new Control();
			backCtrl.TabStop = false;

			Controls.Add(edit);
			Controls.Add(backCtrl);
			
			this.TabStop = false;

			this.GotFocus += new EventHandler(this.OuterGotFocus);
			this.LostFocus += new EventHandler(this.OuterLostFocus);
		}
		
		private void OuterGotFocus(object source, EventArgs e)
		{
		}
		
		private void OuterLostFocus(object source, EventArgs e)
		{
		}
		
		protected virtual void OnModified(EventArgs e) 
		{
			if (Modified != null)
				Modified(this, e);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			
			// With 2-pixel 3D borders, a 17-pixel scrollbar and a 120x21 box, backCtrl gets (2, 2,
			// 99, 17) and the edit starts at x = 4 with width 97, centred vertically by its own
			// height.
			Size boderSize = SystemInformation.Border3DSize;
			int vertScrollSize = SystemInformation.VerticalScrollBarWidth;

			backCtrl.Bounds = new Rectangle(boderSize.Width, boderSize.Height, 
				this.Width - 2 * boderSize.Width - vertScrollSize, this.Height - 2 * boderSize.Height);
				
			edit.Bounds = new Rectangle(boderSize.Width * 2, (this.Height - edit.Height) / 2, 
				this.Width - boderSize.Width * 3 - vertScrollSize, edit.Height);
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated (e);
		}

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged (e);
			
			// The picked item's text becomes the edit's undefined text and the edit goes
			// undefined, so the item text stands in for a number until the user types.
			if (this.SelectedIndex >= 0)
			{
				edit.UndefinedText = this.Items[this.SelectedIndex].ToString();
				edit.Undefined = true;
			}
			else
			{
				edit.UndefinedText = "";
			}

			// Focus moves on to the edit when the combo itself holds it, so typing can continue
			// after a pick.
			if (base.Focused)
				edit.Focus();
			
			OnModified(EventArgs.Empty);
		}
		
		protected override void OnGotFocus(EventArgs e)
		{  	
			// isFocused makes GotFocus fire once when focus enters the pair, whether it arrives on
			// the combo or on the edit; focus is then passed on to the edit.
			if (! isFocused)
			{
				base.OnGotFocus (e);
				isFocused = true;
			}
			
			edit.Focus();
		}
		
		private bool isFocused;
		
		protected override void OnLostFocus(EventArgs e)
		{
			// When focus moves from the combo into its own edit, LostFocus is held back; it fires
			// only once neither part is focused.
			isFocused = edit.Focused;
			
			if (! isFocused)
				base.OnLostFocus(e);
		}
		
		private void edit_gotFocus(object source, EventArgs e)
		{
			if (! isFocused)
			{
				base.OnGotFocus (e);
				isFocused = true;
			}
		}
		
		private void edit_lostFocus(object source, EventArgs e)
		{
			// Mirrors OnLostFocus from the edit's side: focus passing back to the combo raises no
			// LostFocus.
			isFocused = base.Focused;
			
			if (! isFocused)
				base.OnLostFocus(e);
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged (e);
			
			edit.EditColor = this.BackColor;
		}


		protected override void OnForeColorChanged(EventArgs e)
		{
			base.OnForeColorChanged (e);

			edit.ForeColor = this.ForeColor;
		}
		
		
		public override bool Focused
		{
			get
			{
				return base.Focused || edit.Focused;
			}
		}

		[DefaultValue(false)]
		[Category("Data")]
		public bool Undefined
		{
			get {return edit.Undefined;}
			
			// Clearing UndefinedText first makes an undefined state set here show as empty, not as
			// a previously picked item's text.
			set
			{
				edit.UndefinedText = "";
				edit.Undefined = value;
			}
		}

		[Category("Data")]
		[DefaultValue((double)0)]
		public double Value
		{
			get {return edit.Value;}
			set {edit.Value = value;}
		}

		[DefaultValue(NumberType.NORMAL)]
		public NumberType NumberType
		{
			get {return edit.NumberType;}
			set {edit.NumberType = value;}
		}
		[Category("Appearance")]
		[Description("The format used to convert value to a string.")]
		[DefaultValue("e")]
		public string Format
		{
			get { return edit.Format; }
			set { edit.Format = value; }
		}

		[DefaultValue(false)]
		[Category("Behavior")]
		public bool WantReturn
		{
			get { return edit.WantReturn; }
			set { edit.WantReturn = value; }
		}

		[DefaultValue(false)]
		[Category("Behavior")]
		public bool WantTab
		{
			get { return edit.WantTab; }
			set { edit.WantTab = value; }
		}

		private void edit_TextChanged(object source, EventArgs e)
		{
			// Typing leaves the picked item behind. If an item was selected, this also runs
			// OnSelectedIndexChanged, which raises Modified as well.
			this.SelectedIndex = -1;
			
			OnModified(EventArgs.Empty);
		}

		private void edit_KeyPress(object source, KeyPressEventArgs e)
		{
			// Forwards the edit's key presses, so KeyPress handlers attached to the combo see what
			// is typed.
			this.OnKeyPress(e);
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}
	}
}
