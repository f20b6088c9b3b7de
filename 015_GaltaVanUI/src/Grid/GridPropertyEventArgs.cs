/*
 * Event payload reporting which grid contents property changed.
 */
namespace GaltaVan.UI.Grid
{
	public sealed class GridPropertyEventArgs
	{
		private GridContentsProperty property;

		public GridPropertyEventArgs( GridContentsProperty property )
		{
			this.property = property;
		}

		public GridContentsProperty Property
		{
			get
			{
				return property;
			}
		}
	}
}
