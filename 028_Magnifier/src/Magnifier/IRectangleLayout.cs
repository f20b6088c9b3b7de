/*
 * Contract giving a layout slot's bounds and its separate clip bounds.
 */
namespace Magnifier
{
    internal interface IRectangleLayout
    {
        GaltaVan.UI.RectangleD GetBounds(LayoutSlot slot);
        
        GaltaVan.UI.RectangleD GetClipBounds(LayoutSlot slot);
    }
}
