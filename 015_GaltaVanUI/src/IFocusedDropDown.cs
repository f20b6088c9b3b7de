/*
 * Drop-down that accepts a focus tracker through a setter.
 */
namespace GaltaVan.UI
{
	public interface IFocusedDropDown
	{
		void SetFocusTracker(IFocusTracker focusTracker);
	}
}
