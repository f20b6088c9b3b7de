/*
 * Supplies the drawing format of a grid cell: a pen for each border side, a fill brush, text
 * color, font, number format and string layout.
 */
using System.Drawing;

using GaltaVan.Util;

namespace GaltaVan.UI
{
	public interface ICellFormat
	{
		Pen getBorder(BorderSide borderSide);
		Brush getPattern();

		Color getTextColor();
		Font getFont();

		string getFormatStr();
		Prefix getDefaultPrefix();
		TimeFormat getTimeFormat();

		StringFormat StringDrawFormat
		{
			get;
		}
	}
}
