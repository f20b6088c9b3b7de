/*
 * Reads hamburger-menu strings from the LocalizationRes resources embedded in this type's own
 * assembly, and hands a HamburgerMenuLocalizer with the built-in table to its base.
 */
using System.Resources;
using System.Reflection;

using DevExpress.Xpf.Core;
using DevExpress.Utils.Localization;

namespace DevExpress.Xpf.WindowsUI {
	public class HamburgerMenuResXLocalizer : DXResXLocalizer<HamburgerMenuStringId> {
		public HamburgerMenuResXLocalizer()
			: base(new HamburgerMenuLocalizer()) {
		}
		protected override ResourceManager CreateResourceManagerCore() {
			return new ResourceManager("DevExpress.Xpf.Controls.LocalizationRes", typeof(HamburgerMenuResXLocalizer).Assembly);
		}
	}
}
