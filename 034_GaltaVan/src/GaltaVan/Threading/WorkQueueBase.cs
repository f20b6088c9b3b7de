/*
 * Maps a work key to another key of the same type.
 */
namespace GaltaVan.Threading {
    internal delegate TKey WorkKeySelector<TKey>(TKey workKey);
}
