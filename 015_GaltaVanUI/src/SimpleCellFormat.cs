using System;
using System.Drawing;
using GaltaVan.Util;

namespace GaltaVan.UI
{
    /// <summary>
    /// A simple cell format.
    /// </summary>
	public class SimpleCellFormat : ICellFormat 
	{
		/// <summary>
		/// The border pens.
		/// </summary>
		public Pen[] borders = new Pen[4];

		/// <summary>
		/// The pattern brush.
		/// </summary>
		public Brush pattern;

		/// <summary>
		/// The color of the text.
		/// </summary>
		public Color textColor = Color.Transparent;
		
		/// <summary>
		/// The font of the text.
		/// </summary>
		public Font font;
		
		/// <summary>
		/// String formatting information.
		/// </summary>
		public StringFormat stringDrawFormat;

		/// <summary>
		/// The string format string.
		/// </summary>
		public String formatStr = "0.000";
		
		/// <summary>
		/// The default prefix.
		/// </summary>
		public Prefix defaultPrefix = Prefix.UNDEFINED;
		
		/// <summary>
		/// The time format.
		/// </summary>
		public TimeFormat timeFormat = DEFAULT_TIME_FORMAT;
		
		/// <summary>
		/// Leaves the borders, pattern, font and string format null; callers must handle null for
		/// each.
		/// </summary>
		public SimpleCellFormat(){}
		
		public SimpleCellFormat( String formatStr ) : this()
		{
			this.formatStr = formatStr;
		}

		public SimpleCellFormat( TimeFormat timeFormat ) : this()
		{
			this.timeFormat = timeFormat;
		}

		/// <summary>
		/// Creates a shallow copy from the type ICellFormat.
		/// </summary>
		/// <param name="format">Cell Format to copy.</param>
		public SimpleCellFormat( ICellFormat format )
		{
			// The copy is shallow: the pens, brush, font and StringFormat are shared with the
			// source, so disposing one affects both.
			for( int i = 0; i < borders.Length; i++ )
			{
				borders[i] = format.getBorder( (BorderSide) i );		
			}
			pattern = format.getPattern();
			font = format.getFont();
			formatStr = format.getFormatStr();
			textColor = format.getTextColor();
			defaultPrefix = format.getDefaultPrefix();
			timeFormat = format.getTimeFormat();
			stringDrawFormat = format.StringDrawFormat;
		}

		/// <summary>
		/// Returns this cell's border on a particular side.
		/// </summary>
		/// <param name="borderSide">Which border.</param>
		/// <returns>Returns the Pen associated with given side.</returns>
		public Pen getBorder( BorderSide borderSide )
		{
			// An out-of-range side throws IndexOutOfRangeException.
			return (Pen) borders[(int)borderSide];
		}

		/// <summary>
		/// Gets the background of a cells contents.
		/// </summary>
		/// <returns>Brush of the cells interior.</returns>
		public Brush getPattern()
		{
			return pattern;
		}

		/// <summary>
		/// Gets the text color of a cell.
		/// </summary>
		/// <returns>Color of text.</returns>
		public Color getTextColor()
		{
			return textColor;
		}

		/// <summary>
		/// Gets the font of a cell.
		/// </summary>
		/// <returns></returns>
		public Font getFont()
		{
			return font;
		}

		/// <summary>
		/// Gets the format string of the cell.
		/// </summary>
		/// <returns>String corresponding to the format of the designated cell.</returns>
		public String getFormatStr()
		{
			return formatStr;
		}

		/// <summary>
		/// Gets the default prefix of the cell.
		/// </summary>
		/// <returns>The default prefix.</returns>
		public Prefix getDefaultPrefix()
		{
			return defaultPrefix;
		}

        /// <summary>
        /// Gets the time format of the Cell.
        /// </summary>
        /// <returns>Time format.</returns>
        public TimeFormat getTimeFormat()
        {
            return timeFormat;
        }

        /// <summary>
        /// String alignment information.
        /// </summary>
        /// <value>The string aliagnment.</value>
        public StringFormat StringDrawFormat
        {
            get { return stringDrawFormat; }
        }

		/// <summary>
		/// Default time format.
		/// </summary>
		public static readonly TimeFormat DEFAULT_TIME_FORMAT = new TimeFormat( Unit.DAY, Unit.HOUR, Unit.UNDEFINED );
	}
}
