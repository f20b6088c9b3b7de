/*
 * The four directions a customization arrow control can point.
 */
namespace DevExpress.Xpf.Navigation.Internal {
	public enum CustomizationArrowControlDirection { Up, Down, Left, Right }
}
