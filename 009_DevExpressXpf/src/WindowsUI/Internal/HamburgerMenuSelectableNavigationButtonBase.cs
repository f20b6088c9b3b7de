/*
 * Adds selection to the navigation button. IsSelected binds two-way by default, and each change is
 * reported to the owner when it implements ISupportSelection. A click raises the owner's
 * CheckNavigationTargetOnSelectionChanged flag around navigation and selection. The selection
 * owner then handles the click; without one, the button selects itself if SelectOnClick is set.
 * IsSelectedProperty is the key for SVG state updates.
 */
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI.Native;
using System.Windows;

namespace DevExpress.Xpf.WindowsUI.Internal {
	public abstract class HamburgerMenuSelectableNavigationButtonBase<TOwner> : HamburgerMenuNavigationButtonBase<TOwner>, ISelectableHamburgerMenuItem where TOwner : class {
		public static readonly DependencyProperty IsSelectedProperty;
		public static readonly DependencyProperty SelectOnClickProperty;
		static HamburgerMenuSelectableNavigationButtonBase() {
			DependencyPropertyRegistrator<HamburgerMenuSelectableNavigationButtonBase<TOwner>>.New()
				.OverrideDefaultStyleKey()
				.Register(x => x.IsSelected, out IsSelectedProperty, false, (d, e) => d.OnIsSelectedChanged(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
				.Register(x => x.SelectOnClick, out SelectOnClickProperty, true);
		}
		public bool IsSelected {
			get { return (bool)GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}
		public bool SelectOnClick {
			get { return (bool)GetValue(SelectOnClickProperty); }
			set { SetValue(SelectOnClickProperty, value); }
		}
		protected override DependencyProperty IsSelectedKey { get { return IsSelectedProperty; } }
		protected virtual ISupportSelection SelectionOwner {
			get { return Owner as ISupportSelection; }
		}
		protected virtual void OnIsSelectedChanged() {
			// Fires for programmatic and bound changes as well as clicks, so the owner hears about
			// every transition, including deselection.
			SelectionOwner.Do(x => x.UpdateSelection(this, IsSelected));
		}
		protected override void OnClickCore() {
			(Owner as INavigationOwner).Do(x => x.CheckNavigationTargetOnSelectionChanged = true);
			// Navigation runs before selection changes, while the owner's check flag is raised.
			base.OnClickCore();
			// When a selection owner exists, SelectOnClick isn't consulted here; the owner
			// decides.
			if(SelectionOwner != null) {
				SelectionOwner.OnItemClick(this);
			}
			else if(SelectOnClick) {
				IsSelected = true;
			}
			(Owner as INavigationOwner).Do(x => x.CheckNavigationTargetOnSelectionChanged = false);
		}
		protected override void OnOwnerChanged(TOwner oldValue) {
			base.OnOwnerChanged(oldValue);
			// A button that was already selected announces itself to the new owner. The
			// ReferenceEquals check limits this to the case where SelectionOwner is the Owner
			// itself, which an override might not return.
			if(IsSelected && SelectionOwner != null && ReferenceEquals(SelectionOwner, Owner))
				SelectionOwner.UpdateSelection(this, true);
		}
	}
}
