/*
 * Supplies localized strings for NavigationStringId. It passes a NavigationLocalizer to the base
 * localizer and builds its resource manager over the LocalizationRes resource set in this class's
 * own assembly.
 */
using DevExpress.Utils.Localization;
using DevExpress.Xpf.Core;
using System.Resources;

namespace DevExpress.Xpf.Navigation {
	public class NavigationResXLocalizer : DXResXLocalizer<NavigationStringId> {
		public NavigationResXLocalizer() : base(new NavigationLocalizer()) { }
		protected override ResourceManager CreateResourceManagerCore() {
			return new ResourceManager("DevExpress.Xpf.Controls.LocalizationRes", typeof(NavigationResXLocalizer).Assembly);
		}
	}
}
