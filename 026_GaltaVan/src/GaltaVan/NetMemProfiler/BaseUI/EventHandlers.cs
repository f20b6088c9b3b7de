/*
 * Declares a delegate that turns one item of any type into a string.
 */
namespace GaltaVan.NetMemProfiler.BaseUI {
    internal delegate string TextFormatter<TItem>( TItem item );
}
