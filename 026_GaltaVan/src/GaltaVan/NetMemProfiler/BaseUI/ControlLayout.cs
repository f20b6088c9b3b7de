/*
 * Enumerates three layout choices, with explicit values from 0 to 2.
 */
namespace GaltaVan.NetMemProfiler.BaseUI {
    public enum ControlLayout
    {
        Grid     = 0,
        GridPropertyView = 1,
        GridPropertyHelpView = 2
    }

}
