/*
 * Combinable prefetch flags with values 1, 2 and 4; None is 0.
 */
using System;

namespace DevExpress.Xpf.WindowsUI {
	[Flags]
	public enum PrefetchedSourcesOptions {
		None = 0,
		NavigateToFirstElement = 1 << 0,
		ClearNavigationHistory = 1 << 1,
		ClearNavigationCache = 1 << 2
	}
}
