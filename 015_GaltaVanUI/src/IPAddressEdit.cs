namespace GaltaVan.UI
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Text;
	using System.Windows.Forms;
	using GaltaVan;
	using System.Windows.Forms.Design;
	using System.Drawing.Design;
	using System.Security.Permissions;

	/// <summary>
	/// Represents an IP address entry control.
	/// </summary>
	public class IPAddressEdit : System.Windows.Forms.Control
	{
		private const int FieldCount = 4;

		private FieldEdit[] fields;
		private Label[] dotLabels;

		/// <summary>
		/// Initializes a new instance of the <see cref="IPAddressEdit"/> class.
		/// </summary>
		public IPAddressEdit()
		{
			fields = new FieldEdit[FieldCount];
			dotLabels = new Label[FieldCount-1];

			Control[] controlsToAdd = new Control[FieldCount+FieldCount-1];
			int controlIndex = 0;
			for( int f = 0;f < FieldCount;f++ )
			{
				fields[f] = new FieldEdit( this, f );
				controlsToAdd[controlIndex++] = fields[f];
				if( f < FieldCount - 1 )
				{
					dotLabels[f] = new Label();
					dotLabels[f].Text = ".";
					controlsToAdd[controlIndex++] = dotLabels[f];
				}
			}

			Controls.AddRange( controlsToAdd );

			this.BackColor = SystemColors.Window;
		}

		/// <summary>
		/// Gets the required creation parameters when the control handle is being created.
		/// </summary>
		protected override CreateParams CreateParams
		{
			[UIPermission(SecurityAction.Demand,Window=UIPermissionWindow.AllWindows)]
			[SecurityPermission(SecurityAction.Demand,Flags=SecurityPermissionFlag.UnmanagedCode)]
			get
			{
				CreateParams cp = base.CreateParams;
				cp.ExStyle = 0x200; // WS_EX_CLIENTEDGE
				return cp;
			}
		}

		/// <summary>
		/// Raises the <see cref="Control.FontChanged"/> event when the <see cref="Control.Font"/> property value of the control's 
		/// container changes.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> that contains the event data</param>
		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged (e);

			for( int f = 0;f < FieldCount;f++ )
			{
				fields[f].Font = this.Font;
				if( f < FieldCount - 1 )
					dotLabels[f].Font = this.Font;
			}
		}

		private void UpdateBackColor()
		{
			Color back = this.BackColor;
			if( !this.Enabled )
				back = SystemColors.Control;

			for( int f = 0;f < FieldCount;f++ )
			{
				fields[f].BackColor = back;
				if( f < FieldCount - 1 )
					dotLabels[f].BackColor = back;
			}
		}

		/// <summary>
		/// Raises the <see cref="Control.BackColorChanged"/> event when the value of the <see cref="BackColor"/> property changes.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged (e);

			this.UpdateBackColor();
		}

		/// <summary>
		/// Raises the <see cref="Control.EnabledChanged"/> event when the value of the <see cref="Control.Enabled"/> property changes.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged (e);

			this.UpdateBackColor();
		}


		private string m_ipAddress = "";
		/// <summary>
		/// Gets or sets the value of the IP adress edit control.
		/// </summary>
		/// <value>
		/// A <see cref="string"/> containing an IP adress of the form xxx.xxx.xxx.xxx
		/// </value>
		/// <exception cref="ArgumentException">
		/// The value supplied to <see cref="IpAddress"/> is not a valid IP address of the form xxx.xxx.xxx.xxx, where xxx is an integer between 0 and 255.
		/// </exception>
		[DefaultValue("")]
		public string IpAddress
		{
			[UIPermission(SecurityAction.Demand,Window=UIPermissionWindow.AllWindows)]
			get
			{
				return m_ipAddress;
			}
			[UIPermission(SecurityAction.Demand,Window=UIPermissionWindow.AllWindows)]
			set
			{
				// Null and empty both clear the control; the fields' TextChanged then rebuilds the
				// address from blank fields, which also gives "".
				if( value == null || value.Length == 0 )
				{
					m_ipAddress = "";

					for( int f = 0;f < FieldCount;f++ )
						fields[f].Text = "";
					return; // Don't set m_ipAddress, since it is already set
				}
				else
				{
					// Parse string
					string[] fieldStrs = new string[FieldCount];
					int stringPos = 0;
					bool error = false;

					for( int f = 0;f < FieldCount;f++ )
					{
						int oldStringPos = stringPos;
						// ParseInt advances stringPos past the digits it reads; an unmoved
						// position means no digits were found, such as an empty field in "1..2.3".
						int val = NumberEx.ParseInt( value, ref stringPos, 10 );
						if( stringPos == oldStringPos )
						{
							error = true;
							break;
						}

						if( f == FieldCount - 1 )
						{
							if( stringPos != value.Length )
							{
								error = true;
								break;
							}
						}
						else
						{
							// Other fields must be followed by a dot and at least one more
							// character, so "1.2.3." fails here rather than at the next parse.
							if( stringPos + 1 >= value.Length || value[stringPos] != '.' )
							{
								error = true;
								break;
							}
						}

						if( val < 0 || val > 255 )
						{
							error = true;
							break;
						}
						// Steps over the dot so the next field parses from its first digit.
						stringPos++;
						// The stored text is the reparsed number, so a field typed as "007" is
						// shown as "7".
						fieldStrs[f] = val.ToString();
					}

					// Nothing has been written to the fields or to m_ipAddress yet, so a rejected
					// value leaves the control as it was.
					if( error )
						throw new ArgumentException( "The supplied string (" + value + ") is not a valid IP address" );
					
					// m_ipAddress keeps the caller's string as given, while the fields show the
					// normalised numbers.
					m_ipAddress = value;
					// Only set textboxes valus when all fields processed
					settingAddress = true;
					for( int f = 0;f < FieldCount;f++ )
						fields[f].Text = fieldStrs[f];
					settingAddress = false;
				}
			}
		}

		private bool settingAddress = false;
		/// <summary>
		/// Rebuilds the address from the four fields after a user edit; it is skipped while the
		/// setter fills the fields.
		/// </summary>
		private void UpdateIpAddress()
		{
			if( settingAddress ) return;

			StringBuilder sb = new StringBuilder();
			for( int f = 0;f < FieldCount;f++ )
			{
				if( f != 0 )
					sb.Append('.');

				if( IsValidField( fields[f].Text ) )
					sb.Append( fields[f].Text );
				else
				{
					// Any blank field makes the whole address empty rather than a partial string
					// such as "1.2..4".
					sb.Length = 0;
					break;
				}
			}

			m_ipAddress = sb.ToString();
		}

		private static bool IsValidField( string text )
		{
			if( text.Length == 0 || text.Length > 3 )
				return false;
			int pos = 0;
			int val = NumberEx.ParseInt( text, ref pos, 10 );
			return pos == text.Length && val >= 0 && val <= 255;
		}

		/// <summary>
		/// Raises the Layout event.
		/// </summary>
		/// <param name="le">A <see cref="LayoutEventArgs"/> that contains the event data.</param>
		protected override void OnLayout(LayoutEventArgs le)
		{
			// Give a fixed size
			this.ClientSize = new Size(this.ClientSize.Width, this.fields[0].Height );

			// Calculate dot size
			int dotWidth;
			using( Graphics gr = dotLabels[0].CreateGraphics() )
				dotWidth = (int)(gr.MeasureString( ".", Font ).Width + 0.5)*2;

			int curLeft = 0;
			// The width left after the three dots is split evenly; with 200 px and 6 px dots each
			// field is (200-18)/4 = 45 px, and any remainder is unused on the right.
			int width = (ClientSize.Width-3*dotWidth)/4;
			for( int f = 0;f < FieldCount;f++ )
			{
				fields[f].Left = curLeft;
				fields[f].Width = width;
				curLeft += width;

				if( f < FieldCount - 1 )
				{
					dotLabels[f].Left = curLeft;
					dotLabels[f].Width = dotWidth;
					curLeft += dotWidth;
				}
			}
		}

		/// <summary>
		/// Raises the HandleCreated event.
		/// </summary>
		/// <param name="e">A 
		/// <see cref="EventArgs"/> that contains the event data.</param>
		/// <remarks>This function is only called when a new window handle is created for the control. For example, when the parent of a control is changed, the control's handle is recreated.</remarks>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated (e);
			// Force updating fields, in case handle has been destroyed and recreated
			this.IpAddress = m_ipAddress;
		}

		/// <summary>
		/// Raises the HandleDestroyed event.
		/// </summary>
		/// <param name="e">A 
		/// <see cref="EventArgs"/> that contains the event data.</param>
		/// <remarks>
		/// This function is only called when the control's handle has been explicitly destroyed. Normally, this happens when the parent control of the contorl changed, or the control is disposed.
		/// </remarks>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			m_ipAddress = this.IpAddress; // To preserve...

			base.OnHandleDestroyed (e);
		}

		private sealed class FieldEdit : TextBox
		{
			internal IPAddressEdit owner;
			internal int index;

			internal FieldEdit( IPAddressEdit owner, int index )
			{
				this.owner = owner;
				this.index = index;
				this.BorderStyle = BorderStyle.None;
			}

			[UIPermission(SecurityAction.Demand,Window=UIPermissionWindow.AllWindows)]
			protected override void OnKeyPress(KeyPressEventArgs e)
			{
				// A typed dot moves on to the next field with its text selected, and never appears
				// as text.
				if( e.KeyChar == '.' )
				{
					owner.NextField( index, true );
					e.Handled = true;
				}
				else if( !Char.IsDigit( e.KeyChar ) && !Char.IsControl( e.KeyChar ) )
					e.Handled = true;

				base.OnKeyPress (e);
			}

			[UIPermission(SecurityAction.Demand,Window=UIPermissionWindow.AllWindows)]
			protected override void OnKeyDown(KeyEventArgs e)
			{
				// Left at the very start of a field, with nothing selected, moves to the end of
				// the previous field.
				if( e.KeyCode == Keys.Left && this.SelectionStart == 0 && this.SelectionLength == 0 )
				{
					owner.PrevField( index, false );
					e.Handled = true;
				}
				else if( e.KeyCode == Keys.Right &&
					this.SelectionStart == this.Text.Length && this.SelectionLength == 0 )
				{
					owner.NextField( index, false );
					e.Handled = true;
				}

				base.OnKeyDown (e);
			}

			/// <summary>
			/// Raises the <see cref="Control.TextChanged"/> event.
			/// </summary>
			/// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
			/// <remarks>Does not use UIPermission(SecurityAction.Demand,Window=UIPermissionWindow.AllWindows), since changing
			/// an IP address is a programmatic change, and not done in the context of an UI window.</remarks>
			protected override void OnTextChanged(EventArgs e)
			{
				// The address is rebuilt before the event fires, so handlers reading IpAddress see
				// the new value.
				this.owner.UpdateIpAddress();
				this.owner.OnIpAddressChanged( e );

				base.OnTextChanged (e);
			}
		}

		/// <summary>
		/// Does nothing past the last field, so a dot typed in the fourth field is simply dropped.
		/// </summary>
		private void NextField( int index, bool selectAll )
		{
			index++;
			if( index < FieldCount )
			{
				fields[index].Focus();

				if( selectAll )
					fields[index].SelectAll();
				else
					fields[index].SelectionStart = fields[index].SelectionLength = 0;
			}
		}

		/// <summary>
		/// Does nothing before the first field; the caret goes to the end of the field it lands in.
		/// </summary>
		private void PrevField( int index, bool selectAll )
		{
			index--;
			if( index >= 0 )
			{
				fields[index].Focus();

				if( selectAll )
					fields[index].SelectAll();
				else
				{
					fields[index].SelectionStart = fields[index].Text.Length;
					fields[index].SelectionLength = 0;
				}
			}
		}
		
		/// <summary>
		/// Raises the <see cref="IpAddressChanged"/> event.
		/// </summary>
		/// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
		protected virtual void OnIpAddressChanged( EventArgs e )
		{
			if( this.IpAddressChanged != null )
				this.IpAddressChanged( this, e );
		}

		/// <summary>
		/// Occurs when the <see cref="IpAddress"/> changes.
		/// </summary>
		public event EventHandler IpAddressChanged;

		internal sealed class Designer : ControlDesigner
		{
			/// <summary>
			/// Allows a designer to add to the set of properties it exposes through a TypeDescriptor.
			/// </summary>
			protected override void PreFilterProperties(System.Collections.IDictionary properties)
			{
				base.PreFilterProperties (properties);

				// Text is hidden from the property grid and from designer code, since the value is
				// carried by IpAddress.
				properties["Text"] = TypeDescriptor.CreateProperty( typeof( IPAddressEdit ), (PropertyDescriptor)properties["Text"],
					new Attribute[] { new BrowsableAttribute(false),
					new DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden )} );
			}
		}
	}
}
