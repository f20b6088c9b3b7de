/*
 * Internal contract for a panel scrolled step by step: scroll availability each way, orientation,
 * owner control and bringing a child into view.
 */
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Controls.Primitives {
	interface IScrollablePanel {
		bool CanScrollNext { get; }
		bool CanScrollPrev { get; }
		bool IsLoaded { get; }
		Orientation Orientation { get; set; }
		ScrollableControl ScrollOwner { get; set; }
		bool BringChildIntoView(FrameworkElement child);
		void ScrollNext();
		void ScrollPrev();
	}
}
