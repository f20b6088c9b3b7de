/*
 * Tile container item caching and sizing choices.
 */
using DevExpress.Xpf.Navigation.Internal;
namespace DevExpress.Xpf.WindowsUI {
	public enum ItemCacheMode { None, CacheAll, CacheOnSelecting }
	public enum ItemSizeMode { Auto, Stretch }
}
