/*
 * Transition animation kinds and the direction, forward or back, they play.
 */
namespace DevExpress.Xpf.WindowsUI {
	public enum AnimationType { Fade, SlideHorizontal, SlideVertical, None }
	public enum AnimationDirection { Forward, Back }
}
