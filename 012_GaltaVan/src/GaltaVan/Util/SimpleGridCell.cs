/*
 * Stores a cell type and an optional data object, and exposes them through getter methods.
 */
namespace GaltaVan.Util
{
	public sealed class SimpleGridCell : IGridCell
	{
		private CellType type;
		private object data;

		public CellType getType()
		{
			return type;
		}

		public object getData()
		{
			return data;
		}

		public SimpleGridCell(CellType type, object data)
		{
			this.type = type;
			this.data = data;
		}

		/// <summary>
		/// Data stays null here.
		/// </summary>
		public SimpleGridCell(CellType type)
		{
			this.type = type;
		}
	}
}
