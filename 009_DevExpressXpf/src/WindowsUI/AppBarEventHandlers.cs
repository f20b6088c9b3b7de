/*
 * Handler delegates for app bar opening and closing, both taking AppBarEventArgs.
 */
namespace DevExpress.Xpf.WindowsUI {
	public delegate void AppBarOpeningEventHandler(object sender, AppBarEventArgs args);
	public delegate void AppBarClosingEventHandler(object sender, AppBarEventArgs args);
}
