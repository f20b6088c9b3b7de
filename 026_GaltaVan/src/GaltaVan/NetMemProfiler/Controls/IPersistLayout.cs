/*
 * Implemented by controls that can save their current layout when asked.
 */
namespace GaltaVan.NetMemProfiler.Controls
{
    public interface IPersistLayout
    {
        void SaveLayout();
    }
}
