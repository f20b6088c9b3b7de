/*
 * Converts HamburgerMenuStringId values to text through whichever localizer is currently Active,
 * so replacing HamburgerMenuLocalizer.Active changes its output.
 */
using System.Windows;

using DevExpress.Xpf.Core;
using DevExpress.Utils.Localization.Internal;
using DevExpress.Utils.Commands;
using DevExpress.Utils.Localization;

namespace DevExpress.Xpf.WindowsUI {
	public class HamburgerMenuStringIdConverter : StringIdConverter<HamburgerMenuStringId> {
		protected override XtraLocalizer<HamburgerMenuStringId> Localizer {
			get { return HamburgerMenuLocalizer.Active; }
		}
	}
}
