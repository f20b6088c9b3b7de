/*
 * Bit flags: horizontal values use bits 0-1 and vertical values bits 2-3; for example,
 * TA_RIGHT|TA_Y_CENTER is 9, which masks to 1 and to 8.
 */
namespace GaltaVan.UI
{
	public class TextAlign
	{
		public const int TA_LEFT = 0;
		public const int TA_RIGHT = 1;
		public const int TA_X_CENTER = 2;
		public const int TA_X_MASK = (TA_LEFT | TA_RIGHT | TA_X_CENTER);

		public const int TA_TOP = 0;
		public const int TA_BOTTOM = 4;
		public const int TA_Y_CENTER = 8;
		public const int TA_Y_MASK = (TA_TOP | TA_BOTTOM | TA_Y_CENTER);
	}
}
