/*
 * Names the four sides of a cell border; FIRST and LAST bound loops, and NUM_SIDES is 4.
 */
namespace GaltaVan.UI
{
	public enum BorderSide
	{
		LEFT,
		TOP,
		RIGHT,
		BOTTOM,
		FIRST = LEFT,
		LAST = BOTTOM,
		NUM_SIDES
	}
}
