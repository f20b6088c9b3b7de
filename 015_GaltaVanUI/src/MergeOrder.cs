/*
 * Integer constants for menu groups, spaced 100 apart, which leaves room for values in between.
 */
namespace GaltaVan.UI
{
	/// <summary>
	/// Summary description for MergeOrder.
	/// </summary>
	public class MergeOrder
	{
		public const int FILE = 100;
		public const int EDIT = 200;
		public const int VIEW = 300;
		public const int OBJECT = 400;
		public const int WINDOW = 500;
		public const int HELP = 600;

		public MergeOrder()
		{
		}
	}
}
