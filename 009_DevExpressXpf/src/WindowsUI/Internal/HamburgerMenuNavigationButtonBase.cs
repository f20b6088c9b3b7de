/*
 * Base for menu buttons that navigate. It holds the navigation target, given as a Type or a type
 * name, plus a parameter and flags for clearing history and saving to the journal; journal saving
 * defaults to true. A click first runs Button's own handling, then OnClickCore, which by default
 * calls NavigateCore; NavigateCore passes the button to the owner when the owner implements
 * INavigationOwner. Subclasses override OnClickCore to add work around navigation, while
 * NavigateCore can also be called on its own.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI.Native;
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;


namespace DevExpress.Xpf.WindowsUI.Internal {
	public abstract class HamburgerMenuNavigationButtonBase<TOwner> : HamburgerMenuButtonBase<TOwner>, ISupportNavigationTarget where TOwner : class {
		public static readonly DependencyProperty NavigationTargetTypeProperty;
		public static readonly DependencyProperty NavigationTargetTypeNameProperty;
		public static readonly DependencyProperty NavigationTargetParameterProperty;
		public static readonly DependencyProperty ClearNavigationHistoryProperty;
		public static readonly DependencyProperty SaveToNavigationJournalProperty;
		static HamburgerMenuNavigationButtonBase() {
			DependencyPropertyRegistrator<HamburgerMenuNavigationButtonBase<TOwner>>.New()
				.OverrideDefaultStyleKey()
				.Register(x => x.NavigationTargetType, out NavigationTargetTypeProperty, null)
				.Register(x => x.NavigationTargetTypeName, out NavigationTargetTypeNameProperty, null)
				.Register(x => x.NavigationTargetParameter, out NavigationTargetParameterProperty, null)
				.Register(x => x.ClearNavigationHistory, out ClearNavigationHistoryProperty, false)
				.Register(x => x.SaveToNavigationJournal, out SaveToNavigationJournalProperty, true);
		}
		public string NavigationTargetTypeName {
			get { return (string)GetValue(NavigationTargetTypeNameProperty); }
			set { SetValue(NavigationTargetTypeNameProperty, value); }
		}
		public Type NavigationTargetType {
			get { return (Type)GetValue(NavigationTargetTypeProperty); }
			set { SetValue(NavigationTargetTypeProperty, value); }
		}
		public object NavigationTargetParameter {
			get { return (object)GetValue(NavigationTargetParameterProperty); }
			set { SetValue(NavigationTargetParameterProperty, value); }
		}
		public bool ClearNavigationHistory {
			get { return (bool)GetValue(ClearNavigationHistoryProperty); }
			set { SetValue(ClearNavigationHistoryProperty, value); }
		}
		public bool SaveToNavigationJournal {
			get { return (bool)GetValue(SaveToNavigationJournalProperty); }
			set { SetValue(SaveToNavigationJournalProperty, value); }
		}
		protected override void OnClick() {
			// Button's OnClick raises Click and runs Command first, so those handlers see the
			// state from before navigation.
			base.OnClick();
			OnClickCore();
		}
		/// <summary>
		/// Kept apart from NavigateCore so subclasses can wrap selection logic around navigation
		/// without changing what navigation itself does.
		/// </summary>
		protected virtual void OnClickCore() {
			NavigateCore();
		}
		/// <summary>
		/// The button itself, not its individual target values, is what NavigateToItem receives.
		/// </summary>
		protected virtual void NavigateCore() {
			(Owner as INavigationOwner).Do(x => x.NavigateToItem(this));
		}
	}
}
