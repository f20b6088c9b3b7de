/*
 * Tile coloring choice: standard, automatic or inverted.
 */
namespace DevExpress.Xpf.Navigation {
	public enum TileColorMode {
		Standard,
		Auto,
		Inverted
	}
}
