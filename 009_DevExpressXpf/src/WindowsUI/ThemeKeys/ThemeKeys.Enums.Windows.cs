/*
 * Declares six public enums whose members are implicit zero-based integers in declaration order,
 * with no state or behaviour. Several share member names such as Background, which do not clash
 * because each is qualified by its own enum type. MessageBoxElements.Background and
 * PageViewElements.Background are both 0, yet they are different types.
 */
namespace DevExpress.Xpf.WindowsUI.ThemeKeys {
    public enum MessageBoxElements {
        Background,
        WindowBackground,
        Foreground,
        TitleForeground,
    }
    public enum NavigationBarElements {
        Background,
        ItemTemplate,
        ButtonTemplate,
        ItemHoverForegroundColor,
        ItemSelectedForegroundColor,
        CustomizationButtonContentTemplate,
        CustomizationArrowControlTemplate,
        CustomizationSeparatorControlTemplate,
        CustomizationFormFloatSize,
        CustomizationFormMinWidth,
        CustomizationFormMinHeight,
    }
    public enum PageViewElements {
        Background,
        Foreground,
        Template,
        ItemTemplate,
        ItemsPanelHorizontal,
        ItemsPanelVertical,
        ItemTemplateSelector,
        /// <summary>
        /// ItemsPanel is 7 while ItemsPanelHorizontal and ItemsPanelVertical are 4 and 5. Values
        /// follow position, so inserting a member above here renumbers it and everything after.
        /// </summary>
        ItemsPanel,
        TemplateLeft,
        TemplateRight,
        TemplateBottom,
        HeaderMargin,
        HeaderButtonTemplate,
    }
    public enum SlideViewElements {
        Background,
        Template,
        ItemTemplate,
        ItemHeaderTemplate,
        InteractiveHeader,
    }
    public enum TileNavPaneElements {
        TileNavButtonTemplate,
        TileSelectorItemTemplate,
        TileBarArrowTemplate,
        TileButtonControlTemplate,
        TileNavButtonSeparatorTemplate,
        TileNavPaneBackground,
        TileNavPaneFlyoutBackground,
        TileSelectorItemBackground,
        TileSelectorItemSelection,
        TileSelectorItemForeground,
        TileNavButtonForegroundColor,
        TileNavButtonForeground,
        TileSelectorItemForegroundColor,
        /// <summary>
        /// TileNavButtonDropDownButtonMargin is 13, the last of fourteen members, and has no
        /// trailing comma.
        /// </summary>
        TileNavButtonDropDownButtonMargin
    }
    public enum WindowsUIElements {
        BackButtonTemplate,
        ForwardButtonTemplate,
        
        FlipViewTemplate,
        FlipViewItemTemplate,
        
        FadingButtonTemplate,
        DXFrameTemplate,
        PageAdornerControlTemplate,
        NavigationErrorPageTemplate,
        FlyoutCommandButtonTemplate,
        ScrollableControlButtonTemplate,
        PopupWindowTemplate,
    }
}
