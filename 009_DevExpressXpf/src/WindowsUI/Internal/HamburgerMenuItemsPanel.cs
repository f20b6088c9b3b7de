/*
 * Main hamburger items panel. It lays out with the items layout calculator and uses an empty-space
 * bar as its special element. The MediateBorderCommand dependency property is copied into that
 * bar's Command when the bar is created. It is copied again whenever the property changes
 * afterwards.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Mvvm.Native;
using DevExpress.Utils;

namespace DevExpress.Xpf.WindowsUI.Internal {
	public class HamburgerMenuItemsPanel : HamburgerMenuItemsPanelBase {
		public static readonly DependencyProperty MediateBorderCommandProperty;

		static HamburgerMenuItemsPanel() {
			var dProp = DependencyPropertyRegistrator<HamburgerMenuItemsPanel>.New()
				.OverrideDefaultStyleKey()
				.Register(x => x.MediateBorderCommand, out MediateBorderCommandProperty, default(ICommand), (d, e) => d.OnMediateBorderCommandChanged());
		}
		public ICommand MediateBorderCommand {
			get { return (ICommand)GetValue(MediateBorderCommandProperty); }
			set { SetValue(MediateBorderCommandProperty, value); }
		}

		protected override IHamburgerMenuLayoutCalculator CreateDefaultLayoutCalculator() {
			return new HamburgerMenuItemsLayoutCalculator();
		}
		protected override void InitializeSpecialElementsCore() {
			SpecialElements.Add(new HamburgerMenuEmptySpaceBar() {
				Command = MediateBorderCommand
			});
		}
		protected virtual void OnMediateBorderCommandChanged() {
			// Only the first special element is updated, and it is cast to ButtonBase. When the
			// list is empty nothing happens, and the current value is applied later when
			// InitializeSpecialElementsCore creates the bar.
			SpecialElements.FirstOrDefault().Do(x => ((ButtonBase)x).Command = MediateBorderCommand);
		}
	}
}
