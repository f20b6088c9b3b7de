using System.Drawing;

namespace GaltaVan.UI
{
	/// <summary>
	/// Helpers for loaded images.
	/// </summary>
	public class ImageLoader
	{
		
		public static Bitmap MakeTransparent(Bitmap bm)
		{
			// Changes the passed bitmap itself and returns that same instance, not a copy.
			bm.MakeTransparent();

			return bm;
		}
	}
}
