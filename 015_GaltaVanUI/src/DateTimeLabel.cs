using System;
using System.ComponentModel;
using System.Drawing;

using System.Windows.Forms;

using GaltaVan.Util;

namespace GaltaVan.UI {
    /// <summary>
    /// Displays formatted date/time values
    /// </summary>
    public class DateTimeLabel : BorderedControl {
        /// <summary>
        /// The defaults here must match the DefaultValue attributes, or the designer will serialise
        /// values that look changed.
        /// </summary>
        private DateTimeFormat m_DateTimeFormat =
            DateTimeFormat.Short;
        private TimeBase m_MaxTimeBase =
            TimeBase.Month;
        private TimeBase m_Precision =
            TimeBase.Second;
        /// <summary>
        /// The label starts undefined, so it shows nothing until a value is set.
        /// </summary>
        private bool m_Undefined = true;
        private double m_Value;

        /// <summary>
        /// Creates a new date/time label
        /// </summary>
        public DateTimeLabel() {
            // The label only displays text, so it is never a tab stop.
            TabStop = false;
            Text = "";
        }

        /// <summary>
        /// Called whenever the text changes
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTextChanged(EventArgs e) {
            base.OnTextChanged(e);
            // OnPaint draws Text itself, so every text change needs a repaint.
            Invalidate();
        }

        /// <summary>
        /// Converts the value to a string
        /// </summary>
        protected void convertValueToString() {
            // An undefined label shows an empty string. The stored value is kept and will show
            // again once the label is defined.
            string s = "";
            if (!getUndefined()) {
                s = TimeConvert.DoubleAbsTimeToString(
                    getDoubleValue(),
                    m_DateTimeFormat,
                    m_MaxTimeBase,
                    m_Precision);
            }

            Text = s;
        }

        /// <summary>
        /// Determines the length of the resulting date/time string.
        /// </summary>
        [
            DefaultValue(DateTimeFormat.Short),
            Category("Appearance"),
            Description(
                @"Specifies the length of the resulting date/time string")
        ]
        public DateTimeFormat DateTimeFormat {
            get { return m_DateTimeFormat; }
            set {
                m_DateTimeFormat = value;
                // Each format setting rebuilds the text at once, so the display always reflects
                // the current settings.
                convertValueToString();
            }
        }

        /// <summary>
        /// Specifies the maximum time unit to be displayed
        /// </summary>
        [
            DefaultValue(TimeBase.Month),
            Category("Appearance")
        ]
        public TimeBase MaxTimeBase {
            get { return m_MaxTimeBase; }
            set {
                m_MaxTimeBase = value;
                convertValueToString();
            }
        }

        /// <summary>
        /// Specifies the precision of the resulting date/time string.
        /// </summary>
        [
            DefaultValue(TimeBase.Second),
            Category("Appearance")
        ]
        public TimeBase Precision {
            get { return m_Precision; }
            set {
                m_Precision = value;
                convertValueToString();
            }
        }

        /// <summary>
        /// Specifies whether the label value is undefined
        /// </summary>
        [
            DefaultValue(true),
            Category("Data")
        ]
        public bool Undefined {
            get { return m_Undefined; }
            set { setUndefined(value); }
        }

        /// <summary>
        /// Gets whether the label value is undefined
        /// </summary>
        /// <returns></returns>
        public bool getUndefined() {
            return m_Undefined;
        }

        /// <summary>
        /// Gets and sets the value that the label displays
        /// </summary>
        public DateTime Value {
            get { return TimeConvert.DoubleToLocalDateTime(m_Value); }
            set {
                // Assigning a DateTime also marks the label as defined. setDoubleValue does not,
                // so a double set while undefined stays hidden.
                m_Value = TimeConvert.LocalDateTimeToDouble(value);
                setUndefined(false);
            }
        }

        /// <summary>
        /// Sets whether the label value is undefined
        /// </summary>
        /// <param name="value"></param>
        public void setUndefined(bool value) {
            m_Undefined = value;
            convertValueToString();
        }

        /// <summary>
        /// Sets the date/time value as a double
        /// </summary>
        /// <param name="value"></param>
        public void setDoubleValue(double value) {
            m_Value = value;
            convertValueToString();
        }

        /// <summary>
        /// Gets the current date/time value as a double
        /// </summary>
        /// <returns></returns>
        public double getDoubleValue() {
            return m_Value;
        }

        /// <summary>
        /// Called to repaint the label
        /// </summary>
        /// <param name="pe"></param>
        protected override void OnPaint(PaintEventArgs pe) {
            Graphics g = pe.Graphics;
            using (var brText = new SolidBrush(ForeColor)) {
                // Drawn with a 1-pixel offset from the top-left corner. The text is not clipped or
                // wrapped to the bounds.
                g.DrawString(Text, Font, brText, 1, 1);
            }
        }

        /// <summary>
        /// Returns the CreateParams structure used when creating the control
        /// </summary>
        protected override CreateParams CreateParams {
            get {
                CreateParams cp = base.CreateParams;

                return cp;
            }
        }
    }
}
