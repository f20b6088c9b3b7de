/*
 * Extends DateTimePicker with an "undefined" state tied to its checkbox, and shows its value with
 * a custom format built by `TimeConvert` from `DateTimeFormat`, `MaxTimeBase` and `Precision`. A
 * `DateTimeLabel` child covers the client area whenever the picker is read-only, or is undefined
 * and unfocused; `updateLabel` recomputes that after every value, focus or state change. Making
 * the picker undefined saves the current value, and making it defined again restores that value.
 * Values can also be read or set as doubles or `AbsTime` through `TimeConvert`, with NaN meaning
 * undefined.
 */
namespace GaltaVan.UI {
	
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	
	using GaltaVan.Util;
	using System.Collections;
	
	[Designer(typeof(FormattedDateTimePicker.Designer))]
	public class FormattedDateTimePicker : DateTimePicker 
	{
		/// <summary>
		/// Sized to the client area in OnResize and hidden until updateLabel decides it should
		/// cover the picker.
		/// </summary>
		private DateTimeLabel dateTimeLabel = new DateTimeLabel();

		private bool m_ReadOnly;
		private DateTimeFormat m_DateTimeFormat = DateTimeFormat.Fixed13;
		private TimeBase m_MaxTimeBase = TimeBase.Days;	
		/// <summary>
		/// The value saved when the picker goes undefined; hasRestoreTime says whether one is
		/// waiting to be restored.
		/// </summary>
		private DateTime restoreTime;
		private bool hasRestoreTime = false;

		private bool m_Undefined = false;
		private bool modified;
		private TimeBase m_Precision; 
	
		public FormattedDateTimePicker()
		{
			dateTimeLabel.MouseDown+=new MouseEventHandler(dateTimeLabel_mouseDown);

			dateTimeLabel.Visible = false;
			this.Controls.Add(dateTimeLabel);
			
			updateFormat();
		}
		
		private void updateLabel()
		{
			// An undefined state is shown on the label as such, and otherwise the label copies
			// Value. The label stays up while read-only, and while undefined it shows only when
			// unfocused, so focusing an undefined picker reveals the editable control beneath.
			if (getUndefined())
			{
				dateTimeLabel.setUndefined(true);
			}
			else
			{
				dateTimeLabel.Value = Value;
			}
			
			dateTimeLabel.Visible = m_ReadOnly || ((! Focused) && getUndefined());
		}
		
		private void updateFormat()
		{
			// Called by the constructor and by each format setter, so CustomFormat always reflects
			// the three current settings.
			Format = DateTimePickerFormat.Custom;
			CustomFormat = TimeConvert.GetTimeFormatString(m_DateTimeFormat, m_MaxTimeBase, m_Precision);
		}
		
		public bool Modified
		{
			// This class never sets the flag itself; callers set and clear it.
			get {return modified;}
			set {modified = value;}
		}
		
		public double getDoubleValue()
		{
			return GaltaVan.Util.TimeConvert.LocalDateTimeToDouble(Value);
		}

		[Category("Appearance")]
		[Description("Specifies the length of the resulting date/time string")]
		[DefaultValue(DateTimeFormat.Fixed13)]
		public DateTimeFormat DateTimeFormat
		{
			get { return m_DateTimeFormat; }
			set 
			{ 
				m_DateTimeFormat = value; 
				dateTimeLabel.DateTimeFormat = value;
				
				updateFormat();
			}
		}
		
		[Category("Appearance")]
		[DefaultValue(TimeBase.Days)]
		public TimeBase MaxTimeBase
		{
			get { return m_MaxTimeBase; }
			set 
			{ 
				m_MaxTimeBase = value; 
				dateTimeLabel.MaxTimeBase = value;
				
				updateFormat();
			}
		}
		
		[Category("Appearance")]
		[DefaultValue(TimeBase.Msec)]
		public TimeBase Precision
		{
			get { return m_Precision; }
			set 
			{ 
				m_Precision = value; 
				dateTimeLabel.Precision = value;
				
				updateFormat();
			}
		}
		
		[Category("Behavior")]
		[Description("Indicates whether this datetime picker is readonly.")]
		[DefaultValue(false)]
		public bool ReadOnly
		{
			get { return m_ReadOnly; }			
			set { m_ReadOnly = value; updateLabel(); }
		}		
		
		[Category("Data")]
		[DefaultValue(false)]
		public bool Undefined
		{
			get {return m_Undefined;}
			set { setUndefined(value); }
		}
		
		public bool getUndefined()
		{
			return m_Undefined;
		}
		
		public void setUndefined(bool value)
		{
			// Repeated calls with the same state do nothing, so a saved restore time is not
			// overwritten by the placeholder value.
			if (m_Undefined == value)
				return;
				
			m_Undefined = value;
			
			if (value)
			{
				// Going undefined saves Value and unchecks the box. Going defined restores the
				// saved time, or uses the current time if none was saved, so 10:00 comes back as
				// 10:00 after an undefined spell.
				restoreTime = Value;
				hasRestoreTime = true;
				Checked = false;
			}
			else
			{
				if (hasRestoreTime)
				{
					Value = restoreTime;
				}
				else
					Value = System.DateTime.Now;
					
				hasRestoreTime = false;
				Checked = true;
			}
			
			updateLabel();
		}
			
		public void setDoubleValue(double value)
		{
			// The picker is made defined first, so Checked and Value can then be set without
			// setUndefined restoring over them.
			setUndefined(false);
			
			Checked = true;
			Value = TimeConvert.DoubleToLocalDateTime(value);

			updateLabel();
		}
		
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public AbsTime AbsTimeValue
		{
			get
			{ 
				if (m_Undefined)
					return AbsTime.Undefined;
				else
					return new AbsTime(TimeConvert.LocalDateTimeToDouble(Value));
			}
			set
			{
				// A NaN time makes the picker undefined, and any other time sets Value after
				// converting it to local time.
				if (!double.IsNaN(value.ToDouble()))
				{
					setUndefined(false);
					
					Checked = true;
					Value = TimeConvert.DoubleToLocalDateTime(value.ToDouble());
				}
				else
					setUndefined(true);
				
				updateLabel();
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated (e);
		}

		protected override void OnValueChanged(EventArgs e)
		{
			base.OnValueChanged (e);
			
			// Unchecking the box in the UI makes the picker undefined directly, without saving a
			// restore time.
			m_Undefined = ! Checked;
			updateLabel();
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus (e);
			
			// Focus changes the label's visibility rule, so it is recomputed on gaining and losing
			// focus.
			updateLabel();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus (e);
			
			updateLabel();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			
			// The null check matters if a resize happens before field initialisers have run.
			if (dateTimeLabel != null)
				dateTimeLabel.Size = ClientSize;
		}

		private void dateTimeLabel_mouseDown(object source, MouseEventArgs me)
		{
			// A left click on the covering label focuses the picker; when not read-only, that
			// hides the label and exposes the editor.
			if (me.Button == MouseButtons.Left)
				Focus();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
				dateTimeLabel.Dispose();
			
			base.Dispose( disposing );
		}

		/// <summary>
		/// Registers SystemColors.Window as BackColor's default value in the designer.
		/// </summary>
		internal sealed class Designer : System.Windows.Forms.Design.ControlDesigner 
		{

			protected override void PreFilterProperties(System.Collections.IDictionary properties)
			{
				base.PreFilterProperties(properties);
				
				// We want to change some property defaults, so we need to re-create 
				// the property descriptors with the new DefaultValue attributes.
				
				properties["BackColor"]     = TypeDescriptor.CreateProperty(
					typeof(FormattedDateTimePicker), 
					(PropertyDescriptor)properties["BackColor"], 
					new DefaultValueAttribute(SystemColors.Window));
			}
		}
	}
}
