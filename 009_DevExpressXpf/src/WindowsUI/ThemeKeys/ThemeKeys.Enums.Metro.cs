/*
 * Declares three public enums whose members have no explicit values, so each member's value is its
 * zero-based position in its own list. The blank lines between groups do not restart the count.
 * The types hold no state, methods or attributes, and none refers to another. A value of one enum
 * cannot be passed where another is expected without a cast. Inserting, removing or reordering a
 * member shifts the value of every later member in that enum, which matters wherever those numbers
 * are stored or compared.
 */
namespace DevExpress.Xpf.WindowsUI.ThemeKeys {
    /// <summary>
    /// Has 74 members numbered 0 to 73. For example, HeaderForegroundBrush is 0 and
    /// SubMenuPaneForegroundBrush, the ninth, is 8.
    /// </summary>
    public enum HamburgerMenuBrushes {
        HeaderForegroundBrush,
        HorizontalHeaderBackgroundBrush,
        BackgroundBrush,
        PaneBackgroundBrush,
        BottomBarBackgroundBrush,
        BottomBarSeparatorBrush,
        ItemSeparatorBrush,
        SubMenuPaneBackgroundBrush,
        SubMenuPaneForegroundBrush,
        
        /// <summary>
        /// Numbering carries on across the blank line: ToggleStateButtonInlineBackgroundBrush is 9,
        /// and the six inline members take 9 to 14.
        /// </summary>
        ToggleStateButtonInlineBackgroundBrush,
        ToggleStateButtonInlineForegroundBrush,
        ToggleStateButtonInlineHoverBackgroundBrush,
        ToggleStateButtonInlineHoverForegroundBrush,
        ToggleStateButtonInlinePressedBackgroundBrush,
        ToggleStateButtonInlinePressedForegroundBrush,

        ToggleStateButtonFlyoutBackgroundBrush,
        ToggleStateButtonFlyoutForegroundBrush,
        ToggleStateButtonFlyoutHoverBackgroundBrush,
        ToggleStateButtonFlyoutHoverForegroundBrush,
        ToggleStateButtonFlyoutPressedBackgroundBrush,
        ToggleStateButtonFlyoutPressedForegroundBrush,

        /// <summary>
        /// The 24 members from here run from 21 to 44, so ItemIndeterminatePressedForegroundBrush
        /// is 44.
        /// </summary>
        ItemBackgroundBrush,
        ItemForegroundBrush,
        ItemRightForegroundBrush,
        ItemHoverBackgroundBrush,
        ItemHoverForegroundBrush,
        ItemHoverRightForegroundBrush,
        ItemPressedBackgroundBrush,
        ItemPressedForegroundBrush,
        ItemPressedRightForegroundBrush,
        ItemSelectedBackgroundBrush,
        ItemSelectedForegroundBrush,
        ItemSelectedRightForegroundBrush,
        ItemSelectedHoverBackgroundBrush,
        ItemSelectedHoverForegroundBrush,
        ItemSelectedHoverRightForegroundBrush,
        ItemSelectedPressedBackgroundBrush,
        ItemSelectedPressedForegroundBrush,
        ItemSelectedPressedRightForegroundBrush,
        ItemIndeterminateBackgroundBrush,
        ItemIndeterminateForegroundBrush,
        ItemIndeterminateHoverBackgroundBrush,
        ItemIndeterminateHoverForegroundBrush,
        ItemIndeterminatePressedBackgroundBrush,
        ItemIndeterminatePressedForegroundBrush,

        FlyoutItemBackgroundBrush,
        FlyoutItemForegroundBrush,
        FlyoutItemRightForegroundBrush,
        FlyoutItemHoverBackgroundBrush,
        FlyoutItemHoverForegroundBrush,
        FlyoutItemHoverRightForegroundBrush,
        FlyoutItemPressedBackgroundBrush,
        FlyoutItemPressedForegroundBrush,
        FlyoutItemPressedRightForegroundBrush,
        FlyoutItemSelectedBackgroundBrush,
        FlyoutItemSelectedForegroundBrush,
        FlyoutItemSelectedRightForegroundBrush,
        FlyoutItemSelectedHoverBackgroundBrush,
        FlyoutItemSelectedHoverForegroundBrush,
        FlyoutItemSelectedHoverRightForegroundBrush,
        FlyoutItemSelectedPressedBackgroundBrush,
        FlyoutItemSelectedPressedForegroundBrush,
        FlyoutItemSelectedPressedRightForegroundBrush,

        FlyoutBackButtonBackgroundBrush,
        FlyoutBackButtonForegroundBrush,
        FlyoutBackButtonHoverBackgroundBrush,
        FlyoutBackButtonHoverForegroundBrush,
        FlyoutBackButtonPressedBackgroundBrush,
        FlyoutBackButtonPressedForegroundBrush,

        HyperlinkForegroundBrush,
        HyperlinkHoverForegroundBrush,
        HyperlinkPressedForegroundBrush,

        /// <summary>
        /// These two close the list as 72 and 73, so appending new members after them leaves every
        /// existing value unchanged.
        /// </summary>
        ItemSelectionIndicatorBackgroundBrush,
        FlyoutItemSelectionIndicatorBackgroundBrush,
    }

    /// <summary>
    /// Has 38 members. The twenty before the blank line take 0 to 19, ending at
    /// SubMenuThemeSelectorStyle, and SplitViewOpenPaneWidth starts the second run at 20.
    /// </summary>
    public enum HamburgerMenuElements {
        MenuTemplate,
        MenuToggleStateButtonTemplate,
        ItemSeparatorTemplate,
        NavigationButtonTemplate,
        EmptySpaceBarTemplate,
        HyperLinkButtonTemplate,
        SubMenuTemplate,
        SubMenuButtonTemplate,
        SubMenuMoreButtonTemplate,
        SubMenuNavigationButtonTemplate,
        SubMenuPreviewNavigationButtonTemplate,
        SubMenuFlyoutControlTemplate,
        SubMenuPaneTemplate,
        SubMenuPaneBackButtonTemplate,
        BottomBarSeparatorTemplate,
        BottomBarNavigationButtonTemplate,
        BottomBarRadioButtonTemplate,
        BottomBarCheckBoxTemplate,
        SplitViewTemplate,
        SubMenuThemeSelectorStyle,

        /// <summary>
        /// Template entries and width, size and padding entries share this one enum type, so
        /// nothing in the type separates them; FlyoutItemSelectionIndicatorThickness ends the list
        /// as 37.
        /// </summary>
        SplitViewOpenPaneWidth,
        SplitViewCompactPaneWidth,
        DefaultCompactWidth,
        DefaultItemHeight,
        DefaultHeaderHeight,
        HeaderFontSize,
        HeaderPadding,
        HeaderWithIconPadding,
        ItemSeparatorPadding,
        NavigationItemPadding,
        NavigationItemContentPadding,
        HyperlinkItemPadding,
        SubMenuFlyoutItemPadding,
        BottomBarItemPadding,
        ToggleStateButtonPadding,
        FlyoutBackButtonPadding,
        ItemSelectionIndicatorThickness,
        FlyoutItemSelectionIndicatorThickness,
    }
    
    /// <summary>
    /// Only two members, SvgPaletteInMenu as 0 and SvgPaletteInSubMenu as 1; the last has no
    /// trailing comma, so one is needed before appending another.
    /// </summary>
    public enum HamburgerMenuSvgPalettes {
        SvgPaletteInMenu,
        SvgPaletteInSubMenu
    }
}
