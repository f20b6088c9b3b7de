/*
 * Holds the hamburger menu's animation options as bindable values: an animator, plus separate open
 * and close pane durations. Each property raises change notifications through BindableBase when it
 * is set.
 */
using DevExpress.Mvvm;
namespace DevExpress.Xpf.WindowsUI {
	public class HamburgerMenuAnimationSettings : BindableBase {
		public HamburgerMenuAnimator Animator {
			get { return GetProperty(() => Animator); }
			set { SetProperty(() => Animator, value); }
		}
		public double PaneCloseAnimationDuration {
			get { return GetProperty(() => PaneCloseAnimationDuration); }
			set { SetProperty(() => PaneCloseAnimationDuration, value); }
		}
		public double PaneOpenAnimationDuration {
			get { return GetProperty(() => PaneOpenAnimationDuration); }
			set { SetProperty(() => PaneOpenAnimationDuration, value); }
		}
	}
}
