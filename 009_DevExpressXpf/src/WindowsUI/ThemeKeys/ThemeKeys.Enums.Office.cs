namespace DevExpress.Xpf.WindowsUI.ThemeKeys {
    /// <summary>
    /// Padding and SelectionPadding are separate keys, so the selection area can be sized apart
    /// from the item padding.
    /// </summary>
    public enum MenuFlyoutElements {
        Padding,
        FontSize,
        // Background for unselected unpressed items
        Background,
        // Background for selected unpressed item
        SelectedBackground,
        // Foreground for unselected unpressed items
        Foreground,
        // Foreground for selected unpressed item
        SelectedForeground,
        // Foreground for pressed item
        PressedForeground,
        /// <summary>
        /// Listed between the pressed brushes, so member order does not follow the state grouping.
        /// </summary>
        SelectionPadding,
        // Background for pressed item
        PressedBackground,
        MenuFlyoutSeparatorTemplate,
        MenuFlyoutSeparatorForeground,
    }
}
