/*
 * Maps WPF alignments onto app-bar element alignment, and picks the side a flyout opens on from
 * the edge an app bar is docked to; each mapping is a switch whose default case catches every
 * value not listed.
 */
using System.Windows;
using DevExpress.Xpf.Editors.Flyout;

namespace DevExpress.Xpf.WindowsUI {
	static class Extensions {
		/// <summary>
		/// Left and Stretch both fall to Near, and Right becomes Far.
		/// </summary>
		public static AppBarElementAlignment ToAppBarElementAlignment(this HorizontalAlignment alignment) {
			switch(alignment) {
				case HorizontalAlignment.Center:
					return AppBarElementAlignment.Center;
				case HorizontalAlignment.Right:
					return AppBarElementAlignment.Far;
				default:
					return AppBarElementAlignment.Near;
			}
		}
		/// <summary>
		/// Top and Stretch fall to Near, and Bottom becomes Far.
		/// </summary>
		public static AppBarElementAlignment ToAppBarElementAlignment(this VerticalAlignment alignment) {
			switch(alignment) {
				case VerticalAlignment.Center:
					return AppBarElementAlignment.Center;
				case VerticalAlignment.Bottom:
					return AppBarElementAlignment.Far;
				default:
					return AppBarElementAlignment.Near;
			}
		}
		/// <summary>
		/// The flyout goes on the side opposite the docked edge: Top gives Bottom and Left gives
		/// Right, while Bottom reaches the default and gives Top.
		/// </summary>
		public static FlyoutPlacement ToFlyoutPlacement(this AppBarAlignment alignment) {
			switch(alignment) {
				case AppBarAlignment.Top:
					return FlyoutPlacement.Bottom;
				case AppBarAlignment.Left:
					return FlyoutPlacement.Right;
				case AppBarAlignment.Right:
					return FlyoutPlacement.Left;
				default:
					return FlyoutPlacement.Top;
			}
		}
	}
}
