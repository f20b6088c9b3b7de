/*
 * Internal app bar element contract with read-only alignments and settable compact and horizontal
 * flags.
 */
using System.Windows;

namespace DevExpress.Xpf.WindowsUI {
	interface IAppBarElement {
		AppBarElementAlignment Alignment { get; }
		HorizontalAlignment HorizontalAlignment { get; }
        bool IsCompact { get; set; }
        bool IsHorizontal { get; set; }
		VerticalAlignment VerticalAlignment { get; }
	}
}
