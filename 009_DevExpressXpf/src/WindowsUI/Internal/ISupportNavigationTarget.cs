/*
 * Navigation target data: parameter, target type or type name, and history and journal flags.
 */
using System;

namespace DevExpress.Xpf.WindowsUI.Internal {
	public interface ISupportNavigationTarget {
		object NavigationTargetParameter { get; }
		Type NavigationTargetType { get; }
		string NavigationTargetTypeName { get; }
		bool ClearNavigationHistory { get; }
		bool SaveToNavigationJournal { get; }
	}
}
