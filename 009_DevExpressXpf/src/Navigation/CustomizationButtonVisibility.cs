/*
 * Where the customization button sits relative to items, or hidden.
 */
using DevExpress.Xpf.Core;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace DevExpress.Xpf.Navigation {
	public enum CustomizationButtonVisibility {
		ShowBeforeItems,
		ShowAfterItems,
		Hidden
	}
}
