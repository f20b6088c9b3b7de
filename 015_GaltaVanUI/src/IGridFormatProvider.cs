/*
 * Gives a grid its per-cell display and edit formats, column widths and row heights, with a
 * default-properties fallback and listeners for format changes.
 */
namespace GaltaVan.UI
{
	public interface IGridFormatProvider
	{
		void setDefaultFormatProvider(IDefaultGridPropertiesProvider provider);
		ICellFormat cellFormatAt(int x, int y);
		ICellFormat cellEditFormatAt(int x, int y);
		float columnWidthAt(int x);
		float rowHeightAt(int y);
		void AddFormatListener(GaltaVan.Util.IEventListener listener);
		void RemoveFormatListener(GaltaVan.Util.IEventListener listener);
	}
}
