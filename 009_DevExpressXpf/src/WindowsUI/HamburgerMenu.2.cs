/*
 * Hosts a split-view navigation pane with top, bottom and bottom-bar item lists beside a page
 * area, and keeps the selected menu item, the page shown by a navigation target and the pane's
 * view state in step. Dependency-property changes are forwarded to the item collections, to a
 * layout controller that manages view states and width thresholds, and to a TemplateSettings
 * object that template elements inherit. Choosing an item navigates the target that wraps
 * NavigationTarget or Content, and navigation-point changes reported by that target select the
 * matching item in turn. Three Locker fields stop these two directions, and nested view-state
 * updates, from re-entering each other. Back navigation is exposed as ActualGoBackCommand and can
 * be mirrored onto the back button of an ancestor IBackButtonSupport window.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using DevExpress.Xpf.WindowsUI.Base;
using DevExpress.Xpf.WindowsUI.Internal;
using DevExpress.Xpf.WindowsUI.Navigation;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Utils;
using DevExpress.Xpf.WindowsUI.Automation;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Utils.About;

namespace DevExpress.Xpf.WindowsUI {
    /// <summary>
    /// ContentProperty("Items") sends XAML child elements into the Items collection rather than
    /// Content, so Content stays free for the page area or the built-in navigation frame.
    /// </summary>
    [
    LicenseProvider(typeof(DX_WPF_LicenseProvider)),
    ToolboxTabName("DX.20.1: Navigation & Layout"),
    DXToolboxBrowsable(),
    ContentProperty("Items"),
    TemplatePart(Name = PART_SplitView, Type = typeof(SplitView)),
    TemplatePart(Name = PART_ToggleStateButton, Type = typeof(UIElement)),
    TemplatePart(Name = PART_TopItemsPanel, Type = typeof(UIElement)),
    TemplatePart(Name = PART_BottomItemsPanel, Type = typeof(UIElement)),
    TemplatePart(Name = PART_BottomBarItemsPanel, Type = typeof(UIElement))
    ]
    public class HamburgerMenu : ContentControl, ISupportSelection, INavigationOwner, IHamburgerMenu {
        /// <summary>
        /// Template part names: OnApplyTemplate looks up the split view and the toggle button by
        /// name, and OnLoaded searches the split view's pane for the bottom-bar panel.
        /// </summary>
        const string PART_SplitView = "PART_SplitView";
        const string PART_ToggleStateButton = "PART_ToggleStateButton";
        internal const string PART_TopItemsPanel = "PART_TopItemsPanel";
        internal const string PART_BottomItemsPanel = "PART_BottomItemsPanel";
        internal const string PART_BottomBarItemsPanel = "PART_BottomBarItemsPanel";
        /// <summary>
        /// Default values registered for CompactOverlayStateThreshold and
        /// MinimizedFlyoutStateThreshold, and handed to the layout controller together with the
        /// measured width.
        /// </summary>
        internal const double DefaultCompactOverlayStateThreshold = 1024;
        internal const double DefaultMinimizedFlyoutStateThreshold = 720;
        #region DependencyProperties
        /// <summary>
        /// Every DependencyProperty field is assigned through an out parameter in the static
        /// constructor, not in its declaration.
        /// </summary>
        public static readonly DependencyProperty AnimationSettingsProperty;
        public static readonly DependencyProperty ItemsSourceProperty;
        public static readonly DependencyProperty ItemTemplateProperty;
        public static readonly DependencyProperty ItemTemplateSelectorProperty;
        public static readonly DependencyProperty ItemStyleProperty;
        public static readonly DependencyProperty ItemStyleSelectorProperty;
        public static readonly DependencyProperty BottomBarItemsSourceProperty;
        public static readonly DependencyProperty BottomBarItemTemplateProperty;
        public static readonly DependencyProperty BottomBarItemStyleProperty;
        public static readonly DependencyProperty BottomBarItemStyleSelectorProperty;
        public static readonly DependencyProperty BottomBarItemTemplateSelectorProperty;
        public static readonly DependencyProperty HeaderProperty;
        public static readonly DependencyProperty HeaderTemplateProperty;
        public static readonly DependencyProperty HeaderTemplateSelectorProperty;
        public static readonly DependencyProperty HeaderHeightProperty;
        public static readonly DependencyProperty HeaderPaddingProperty;
        public static readonly DependencyProperty HeaderFontSizeProperty;
        public static readonly DependencyProperty CompactWidthProperty;
        public static readonly DependencyProperty CompactOverlayStateThresholdProperty;
        public static readonly DependencyProperty MinimizedFlyoutStateThresholdProperty;
        public static readonly DependencyProperty IsMenuVisibleProperty;
        public static readonly DependencyProperty ActualIsMenuVisibleProperty;
        /// <summary>
        /// Private keys let only this class set the matching read-only properties; outside code can
        /// read them but not write them.
        /// </summary>
        static readonly DependencyPropertyKey ActualIsMenuVisiblePropertyKey;
        public static readonly DependencyProperty AvailableViewStatesProperty;
        public static readonly DependencyProperty ViewStateProperty;
        public static readonly DependencyProperty IsInitiallyCompactProperty;
        public static readonly DependencyProperty ShowMenuOnEmptySpaceBarClickProperty;
        public static readonly DependencyProperty IsCompactProperty;
        static readonly DependencyPropertyKey IsCompactPropertyKey;
        public static readonly DependencyProperty OpenPaneWidthProperty;
        public static readonly DependencyProperty OpenPaneMinWidthProperty;
        public static readonly DependencyProperty SelectedItemProperty;
        public static readonly DependencyProperty SyncWithActivePageProperty;
        public static readonly DependencyProperty NavigationTargetProperty;
        public static readonly DependencyProperty AllowBuiltInNavigationProperty;
        public static readonly DependencyProperty HideMenuWhenActivePageItemNotFoundProperty;
        public static readonly DependencyProperty PaneBackgroundProperty;
        public static readonly DependencyProperty HeaderForegroundProperty;
        public static readonly DependencyProperty BottomBarBackgroundProperty;
        public static readonly DependencyProperty GoBackCommandProperty;
        public static readonly DependencyProperty ActualGoBackCommandProperty;
        static readonly DependencyPropertyKey ActualGoBackCommandPropertyKey;
        public static readonly DependencyProperty IsWindowBackButtonVisibleProperty;
        public static readonly DependencyProperty ActualIsWindowBackButtonVisibleProperty;
        static readonly DependencyPropertyKey ActualIsWindowBackButtonVisiblePropertyKey;
        public static readonly DependencyProperty TemplateSettingsProperty;
        static readonly DependencyPropertyKey TemplateSettingsPropertyKey;
        public static readonly DependencyProperty SyncWithWindowBackButtonProperty;
        public static readonly DependencyProperty HorizontalHeaderBackgroundProperty;
        public static readonly DependencyProperty ActualIsHorizontalHeaderVisibleProperty;
        static readonly DependencyPropertyKey ActualIsHorizontalHeaderVisiblePropertyKey;
        public static readonly DependencyProperty ShowRevealHighlightEffectProperty;

        /// <summary>
        /// The registration chain wires each property's change callback to an instance method.
        /// HeaderHeight, CompactWidth and IsCompact invalidate measure, SelectedItem binds two-way
        /// by default, and ViewState passes through CoerceViewState.
        /// </summary>
        static HamburgerMenu() {
            // TemplateSettings is registered as an inherited read-only attached property, so
            // elements inside the template can read the same settings object through
            // GetTemplateSettings. ShowRevealHighlightEffect writes straight into that object
            // instead of calling a handler.
            DependencyPropertyRegistrator<HamburgerMenu>.New().OverrideDefaultStyleKey()
            .Register(x => x.AnimationSettings, out AnimationSettingsProperty, null)
            .Register(x => x.ItemsSource, out ItemsSourceProperty, null, (d, e) => d.OnItemsSourceChanged(e.OldValue))
            .Register(x => x.ItemTemplate, out ItemTemplateProperty, null, (d, e) => d.OnItemTemplateChanged((DataTemplate)e.OldValue))
            .Register(x => x.ItemTemplateSelector, out ItemTemplateSelectorProperty, null, (d, e) => d.OnItemTemplateSelectorChanged((DataTemplateSelector)e.OldValue))
            .Register(x => x.ItemStyle, out ItemStyleProperty, null, (d, e) => d.OnItemStyleChanged((Style)e.OldValue))
            .Register(x => x.ItemStyleSelector, out ItemStyleSelectorProperty, null, (d, e) => d.OnItemStyleSelectorChanged((StyleSelector)e.OldValue))
            .Register(x => x.BottomBarItemsSource, out BottomBarItemsSourceProperty, null, (d, e) => d.OnBottomBarItemsSourceChanged(e.OldValue))
            .Register(x => x.BottomBarItemTemplate, out BottomBarItemTemplateProperty, null, (d, e) => d.OnBottomBarItemTemplateChanged((DataTemplate)e.OldValue))
            .Register(x => x.BottomBarItemStyle, out BottomBarItemStyleProperty, null, (d, e) => d.OnBottomBarItemStyleChanged((Style)e.OldValue))
            .Register(x => x.BottomBarItemStyleSelector, out BottomBarItemStyleSelectorProperty, null, (d, e) => d.OnBottomBarItemStyleSelectorChanged((StyleSelector)e.OldValue))
            .Register(x => x.BottomBarItemTemplateSelector, out BottomBarItemTemplateSelectorProperty, null, (d, e) => d.OnBottomBarItemTemplateSelectorChanged((DataTemplateSelector)e.OldValue))
            .Register(x => x.Header, out HeaderProperty, null)
            .Register(x => x.HeaderTemplate, out HeaderTemplateProperty, null)
            .Register(x => x.HeaderTemplateSelector, out HeaderTemplateSelectorProperty, null)
            .Register(x => x.HeaderHeight, out HeaderHeightProperty, 44d, (d, e) => d.OnHeaderHeightChanged(), FrameworkPropertyMetadataOptions.AffectsMeasure)
            .Register(x => x.HeaderPadding, out HeaderPaddingProperty, new Thickness())
            .Register(x => x.HeaderFontSize, out HeaderFontSizeProperty, 16d)
            .Register(x => x.CompactWidth, out CompactWidthProperty, 44d, (d, e) => d.OnCompactWidthChanged(), FrameworkPropertyMetadataOptions.AffectsMeasure)
            .Register(x => x.CompactOverlayStateThreshold, out CompactOverlayStateThresholdProperty, DefaultCompactOverlayStateThreshold, (d, e) => d.OnCompactOverlayStateThresholdChanged())
            .Register(x => x.MinimizedFlyoutStateThreshold, out MinimizedFlyoutStateThresholdProperty, DefaultMinimizedFlyoutStateThreshold, (d, e) => d.OnMinimizedFlyoutStateThresholdChanged())
            .Register(x => x.IsMenuVisible, out IsMenuVisibleProperty, true, (d, e) => d.OnIsMenuVisibleChanged())
            .RegisterReadOnly(x => x.ActualIsMenuVisible, out ActualIsMenuVisiblePropertyKey, out ActualIsMenuVisibleProperty, true, (d, e) => d.OnActualIsMenuVisibleChanged())
            .Register<HamburgerMenuAvailableViewStates>(x => x.AvailableViewStates, out AvailableViewStatesProperty, HamburgerMenuAvailableViewStates.All, (d, e) => d.OnAvailableViewStatesChanged())
            .Register<HamburgerMenuViewState>(x => x.ViewState, out ViewStateProperty, HamburgerMenuViewState.Closed, (d, e) => d.OnViewStateChanged((HamburgerMenuViewState)e.OldValue), (d,n) => d.CoerceViewState(n))
            .Register(x => x.IsInitiallyCompact, out IsInitiallyCompactProperty, false, (d, e) => d.OnIsInitiallyCompactChanged())
            .Register(x => x.ShowMenuOnEmptySpaceBarClick, out ShowMenuOnEmptySpaceBarClickProperty, true)
            .RegisterReadOnly(x => x.IsCompact, out IsCompactPropertyKey, out IsCompactProperty, false, FrameworkPropertyMetadataOptions.AffectsMeasure)
            .Register(x => x.OpenPaneWidth, out OpenPaneWidthProperty, 200d, (d, e) => d.OnOpenPaneWidthChanged())
            .Register(x => x.OpenPaneMinWidth, out OpenPaneMinWidthProperty, 0d)
            .Register(x => x.SelectedItem, out SelectedItemProperty, null, (d, e) => d.OnSelectedItemChanged(e.OldValue), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            .Register(x => x.SyncWithActivePage, out SyncWithActivePageProperty, true)
            .Register(x => x.NavigationTarget, out NavigationTargetProperty, null, (d, e) => d.OnNavigationTargetChanged())
            .Register(x => x.AllowBuiltInNavigation, out AllowBuiltInNavigationProperty, false, (d, e) => d.OnAllowBuiltInNavigationChanged())
            .Register(x => x.HideMenuWhenActivePageItemNotFound, out HideMenuWhenActivePageItemNotFoundProperty, false, (d, e) => d.OnHideMenuWhenActivePageItemNotFoundChanged())
            .Register(x => x.PaneBackground, out PaneBackgroundProperty, null)
            .Register(x => x.HeaderForeground, out HeaderForegroundProperty, null)
            .Register(x => x.BottomBarBackground, out BottomBarBackgroundProperty, null)
            .Register(x => x.GoBackCommand, out GoBackCommandProperty, null, (d, e) => d.OnGoBackCommandChanged())
            .RegisterReadOnly(x => x.ActualGoBackCommand, out ActualGoBackCommandPropertyKey, out ActualGoBackCommandProperty, null, (d, e) => d.OnActualGoBackCommandChanged((ICommand)e.OldValue))
            .Register(x => x.IsWindowBackButtonVisible, out IsWindowBackButtonVisibleProperty, true, (d, e) => d.OnIsWindowBackButtonVisibleChanged())
            .RegisterReadOnly(x => x.ActualIsWindowBackButtonVisible, out ActualIsWindowBackButtonVisiblePropertyKey, out ActualIsWindowBackButtonVisibleProperty, false, (d, e) => d.OnActualIsWindowBackButtonVisibleChanged())
            .RegisterAttachedReadOnly<HamburgerMenu, HamburgerMenuTemplateSettings>(x => GetTemplateSettings(x), out TemplateSettingsPropertyKey, out TemplateSettingsProperty, null, FrameworkPropertyMetadataOptions.Inherits)
            .Register(x => x.SyncWithWindowBackButton, out SyncWithWindowBackButtonProperty, true, (d, e) => d.OnSyncWithWindowBackButtonChanged())
            .Register(x => x.HorizontalHeaderBackground, out HorizontalHeaderBackgroundProperty, null)
            .RegisterReadOnly(x => x.ActualIsHorizontalHeaderVisible, out ActualIsHorizontalHeaderVisiblePropertyKey, out ActualIsHorizontalHeaderVisibleProperty, false, (d, e) => d.OnActualIsHorizontalHeaderVisibleChanged())
            .Register(x => x.ShowRevealHighlightEffect, out ShowRevealHighlightEffectProperty, false, (d, o, n) => d.TemplateSettings.ShowRevealHighlightEffect = n);
        }

        #region Static

        /// <summary>
        /// Returns the settings object an element inherits from its menu; a null element gives null
        /// instead of an exception.
        /// </summary>
        public static HamburgerMenuTemplateSettings GetTemplateSettings(DependencyObject obj) {
            if(obj != null)
                return (HamburgerMenuTemplateSettings)obj.GetValue(TemplateSettingsProperty);
            return null;
        }

        #endregion static
        #endregion
        #region Properties

        /// <summary>
        /// Plain wrappers around the registered properties follow; side effects come from the
        /// change callbacks set up in the static constructor.
        /// </summary>
        public HamburgerMenuAnimationSettings AnimationSettings {
            get { return (HamburgerMenuAnimationSettings)GetValue(AnimationSettingsProperty); }
            set { SetValue(AnimationSettingsProperty, value); }
        }
        /// <summary>
        /// Typed as object and passed unchanged to Items through ISupportItemsSource.SetItemsSource
        /// in OnItemsSourceChanged.
        /// </summary>
        public object ItemsSource {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        public DataTemplate ItemTemplate {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }
        public DataTemplateSelector ItemTemplateSelector {
            get { return (DataTemplateSelector)GetValue(ItemTemplateSelectorProperty); }
            set { SetValue(ItemTemplateSelectorProperty, value); }
        }
        public Style ItemStyle {
            get { return (Style)GetValue(ItemStyleProperty); }
            set { SetValue(ItemStyleProperty, value); }
        }
        public StyleSelector ItemStyleSelector {
            get { return (StyleSelector)GetValue(ItemStyleSelectorProperty); }
            set { SetValue(ItemStyleSelectorProperty, value); }
        }
        public object BottomBarItemsSource {
            get { return GetValue(BottomBarItemsSourceProperty); }
            set { SetValue(BottomBarItemsSourceProperty, value); }
        }
        public DataTemplate BottomBarItemTemplate {
            get { return (DataTemplate)GetValue(BottomBarItemTemplateProperty); }
            set { SetValue(BottomBarItemTemplateProperty, value); }
        }
        public DataTemplateSelector BottomBarItemTemplateSelector {
            get { return (DataTemplateSelector)GetValue(BottomBarItemTemplateSelectorProperty); }
            set { SetValue(BottomBarItemTemplateSelectorProperty, value); }
        }
        public Style BottomBarItemStyle {
            get { return (Style)GetValue(BottomBarItemStyleProperty); }
            set { SetValue(BottomBarItemStyleProperty, value); }
        }
        public StyleSelector BottomBarItemStyleSelector {
            get { return (StyleSelector)GetValue(BottomBarItemStyleSelectorProperty); }
            set { SetValue(BottomBarItemStyleSelectorProperty, value); }
        }
        /// <summary>
        /// Header is typed as string; HeaderTemplate and HeaderTemplateSelector are stored but have
        /// no change handlers in this class.
        /// </summary>
        public string Header {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        public DataTemplate HeaderTemplate {
            get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
            set { SetValue(HeaderTemplateProperty, value); }
        }
        public DataTemplateSelector HeaderTemplateSelector {
            get { return (DataTemplateSelector)GetValue(HeaderTemplateSelectorProperty); }
            set { SetValue(HeaderTemplateSelectorProperty, value); }
        }
        public double HeaderHeight {
            get { return (double)GetValue(HeaderHeightProperty); }
            set { SetValue(HeaderHeightProperty, value); }
        }
        public Thickness HeaderPadding {
            get { return (Thickness)GetValue(HeaderPaddingProperty); }
            set { SetValue(HeaderPaddingProperty, value); }
        }
        public double HeaderFontSize {
            get { return (double)GetValue(HeaderFontSizeProperty); }
            set { SetValue(HeaderFontSizeProperty, value); }
        }
        /// <summary>
        /// Default 44, also the default HeaderHeight; copied to TemplateSettings.CompactWidth on
        /// every change.
        /// </summary>
        public double CompactWidth {
            get { return (double)GetValue(CompactWidthProperty); }
            set { SetValue(CompactWidthProperty, value); }
        }
        public double CompactOverlayStateThreshold {
            get { return (double)GetValue(CompactOverlayStateThresholdProperty); }
            set { SetValue(CompactOverlayStateThresholdProperty, value); }
        }
        public double MinimizedFlyoutStateThreshold {
            get { return (double)GetValue(MinimizedFlyoutStateThresholdProperty); }
            set { SetValue(MinimizedFlyoutStateThresholdProperty, value); }
        }
        /// <summary>
        /// A request only: the effective value is ActualIsMenuVisible, which also depends on the
        /// page sync state and on the selected item's HideMenuWhenSelected.
        /// </summary>
        public bool IsMenuVisible {
            get { return (bool)GetValue(IsMenuVisibleProperty); }
            set { SetValue(IsMenuVisibleProperty, value); }
        }
        public HamburgerMenuAvailableViewStates AvailableViewStates {
            get { return (HamburgerMenuAvailableViewStates)GetValue(AvailableViewStatesProperty); }
            set { SetValue(AvailableViewStatesProperty, value); }
        }
        /// <summary>
        /// Set by callers or, through IHamburgerMenu.ViewState, with SetCurrentValue; in design
        /// mode CoerceViewState forces Inline.
        /// </summary>
        public HamburgerMenuViewState ViewState {
            get { return (HamburgerMenuViewState)GetValue(ViewStateProperty); }
            set { SetValue(ViewStateProperty, value); }
        }
        public bool IsInitiallyCompact {
            get { return (bool)GetValue(IsInitiallyCompactProperty); }
            set { SetValue(IsInitiallyCompactProperty, value); }
        }
        /// <summary>
        /// Derived in OnViewStateChanged: true only for CompactInline and CompactOverlay.
        /// </summary>
        public bool IsCompact {
            get { return (bool)GetValue(IsCompactProperty); }
            private set { SetValue(IsCompactPropertyKey, value); }
        }
        public bool ShowMenuOnEmptySpaceBarClick {
            get { return (bool)GetValue(ShowMenuOnEmptySpaceBarClickProperty); }
            set { SetValue(ShowMenuOnEmptySpaceBarClickProperty, value); }
        }
        public double OpenPaneWidth {
            get { return (double)GetValue(OpenPaneWidthProperty); }
            set { SetValue(OpenPaneWidthProperty, value); }
        }
        public double OpenPaneMinWidth {
            get { return (double)GetValue(OpenPaneMinWidthProperty); }
            set { SetValue(OpenPaneMinWidthProperty, value); }
        }
        /// <summary>
        /// Binds two-way by default. It holds a data item, not a container; ContainerFromItemCore
        /// and ItemFromContainer convert between the two.
        /// </summary>
        public object SelectedItem {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }
        /// <summary>
        /// When false, selection never triggers navigation and navigation never changes the
        /// selection.
        /// </summary>
        public bool SyncWithActivePage {
            get { return (bool)GetValue(SyncWithActivePageProperty); }
            set { SetValue(SyncWithActivePageProperty, value); }
        }
        /// <summary>
        /// When set, it takes precedence over Content as the object that navigation runs through.
        /// </summary>
        public object NavigationTarget {
            get { return GetValue(NavigationTargetProperty); }
            set { SetValue(NavigationTargetProperty, value); }
        }
        public bool AllowBuiltInNavigation {
            get { return (bool)GetValue(AllowBuiltInNavigationProperty); }
            set { SetValue(AllowBuiltInNavigationProperty, value); }
        }
        /// <summary>
        /// Computed by UpdateActualIsMenuVisible; its change handler pushes the value to the layout
        /// controller and TemplateSettings and may raise ViewStateChanged.
        /// </summary>
        public bool ActualIsMenuVisible {
            get { return (bool)GetValue(ActualIsMenuVisibleProperty); }
            protected set { SetValue(ActualIsMenuVisiblePropertyKey, value); }
        }
        public bool HideMenuWhenActivePageItemNotFound {
            get { return (bool)GetValue(HideMenuWhenActivePageItemNotFoundProperty); }
            set { SetValue(HideMenuWhenActivePageItemNotFoundProperty, value); }
        }
        public Brush PaneBackground {
            get { return (Brush)GetValue(PaneBackgroundProperty); }
            set { SetValue(PaneBackgroundProperty, value); }
        }
        public Brush HeaderForeground {
            get { return (Brush)GetValue(HeaderForegroundProperty); }
            set { SetValue(HeaderForegroundProperty, value); }
        }
        public Brush BottomBarBackground {
            get { return (Brush)GetValue(BottomBarBackgroundProperty); }
            set { SetValue(BottomBarBackgroundProperty, value); }
        }
        /// <summary>
        /// An optional replacement command; when it is null, ActualGoBackCommand falls back to the
        /// built-in goBackCommandCore.
        /// </summary>
        public ICommand GoBackCommand {
            get { return (ICommand)GetValue(GoBackCommandProperty); }
            set { SetValue(GoBackCommandProperty, value); }
        }
        public ICommand ActualGoBackCommand {
            get { return (ICommand)GetValue(ActualGoBackCommandProperty); }
            private set { SetValue(ActualGoBackCommandPropertyKey, value); }
        }
        public bool IsWindowBackButtonVisible {
            get { return (bool)GetValue(IsWindowBackButtonVisibleProperty); }
            set { SetValue(IsWindowBackButtonVisibleProperty, value); }
        }
        /// <summary>
        /// True only while IsWindowBackButtonVisible is set and ActualGoBackCommand can currently
        /// execute; mirrored onto the attached window back button.
        /// </summary>
        public bool ActualIsWindowBackButtonVisible {
            get { return (bool)GetValue(ActualIsWindowBackButtonVisibleProperty); }
            protected set { SetValue(ActualIsWindowBackButtonVisiblePropertyKey, value); }
        }
        /// <summary>
        /// One instance is created in the constructor and kept; later updates change its properties
        /// rather than replacing it.
        /// </summary>
        public HamburgerMenuTemplateSettings TemplateSettings {
            get { return (HamburgerMenuTemplateSettings)GetValue(TemplateSettingsProperty); }
            private set { SetValue(TemplateSettingsPropertyKey, value); }
        }
        public bool SyncWithWindowBackButton {
            get { return (bool)GetValue(SyncWithWindowBackButtonProperty); }
            set { SetValue(SyncWithWindowBackButtonProperty, value); }
        }
        public Brush HorizontalHeaderBackground {
            get { return (Brush)GetValue(HorizontalHeaderBackgroundProperty); }
            set { SetValue(HorizontalHeaderBackgroundProperty, value); }
        }
        public bool ActualIsHorizontalHeaderVisible {
            get { return (bool)GetValue(ActualIsHorizontalHeaderVisibleProperty); }
            protected set { SetValue(ActualIsHorizontalHeaderVisiblePropertyKey, value); }
        }
        public bool ShowRevealHighlightEffect {
            get { return (bool)GetValue(ShowRevealHighlightEffectProperty); }
            set { SetValue(ShowRevealHighlightEffectProperty, value); }
        }

        /// <summary>
        /// Delegates to the layout controller through ToggleViewState; created once in the
        /// constructor.
        /// </summary>
        public ICommand ToggleViewStateCommand { get; private set; }
        /// <summary>
        /// TopItems and BottomItems are the two split views of this one collection, indexed by the
        /// splitter built in CreateItemsCollection.
        /// </summary>
        public TemplatedCollection<IHamburgerMenuItem> Items { get { return items; } }
        public TemplatedCollection<IHamburgerMenuBottomBarItem> BottomBarItems { get { return bottomBarItems; } }
        public SplitCollection<IHamburgerMenuItem> TopItems { get { return items.SplitCollections[0]; } }
        public SplitCollection<IHamburgerMenuItem> BottomItems { get { return items.SplitCollections[1]; } }
        /// <summary>
        /// The page location last reported by the navigation target; setting it runs
        /// OnNavigationPointChanged through PropertySetterHelper.
        /// </summary>
        protected internal NavigationPoint NavigationPoint {
            get { return navigationPoint; }
            set { PropertySetterHelper.SetProperty(ref navigationPoint, value, OnNavigationPointChanged); }
        }
        /// <summary>
        /// Wrapper around NavigationTarget or Content; setting it moves event subscriptions from
        /// the old wrapper to the new one in OnActualNavigationTargetChanged.
        /// </summary>
        protected internal HamburgerNavigationTargetBase ActualNavigationTarget {
            get { return actualNavigationTarget; }
            set { PropertySetterHelper.SetProperty(ref actualNavigationTarget, value, OnActualNavigationTargetChanged); }
        }
        /// <summary>
        /// Starts true. Cleared when the shown page has no matching menu item, which hides the menu
        /// if HideMenuWhenActivePageItemNotFound is set.
        /// </summary>
        protected internal bool IsCurrentPageSyncWithMenuItem {
            get { return isCurrentPageSyncWithMenuItem; }
            set { PropertySetterHelper.SetProperty(ref isCurrentPageSyncWithMenuItem, value, OnIsCurrentPageSyncWithMenuItemChanged); }
        }
        protected internal IHamburgerMenuLayoutController LayoutController { get { return layoutController; } }
        protected internal SplitView SplitView { get; private set; }
        protected internal UIElement ToggleStateButton { get; private set; }
        /// <summary>
        /// False while SelectedItem is non-null but no container has been found for it;
        /// ValidateSelection retries after the item collections change.
        /// </summary>
        protected internal bool IsSelectedContainerValid { get; private set; }
        #endregion
        #region Fields

        /// <summary>
        /// selectionLocker breaks the SelectedItem to container IsSelected feedback loop,
        /// navigationLocker keeps selection-driven navigation and navigation-driven selection from
        /// triggering each other, and viewStateLocker lets nested view-state updates raise one
        /// event.
        /// </summary>
        readonly Locker selectionLocker = new Locker();
        readonly Locker navigationLocker = new Locker();
        readonly Locker viewStateLocker = new Locker();

        readonly TemplatedSplitCollection<IHamburgerMenuItem, HamburgerMenu> items;
        readonly TemplatedCollectionWithOwner<IHamburgerMenuBottomBarItem, HamburgerMenu> bottomBarItems;
        readonly IHamburgerMenuLayoutController layoutController;

        /// <summary>
        /// Number of navigationLocker locks kept open for navigations that returned Pending;
        /// OnTargetNavigationPointChanged releases them all once the target reports a new point.
        /// </summary>
        int unlockOnCompleteNavigationCount;
        /// <summary>
        /// Set when NavigateToSelectedItem has to wait for initialization or loading; OnInitialized
        /// and OnLoaded retry and clear it.
        /// </summary>
        bool isNavigationPending;
        /// <summary>
        /// Created lazily the first time built-in navigation can use Content, then reused.
        /// </summary>
        NavigationFrame internalFrame;
        bool isCurrentPageSyncWithMenuItem = true;
        HamburgerNavigationTargetBase actualNavigationTarget;
        NavigationPoint navigationPoint;
        /// <summary>
        /// Snapshot of the last clicked item, taken only while SyncWithActivePage is true;
        /// SyncSelectionWithNavigationPoint consumes it once, and NavigateToItemCore drops it if
        /// another item navigates.
        /// </summary>
        SelectableNavigationContainerInfo itemClickInfo;
        ICommand goBackCommandCore;
        /// <summary>
        /// Held weakly, so this field alone does not keep the ancestor window alive.
        /// </summary>
        WeakReference navigationGoBackParent = new WeakReference(null);
        /// <summary>
        /// Ensures CommandManager.RequerySuggested is subscribed at most once between a Loaded and
        /// an Unloaded.
        /// </summary>
        bool subsribedToCommandManager;

        #endregion

        #region EventsRoutedEvents
        /// <summary>
        /// Direct routing: handlers run only on the menu that raises the event, not on its
        /// ancestors.
        /// </summary>
        public static readonly RoutedEvent SelectedItemChangedEvent = EventManager.RegisterRoutedEvent("SelectedItemChanged", RoutingStrategy.Direct, typeof(EventHandler<HamburgerMenuSelectedItemChangedEventArgs>), typeof(HamburgerMenu));
        public static readonly RoutedEvent ViewStateChangedEvent = EventManager.RegisterRoutedEvent("ViewStateChanged", RoutingStrategy.Direct, typeof(EventHandler<HamburgerMenuViewStateChangedEventArgs>), typeof(HamburgerMenu));

        public event EventHandler<HamburgerMenuSelectedItemChangedEventArgs> SelectedItemChanged {
            add { AddHandler(SelectedItemChangedEvent, value); }
            remove { RemoveHandler(SelectedItemChangedEvent, value); }
        }
        public event EventHandler<HamburgerMenuViewStateChangedEventArgs> ViewStateChanged {
            add { AddHandler(ViewStateChangedEvent, value); }
            remove { RemoveHandler(ViewStateChangedEvent, value); }
        }
        #endregion
        #region Events Clr Events
        /// <summary>
        /// Navigating handlers can cancel a navigation through args.Cancel, which CanNavigateCore
        /// reads; PreviewItemClick is cancelled the same way in CanProcessItemClick.
        /// </summary>
        public event EventHandler<HamburgerMenuNavigatingEventArgs> Navigating;
        public event EventHandler<HamburgerMenuPreviewItemClickEventArgs> PreviewItemClick;

        /// <summary>
        /// The args are returned so the caller can read Cancel after the handlers run; with no
        /// handlers the default args come back unchanged.
        /// </summary>
        protected HamburgerMenuPreviewItemClickEventArgs RaisePreviewItemClick(object item, object hamburgerItem) {
            var args = new HamburgerMenuPreviewItemClickEventArgs(item, hamburgerItem);
            MayBe.Do(PreviewItemClick, x => x(this, args));
            return args;
        }
        protected HamburgerMenuNavigatingEventArgs RaiseNavigating(ISupportNavigationTarget navigationTarget, object parentVm) {
            var args = new HamburgerMenuNavigatingEventArgs(navigationTarget, parentVm);
            MayBe.Do(Navigating, x => x(this, args));
            return args;
        }
        /// <summary>
        /// The args carry ActualIsMenuVisible as well, so handlers see the visibility that came
        /// with the state change.
        /// </summary>
        protected void RaiseViewStateChanged(HamburgerMenuViewState oldState) {
            this.RaiseEvent(new HamburgerMenuViewStateChangedEventArgs(this, oldState, ViewState, ActualIsMenuVisible));
        }


        #endregion
        #region Constructors
        /// <summary>
        /// The order matters: TemplateSettings must exist before
        /// UpdateActualIsHorizontalHeaderVisible runs, because with the defaults (menu visible,
        /// state Closed) the flag turns true and its handler writes into TemplateSettings.
        /// goBackCommandCore must exist before OnGoBackCommandChanged, so ActualGoBackCommand is
        /// never null at first.
        /// </summary>
        public HamburgerMenu() {
            IsSelectedContainerValid = true;
            TemplateSettings = new HamburgerMenuTemplateSettings();
            UpdateActualIsHorizontalHeaderVisible();
            UpdateTemplateSettings();
            goBackCommandCore = new DelegateCommand<object>(GoBack, CanGoBack);
            OnGoBackCommandChanged();
            items = CreateItemsCollection();
            bottomBarItems = CreateBottomBarItemsCollection();
            ToggleViewStateCommand = new DelegateCommand(ToggleViewState);
            layoutController = CreateLayoutController();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            Items.CollectionChanged += OnItemsCollectionChanged;
            BottomBarItems.CollectionChanged += OnBottomBarItemsChanged;
        }
        /// <summary>
        /// Re-validates after either collection changes, so a SelectedItem set before its container
        /// existed gets selected once the container appears.
        /// </summary>
        void OnBottomBarItemsChanged(object sender, NotifyCollectionChangedEventArgs e) {
            ValidateSelection();
        }
        void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            ValidateSelection();
        }
        protected override AutomationPeer OnCreateAutomationPeer() {
            return new HambugerMenuAutomationPeer(this);
        }
        #endregion
        #region Creations

        /// <summary>
        /// Virtual factory; the default controller is the adaptive one, and it is created only once
        /// per menu in the constructor.
        /// </summary>
        protected virtual IHamburgerMenuLayoutController CreateLayoutController() {
            return new HamburgerMenuAdaptiveLayoutController();
        }
        /// <summary>
        /// Two split collections. The splitter sends items with Placement Top to index 0 (TopItems)
        /// and any other placement to index 1 (BottomItems); the first lambda is the default
        /// container factory, labelling the button with the item's runtime type name.
        /// </summary>
        protected virtual TemplatedSplitCollection<IHamburgerMenuItem, HamburgerMenu> CreateItemsCollection() {
            var result = new TemplatedSplitCollection<IHamburgerMenuItem, HamburgerMenu>(this, 2,
                (o) => new HamburgerMenuNavigationButton() { Content = o.GetType().Name },
                (x) => x.Placement == HamburgerMenuItemPlacement.Top ? 0 : 1
                );
            return result;
        }
        /// <summary>
        /// Same default container pattern as Items, but without splitting.
        /// </summary>
        protected virtual TemplatedCollectionWithOwner<IHamburgerMenuBottomBarItem, HamburgerMenu> CreateBottomBarItemsCollection() {
            var result = new TemplatedCollectionWithOwner<IHamburgerMenuBottomBarItem, HamburgerMenu>(this,
                (o) => new HamburgerMenuBottomBarNavigationButton() { Content = o.GetType().Name });
            return result;
        }
        #endregion    
        #region Handlers

        void OnLoaded(object sender, RoutedEventArgs e) {
            OnLoaded();
        }
        void OnUnloaded(object sender, RoutedEventArgs e) {
            OnUnloaded();
        }
        #endregion
        #region Methods
        /// <summary>
        /// Runs on every Loaded: refreshes in design mode, reattaches the window back button (it
        /// needs IsLoaded), retries a deferred navigation, and subscribes to RequerySuggested if
        /// not already subscribed.
        /// </summary>
        protected virtual void OnLoaded() {
            UpdateDesignerView();
            UpdateGoBackSupportParent();
            if(BottomBarItemsSource != null && SplitView != null) {
                var panel = LayoutHelper.FindElementByName(SplitView.Pane as FrameworkElement, PART_BottomBarItemsPanel) as Panel;
                if(panel != null) {
                    // A bottom-bar panel that reports zero desired height while
                    // BottomBarItemsSource is set is measured again now that the control is
                    // loaded.
                    if(panel.DesiredSize.Height == 0) panel.InvalidateMeasure();
                }
            }
            if(isNavigationPending)
                NavigateToSelectedItem();
            if(!subsribedToCommandManager) {
                subsribedToCommandManager = true;
                // The back-button visibility is recomputed whenever WPF asks commands to requery
                // their state.
                CommandManager.RequerySuggested += OnGoBackCommandCanExecuteChanged;
                UpdateActualIsWindowBackButtonVisible();
            }
        }
        /// <summary>
        /// AssignGoBackParent(null) hides and unhooks the window back button; a later Loaded
        /// reattaches it and subscribes again.
        /// </summary>
        protected virtual void OnUnloaded() {
            AssignGoBackParent(null);
            if(subsribedToCommandManager) {
                subsribedToCommandManager = false;
                CommandManager.RequerySuggested -= OnGoBackCommandCanExecuteChanged;
                UpdateActualIsWindowBackButtonVisible();
            }
        }
        /// <summary>
        /// Full push of the current state into TemplateSettings. Before a template is applied
        /// SplitView is null, so the requested OpenPaneWidth is used instead of the split view's
        /// calculated width.
        /// </summary>
        protected void UpdateTemplateSettings() {
            TemplateSettings.CompactWidth = CompactWidth;
            TemplateSettings.IsCompact = IsCompact;
            TemplateSettings.ViewState = ViewState;
            TemplateSettings.IsMenuVisible = ActualIsMenuVisible;
            TemplateSettings.HeaderHeight = HeaderHeight;
            TemplateSettings.OpenPaneWidth = SplitView == null ? OpenPaneWidth : SplitView.CalculatedOpenPaneWidth;
            TemplateSettings.IsHorizontalHeaderVisible = ActualIsHorizontalHeaderVisible;
            TemplateSettings.MenuSize = RenderSize;
            TemplateSettings.ShowRevealHighlightEffect = ShowRevealHighlightEffect;
        }
        /// <summary>
        /// Only in design mode: re-reads both item sources so the designer shows generated items.
        /// </summary>
        protected virtual void UpdateDesignerView() {
            if(!ViewModelBase.IsInDesignMode) return;
            if(ItemsSource != null)
                Items.Refresh();
            if(BottomBarItemsSource != null)
                BottomBarItems.Refresh();
        }
        /// <summary>
        /// Escape closes the pane only while keyboard focus is in the pane or on the toggle button,
        /// so Escape pressed in the page content leaves the pane as it is. The key event is not
        /// marked handled.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e) {
            base.OnKeyDown(e);
            if(e.Key == Key.Escape) {
                var pane = MayBe.With(SplitView, x => x.Pane);
                bool isFocused = pane != null && (pane.IsKeyboardFocused || pane.IsKeyboardFocusWithin);
                isFocused |= ToggleStateButton != null && (ToggleStateButton.IsKeyboardFocused || ToggleStateButton.IsKeyboardFocusWithin);
                if(isFocused)
                    CloseMenu();
            }
        }
        /// <summary>
        /// A navigation deferred because the control was not yet initialized can run now.
        /// </summary>
        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            if(isNavigationPending)
                NavigateToSelectedItem();
        }
        /// <summary>
        /// The PaneClosed handler is removed from the old split view before the template changes,
        /// so a re-applied template does not leave it on a discarded SplitView.
        /// </summary>
        public override void OnApplyTemplate() {
            MayBe.Do(SplitView, x => x.PaneClosed -= OnPaneClosed);
            base.OnApplyTemplate();
            InitializeLayoutController();
            ToggleStateButton = GetTemplateChild(PART_ToggleStateButton) as UIElement;
            SplitView = GetTemplateChild(PART_SplitView) as SplitView;
            MayBe.Do(SplitView, x => x.PaneClosed += OnPaneClosed);
        }
        /// <summary>
        /// Pushes the current property values before attaching. Width uses the larger of
        /// DesiredSize and ActualWidth because both can be 0 before the first layout;
        /// InvalidateMeasure then makes MeasureOverride supply the real constraint width.
        /// </summary>
        protected virtual void InitializeLayoutController() {
            LayoutController.IsCompactOnShow = IsInitiallyCompact;
            LayoutController.AvailableViewStates = AvailableViewStates;
            LayoutController.CompactOverlayStateThreshold = CompactOverlayStateThreshold;
            LayoutController.MinimizedFlyoutStateThreshold = MinimizedFlyoutStateThreshold;
            LayoutController.IsMenuVisible = ActualIsMenuVisible;
            layoutController.ActualWidth = Math.Max(DesiredSize.Width, ActualWidth);
            LayoutController.AttachMenu(this);
            InvalidateMeasure();
        }
        /// <summary>
        /// Only Opened and Overlay are closed; Closed, Inline and the compact states are left
        /// untouched.
        /// </summary>
        protected internal void CloseMenu() {
            if(ViewState == HamburgerMenuViewState.Opened || ViewState == HamburgerMenuViewState.Overlay)
                LayoutController.ClosePane();
        }
        #region EventHandlers
        /// <summary>
        /// The item handlers below forward each new value to Items; the old values they receive are
        /// not used.
        /// </summary>
        protected virtual void OnItemsSourceChanged(object oldValue) {
            ((ISupportItemsSource)Items).SetItemsSource(ItemsSource);
        }
        protected virtual void OnItemTemplateChanged(DataTemplate oldValue) {
            ((ISupportItemTemplate)Items).ItemTemplate = ItemTemplate;
        }
        protected virtual void OnItemTemplateSelectorChanged(DataTemplateSelector oldValue) {
            ((ISupportItemTemplate)Items).ItemTemplateSelector = ItemTemplateSelector;
        }
        protected virtual void OnItemStyleChanged(Style oldValue) {
            Items.ItemStyle = ItemStyle;
        }
        protected virtual void OnItemStyleSelectorChanged(StyleSelector oldValue) {
            Items.ItemStyleSelector = ItemStyleSelector;
        }

        /// <summary>
        /// Same forwarding for the bottom-bar collection.
        /// </summary>
        protected virtual void OnBottomBarItemsSourceChanged(object oldValue) {
            ((ISupportItemsSource)BottomBarItems).SetItemsSource(BottomBarItemsSource);
        }
        protected virtual void OnBottomBarItemTemplateChanged(DataTemplate oldValue) {
            ((ISupportItemTemplate)BottomBarItems).ItemTemplate = BottomBarItemTemplate;
        }
        protected virtual void OnBottomBarItemTemplateSelectorChanged(DataTemplateSelector oldValue) {
            ((ISupportItemTemplate)BottomBarItems).ItemTemplateSelector = BottomBarItemTemplateSelector;
        }
        protected virtual void OnBottomBarItemStyleChanged(Style oldValue) {
            BottomBarItems.ItemStyle = BottomBarItemStyle;
        }
        protected virtual void OnBottomBarItemStyleSelectorChanged(StyleSelector oldValue) {
            BottomBarItems.ItemStyleSelector = BottomBarItemStyleSelector;
        }

        /// <summary>
        /// The next three keep TemplateSettings in step between full UpdateTemplateSettings passes;
        /// open pane width prefers the split view's calculated width once the template exists.
        /// </summary>
        protected virtual void OnHeaderHeightChanged() {
            TemplateSettings.HeaderHeight = HeaderHeight;
        }
        protected virtual void OnCompactWidthChanged() {
            TemplateSettings.CompactWidth = CompactWidth;
        }
        protected virtual void OnOpenPaneWidthChanged() {
            TemplateSettings.OpenPaneWidth = SplitView == null ? OpenPaneWidth : SplitView.CalculatedOpenPaneWidth;
        }
        /// <summary>
        /// Threshold changes reach the layout controller directly; the thresholds themselves are
        /// not copied into TemplateSettings.
        /// </summary>
        protected virtual void OnMinimizedFlyoutStateThresholdChanged() {
            LayoutController.MinimizedFlyoutStateThreshold = MinimizedFlyoutStateThreshold;
        }
        protected virtual void OnCompactOverlayStateThresholdChanged() {
            LayoutController.CompactOverlayStateThreshold = CompactOverlayStateThreshold;
        }
        protected virtual void OnIsMenuVisibleChanged() {
            UpdateActualIsMenuVisible();
        }
        /// <summary>
        /// ViewState is captured first because setting LayoutController.IsMenuVisible can lead to a
        /// ViewState change. Any OnViewStateChanged run inside the lock sees the locker held and
        /// raises nothing, and this method then raises one event carrying the state from before,
        /// provided no outer lock is still active.
        /// </summary>
        protected virtual void OnActualIsMenuVisibleChanged() {
            var viewState = ViewState;
            viewStateLocker.Lock();
            LayoutController.IsMenuVisible = ActualIsMenuVisible;
            TemplateSettings.IsMenuVisible = ActualIsMenuVisible;
            UpdateActualIsHorizontalHeaderVisible();
            viewStateLocker.Unlock();
            if(!viewStateLocker)
                RaiseViewStateChanged(viewState);

        }

        protected virtual void OnHideMenuWhenActivePageItemNotFoundChanged() {
            UpdateActualIsMenuVisible();
        }
        protected virtual void OnIsCurrentPageSyncWithMenuItemChanged() {
            UpdateActualIsMenuVisible();
        }

        /// <summary>
        /// All three conditions must hold. Example: IsMenuVisible true,
        /// HideMenuWhenActivePageItemNotFound true and IsCurrentPageSyncWithMenuItem false gives
        /// false. A selected IHamburgerMenuNavigationItem with HideMenuWhenSelected also gives
        /// false, while a selected item of another type never hides the menu.
        /// </summary>
        protected virtual void UpdateActualIsMenuVisible() {
            ActualIsMenuVisible = IsMenuVisible && (IsCurrentPageSyncWithMenuItem || !HideMenuWhenActivePageItemNotFound) && !MayBe.Return<IHamburgerMenuNavigationItem, bool>(SelectedItem as IHamburgerMenuNavigationItem, x => x.HideMenuWhenSelected, () => false);
        }

        protected virtual void OnAvailableViewStatesChanged() {
            LayoutController.AvailableViewStates = AvailableViewStates;
        }
        /// <summary>
        /// Under viewStateLocker the controller, IsCompact, the header flag and TemplateSettings
        /// are all updated before any event is raised, so ViewStateChanged handlers see a
        /// consistent state. Example: CompactOverlay sets IsCompact true, and its header flag turns
        /// false.
        /// </summary>
        protected virtual void OnViewStateChanged(HamburgerMenuViewState oldValue) {
            viewStateLocker.Lock();
            LayoutController.ViewState = ViewState;
            IsCompact = ViewState == HamburgerMenuViewState.CompactInline || ViewState == HamburgerMenuViewState.CompactOverlay;
            UpdateActualIsHorizontalHeaderVisible();
            UpdateTemplateSettings();
            viewStateLocker.Unlock();
            if(!viewStateLocker)
                RaiseViewStateChanged(oldValue);
        }
        /// <summary>
        /// The designer always shows the Inline layout, whatever value was set.
        /// </summary>
        protected virtual HamburgerMenuViewState CoerceViewState(HamburgerMenuViewState value) {
            if(ViewModelBase.IsInDesignMode) return HamburgerMenuViewState.Inline;
            return value;
        }
        protected virtual void OnIsInitiallyCompactChanged() {
            LayoutController.IsCompactOnShow = IsInitiallyCompact;
        }

        protected virtual void ToggleViewState() {
            LayoutController.ToggleViewState();
        }
        /// <summary>
        /// The horizontal header shows only when the menu is visible and the state is Closed or
        /// Opened. Example: a visible menu in Inline state gives false.
        /// </summary>
        protected virtual void UpdateActualIsHorizontalHeaderVisible() {
            ActualIsHorizontalHeaderVisible = ActualIsMenuVisible && (ViewState == HamburgerMenuViewState.Closed || ViewState == HamburgerMenuViewState.Opened);
        }
        protected virtual void OnActualIsHorizontalHeaderVisibleChanged() {
            TemplateSettings.IsHorizontalHeaderVisible = ActualIsHorizontalHeaderVisible;
        }

        /// <summary>
        /// Lets the layout controller react when the split view finishes closing its pane.
        /// </summary>
        void OnPaneClosed(object sender, EventArgs e) {
            LayoutController.OnPaneClosed();
        }
        /// <summary>
        /// The constraint width goes to the layout controller before the content is measured, and
        /// TemplateSettings is refreshed afterwards. Under an unconstrained parent that width can
        /// be infinity.
        /// </summary>
        protected override Size MeasureOverride(Size constraint) {
            LayoutController.ActualWidth = constraint.Width;
            var result = base.MeasureOverride(constraint);
            UpdateTemplateSettings();
            return result;
        }
        /// <summary>
        /// A Content change can install or remove the built-in frame, which may set Content again
        /// and re-enter here. After that, the navigation target wrapper is re-evaluated against the
        /// new Content.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent) {
            base.OnContentChanged(oldContent, newContent);
            OnAllowBuiltInNavigationChanged();
            UpdateActualNavigationTarget();
        }
        protected override void OnContentTemplateChanged(DataTemplate oldContentTemplate, DataTemplate newContentTemplate) {
            base.OnContentTemplateChanged(oldContentTemplate, newContentTemplate);
            OnAllowBuiltInNavigationChanged();
        }
        /// <summary>
        /// Only MenuSize changes here; other settings are refreshed in MeasureOverride.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo) {
            base.OnRenderSizeChanged(sizeInfo);
            TemplateSettings.MenuSize = sizeInfo.NewSize;
        }
        protected virtual void OnIsWindowBackButtonVisibleChanged() {
            UpdateActualIsWindowBackButtonVisible();
        }
        /// <summary>
        /// Example: with IsWindowBackButtonVisible true and the built-in command, the result is
        /// true only while the navigation target reports CanGoBack.
        /// </summary>
        protected virtual void UpdateActualIsWindowBackButtonVisible() {
            ActualIsWindowBackButtonVisible = IsWindowBackButtonVisible && ActualGoBackCommand != null && ActualGoBackCommand.CanExecute(null);
        }
        /// <summary>
        /// Has no effect until AssignGoBackParent has stored an ancestor window.
        /// </summary>
        protected virtual void OnActualIsWindowBackButtonVisibleChanged() {
            MayBe.Do((navigationGoBackParent.Target as IBackButtonSupport), x=> x.ShowBackButton = ActualIsWindowBackButtonVisible);
        }
        /// <summary>
        /// Public and virtual; a null GoBackCommand falls back to the built-in command, so
        /// ActualGoBackCommand stays non-null.
        /// </summary>
        public virtual void OnGoBackCommandChanged() {
            ActualGoBackCommand = GoBackCommand ?? goBackCommandCore;
        }
        /// <summary>
        /// Moves the CanExecuteChanged subscription from the old command to the new one, so
        /// visibility follows whichever command is active.
        /// </summary>
        protected virtual void OnActualGoBackCommandChanged(ICommand oldValue) {
            MayBe.Do(oldValue, x => x.CanExecuteChanged -= OnGoBackCommandCanExecuteChanged);
            MayBe.Do(ActualGoBackCommand, x => x.CanExecuteChanged += OnGoBackCommandCanExecuteChanged);
            UpdateActualIsWindowBackButtonVisible();
        }
        /// <summary>
        /// CanGoBack is checked again here because Execute can be called directly, as
        /// OnBackRequested does.
        /// </summary>
        protected virtual void GoBack(object parameter) {
            if(CanGoBack(parameter))
                ActualNavigationTarget.GoBack(parameter);
        }
        protected virtual bool CanGoBack(object parameter) {
            return ActualNavigationTarget != null && ActualNavigationTarget.CanGoBack;
        }
        /// <summary>
        /// Only IDelegateCommand instances are told to requery; a custom command of another type
        /// relies on its own notifications or on RequerySuggested.
        /// </summary>
        protected virtual void OnCanGoBackChanged() {
            MayBe.Do(ActualGoBackCommand as IDelegateCommand, x => x.RaiseCanExecuteChanged());
            UpdateActualIsWindowBackButtonVisible();
        }
        void OnGoBackCommandCanExecuteChanged(object sender, EventArgs e) {
            UpdateActualIsWindowBackButtonVisible();
        }
        protected virtual void OnSyncWithWindowBackButtonChanged() {
            UpdateGoBackSupportParent();
        }
        /// <summary>
        /// When syncing is off any attached window is detached. When it is on and the control is
        /// loaded, the nearest ancestor IBackButtonSupport is attached; before loading nothing
        /// changes, and OnLoaded repeats the call.
        /// </summary>
        protected void UpdateGoBackSupportParent() {
            if(!SyncWithWindowBackButton) {
                AssignGoBackParent(null);
                return;
            }
            if(SyncWithWindowBackButton && this.IsLoaded) {
                AssignGoBackParent(LayoutHelper.FindParentObject<IBackButtonSupport>(this));
            }
        }
        /// <summary>
        /// Reassigning the same parent does nothing. The previous parent has its button hidden, its
        /// BackRequested handler removed and, for a ThemedWindow, its command binding cleared. A
        /// new ThemedWindow gets its NavigateBackCommand bound to ActualGoBackCommand; any other
        /// IBackButtonSupport is handled through BackRequested.
        /// </summary>
        void AssignGoBackParent(IBackButtonSupport parent) {
            var previous = navigationGoBackParent.Target as IBackButtonSupport;
            if(previous == parent) return;
            if(previous != null) {
                previous.ShowBackButton = false;
                previous.BackRequested -= OnBackRequested;
                MayBe.Do(previous as ThemedWindow, x=> x.ClearValue(ThemedWindow.NavigateBackCommandProperty));
            }
            navigationGoBackParent.Target = parent;
            if(parent != null) {
                parent.ShowBackButton = ActualIsWindowBackButtonVisible;
                var window = parent as ThemedWindow;
                if(window != null)
                    window.SetBinding(ThemedWindow.NavigateBackCommandProperty, new Binding("ActualGoBackCommand") { Source = this });
                else
                    parent.BackRequested += OnBackRequested;
            }
        }
        /// <summary>
        /// Executes without a CanExecute check; the built-in command checks CanGoBack inside
        /// GoBack.
        /// </summary>
        void OnBackRequested(object sender, RoutedEventArgs e) {
            ActualGoBackCommand.Execute(null);
        }
        protected virtual void OnNavigationTargetChanged() {
            UpdateActualNavigationTarget();
        }
        /// <summary>
        /// The frame is installed only when Content and ContentTemplate have no local value (or
        /// Content already is the frame). Example: with AllowBuiltInNavigation true and Content set
        /// in XAML, the frame is not used. SetCurrentValue keeps any binding on Content, and
        /// ClearValue removes the frame once it no longer qualifies.
        /// </summary>
        protected virtual void OnAllowBuiltInNavigationChanged() {
            if(!AllowBuiltInNavigation && internalFrame != null && Content == internalFrame) {
                this.ClearValue(ContentProperty);
            } else if(AllowBuiltInNavigation) {
                var isSutableContentConent = (ReadLocalValue(ContentProperty) == DependencyProperty.UnsetValue || (internalFrame != null && Content == internalFrame))
                    && ReadLocalValue(ContentTemplateProperty) == DependencyProperty.UnsetValue;
                if(isSutableContentConent) {
                    if(internalFrame == null) internalFrame = new NavigationFrame() { IsTabStop = false };
                    this.SetCurrentValue(ContentProperty, internalFrame);
                } else {
                    if(Content == internalFrame) this.ClearValue(ContentProperty);
                }
            }
        }
        /// <summary>
        /// NavigationTarget wins over Content. With neither set the wrapper is released and
        /// dropped; otherwise a new wrapper is created only when the current one does not already
        /// wrap this object.
        /// </summary>
        protected void UpdateActualNavigationTarget() {
            var navigationObject = NavigationTarget ?? Content;
            if(navigationObject == null) {
                MayBe.Do(ActualNavigationTarget, x => x.Release());
                ActualNavigationTarget = null;
                return;
            }
            if(ActualNavigationTarget == null || !ActualNavigationTarget.IsNavigationObject(navigationObject))
                ActualNavigationTarget = CreateNavigationTarget(navigationObject);
        }
        /// <summary>
        /// The new target's NavigationPoint is assigned under navigationLocker, so
        /// OnNavigationPointChanged returns early, and selection is then synced once explicitly.
        /// </summary>
        protected virtual void OnActualNavigationTargetChanged(HamburgerNavigationTargetBase oldValue) {
            MayBe.Do(oldValue, x => {
                x.NavigationPointChanged -= OnTargetNavigationPointChanged;
                x.CanGoBackChanged -= OnNavigationCanGoBackChanged;
                x.Release();
            });
            MayBe.Do(ActualNavigationTarget, x => {
                x.NavigationPointChanged += OnTargetNavigationPointChanged;
                x.CanGoBackChanged += OnNavigationCanGoBackChanged;
            });
            OnCanGoBackChanged();
            navigationLocker.Lock();
            NavigationPoint = MayBe.With(ActualNavigationTarget, x => x.NavigationPoint);
            SyncSelectionWithNavigationPoint();
            navigationLocker.Unlock();
        }
        void OnNavigationCanGoBackChanged(object sender, EventArgs e) {
            OnCanGoBackChanged();
        }
        /// <summary>
        /// The target reporting a new point means pending navigations have finished. Example: two
        /// Pending results left the count at 2, so two Unlock calls release the locker before the
        /// count is reset.
        /// </summary>
        protected virtual void OnTargetNavigationPointChanged(object sender, EventArgs e) {
            NavigationPoint = ActualNavigationTarget.NavigationPoint;
            for(;unlockOnCompleteNavigationCount > 0;unlockOnCompleteNavigationCount--) {
                navigationLocker.Unlock();
            }
            unlockOnCompleteNavigationCount = 0;
        }
        /// <summary>
        /// While navigationLocker is held (the menu started this navigation or is switching
        /// targets) the selection is left alone. Otherwise the matching item is selected under the
        /// lock, so NavigateToSelectedItem sees the lock and does not navigate again.
        /// </summary>
        protected virtual void OnNavigationPointChanged(NavigationPoint oldValue) {
            CurrentNavigatingItem = null;
            if(navigationLocker)
                return;
            navigationLocker.Lock();
            SyncSelectionWithNavigationPoint();
            navigationLocker.Unlock();
        }
        /// <summary>
        /// Virtual factory; the static CreateInstance picks the wrapper for the given object, with
        /// this menu as owner.
        /// </summary>
        protected virtual HamburgerNavigationTargetBase CreateNavigationTarget(object navigationTarget) {
            return HamburgerNavigationTargetBase.CreateInstance(navigationTarget, this);
        }
        #endregion
        #region INavigationOwner
        /// <summary>
        /// Set through the interface from outside this class; when true, NavigateToItem records the
        /// item so the selection change it causes does not navigate a second time.
        /// </summary>
        bool INavigationOwner.CheckNavigationTargetOnSelectionChanged { get { return CheckNavigationTargetOnSelectionChanged; } set { CheckNavigationTargetOnSelectionChanged = value; } }
        protected bool CheckNavigationTargetOnSelectionChanged { get; private set; }
        protected ISupportNavigationTarget CurrentNavigatingItem { get; private set; }

        void INavigationOwner.NavigateToItem(ISupportNavigationTarget item) {
            if(CheckNavigationTargetOnSelectionChanged)
                CurrentNavigatingItem = item;
            NavigateToItemCore(item);
        }
        bool INavigationOwner.CanNavigate(ISupportNavigationTarget target, object parentVm) {
            return CanNavigateCore(target, parentVm);
        }
        /// <summary>
        /// Returns false when any Navigating handler set Cancel.
        /// </summary>
        protected virtual bool CanNavigateCore(ISupportNavigationTarget target, object parentVm) {
            var args = RaiseNavigating(target, parentVm);
            return !args.Cancel;
        }
        /// <summary>
        /// Empty items and items already at the current point are ignored. With no target the
        /// result counts as Completed. A Pending result keeps navigationLocker held and increments
        /// the counter, so selection changes during the navigation do not start another one.
        /// </summary>
        protected virtual void NavigateToItemCore(ISupportNavigationTarget item) {
            if(item.IsEmpty() || item.IsSameNavigationPoint(NavigationPoint)) return;
            if(!itemClickInfo.EqualsTo(item)) itemClickInfo = null;
            navigationLocker.Lock();
            var result = MayBe.Return(ActualNavigationTarget, x => x.Navigate(item, DataContext), () => HamburgerNavigationTargetBase.NavigationResult.Completed);
            if(result == HamburgerNavigationTargetBase.NavigationResult.Pending) unlockOnCompleteNavigationCount++;
            else navigationLocker.Unlock();
        }
        #endregion
        #region ISupportSelection
        void ISupportSelection.UpdateSelection(ISelectable item, bool? isSelected) {
            UpdateSelectionCore(item, isSelected);
        }
        void ISupportSelection.OnItemClick(ISelectable item) {
            ItemClickCore(item);
        }
        /// <summary>
        /// Double clicks are deliberately ignored.
        /// </summary>
        void ISupportSelection.OnItemDoubleClick(ISelectable item) {
        }
        /// <summary>
        /// Ignored while selectionLocker is held, so container selection changes made by the menu
        /// do not feed back into SelectedItem.
        /// </summary>
        void ISupportSelection.SetSelectedItem(object item) {
            if(selectionLocker.IsLocked) return;
            this.SetCurrentValue(SelectedItemProperty, item);
        }
        /// <summary>
        /// Click info is recorded before selecting, so the navigation that follows can recognise
        /// the page as coming from this click. Items whose SelectOnClick is false, or that are
        /// already selected, are not selected again.
        /// </summary>
        protected virtual void ItemClickCore(ISelectable item) {
            if(SyncWithActivePage) itemClickInfo = SelectableNavigationContainerInfo.Create(item as ISupportNavigationTarget);
            bool selectOnClick = MayBe.Return(item as ISelectableHamburgerMenuItem, x => x.SelectOnClick, () => true);
            if(item != null && !item.IsSelected && selectOnClick)
                UpdateSelectionCore(item, true);
        }
        /// <summary>
        /// true selects the data item behind the container, and false clears SelectedItem. null
        /// re-derives the selection from the navigation point, but only while nothing is selected.
        /// Re-entrant calls during the lock return at once.
        /// </summary>
        protected virtual void UpdateSelectionCore(ISelectable item, bool? isSelected) {
            if(item == null || selectionLocker) return;
            selectionLocker.Lock();
            if(isSelected.HasValue) {
                if(isSelected.Value) {
                    var correspondingItem = ItemFromContainer(item);
                    if(correspondingItem != null)
                        this.SetCurrentValue(SelectedItemProperty, correspondingItem);
                } else {
                    SetCurrentValue(SelectedItemProperty, null);
                }
            }
            else if(SelectedItem == null) SyncSelectionWithNavigationPoint();
            selectionLocker.Unlock();
        }
        /// <summary>
        /// Does nothing until a container is known and while a navigation holds navigationLocker.
        /// It is deferred before initialization, and for an empty item before loading. An item with
        /// its own SyncWithActivePage off leaves the page and marks it out of sync.
        /// </summary>
        protected void NavigateToSelectedItem() {
            isNavigationPending = false;
            if(!IsSelectedContainerValid || navigationLocker.IsLocked) return;
            var item = ContainerFromItemCore(SelectedItem, true) as IHamburgerMenuNavigationItem;
            // Skips the navigation when this selection was caused by
            // INavigationOwner.NavigateToItem for the same item.
            if(IsLoaded &&  CheckNavigationTargetOnSelectionChanged && CurrentNavigatingItem != null && item == CurrentNavigatingItem) return;
            if(item != null && SyncWithActivePage) {
                if(!IsInitialized || (item.IsEmpty() && !IsLoaded)) {
                    isNavigationPending = true;
                } else {
                    if(item.SyncWithActivePage)
                        NavigateToItemCore(item);
                    else
                        IsCurrentPageSyncWithMenuItem = false;
                }
            }
            else if(SyncWithActivePage) IsCurrentPageSyncWithMenuItem = false;
        }
        /// <summary>
        /// The old container is deselected and the new one selected under selectionLocker, so their
        /// IsSelected changes do not call back into SetSelectedItem. The event is raised before
        /// visibility is recomputed.
        /// </summary>
        protected virtual void OnSelectedItemChanged(object oldValue) {
            selectionLocker.Lock();
            MayBe.Do(ContainerFromItemCore(oldValue, true) as ISelectable, x => x.IsSelected = false);
            UpdateSelectedItemCore();
            this.RaiseEvent(new HamburgerMenuSelectedItemChangedEventArgs(this, oldValue, SelectedItem));
            UpdateActualIsMenuVisible();
            selectionLocker.Unlock();
        }
        /// <summary>
        /// While the container is invalid, the full selection update is retried, which may also
        /// navigate. Otherwise only the validity flag is refreshed.
        /// </summary>
        protected internal void ValidateSelection() {
            if(!IsSelectedContainerValid) UpdateSelectedItemCore();
            else IsSelectedContainerValid = SelectedItem == null || ContainerFromItemCore(SelectedItem, true) != null;
        }
        /// <summary>
        /// Also runs NavigateToSelectedItem, so a selection becomes a navigation once its container
        /// is found.
        /// </summary>
        void UpdateSelectedItemCore() {
            selectionLocker.Lock();
            var container = ContainerFromItemCore(SelectedItem, true);
            MayBe.Do(container as ISelectable, x => x.IsSelected = true);
            IsSelectedContainerValid = SelectedItem == null || container != null;
            NavigateToSelectedItem();
            selectionLocker.Unlock();
        }

        /// <summary>
        /// Public lookup that also searches nested items in standalone selection mode.
        /// </summary>
        public object ContainerFromItem(object item) {
            return ContainerFromItemCore(item, false);
        }
        /// <summary>
        /// Searches Items, then BottomBarItems, then nested selection supports inside Items.
        /// selectableOnly skips nested supports in standalone selection mode; a null item gives
        /// null.
        /// </summary>
        protected object ContainerFromItemCore(object item, bool selectableOnly) {
            if(item == null) return null;
            var result = Items.ContainerFromItem(item) ?? BottomBarItems.ContainerFromItem(item);
            if(result == null) {
                foreach(var menuItem in Items) {
                    var nestedSelectionSupport = menuItem as ISupportStandaloneSelection;
                    if(nestedSelectionSupport == null || (selectableOnly && nestedSelectionSupport.IsStandaloneSelectionItemMode)) continue;
                    result = nestedSelectionSupport.ContainerFromItem(item);
                    if(result != null) break;
                }
            }
            return result;
        }

        /// <summary>
        /// Inverse of ContainerFromItemCore, in the same search order but without skipping
        /// standalone-mode nested supports.
        /// </summary>
        protected internal object ItemFromContainer(object item) {
            if(item == null) return null;
            var result = Items.ItemFromContainer(item as IHamburgerMenuItem) ?? BottomBarItems.ItemFromContainer(item as IHamburgerMenuBottomBarItem);
            if(result == null) {
                foreach(var menuItem in Items) {
                    var nestedSelectionSupport = menuItem as ISupportStandaloneSelection;
                    if(nestedSelectionSupport == null) continue;
                    result = nestedSelectionSupport.ItemFromContainer(item);
                    if(result != null) break;
                }
            }
            return result;
        }

        /// <summary>
        /// A pending click that is allowed to select, matches the selected container and points at
        /// the current page only sets the sync flag from the clicked item and returns. Otherwise
        /// the first selectable item matching the navigation point becomes SelectedItem. If none
        /// matches, the selection is cleared and the page marked out of sync.
        /// </summary>
        protected virtual void SyncSelectionWithNavigationPoint() {
            var selectedNavigationTarget = ContainerFromItem(SelectedItem) as ISupportNavigationTarget;
            if(itemClickInfo != null) {
                var itemClick = itemClickInfo;
                itemClickInfo = null;
                if(itemClick.IsSelectionAllowed && itemClick.EqualsTo(selectedNavigationTarget) && itemClick.IsSameNavigationPoint(NavigationPoint)) {
                    IsCurrentPageSyncWithMenuItem = itemClick.SyncWithActivePage;
                    return;
                }
            }
            // Nothing changes when syncing is off, the point is empty, or the current selection
            // already matches the page.
            if(!SyncWithActivePage || NavigationPoint.IsEmpty() || selectedNavigationTarget.IsSameNavigationPoint(NavigationPoint)) return;
            foreach(var item in SelectableItems) {
                var selectableNavigationItem = item as IHamburgerMenuNavigationItem;
                if(selectableNavigationItem != null && selectableNavigationItem.IsSameNavigationPoint(NavigationPoint, selectableNavigationItem.UseNavigationTargetParameterForSync)) {
                    IsCurrentPageSyncWithMenuItem = true;
                    this.SetCurrentValue(SelectedItemProperty, ItemFromContainer(item));
                    return;
                }
            }
            SetCurrentValue(SelectedItemProperty, null);
            IsCurrentPageSyncWithMenuItem = false;
        }
        #endregion
        #region ISupportSelectableItems
        /// <summary>
        /// Flattens Items into selectable containers, expanding nested selection supports unless
        /// they are in standalone mode; bottom-bar items are not included.
        /// </summary>
        IEnumerable<ISelectable> SelectableItems {
            get {
                foreach(var menuItem in Items) {
                    var selectable = menuItem as ISelectable;
                    if(selectable != null)
                        yield return selectable;
                    else {
                        var nestedSelectionSupport = menuItem as ISupportStandaloneSelection;
                        if(nestedSelectionSupport == null || nestedSelectionSupport.IsStandaloneSelectionItemMode) continue;
                        foreach(var innerSelectable in nestedSelectionSupport.SelectableItems)
                            yield return innerSelectable;
                    }
                }
            }
        }
        #endregion
        #region IHamburgerMenu
        /// <summary>
        /// SetCurrentValue changes the value without removing a binding set on the property.
        /// </summary>
        bool IHamburgerMenu.IsMenuVisible { get { return IsMenuVisible; } set { this.SetCurrentValue(IsMenuVisibleProperty, value); } }
        HamburgerMenuViewState IHamburgerMenu.ViewState { get { return ViewState; } set { this.SetCurrentValue(ViewStateProperty, value); } }

        /// <summary>
        /// The click is processed only when the clicked element resolves to a menu item that maps
        /// back to a data item and no PreviewItemClick handler cancelled it.
        /// </summary>
        bool IHamburgerMenu.CanProcessItemClick(object container) {
            var hamburgerMenuItem = FindCorrespondingHamburgerItem(container, true);
            if(ItemFromContainer(hamburgerMenuItem) == null) return false;
            var args = RaisePreviewItemClick(container, hamburgerMenuItem);
            return !args.Cancel;
        }
        /// <summary>
        /// Returns the element itself when it is a menu item or sub-menu item; otherwise walks up
        /// logical owners recursively. A layout or visual parent search runs only at the first
        /// level, up to this menu.
        /// </summary>
        object FindCorrespondingHamburgerItem(object container, bool allowVisualTreeSearch) {
            if(container == null) return null;
            object result = null;
            if(container is IHamburgerMenuItemBase || container is IHamburgerSubMenuItem) {
                result = container;
            } else {
                object logicalParent = container.GetOwner<object>();
                result = FindCorrespondingHamburgerItem(logicalParent, false);
                if(result == null && allowVisualTreeSearch) {
                    result = LayoutHelper.FindLayoutOrVisualParentObject(container as DependencyObject, x => x is IHamburgerMenuItemBase || x is IHamburgerSubMenuItem, false, this);
                }
            }
            return result;
        }
        #endregion
    }
    #endregion
}
