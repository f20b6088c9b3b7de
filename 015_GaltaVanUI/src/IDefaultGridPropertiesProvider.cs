/*
 * Default pens, brushes and text color that a grid uses for ordinary, intermediate and outside
 * cells.
 */
namespace GaltaVan.UI
{
	public interface IDefaultGridPropertiesProvider
	{
		System.Drawing.Pen DefaultBrdr
		{
			get;
		}
		System.Drawing.Brush DefaultCellPattern
		{
			get;
		}
		System.Drawing.Brush IntermediateCellPattern
		{
			get;
		}
		System.Drawing.Pen IntermediateCellBrdr
		{
			get;
		}
		System.Drawing.Brush OutsideCellPattern
		{
			get;
		}
		System.Drawing.Color ForeColor
		{
			get;
		}
	}
}
