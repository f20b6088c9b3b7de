/*
 * Exposes a 64-bit revision number.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace DevExpress.Xpf.WindowsUI.Internal {
	interface ISupportRevision {
		long Revision { get; }
	}
}
