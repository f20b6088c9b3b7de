/*
 * Item sizing choice: default, stretch or auto size.
 */
namespace DevExpress.Xpf.WindowsUI.Internal {
	public enum ItemSizeMode { Default, Stretch, AutoSize }
}
