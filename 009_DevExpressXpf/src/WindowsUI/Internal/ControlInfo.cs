/*
 * Per-element animation state, kept in a Generation dictionary keyed by UIElement: fade flags, a
 * frame counter, an optional opacity and target coordinates.
 */
using System.Windows;

namespace DevExpress.Xpf.WindowsUI.Internal {
	internal class ControlInfo : DependencyObject {
		private int StabilizationThreshold = 2;

		public bool AllowOpacityChange { get; set; }

		private bool fadingIn;

		/// <summary>
		/// Setting either fade flag to true clears the other, so the setters never leave both true.
		/// </summary>
		public bool FadingIn {
			get {
				return fadingIn;
			}
			set {
				fadingIn = value;
				if(value) {
					fadingOut = false;
				}
			}
		}

		private bool fadingOut;

		public bool FadingOut {
			get {
				return fadingOut;
			}
			set {
				fadingOut = value;
				if(value) {
					fadingIn = false;
				}
			}
		}

		public int Frames;

		/// <summary>
		/// With the threshold of 2, an element is new while Frames is 2 or less and Stabilized only
		/// at exactly 2.
		/// </summary>
		public bool IsNew {
			get {
				return Frames <= StabilizationThreshold;
			}
		}

		public double? Opacity;
		public bool Stabilized {
			get {
				return Frames == StabilizationThreshold;
			}
		}

		public double TargetX;
		public double TargetY;
	}

	internal class Generation : System.Collections.Generic.Dictionary<UIElement, ControlInfo> {

	}
}
