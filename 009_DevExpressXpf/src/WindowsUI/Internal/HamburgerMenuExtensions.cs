/*
 * Tags WPF elements with extra state through attached properties: a public read-only item state,
 * plus internal slots for an owner, an item container and a style-applied flag. The owner and
 * container slots hold a WeakReference to the stored object, not the object itself. They are read
 * and written only through GetWeakRefObject and SetWeakRefObject. Both methods quietly do nothing,
 * or return null, when the target is not a DependencyObject.
 */
using System;
using System.Windows;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core.Native;

namespace DevExpress.Xpf.WindowsUI.Internal
{
	public static class HamburgerMenuExtensions
	{
		/// <summary>
		/// Public but read-only. Outside code can read it through GetMenuItemState, but writes must
		/// go through the key, which only SetMenuItemState uses. Elements that were never set
		/// report Normal.
		/// </summary>
		public static readonly DependencyProperty MenuItemStateProperty;
		static readonly DependencyPropertyKey MenuItemStatePropertyKey;
		/// <summary>
		/// Holds a WeakReference, so recording an element's owner does not keep that owner alive.
		/// Once the owner is collected, GetOwner returns null.
		/// </summary>
		[IgnoreDependencyPropertiesConsistencyChecker]
		static readonly DependencyProperty OwnerInternalProperty =
			DependencyProperty.RegisterAttached("OwnerInternal", typeof(WeakReference), typeof(HamburgerMenuExtensions),
				new PropertyMetadata(null));
		[IgnoreDependencyPropertiesConsistencyChecker]
		static readonly DependencyProperty IsStyleSetProperty =
			DependencyProperty.RegisterAttached("IsStyleSet", typeof(bool), typeof(HamburgerMenuExtensions), new PropertyMetadata(false));
		[IgnoreDependencyPropertiesConsistencyChecker]
		static readonly DependencyProperty ItemContainerInternalProperty =
			DependencyProperty.RegisterAttached("ItemContainerInternal", typeof(WeakReference), typeof(HamburgerMenuExtensions), new PropertyMetadata(null));
		static HamburgerMenuExtensions()
		{
			var defaultMetadata = new PropertyMetadata(HamburgerMenuItemState.Normal);
			// The key has to be registered first, because the public property is taken from it on
			// the next line.
			MenuItemStatePropertyKey = DependencyProperty.RegisterAttachedReadOnly("MenuItemState", typeof(HamburgerMenuItemState), typeof(HamburgerMenuExtensions), defaultMetadata);
			MenuItemStateProperty = MenuItemStatePropertyKey.DependencyProperty;
		}
		public static HamburgerMenuItemState GetMenuItemState(DependencyObject obj)
		{
			return (HamburgerMenuItemState)obj.GetValue(MenuItemStateProperty);
		}
		internal static void SetMenuItemState(DependencyObject obj, HamburgerMenuItemState state)
		{
			obj.SetValue(MenuItemStatePropertyKey, state);
		}
		public static UIElement GetItemContainer(object obj)
		{
			return GetWeakRefObject<UIElement>(obj, ItemContainerInternalProperty);
		}
		internal static void SetItemContainer(this object container, object item)
		{
			SetWeakRefObject(container, ItemContainerInternalProperty, item);
		}
		internal static void SetOwner(object container, object item)
		{
			SetWeakRefObject(container, OwnerInternalProperty, item);
		}
		internal static TOwner GetOwner<TOwner>(this object container) where TOwner : class
		{
			return GetWeakRefObject<TOwner>(container, OwnerInternalProperty);
		}
		internal static bool GetIsStyleSet(this DependencyObject dp)
		{
			return (bool)dp.GetValue(IsStyleSetProperty);
		}
		internal static void SetIsStyleSet(this DependencyObject dp, bool value)
		{
			dp.SetValue(IsStyleSetProperty, value);
		}

		/// <summary>
		/// Returns null in any of these cases: the target is not a DependencyObject, nothing was
		/// stored, the referenced object has been collected, or it is not a TItem.
		/// </summary>
		internal static TItem GetWeakRefObject<TItem>(this object target, DependencyProperty property) where TItem : class
		{
			var dp = target as DependencyObject;
			if (dp == null)
				return null;
			var weakRef = dp.GetValue(property) as WeakReference;
			return weakRef.With(x => x.Target as TItem);
		}
		internal static void SetWeakRefObject(this object target, DependencyProperty property, object value)
		{
			var dp = target as DependencyObject;
			if (dp == null)
				return;
			// A null value clears the slot rather than wrapping null, so later reads fall back to
			// the null default.
			if (value == null)
			{
				dp.ClearValue(property);
				return;
			}
			dp.SetValue(property, new WeakReference(value));
		}
	}
}
