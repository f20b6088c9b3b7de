/*
 * App bar hiding behavior: default, sticky, always visible or manual.
 */
namespace DevExpress.Xpf.WindowsUI {
	public enum AppBarHideMode { Default, Sticky, AlwaysVisible, Manual }
}
