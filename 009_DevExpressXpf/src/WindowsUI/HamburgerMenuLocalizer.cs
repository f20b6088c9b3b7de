/*
 * Supplies localized hamburger-menu strings. The static constructor installs a provider whose
 * default localizer is ResX-backed, and PopulateStringTable holds built-in English texts. All
 * lookups go through the Active localizer.
 */
using System;

using DevExpress.Xpf.Core;
using DevExpress.Utils.Localization.Internal;
using DevExpress.Utils.Localization;

namespace DevExpress.Xpf.WindowsUI {
	public class HamburgerMenuLocalizer : DXLocalizer<HamburgerMenuStringId> {
		public static XtraLocalizer<HamburgerMenuStringId> Active {
			get { return XtraLocalizer<HamburgerMenuStringId>.Active; }
			set { XtraLocalizer<HamburgerMenuStringId>.Active = value; }
		}
		static HamburgerMenuLocalizer() {
			XtraLocalizer<HamburgerMenuStringId>.SetActiveLocalizerProvider(new DefaultActiveLocalizerProvider<HamburgerMenuStringId>(CreateDefaultLocalizer()));
		}
		protected override void PopulateStringTable() {
			AddString(HamburgerMenuStringId.SubMenuMoreButtonText, "More");
			AddString(HamburgerMenuStringId.ThemeSelectorCaption, "Themes");
		}
		public static XtraLocalizer<HamburgerMenuStringId> CreateDefaultLocalizer() {
			return new HamburgerMenuResXLocalizer();
		}
		public static string GetString(HamburgerMenuStringId id) { return Active.GetLocalizedString(id); }
		internal static string GetString(string stringId) {
			return GetString((HamburgerMenuStringId)Enum.Parse(typeof(HamburgerMenuStringId), stringId));
		}
		public override XtraLocalizer<HamburgerMenuStringId> CreateResXLocalizer() {
			return new HamburgerMenuResXLocalizer();
		}
		/// <summary>
		/// Builds the id name from the enum's type name and value, so value Bar of an enum Foo
		/// looks up HamburgerMenuStringId.Foo_Bar. Enum.Parse throws if no such id exists.
		/// </summary>
		public static string GetStringFromEnumItem(Enum enumItem) {
			return Active.GetLocalizedString((HamburgerMenuStringId)Enum.Parse(typeof(HamburgerMenuStringId), enumItem.GetType().Name + "_" + enumItem.ToString()));
		}
		/// <summary>
		/// Enum.ToObject does not check that the index is a defined value, and it throws if T is
		/// not an enum type.
		/// </summary>
		public static T CreateEnumItemFromIndex<T>(int index) {
			return (T)Enum.ToObject(typeof(T), index);
		}
	}
}
