
/*
 * Output text formats: Plain 0, Html 1, DxHtml 2, Rtf 3.
 */
namespace GaltaVan.Presenters
{
	public enum TextFormat
	{
		Plain, 
		Html, 
		DxHtml,
		Rtf
	}
}
