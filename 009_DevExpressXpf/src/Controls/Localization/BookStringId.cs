/*
 * Identifiers for localized strings of previous-page and next-page commands, each paired with a
 * description entry.
 */
using System.Windows;
using DevExpress.Data;
using DevExpress.Data.Localization;
using DevExpress.Data.Localization.Internal;
using DevExpress.Xpf.Controls.Themes;

namespace DevExpress.Xpf.Controls.Localization {
	public enum BookStringId {
		MenuCmd_PreviousPage,
		MenuCmd_PreviousPageDescription,
		MenuCmd_NextPage,
		MenuCmd_NextPageDescription,
	}
}
