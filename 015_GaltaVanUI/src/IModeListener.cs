/*
 * Notified with the previous and the new IUIMode when the mode changes.
 */
namespace GaltaVan.UI
{
    public interface IModeListener
    {
        void modeChanged(IUIMode fromMode, IUIMode toMode);
    }
}
